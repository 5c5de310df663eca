using UnityEngine;

/// <summary>
/// What a popup shows: open while its popup state is entered.
/// </summary>
public class PopupView : MonoBehaviour
{
	public bool IsOpen
	{
		get { return gameObject.activeSelf; }
	}

	public virtual void Open()
	{
		gameObject.SetActive(true);
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
