/*
 * Creates popups lazily by type and keeps one instance per type in m_popups. It tracks the showing
 * popups in m_popup_stack by subscribing to each popup's show and dismiss events. Callers go
 * through get_popup, which returns the cached instance or builds one from a prefab, wires its
 * events, calls init and parents it under this object. dismiss_top_popup and the hardware back
 * handler act on the last entry of the stack. Static events relay every show and dismiss to
 * outside listeners. The error popup is created at Awake or five seconds later, then hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopupUIManager : MonoBehaviour
{
	/// <summary>
	/// Raised from on_popup_show_event for popups created by get_popup, before the stack is
	/// updated.
	/// </summary>
	public static event Action<PopupBase> s_popup_show_event;
	public static event Action<PopupBase> s_popup_dismiss_event;

	private static PopupUIManager s_instance = null;
	public static PopupUIManager Instance
	{
		get
		{
			// Before Awake has run, this falls back to a scene object named exactly
			// PopupUIManager; without one, GetComponent is called on null and throws.
			if(s_instance == null)
			{
				s_instance = GameObject.Find("PopupUIManager").GetComponent<PopupUIManager>();
			}

			return s_instance;
		}
	}

	/// <summary>
	/// One entry per created popup, in creation order; get_popup searches it before instantiating,
	/// so a type is instantiated again only when no live cached instance exists.
	/// </summary>
	private List<PopupBase> m_popups = new List<PopupBase>();
	/// <summary>
	/// Popups currently shown, ordered by first show; the last element is treated as the top.
	/// Entries are added on show and removed on dismiss, never duplicated.
	/// </summary>
	private List<PopupBase> m_popup_stack = new List<PopupBase>();

	//=============================
	private void Awake()
	{
		// Assigned before anything else, so get_popup and Instance reads from here on use this
		// object.
		s_instance = this;
		
		// The error popup is built at once only when prefab references exist and there is no
		// connection; in every other case the coroutine builds it after five seconds.
		if(UIPrefabReferences.Instance != null && !GameUIManager.Instance.is_internet_available())
		{
			instantiate_error_message_popup();
		}
		else
		{
			StartCoroutine(instantiate_error_message_popup_later());
		}
	}

	/// <summary>
	/// Returns true when a popup is active
	/// </summary>
	/// <param name="popup_type"></param>
	/// <returns></returns>
	public bool is_popup_active(PopupBase.PopupType popup_type)
	{
		// Only the first live popup of the given type is checked; m_popups holds at most one live
		// popup per type because get_popup reuses an existing instance.
		for(int i = 0; i < m_popups.Count; i++)
		{
			if(m_popups[i] != null && m_popups[i].popup_type == popup_type)
			{
				return m_popups[i].gameObject.activeInHierarchy;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns true when any popup is active
	/// </summary>
	/// <returns></returns>
	public bool is_any_active()
	{
		foreach(var popup in m_popups)
		{
			// Scans every created popup by its active state rather than the stack, so an active
			// popup counts even if it never raised its show event.
			if(popup != null && popup.gameObject.activeInHierarchy)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Instantiates and shows the popup
	/// </summary>
	/// <param name="popup_type"></param>
	public void show_popup(PopupBase.PopupType popup_type)
	{
		// May instantiate the popup on first use; nothing is shown for None or for a type with no
		// case in get_popup.
		PopupBase popup = get_popup(popup_type);

		if(popup != null)
		{
			popup.show();
		}
	}

	public bool show_tutorial_popup(TutorialManager.TutorialTipCategories tip_category)
	{
		// True when a tip was shown or a set just finished; false when the manager is null or the
		// category is None, already completed or has no set.
		if(TutorialManager.Instance != null && TutorialManager.Instance.play_next_tutorial_tip_in_set(tip_category))
		{
			return true;
		}

		return false;
	}
	
	public PopupBase get_popup(PopupBase.PopupType popup_type)
	{
		PopupBase popup = null;
		// None never matches a cached popup and has no switch case, so it ends in the error log
		// and a null result.
		if(popup_type != PopupBase.PopupType.None)
		{
			for(int i = 0; i < m_popups.Count; i++)
			{
				if(m_popups[i] != null && m_popups[i].popup_type == popup_type)
				{
					popup = m_popups[i];
					break;
				}
			}
		}
		else
		{
			Debug.LogWarning("popup_type is None!");
		}

		// Types without a case below leave popup null and are logged as errors rather than thrown.
		if(popup == null)
		{
			switch(popup_type)
			{
				// Each case pairs a popup type with its component class and prefab reference; a
				// new popup type needs its own case here.
				case PopupBase.PopupType.ErrorMessage:
					popup = UnityHelper.instantiate_singleton<PopupError>(UIPrefabReferences.ErrorMessage, string.Empty);
					break;

				case PopupBase.PopupType.LockedGroup:
					popup = UnityHelper.instantiate_singleton<PopupLockedGroup>(UIPrefabReferences.LockedGroup, string.Empty);
					break;

				// The three LockedGroup types share one component class and differ only in prefab.
				case PopupBase.PopupType.LockedGroupVideo:
					popup = UnityHelper.instantiate_singleton<PopupLockedGroup>(UIPrefabReferences.LockedGroupVideo, string.Empty);
					break;

				case PopupBase.PopupType.LockedGroupVideoNoTimers:
					popup = UnityHelper.instantiate_singleton<PopupLockedGroup>(UIPrefabReferences.LockedGroupVideoNoTimers, string.Empty);
					break;

				case PopupBase.PopupType.OutOfPuzzles:
					popup = UnityHelper.instantiate_singleton<PopupOutOfPuzzles>(UIPrefabReferences.OutOfPuzzles, string.Empty);
					break;

				case PopupBase.PopupType.PlatinumModeExit:
					popup = UnityHelper.instantiate_singleton<PopupPlatinumExit>(UIPrefabReferences.PlatinumExit, string.Empty);
					break;

				case PopupBase.PopupType.PlatinumModeLocked:
					popup = UnityHelper.instantiate_singleton<PopupPlatinumModeLocked>(UIPrefabReferences.PlatinumLocked, string.Empty);
					break;

				case PopupBase.PopupType.PlatinumStartOrFinish:
					popup = UnityHelper.instantiate_singleton<PopupPlatinumComplete>(UIPrefabReferences.PlatinumStartAndCongrats, string.Empty);
					break;

				case PopupBase.PopupType.PlatinumSuccess:
					popup = UnityHelper.instantiate_singleton<PopupPlatinumSuccess>(UIPrefabReferences.PlatinumSuccess, string.Empty);
					break;

				case PopupBase.PopupType.PowerPanel:
					popup = UnityHelper.instantiate_singleton<PopupPowerPanel>(UIPrefabReferences.PowerPanel, string.Empty);
					break;

				case PopupBase.PopupType.CoinSale:
					popup = UnityHelper.instantiate_singleton<PopupCoinSale>(UIPrefabReferences.CoinSalePopup, string.Empty);
					break;
				case PopupBase.PopupType.SpecialIAP:
					popup = UnityHelper.instantiate_singleton<PopupSpecialIAP>(UIPrefabReferences.SpecialIAP, string.Empty);
					break;
				case PopupBase.PopupType.TapjoySale:
					popup = UnityHelper.instantiate_singleton<PopupTapjoySale>(UIPrefabReferences.TapjoySalePopup, string.Empty);
					break;

				case PopupBase.PopupType.Success:
					popup = UnityHelper.instantiate_singleton<PopupSuccess>(UIPrefabReferences.SuccessPopup, string.Empty);
					break;

				case PopupBase.PopupType.TryAgain:
					popup = UnityHelper.instantiate_singleton<PopupTween>(UIPrefabReferences.TryAgain, string.Empty);
					break;
					
				case PopupBase.PopupType.TwitterConfirmation:
					popup = UnityHelper.instantiate_singleton<PopupSocialNetworking>(UIPrefabReferences.TwitterConfirmation, string.Empty);
					break;

				case PopupBase.PopupType.DownloadGroup:
					popup = UnityHelper.instantiate_singleton<PopupDownloadGroup>(UIPrefabReferences.DownloadConfirmation, string.Empty);
					break;
					
				case PopupBase.PopupType.InternalCrossPromo:
					popup = UnityHelper.instantiate_singleton<InternalCrossPromoPopUp>(UIPrefabReferences.InternalCrossPromo, string.Empty);
					break;

				case PopupBase.PopupType.PurchaseSpecialPuzzlePack:
					popup = UnityHelper.instantiate_singleton<PopupPurchaseSpecialPuzzlePack>(UIPrefabReferences.PurchaseSpecialPuzzlePack, string.Empty);
					break;
				case PopupBase.PopupType.HintPanel:
					popup = UnityHelper.instantiate_singleton<PopupHintPanel>(UIPrefabReferences.HintPanel, string.Empty);
					break;

				case PopupBase.PopupType.PlatinumHintPanel:
					popup = UnityHelper.instantiate_singleton<PopupHintPanelPlatinum>(UIPrefabReferences.PlatinumHintPanel, string.Empty);
					break;

				case PopupBase.PopupType.RateUs:
					popup = UnityHelper.instantiate_singleton<PopupRateUs>(UIPrefabReferences.RateUsPopup, string.Empty);
					break;
					
				case PopupBase.PopupType.DailyCoinRegen:
					popup = UnityHelper.instantiate_singleton<PopupDailyCoinRegen>(UIPrefabReferences.DailyCoinRegenPopup, string.Empty);
					break;
				case PopupBase.PopupType.CoinRewardMessage:
					popup = UnityHelper.instantiate_singleton<PopupCoinReward>(UIPrefabReferences.CoinRewardPopup, string.Empty);
					break;
				case PopupBase.PopupType.ThemeMessage:
					popup = UnityHelper.instantiate_singleton<PopupTheme>(UIPrefabReferences.ThemeMessage, string.Empty);
					break;
			}
			
			if(popup != null)
			{
				// These subscriptions are what put a popup on m_popup_stack when shown and take it
				// off when dismissed; a popup created elsewhere is never stacked.
				popup.m_popup_show_event += on_popup_show_event;
				popup.m_popup_dismiss_event += on_popup_dismiss_event;
				popup.init();

				// Cached so the next get_popup for this type returns this instance instead of
				// instantiating again.
				m_popups.Add(popup);
				UnityHelper.add_child_to_parent(popup.gameObject, gameObject, true);
			}
			else
			{
				Debug.LogError("couldn't instantiate popup: " + popup_type);
			}
		}

		return popup;
	}


	public bool dismiss_top_popup_from_hardware_back()
	{
		// Only the top popup is considered; if it refuses hardware dismissal, nothing below it is
		// tried and false is returned.
		if(m_popup_stack.Count > 0)
		{
			var popup = m_popup_stack[m_popup_stack.Count-1];
			if(popup.CanDismissOnHardwareButton)
			{
				// The stack entry is not removed here; removal happens only in
				// on_popup_dismiss_event.
				popup.dismiss();
				return true;
			}
		}		
		return false;
	}

	public bool dismiss_top_popup()
	{
		if(m_popup_stack.Count > 0)
		{
			var popup = m_popup_stack[m_popup_stack.Count-1];
			// Unlike the hardware path, this ignores CanDismissOnHardwareButton.
			popup.dismiss();
			return true;
		}		
		return false;
	}

	/// <summary>
	/// Interface func that manages stored popups
	/// </summary>
	/// <param name="popup"></param>
	public void on_popup_show_event(PopupBase popup)
	{
		// notify listeners
		if(s_popup_show_event != null)
		{
			// Listeners run before the stack changes, so during this call the popup is not yet on
			// the stack.
			s_popup_show_event(popup);
		}
		
		if(popup != null)
		{
			// A popup shown again while already stacked keeps its original position rather than
			// moving to the top.
			if(!m_popup_stack.Contains(popup))
			{
				m_popup_stack.Add(popup);
			}
		}
	}


	/// <summary>
	/// Interface func that manages stored popups
	/// </summary>
	/// <param name="popup"></param>
	public void on_popup_dismiss_event(PopupBase popup)
	{
		// notify listeners
		if(s_popup_dismiss_event != null)
		{
			// Listeners run while the dismissed popup is still in the stack.
			s_popup_dismiss_event(popup);
		}
		
		if(popup != null)
		{
			if(m_popup_stack.Contains(popup))
			{
				m_popup_stack.Remove(popup);
			}
		}
	}

	private void instantiate_error_message_popup()
	{
		PopupBase popup = get_popup(PopupBase.PopupType.ErrorMessage);
		// PopupMessage is optional; init is called on it only when the error popup carries one.
		PopupMessage message = popup.gameObject.GetComponent<PopupMessage>();
		
		if(message != null)
		{
			message.init();
		}
		
		// Hidden right after creation, so it is not reported by is_any_active or is_popup_active
		// until shown.
		popup.gameObject.SetActive(false);
	}

	private IEnumerator instantiate_error_message_popup_later()
	{
		yield return new WaitForSeconds(5.0f);
		instantiate_error_message_popup();
	}
}
