/*
 * Enums for map element types, badge categories and shop types, nested in a static class, so code
 * names them as Enums.ShopType and the like.
 */
namespace CIG
{
    public static class Enums
    {
        public enum ElementType
        {
            Land,
            Water,
            Beach,
            Road
        }

        public enum BadgeCategory
        {
            HUD,
            ShopResidential,
            ShopCommercial,
            ShopCommunity,
            ShopDecorations,
            ShopSpecial
        }

        public enum ShopType
        {
            Residential,
            Commercial,
            Community,
            Decorations,
            Landmarks
        }
    }
}
