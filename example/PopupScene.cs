// The popups and the shop: the popup manager with a view for each popup (the social popup among
// them), the shop's managers, and the shop's two item slots on a grid.
using CIG.Economy;
using PopupUlt;
using UnityEngine;

/// <summary>
/// Builds the popup manager and its views under one root that stays inactive while they are
/// assembled. Each view gets its own child GameObject, which is inactive from the start, and Label
/// adds a label under a view and stores it in the named field. After the manager receives its view
/// list, the root is activated. The shop's managers are plain singletons, and the shop items object
/// is likewise kept inactive until its slot prefab and grid are set.
/// </summary>
public class PopupScene
{
    public readonly PopupManager popups;
    public readonly ShopPopupView shopView;
    public readonly GameObject saleIcon;
    public readonly UILabel shopItemsTitle;
    public readonly UILabel infoText;
    public readonly UILabel rewardText;
    public readonly SocialPopupView socialView;
    public readonly UILabel friendCode;
    public readonly CIGSaleManager sales;
    public readonly CIGShopBuildingManager shopBuildings;
    public readonly CIGLandmarksManager landmarks;
    public readonly ShopBadgeManager badges;
    public readonly ShopItems shopItems;

    public PopupScene()
    {
        GameObject root = new GameObject("Popups");
        // Kept inactive so that the manager and views are not woken before their fields are set;
        // activating the root at the end wakes them.
        root.SetActive(false);
        popups = root.AddComponent<PopupManager>();
        shopView = View<ShopPopupView>(root, "Shop Popup");
        saleIcon = new GameObject("Sale Icon");
        saleIcon.transform.parent = shopView.transform;
        Host.Set(shopView, "_saleIcon", saleIcon);
        shopItemsTitle = Label(View<ShopItemsPopupView>(root, "Shop Items Popup"), "_title");
        infoText = Label(View<InfoPopupView>(root, "Info Popup"), "_text");
        rewardText = Label(View<ReceiveRewardPopupView>(root, "Receive Reward Popup"), "_rewards");
        socialView = View<SocialPopupView>(root, "Social Popup");
        friendCode = Label(socialView, "_friendCode");
        Host.Set(socialView, "_redeemInputbox", new GameObject("Code").AddComponent<UIInput>());
        Host.Set(socialView, "_redeemButton", new GameObject("Redeem").AddComponent<UIButton>());
        // Passing true includes inactive objects. Every view object is inactive, so without it the
        // array would be empty.
        Host.Set(popups, "_views", root.GetComponentsInChildren<PopupView>(true));
        root.SetActive(true);

        sales = new GameObject("Sales").AddComponent<CIGSaleManager>();
        shopBuildings = new GameObject("Shop Buildings").AddComponent<CIGShopBuildingManager>();
        landmarks = new GameObject("Landmarks").AddComponent<CIGLandmarksManager>();
        badges = new GameObject("Badges").AddComponent<ShopBadgeManager>();

        GameObject slot = Host.Prefab("Shop Slot");
        slot.AddComponent<ShopItem>();
        GameObject items = new GameObject("Shop Items");
        // The same pattern as the popup root: ShopItems wakes only after its prefab and grid are
        // set.
        items.SetActive(false);
        UIGrid grid = items.AddComponent<UIGrid>();
        grid.cellHeight = 430f;
        shopItems = items.AddComponent<ShopItems>();
        Host.Set(shopItems, "shopPrefab", slot);
        Host.Set(shopItems, "grid", grid);
        items.SetActive(true);
    }

    private static T View<T>(GameObject root, string name) where T : PopupView
    {
        GameObject view = new GameObject(name);
        view.transform.parent = root.transform;
        // Each view starts inactive and stays so when the root is activated, because activating a
        // parent does not activate a child that was itself set inactive.
        view.SetActive(false);
        return view.AddComponent<T>();
    }

    /// <summary>
    /// The label is created, parented under the view, stored in the view's field and also returned
    /// so the scene can keep a handle to it.
    /// </summary>
    private static UILabel Label(PopupView view, string field)
    {
        UILabel label = new GameObject("Label").AddComponent<UILabel>();
        label.transform.parent = view.transform;
        Host.Set(view, field, label);
        return label;
    }
}
