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
    }
}
