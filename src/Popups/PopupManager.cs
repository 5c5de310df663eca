using IXBERO.Core;
using UnityEngine;

namespace PopupUlt
{
	/// <summary>
	/// Runs the popups: one machine of popup states, and a view for each, found by name (the view
	/// of ShopPopupState is the ShopPopupView).
	/// </summary>
	public sealed class PopupManager : SingletonMonobehaviour<PopupManager>
	{
		[SerializeField]
		private PopupView[] _views;

		private readonly StateMachine _fsm = new StateMachine();

		public StateMachine FSM
		{
			get { return _fsm; }
		}

		public PopupView GetView(PopupBaseState state)
		{
			string viewName = state.GetType().Name.Replace("State", "View");
			foreach (PopupView view in _views)
			{
				if (view.GetType().Name == viewName)
				{
					return view;
				}
			}
			return null;
		}

		public void ShowInfoPopup(string text)
		{
			InfoPopupState state = _fsm.SwitchState<InfoPopupState>();
			((InfoPopupView)state.View).SetText(text);
		}

		public void ShowReceiveRewardPopup(Currencies reward)
		{
			ReceiveRewardPopupState state = _fsm.SwitchState<ReceiveRewardPopupState>();
			((ReceiveRewardPopupView)state.View).SetReward(reward);
		}
	}
}
