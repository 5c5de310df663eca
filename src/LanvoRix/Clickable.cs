/*
 * Keeps one Clickable component per GameObject and passes clicks on to its subscribers, while a
 * static switch can silence every instance at once.
 */
using UnityEngine;
using IXBERO.Core;
using IXBERO.Scheduling;
using System;

namespace LanvoRix {

	public class Clickable : MonoBehaviour {

		public delegate void ClickAction(GameObject target);

		/// <summary>
		/// Static, so SetClickable(false) blocks OnClickEvent on every Clickable.
		/// </summary>
		static bool _clickable = true;

		public static void SetClickable(bool clickable) {
			_clickable = clickable;
		}

		public static Clickable Instance(GameObject target) {

			if (target == null) {

				String name = String.Empty;
				try {
					name = target.name;
				} catch (Exception) { }
			
				Debug.LogError(string.Format("Clickable.Instance called on null GameObject ({0}).", name));

				// A null target is replaced by a new GameObject that is destroyed next frame, so
				// callers still get a component.
				target = new GameObject();
				Scheduler.Instance.ExecuteNextFrame (target, delegate {
					Destroy(target);} );

			}

			// Reuses an existing component so repeated calls share one OnClickEvent.
			Clickable clickable = target.GetComponent<Clickable>();

			if (clickable == null) {
				clickable = target.AddComponent<Clickable>();
			}

			return clickable;
		
		}

		public static Clickable Instance(Component target) {

			return Instance(target == null ? null : target.gameObject);
		
		}

		public event ClickAction OnClickEvent;

		public void OnClick(GameObject target) {
			if (_clickable && OnClickEvent != null) {
				OnClickEvent (target);
			}
		}

	}

}
