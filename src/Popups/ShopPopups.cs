using UnityEngine;

public class ShopPopupView : PopupView
{
	[SerializeField]
	private GameObject _saleIcon;

	public void SetSaleIcon(bool visible)
	{
		_saleIcon.SetActive(visible);
	}
}

/// <summary>
/// The shop's list of one category of buildings.
/// </summary>
public class ShopItemsPopupState : PopupBaseState
{
	public void EnterShopType(CIG.Enums.ShopType shopType)
	{
		((ShopItemsPopupView)View).ShowShopType(shopType);
	}
}

public class ShopItemsPopupView : PopupView
{
	[SerializeField]
	private UILabel _title;

	public void ShowShopType(CIG.Enums.ShopType shopType)
	{
		_title.text = shopType.ToString();
	}
}

/// <summary>
/// A slot of the shop that shows one building.
/// </summary>
public class ShopItem : MonoBehaviour
{
}
