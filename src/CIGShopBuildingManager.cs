using System.Collections.Generic;
using IXBERO.Core;
using CIGEnums = CIG.Enums;

/// <summary>
/// Keeps which buildings of the shop the player has not looked at yet, by category.
/// </summary>
public sealed class CIGShopBuildingManager : SingletonMonobehaviour<CIGShopBuildingManager>
{
    public delegate void ViewedCountUpdatedEventHandler();

    public event ViewedCountUpdatedEventHandler ViewedCountUpdatedEvent;

    private readonly Dictionary<string, CIGEnums.ShopType> _nonViewed = new Dictionary<string, CIGEnums.ShopType>();

    public int NonViewedResidentialCount { get { return NonViewedCount(CIGEnums.ShopType.Residential); } }
    public int NonViewedCommercialCount { get { return NonViewedCount(CIGEnums.ShopType.Commercial); } }
    public int NonViewedCommunityCount { get { return NonViewedCount(CIGEnums.ShopType.Community); } }

    /// <summary>
    /// A building that has come into the shop and is not viewed yet.
    /// </summary>
    public void AddNonViewed(string building, CIGEnums.ShopType shopType)
    {
        _nonViewed[building] = shopType;
        FireViewedCountUpdatedEvent();
    }

    public void SetViewed(string building)
    {
        if (_nonViewed.Remove(building))
        {
            FireViewedCountUpdatedEvent();
        }
    }

    private int NonViewedCount(CIGEnums.ShopType shopType)
    {
        int count = 0;
        foreach (CIGEnums.ShopType type in _nonViewed.Values)
        {
            if (type == shopType)
            {
                count++;
            }
        }
        return count;
    }

    private void FireViewedCountUpdatedEvent()
    {
        if (ViewedCountUpdatedEvent != null)
        {
            ViewedCountUpdatedEvent();
        }
    }
}
