/*
 * Base class for popups. Show and dismiss run fixed sequences of overridable hooks, a visibility
 * change and a public event. A dismissed flag tracks the logical state separately from whether the
 * object is active. If the object is disabled from outside while shown, OnDisable runs the
 * dismissal unless ignore_turn_off is set.
 */
using System;
using UnityEngine;

public class PopupBase : MonoBehaviour
{
	public enum PopupType
	{
		None = -1,
		Success,
		TryAgain,
		Tutorial,
		PowerPanel,
		ErrorMessage,
		LockedGroup,
		TwitterConfirmation,
		OutOfPuzzles,
		ThemeMessage,
		CoinSale,
		PlatinumStartOrFinish,
		PlatinumModeLocked,
		PlatinumModeExit,
		PlatinumSuccess,
		DownloadGroup,
		SpecialIAP,
		InternalCrossPromo,
		PurchaseSpecialPuzzlePack,
        HintPanel,
        LockedGroupVideo,
        LockedGroupVideoNoTimers,
        DailyCoinRegen,
		PlatinumHintPanel,
		RateUs,
		CoinRewardMessage,
		TapjoySale
	}
	
	[SerializeField] private PopupType m_popup_type = PopupType.None;
    [SerializeField] protected bool m_dismiss_on_hardware_button = true;


	public event System.Action<PopupBase> m_popup_show_event;
	public event System.Action<PopupBase> m_popup_dismiss_event;
	// a visual show doesn't mean a "gameplay" show
	// ex: pop_up is open, but showing some sort of error message that I don't want to interfere with the popup
	// conclusion: logic will still be called, but visually the object will not have changed.
	private bool m_ignore_turn_off = false;
	/// <summary>
	/// Starts true so that disabling a popup that was never shown does not trigger a dismissal.
	/// </summary>
	private bool m_dismissed = true;
	
	public bool CanDismissOnHardwareButton { get { return m_dismiss_on_hardware_button; } }

	public virtual void init()
	{}

	public void show()
	{
		on_show_start();

		gameObject.SetActive(true);
		m_dismissed = false;
		
		if(m_popup_show_event != null)
		{
			m_popup_show_event(this);
		}
		
		on_show_end();
	}
		
	public void dismiss()
	{
		on_dismiss_start();
		
		// The flag is set before SetActive(false) so that the OnDisable it triggers does not
		// dismiss a second time; listeners get the event while the object is still active.
		m_dismissed = true;
		if(m_popup_dismiss_event != null)
		{
			m_popup_dismiss_event(this);
		}
		gameObject.SetActive(false);
		
		on_dismiss_end();
	}

	public void dismiss_and_destroy()
	{
		on_dismiss_start();
        
		m_dismissed = true;
		// Here listeners get the event after deactivation. Unity defers Destroy to the end of the
		// frame, so on_dismiss_end still runs on a live component.
		gameObject.SetActive(false);
		
		if(m_popup_dismiss_event != null)
		{
			m_popup_dismiss_event(this);
		}

		Destroy(gameObject);

		on_dismiss_end();
	}

	void OnDisable()
	{
		if(!m_dismissed && !ignore_turn_off)
		{
			dismiss();
		}
	}

    protected virtual void on_show_start() {}
    protected virtual void on_show_end() {}
	protected virtual void on_dismiss_start() {}
	protected virtual void on_dismiss_end() {}

	public bool ignore_turn_off { get { return m_ignore_turn_off; } set { m_ignore_turn_off = value; } }
	public PopupType popup_type { get { return m_popup_type; } }

    public bool IsDismissed { get { return m_dismissed; } }
}
