/*
 * Implements a drop target for letter tiles: when a tile is released over it while it is the
 * current dragged tile and not solved, the socket claims the drop and raises its own event with
 * the tile and itself. It also shows a hover effect that dragging tiles switch on and off, and a
 * solve effect that turns itself off after a fixed time. ButtonInSocket is a plain slot that
 * callers use to track the tile placed here.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Collections;

/// <summary>
/// UI element representing the letter socket the letter buttons are dropped into.
/// Tracks the letter button that is currently in the socket and can hover/fill/solve sockets.
/// </summary>
[RequireComponent(typeof(Collider))]
public class UILetterSocket : MonoBehaviour
{
   /// <summary>
   /// Seconds the solved effect stays active.
   /// </summary>
   private const float SOCKET_EFFECT_TIME = 3f;
   
   [SerializeField] private UISprite m_socket_fill;
   [SerializeField] private UISprite m_socket_bg;
   [SerializeField] private GameObject m_socket_solved_effect;
   [SerializeField] private GameObject m_socket_hover_effect;
   
   /// <summary>
   /// Invoked as (dropped tile, this socket) once the socket has claimed a drop.
   /// </summary>
   public Action<UILetterButton, UILetterSocket> m_letter_button_dropped_on_socket_event = null;
   
   private Transform  m_cached_transform;
   
   private void Awake()
   {
      m_cached_transform = transform;
   }

   
   [Conditional("UNITY_EDITOR")]
   private void verify_serialize_fields()
   {
      // Runs only in editor builds; logs a missing background sprite.
      if(m_socket_bg == null)
         UnityEngine.Debug.LogError("UILetterSocket::m_socket_bg is null!", this);
   }
   
   public void init()
   {
      // Activates the socket object before refreshing its sprites.
      gameObject.SetActive(true);
      
      // Hack to fix non-refreshing backgrounds
      m_socket_bg.enabled = false;
      m_socket_bg.enabled = true;
      
      m_socket_fill.enabled = false;
      m_socket_fill.enabled = true;
   }
   
   public UILetterButton ButtonInSocket { get; set; }
   /// <summary>
   /// World position of the socket, for placing a tile over it.
   /// </summary>
   public Vector3 PositionOnTopOfSocket { get { return m_cached_transform.position; } }
   
   private void OnDrop(GameObject object_being_dropped)
   {
      UILetterButton drag_target_letter_button = object_being_dropped.GetComponent<UILetterButton>();
      
      if(drag_target_letter_button != null && 
         !drag_target_letter_button.is_letter_on_button_permanently_solved() && 
         drag_target_letter_button == UILetterButton.WhichLetterButtonIsBeingDragged)
      {
         // Claiming the drop and clearing the dragged tile here stops the tile's queued drop()
         // from also reporting a drop that landed nowhere.
         drag_target_letter_button.drop_handled_by_something_else();
         UILetterButton.WhichLetterButtonIsBeingDragged = null;
         
         if(m_letter_button_dropped_on_socket_event != null)
            m_letter_button_dropped_on_socket_event(drag_target_letter_button, this);
      }
   }
   
   public void toggle_socket_hover_effect(bool active)
   {
      // Called by UILetterButton while a dragged tile's ray enters or leaves this socket.
      m_socket_hover_effect.SetActive(active);
   }
   
   public void play_socket_solve_effect()
   {
      StartCoroutine(socket_solve_effect_coroutine());
   }

   /// <summary>
   /// With no solved effect assigned it ends at once; otherwise it shows the effect for
   /// SOCKET_EFFECT_TIME seconds. Calling it again while running starts a second coroutine, and the
   /// first one may turn the effect off early.
   /// </summary>
   private IEnumerator socket_solve_effect_coroutine()
   {
      if(m_socket_solved_effect == null)
      {
         yield break;
      }
      
      m_socket_solved_effect.SetActive(true);
      yield return new WaitForSeconds(SOCKET_EFFECT_TIME);
      m_socket_solved_effect.SetActive(false);
   }
}
