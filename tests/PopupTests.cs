/*
 * Checks the popup state machine of the popup scene and the things the popups show. Switching
 * states hides the old view and shows the new one. The shop's sale icon follows the current sale,
 * the items popup lays out its slots, and badge counts follow items marked not viewed. The
 * constructor builds the scene and runs one frame before each test.
 */
using System;
using CIG.Economy;
using UnityEngine;
using Xunit;
using CIGEnums = CIG.Enums;
using Object = UnityEngine.Object;

public class PopupTests : SceneTest
{
    private readonly PopupScene _scene;

    public PopupTests()
    {
        _scene = new PopupScene();
        Host.Frame(0.1f);
    }

    /// <summary>
    /// Times are hours from now: (-1, 1) puts now inside the sale, and (-2, -1) is a sale that
    /// ended an hour ago.
    /// </summary>
    private void SetSale(double startHours, double endHours)
    {
        _scene.sales.CurrentSale = new Sale { Start = DateTime.UtcNow.AddHours(startHours), End = DateTime.UtcNow.AddHours(endHours) };
    }

    [Fact]
    public void SwitchingPopupsLeavesTheOldOneAndOpensTheNewView()
    {
        ShopPopupState shop = _scene.popups.FSM.SwitchState<ShopPopupState>();
        Assert.True(_scene.shopView.gameObject.activeSelf);
        _scene.popups.ShowInfoPopup(text: "Hello");
        Assert.False(_scene.shopView.gameObject.activeSelf);
        Assert.True(_scene.infoText.gameObject.activeInHierarchy);
        Assert.Equal("Hello", _scene.infoText.text);

        Currencies reward = new Currencies("Gold", 1500m);
        reward.SetValue("XP", 20m);
        _scene.popups.ShowReceiveRewardPopup(reward);
        Assert.False(_scene.infoText.gameObject.activeInHierarchy);
        // Amounts get thousands separators, with one line per currency in the order they were set.
        Assert.Equal("1,500 Gold\n20 XP", _scene.rewardText.text);
    }

    [Fact]
    public void TheShopShowsTheSaleIconWhileASaleIsOn()
    {
        SetSale(-1, 1);
        _scene.popups.FSM.SwitchState<ShopPopupState>();
        Assert.True(_scene.saleIcon.activeSelf);

        _scene.popups.ShowInfoPopup(text: "");
        SetSale(-2, -1);
        _scene.popups.FSM.SwitchState<ShopPopupState>();
        Assert.False(_scene.saleIcon.activeSelf);

        // Without a sale manager the icon stays as it is.
        _scene.popups.ShowInfoPopup(text: "");
        // The destroy takes effect only after the frame. The icon is then forced on to show that
        // opening the shop leaves it as it is.
        Object.Destroy(_scene.sales);
        Host.Frame(0.1f);
        _scene.saleIcon.SetActive(true);
        _scene.popups.FSM.SwitchState<ShopPopupState>();
        Assert.True(_scene.saleIcon.activeSelf);
    }

    [Fact]
    public void OpenShopShowsTheCategoryInTheItemsPopup()
    {
        ShopPopupState shop = _scene.popups.FSM.SwitchState<ShopPopupState>();
        shop.OpenShop(CIGEnums.ShopType.Community);
        // OpenShop moves the machine on to the items state, which hides the shop view.
        Assert.IsType<ShopItemsPopupState>(_scene.popups.FSM.CurrentState);
        Assert.False(_scene.shopView.gameObject.activeSelf);
        Assert.True(_scene.shopItemsTitle.gameObject.activeInHierarchy);
        Assert.Equal("Community", _scene.shopItemsTitle.text);
    }

    [Fact]
    public void ShopItemsMakesTwoSlots430Apart()
    {
        ShopItem[] items = _scene.shopItems.Items;
        Assert.Equal(2, items.Length);
        Assert.All(items, item => Assert.Same(_scene.shopItems.transform, item.transform.parent));
        // The absolute difference makes the check hold whichever slot is higher.
        Assert.Equal(430f, Math.Abs(items[1].transform.localPosition.y - items[0].transform.localPosition.y), 3);
    }

    [Fact]
    public void BadgesCountTheNonViewedItemsAndFollowTheirChanges()
    {
        int changes = 0;
        // Each of the five AddNonViewed calls raises one change. The landmark counts under
        // ShopSpecial, and HUD counts all five.
        _scene.badges.CountChangedEvent += () => changes++;
        _scene.shopBuildings.AddNonViewed("Cottage", CIGEnums.ShopType.Residential);
        _scene.shopBuildings.AddNonViewed("Villa", CIGEnums.ShopType.Residential);
        _scene.shopBuildings.AddNonViewed("Bakery", CIGEnums.ShopType.Commercial);
        _scene.shopBuildings.AddNonViewed("School", CIGEnums.ShopType.Community);
        _scene.landmarks.AddNonViewed("Tower");
        Assert.Equal(5, changes);
        Assert.Equal(2, _scene.badges.GetCount(CIGEnums.BadgeCategory.ShopResidential));
        Assert.Equal(1, _scene.badges.GetCount(CIGEnums.BadgeCategory.ShopCommercial));
        Assert.Equal(1, _scene.badges.GetCount(CIGEnums.BadgeCategory.ShopCommunity));
        Assert.Equal(1, _scene.badges.GetCount(CIGEnums.BadgeCategory.ShopSpecial));
        Assert.Equal(0, _scene.badges.GetCount(CIGEnums.BadgeCategory.ShopDecorations));
        Assert.Equal(5, _scene.badges.GetCount(CIGEnums.BadgeCategory.HUD));

        // Marking one item viewed lowers both its category and HUD, and raises one more change.
        _scene.shopBuildings.SetViewed("Villa");
        Assert.Equal(4, _scene.badges.GetCount(CIGEnums.BadgeCategory.HUD));
        Assert.Equal(6, changes);

        // Once the badges component is destroyed, its handler no longer runs, so the count stays
        // at 6.
        Object.Destroy(_scene.badges);
        Host.Frame(0.1f);
        _scene.landmarks.SetViewed("Tower");
        Assert.Equal(6, changes);
    }
}
