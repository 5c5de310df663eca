/*
 * Combines the viewed-count notifications of the landmarks manager and the shop building manager
 * into one parameterless CountChangedEvent, and answers badge counts per category. Start
 * subscribes to both sources, and OnDestroy unsubscribes before the base teardown. GetCount reads
 * the non-viewed counts live from those managers on each call, so listeners re-query it after the
 * event fires.
 */
using IXBERO.Core;
using CIGEnums = CIG.Enums;

public sealed class ShopBadgeManager : SingletonMonobehaviour<ShopBadgeManager>
{
    // event

    public delegate void CountChangedEventHandler();

    public event CountChangedEventHandler CountChangedEvent;


    // private methods

    private void FireCountChangedEvent()
    {
        // With no subscribers the delegate is null, and invoking it would throw.
        if (CountChangedEvent != null)
        {
            CountChangedEvent();
        }
    }

    // IXBERO VB Monobehaviour

    private void Start()
    {
        // Both sources feed one handler, so listeners cannot tell which count changed.
        CIGLandmarksManager.Instance.ViewedCountChangedEvent += OnCountChangedEvent;
        CIGShopBuildingManager.Instance.ViewedCountUpdatedEvent += OnCountChangedEvent;
    }

    // IXBERO VB SingletonMonobehaviour

    protected override void OnDestroy()
    {
        // Each manager is unsubscribed only while it reports being available, so Instance is not
        // touched for one already gone.
        if (CIGLandmarksManager.IsAvailable) { CIGLandmarksManager.Instance.ViewedCountChangedEvent -= OnCountChangedEvent; }
        if (CIGShopBuildingManager.IsAvailable) { CIGShopBuildingManager.Instance.ViewedCountUpdatedEvent -= OnCountChangedEvent; }
		base.OnDestroy();
    }

    // public methods

    public int GetCount(CIGEnums.BadgeCategory category)
    {
        var retValue = 0;

        switch (category)
        {
            case CIGEnums.BadgeCategory.HUD:
                {
                    // HUD recurses into the shop categories; for example, residential 2,
                    // commercial 1, community 0, special 3 gives 6.
                    retValue += GetCount(CIGEnums.BadgeCategory.ShopResidential);
                    retValue += GetCount(CIGEnums.BadgeCategory.ShopCommercial);
                    retValue += GetCount(CIGEnums.BadgeCategory.ShopCommunity);
                    retValue += GetCount(CIGEnums.BadgeCategory.ShopDecorations);
                    retValue += GetCount(CIGEnums.BadgeCategory.ShopSpecial);
                }
                break;
            case CIGEnums.BadgeCategory.ShopResidential:
                retValue += CIGShopBuildingManager.Instance.NonViewedResidentialCount;
                break;
            case CIGEnums.BadgeCategory.ShopCommercial:
                retValue += CIGShopBuildingManager.Instance.NonViewedCommercialCount;
                break;
            case CIGEnums.BadgeCategory.ShopCommunity:
                retValue += CIGShopBuildingManager.Instance.NonViewedCommunityCount;
                break;
            case CIGEnums.BadgeCategory.ShopSpecial:
                retValue += CIGLandmarksManager.Instance.NonViewedLandmarkIAPsCount;
                break;
        }

        // Any category without a case, including ShopDecorations, returns 0.
        return retValue;
    }

    // event handlers

    void OnCountChangedEvent() { FireCountChangedEvent(); }
}
