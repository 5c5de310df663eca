using UnityEngine;

/// <summary>
/// The social popup: the player's friend code, and a box and button to redeem a code.
/// </summary>
public class SocialPopupView : PopupView
{
	[SerializeField]
	private UILabel _friendCode;
	[SerializeField]
	private UIInput _redeemInputbox;
	[SerializeField]
	private UIButton _redeemButton;

	public UIInput RedeemInputbox
	{
		get { return _redeemInputbox; }
	}

	public UIButton RedeemButton
	{
		get { return _redeemButton; }
	}

	/// <summary>
	/// Opens with the box and button on, whatever the last redeem left them.
	/// </summary>
	public override void Open()
	{
		base.Open();
		_redeemInputbox.enabled = true;
		_redeemButton.enabled = true;
	}

	public void SetFriendCode(string friendCode)
	{
		_friendCode.text = friendCode;
	}
}
