using UnityEngine;

/// <summary>
/// Message component of the error message popup; init makes it the one reached through instance.
/// </summary>
public class PopupMessage : MonoBehaviour
{
	public static PopupMessage instance = null;

	public virtual void init()
	{
		instance = this;
	}

	public virtual void begin_show(string message, float message_duration)
	{
		GameUIManager.Instance.show_error_message(message);
	}

	public void show_no_internet_message()
	{
		GameUIManager.Instance.show_no_internet_dialog();
	}
}
