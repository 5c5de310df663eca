/*
 * Popup state for the shop: on entry it sets the sale icon from the current sale when a sale
 * manager exists, and OpenShop hands control to the shop-items state for a given type.
 */
using System;
using UnityEngine;

using CIGEnums = CIG.Enums;
using CIG.Economy;
using IXBERO.Core;

using Object = UnityEngine.Object;

public class ShopPopupState : PopupBaseState {
    public ShopPopupState() {}

    public override void Enter(State oldState) {
        base.Enter(oldState);
        if (SingletonMonobehaviour<CIGSaleManager>.IsAvailable) {
            ((ShopPopupView)View).SetSaleIcon(SingletonMonobehaviour<CIGSaleManager>.Instance.CurrentSale.HasSale);
        }
    }
    public override void Enter(State oldState, bool openView) {
        base.Enter(oldState, openView);
    }

    public void OpenShop(CIGEnums.ShopType forType)
    {
        // The state returned by the switch is then told which shop type to show.
        var fsmState = _fsm.SwitchState<ShopItemsPopupState>();
        fsmState.EnterShopType(forType);
    }
}
