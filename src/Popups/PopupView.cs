using UnityEngine;

/// <summary>
/// What a popup shows: open while its popup state is entered.
/// </summary>
public class PopupView : MonoBehaviour
{
	public virtual void Open()
	{
		gameObject.SetActive(true);
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
