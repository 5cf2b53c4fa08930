/*
 * Implements a draggable letter tile for the word puzzle, shown either in the jumbled letter grid
 * or inside a solution slot. Each State enables exactly one of five labels, and Incorrect also
 * runs a timed red flash and a particle effect before returning to the state held before. Dragging
 * runs OnDragStart → OnDrag → release through OnPress → wait_to_drop → drop, with the static
 * s_which_button_is_being_dragged allowing one tile in motion at a time. A drop onto another tile
 * or onto a UILetterSocket is claimed through drop_handled_by_something_else, and any unclaimed
 * drop raises the dropped-somewhere event. A tile whose three events are all null counts as
 * permanently solved and ignores input.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Diagnostics;

public class UILetterButton : UIButtonBase
{
   // The different states the letter button can be in
   public enum State
   {
      Hidden,
      Incorrect,  // Shows red cross
      Jumbled,    // Shows as a single jumbled letter with no solution
      Solution,   // Mutable state that shows in a solution widget
      Solved,     // Immutable state that shows in a solution widget
      Special,    // Specials state
   }
   
   
   //Our public UI elements
   [SerializeField] private UILabel  m_incorrect_label;
   [SerializeField] private UILabel  m_jumbled_label;
   [SerializeField] private UILabel  m_solution_label;
   [SerializeField] private UILabel  m_solved_label;
   [SerializeField] private UILabel  m_special_label;
   
   /// <summary>
   /// Sprites and collider size used while the tile sits in the jumbled grid;
   /// show_as_jumbled_letter enables these and disables the solution set.
   /// </summary>
   [SerializeField] private ButtonElements m_jumbled_letter_ui_elements;
   [SerializeField] private ButtonElements m_solution_letter_ui_elements;
   
   [SerializeField] private ParticleSystem m_solution_letter_incorrect_fx;

   /// <summary>
   /// Scale factor applied when a press starts; release restores m_original_scale rather than
   /// dividing it back out.
   /// </summary>
   [SerializeField] private float m_dragging_letter_scale_multiplier = 1.4f;


   // Events
   public Action<UILetterButton>                   m_letter_button_clicked_event              = null;
   /// <summary>
   /// Invoked as (dragged tile, tile it landed on) by the receiving tile's OnDrop.
   /// </summary>
   public Action<UILetterButton, UILetterButton>   m_letter_button_dropped_on_letter_button_event = null;
   public Action<UILetterButton>                   m_letter_button_dropped_somewhere_event    = null;
   

   //Local members
   private Transform          m_cached_transform;
   private BoxCollider        m_cached_collider;
   private Vector3            m_original_scale;
   private UIWidget[]         m_widgets;
   /// <summary>
   /// Depths captured in init, written back after a drag ends or the tile snaps back.
   /// </summary>
   private int[]              m_default_depths;
   /// <summary>
   /// Each default depth raised by the widget count plus one, so the whole tile draws above its
   /// resting layer during a drag.
   /// </summary>
   private int[]              m_dragging_depths;

   private bool               m_is_dragging                      = false;
   /// <summary>
   /// Set when a tile or socket has claimed the drop, or a click was handled, so drop() skips the
   /// dropped-somewhere event; cleared when a new drag begins.
   /// </summary>
   private bool               m_did_something_else_handle_drop_already = false;
   /// <summary>
   /// Last point on s_plane under the touch; the next OnDrag moves the tile by the difference from
   /// this point.
   /// </summary>
   private Vector2            m_last_hit_position                = Vector2.zero;
   private Vector2            m_starting_position = Vector2.zero;
   
   private State              m_state;
   /// <summary>
   /// The state to restore when the incorrect flash ends; set_state never records Incorrect here.
   /// </summary>
   private State              m_previous_state;
   /// <summary>
   /// True only while the flashing coroutine is running and counted in
   /// SolutionUIManager.s_num_letters_flashing, so that count is reduced once per flash.
   /// </summary>
   private bool               m_is_flashing = false;

   //Static members
   private static readonly Plane s_plane                        = new Plane() { 
      normal = Vector3.back,
      distance = -0.1f,
   };

   private static float s_solution_letter_width = 0;
   /// <summary>
   /// Shared by all tiles: the one tile currently dragged, or null; presses, drags and drops from
   /// other tiles are ignored while it is set.
   /// </summary>
   private static UILetterButton s_which_button_is_being_dragged            = null;
   /// <summary>
   /// Object the drag ray last hit, kept so its socket hover effect can be switched off when the
   /// ray moves away or the tile is released.
   /// </summary>
   private static GameObject s_last_hovered_over_game_object = null;

   public State CurrentState
   {
      get { return m_state; }
   }

   public override string LabelText
   {
      get
      {
         return base.LabelText;
      }
      
      set
      {
         base.LabelText = value;
         
         // Update all the widgets
         m_incorrect_label.text = value;
         m_jumbled_label.text = value;
         m_solution_label.text = value;
         m_solved_label.text = value;
         m_special_label.text = value;
      }
   }
   
   /// <summary>
   /// When the tile is in Incorrect, leaving it stops the flash coroutine and the effect, and
   /// decrements the flash count if it was still running; otherwise the current state is saved as
   /// m_previous_state. Setting Incorrect again while already Incorrect restarts the flash.
   /// </summary>
   public void set_state(State state)
   {
      // Stop incorrect display if we're changing the state
      if(m_state != State.Incorrect)
         m_previous_state = m_state;
      else
      {
         StopCoroutine("incorrect_answer_flashing_display");
         play_solution_letter_incorrect_fx(false); 
         if(m_is_flashing)
         {
            m_is_flashing = false;
            SolutionUIManager.s_num_letters_flashing--;
         }
      }
      
      m_state                    = state;
      // Only the label for the new state is enabled; in Hidden all five are off.
      m_incorrect_label.enabled  = (m_state == State.Incorrect) ? true : false;
      m_jumbled_label.enabled    = (m_state == State.Jumbled)   ? true : false;
      m_solution_label.enabled   = (m_state == State.Solution)  ? true : false;
      m_solved_label.enabled     = (m_state == State.Solved)    ? true : false;
      m_special_label.enabled    = (m_state == State.Special)   ? true : false;
      
      if(m_state == State.Incorrect)
      {
         // Started by name so StopCoroutine with the same string above can end it.
         StartCoroutine("incorrect_answer_flashing_display");
         play_solution_letter_incorrect_fx(true);
      }
   }

   private UILabel ActiveLabel
   {
      get
      {
         switch(m_state)
         {
            case State.Incorrect :  return m_incorrect_label;
            case State.Jumbled :    return m_jumbled_label;
            case State.Solution :   return m_solution_label;
            case State.Solved :     return m_solved_label;
            case State.Special :    return m_special_label;
                                    
            // Hidden falls through to the jumbled label.
            default :               return m_jumbled_label;
         }
      }
   }

   // Use this for initialization
   protected override void Awake()
   {
      m_cached_transform = transform;
      // Cast to BoxCollider because show_as_* set its size from ButtonElements.box_collider_scale.
      m_cached_collider  = GetComponent<Collider>() as BoxCollider;
      
      m_original_scale = transform.localScale;
      
      if(m_solution_letter_incorrect_fx != null)
         play_solution_letter_incorrect_fx(false);
      
      enable_button_ui_elements(m_jumbled_letter_ui_elements, false);
      enable_button_ui_elements(m_solution_letter_ui_elements, false);
      // m_state starts at its default value, Hidden, so this also records Hidden as
      // m_previous_state.
      set_state(State.Hidden);
   }
   
   /// <summary>
   /// Conditional: calls to this method are compiled only in editor builds; it logs each null
   /// sprite, null element set, or a missing incorrect effect.
   /// </summary>
   [Conditional("UNITY_EDITOR")]
   private void verify_serialize_fields()
   {
      if(m_jumbled_letter_ui_elements != null)
      {
         for(int i = 0; i < m_jumbled_letter_ui_elements.sprites.Length; ++i)
         {
            if(m_jumbled_letter_ui_elements.sprites[i] == null)
               UnityEngine.Debug.LogError("UILetterButton::m_jumbled_letter_ui_elements.element[" + i + "] is null!", this);
         }
      } 
      else
      {
         UnityEngine.Debug.LogError("UILetterButton::m_jumbled_letter_ui_elements is null!", this);
      }
      
      if(m_solution_letter_ui_elements != null)
      {
         for(int i = 0; i < m_solution_letter_ui_elements.sprites.Length; ++i)
         {
            if(m_solution_letter_ui_elements.sprites[i] == null)
               UnityEngine.Debug.LogError("UILetterButton::m_solution_letter_ui_elements.element[" + i + "] is null!", this);
         }
      } 
      else
      {
         UnityEngine.Debug.LogError("UILetterButton::m_solution_letter_ui_elements is null!", this);
      }
      
      if(m_solution_letter_incorrect_fx == null)
         UnityEngine.Debug.LogError("UILetterButton::m_solution_letter_incorrect_fx is null!", this);
   }
   
   /// <summary>
   /// Must run before any drag or snap back, since those use m_widgets and the depth arrays built
   /// here.
   /// </summary>
   public void init(Vector3 letter_button_starting_position, State state)
   {
      // Stored as a Vector2, so the z of the given position is dropped and snap back places the
      // tile at z = 0.
      m_starting_position = letter_button_starting_position;
      // Passing true includes inactive children, so hidden labels also get depths. Example: three
      // widgets at depths 0, 1, 2 get dragging depths 4, 5, 6.
      m_widgets = gameObject.GetComponentsInChildren<UIWidget>(true);
      
      // Pre-calc the depths so we don't adjust them every frame
      int drag_depth_increment = m_widgets.Length + 1;
      m_default_depths = new int[m_widgets.Length];
      m_dragging_depths = new int[m_widgets.Length];
      for(int i = 0; i < m_widgets.Length; ++i)
      {
         m_default_depths[i] = m_widgets[i].depth;
         m_dragging_depths[i] = m_widgets[i].depth + drag_depth_increment;
      }
      
      // The tile always ends init in Jumbled because of the call below; this first call only sets
      // what becomes m_previous_state, except that Incorrect is never recorded.
      set_state(state); // This will also init the label text
      
      m_cached_collider.enabled  = true;
      // Clears any tile left marked as dragged from an earlier setup.
      s_which_button_is_being_dragged = null;
      
      show_as_jumbled_letter();
   }
   
   /// <summary>
   /// Keeps the widest solution sprite seen in a shared static value; it only ever grows, so
   /// calling it for several tiles gives the maximum over all of them.
   /// </summary>
   public static void init_static_data(UILetterButton letter_button)
   {
      for(int i = 0; i < letter_button.SolutionLetterUIElements.sprites.Length; ++i)
      {
         if(letter_button.SolutionLetterUIElements.sprites[i].width > s_solution_letter_width)
            s_solution_letter_width = letter_button.SolutionLetterUIElements.sprites[i].width;
      }
   }
   
   private ButtonElements JumbledLetterUIElements
   {
      get { return m_jumbled_letter_ui_elements; }
   }
   
   private ButtonElements SolutionLetterUIElements
   {
      get { return m_solution_letter_ui_elements; }
   }
   
   public char CharacterOnButton
   {
      get 
      {
         if(!string.IsNullOrEmpty(LabelText))
               return LabelText[0];       
         
         // char.MaxValue stands for an empty or null label.
         return char.MaxValue;
      }
   }
   
   public float SolutionLetterWidth { get { return s_solution_letter_width; } }
   public ParticleSystem SolutionLetterIncorrectFX{ get { return m_solution_letter_incorrect_fx; } }
   
   public static UILetterButton WhichLetterButtonIsBeingDragged
   {
      get { return s_which_button_is_being_dragged; }
      set { s_which_button_is_being_dragged = value; }
   }

   private void enable_button_ui_elements(ButtonElements button_elements, bool is_enabled)
   {
      for(int i = 0; i < button_elements.sprites.Length; ++i)
         button_elements.sprites[i].enabled = is_enabled;
   }
   
   public void hide()
   {
      enable_button_ui_elements(m_jumbled_letter_ui_elements, false);
      enable_button_ui_elements(m_solution_letter_ui_elements, false);
      
      set_state(State.Hidden);
      // With the collider off the tile receives no clicks, presses or drops until init or
      // show_as_* runs again.
      m_cached_collider.enabled  = false;
   }
   
   public void show_as_jumbled_letter()
   {
      set_state(State.Jumbled);
      
      enable_button_ui_elements(m_jumbled_letter_ui_elements, true);
      enable_button_ui_elements(m_solution_letter_ui_elements, false);
      
      // Collider resized so the hit area matches the jumbled look.
      m_cached_collider.size = m_jumbled_letter_ui_elements.box_collider_scale;
   }
   
   /// <summary>
   /// The caller chooses the state, so one method serves both Solution (still movable) and Solved.
   /// </summary>
   public void show_as_solution_letter(State state)
   {
      set_state(state);
      
      enable_button_ui_elements(m_jumbled_letter_ui_elements, false);
      enable_button_ui_elements(m_solution_letter_ui_elements, true);
      
      m_cached_collider.size = m_solution_letter_ui_elements.box_collider_scale;
   }
   
   private void play_solution_letter_incorrect_fx(bool enable)
   {
      // The renderer is toggled together with Play/Stop so the effect is not drawn while stopped.
      m_solution_letter_incorrect_fx.GetComponent<Renderer>().enabled = enable;
      
      if(enable)
         m_solution_letter_incorrect_fx.Play();
      else
         m_solution_letter_incorrect_fx.Stop();
   }

   /// <summary>
   /// Used to return a tile to its grid slot; it resets depth, position and look, but not the drag
   /// flags or the static dragged tile.
   /// </summary>
   public void snap_back_to_original_grid_position()
   {
      for(int i = 0; i < m_widgets.Length; ++i)
      {
         m_widgets[i].depth = m_default_depths[i];
      }
      
      m_cached_transform.position = m_starting_position;
      
      show_as_jumbled_letter();
   }
   
   /// <summary>
   /// Clearing all three events makes is_letter_on_button_permanently_solved return true, which
   /// locks the tile against press, drag and drop.
   /// </summary>
   public void set_all_events_to_null()
   {
      m_letter_button_clicked_event                = null;
      m_letter_button_dropped_on_letter_button_event = null;
      m_letter_button_dropped_somewhere_event      = null;
   }
   
   public bool is_letter_on_button_permanently_solved()
   {
      return (m_letter_button_clicked_event == null) &&
               (m_letter_button_dropped_on_letter_button_event == null) &&
               (m_letter_button_dropped_somewhere_event == null);
   }
   
   protected override void OnClick()
   {
      // Check for click on a letter button separate from letter button drop
      if(WhichLetterButtonIsBeingDragged == null)
      {
         // Marks any drop queued by the release of this same click as handled, so a plain tap does
         // not also raise the dropped-somewhere event.
         drop_handled_by_something_else();
         
         if(m_letter_button_clicked_event != null)
            m_letter_button_clicked_event(this);
      }
   }
   
   protected override void OnDragStart()
   {
      // The scale is multiplied in on_press and only restored on release, to m_original_scale. A second
      // drag start before release would compound the multiplier.
      on_press(true);
   }
   
   /// <summary>
   /// Only the release is handled here; the press side runs from OnDragStart, so a tap without a
   /// drag never scales the tile.
   /// </summary>
   protected override void OnPress(bool is_pressed)
   {
      if(!is_pressed)
         on_press(false);
   }
   
   private void on_press(bool is_pressed)
   {
      // Another tile's drag blocks this one; the dragged tile itself still gets its release.
      if((s_which_button_is_being_dragged == null) ||
         (s_which_button_is_being_dragged == this))
      {
         if(!is_letter_on_button_permanently_solved())
         {
            if(m_cached_collider != null)
               m_cached_collider.enabled = !is_pressed;
            
            m_is_dragging = false;
            
            if(is_pressed)
            {
               m_cached_transform.localScale *= m_dragging_letter_scale_multiplier;
               // Starting point for the movement deltas computed in OnDrag.
               m_last_hit_position = UICamera.lastHit.point;
            }
            else
            {
               // Fix the hover state if we dropped without the input manager assigning it to another letter or letter socket
               if(s_last_hovered_over_game_object != null)
                  try_toggle_socket_hover_effect(s_last_hovered_over_game_object, false);
               
               // Cleared so the next drag starts with no hovered object.
               s_last_hovered_over_game_object = null;

               m_cached_transform.localScale = m_original_scale;

               // Wait for end of frame to call drop to make sure the input manager receives the ePress event first
               StartCoroutine(wait_to_drop());
            }
         }
      }
   }

   private IEnumerator wait_to_drop()
   {
      yield return new WaitForEndOfFrame();
      drop();
   }
   
   /// <summary>
   /// The first drag event claims the tile for dragging; later events move it along s_plane and
   /// update socket hover effects.
   /// </summary>
   protected override void OnDrag(Vector2 delta)
   {   
      if(!is_letter_on_button_permanently_solved())
      {
         // Grab dragging target
         if(!m_is_dragging && s_which_button_is_being_dragged == null)
         {
            // Show as the jumbled letter if it was in a solution before (dragging into an empty solution space from a filled socket)
            show_as_jumbled_letter(); 
            // Only the first tile to reach this point claims the drag; others see a non-null value
            // and do nothing.
            s_which_button_is_being_dragged = this;
            
            // Subscribe to being dropped (duplicated drop call below in case we switch to a sub screen)
            GameUIManager.s_sub_screen_activated_event += drop_if_subscreen_activated;
            
            // Listen to application pause events
            SessionManager.OnApplicationPauseEvent += force_drop;
            
            m_is_dragging = true;
            // A new drag starts unclaimed, so an unhandled release reaches the dropped-somewhere
            // event.
            m_did_something_else_handle_drop_already = false;
            
            // Raise above other widgets in this button
            for(int i = 0; i < m_widgets.Length; ++i)
               m_widgets[i].depth = m_dragging_depths[i];
            
            SoundManager.play_sound_static(SoundItem.SoundEnum.LETTER_SELECT_DRAG_START, 0f);
         }
         // Handle dragging movement
         else if(s_which_button_is_being_dragged == this)
         {
            // With BasedOnDelta, NGUI reports a click for this touch only if it moved little, so a
            // real drag does not also fire OnClick.
            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
            Ray cast_ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
            float result = 0;
            
            // s_plane has normal -z and distance -0.1, so the ray is intersected with the plane z
            // = -0.1; result is the distance along the ray.
            if(s_plane.Raycast(cast_ray, out result))
            {
               // Raycast to show socket hover state
               RaycastHit hit;
               
               // Looks up to 5 units along the same ray, skipping the input manager's ignored
               // layers, to find a socket under the finger.
               if(Physics.Raycast(cast_ray, out hit, 5f, ~InputManager.Instance.IgnoredLayerMask))
               {
                  GameObject hit_game_object = hit.collider.transform.gameObject;
                  
                  if(hit_game_object != s_last_hovered_over_game_object)
                  {
                     // The new target is switched on before the old one is switched off;
                     // try_toggle_socket_hover_effect ignores null and non-sockets.
                     try_toggle_socket_hover_effect(hit_game_object, true);
                     try_toggle_socket_hover_effect(s_last_hovered_over_game_object, false);

                     s_last_hovered_over_game_object = hit_game_object;
                  }
               }
               else if(s_last_hovered_over_game_object != null)
               {
                  try_toggle_socket_hover_effect(s_last_hovered_over_game_object, false);
                  s_last_hovered_over_game_object = null;
               }

               // Apply last local position delta based on last known hit position (modified from NGUI's DragWithPlane function)
               Vector2 pos = cast_ray.GetPoint(result);
               // Example: hits at (1.0, 2.0) then (1.5, 2.0) give a delta of (0.5, 0, 0), which is
               // rotated by the tile's transform and added to its position.
               Vector3 local_position_delta = pos - m_last_hit_position;
               m_last_hit_position = pos;

               if(local_position_delta.x != 0f || local_position_delta.y != 0f)
               {
                  local_position_delta = m_cached_transform.TransformDirection(local_position_delta);
               }
               
               m_cached_transform.position += local_position_delta;
            }
         }
      }
   }

   private void try_toggle_socket_hover_effect(GameObject target_object, bool enable_effect)
   {
      if(target_object != null)
      {
         UILetterSocket letter_socket = target_object.GetComponent<UILetterSocket>();
         
         if(letter_socket != null)
            letter_socket.toggle_socket_hover_effect(enable_effect);
      }
   }

   /// <summary>
   /// NGUI message sent to this tile when a dragged object is released over it; both tiles must be
   /// unsolved and the dropped one must be the current dragged tile.
   /// </summary>
   private void OnDrop(GameObject object_being_dropped)
   {
      UILetterButton drag_target_letter_button = object_being_dropped.GetComponent<UILetterButton>();
      
      if(drag_target_letter_button != null && 
         !drag_target_letter_button.is_letter_on_button_permanently_solved() && 
         !is_letter_on_button_permanently_solved() && 
         drag_target_letter_button == WhichLetterButtonIsBeingDragged)
      {
         // Claims the drop before the dragged tile's queued drop() runs, so that tile does not
         // also raise its dropped-somewhere event.
         drag_target_letter_button.drop_handled_by_something_else();
         WhichLetterButtonIsBeingDragged = null;
         
         if(m_letter_button_dropped_on_letter_button_event != null)
            m_letter_button_dropped_on_letter_button_event(drag_target_letter_button, this);
      }
   }

   public void drop_handled_by_something_else()
   {
      m_did_something_else_handle_drop_already = true;
   }
   
   /// <summary>
   /// Runs at the end of the frame after release, or right away from force_drop; it undoes the drag
   /// subscriptions and depth change in both cases.
   /// </summary>
   private void drop()
   {
      //Unsubscribe from listening to dragging interruptions
      GameUIManager.s_sub_screen_activated_event -= drop_if_subscreen_activated;
      SessionManager.OnApplicationPauseEvent -= force_drop;

      // Return widgets to their default depths
      for(int i = 0; i < m_widgets.Length; ++i)
      {
         m_widgets[i].depth = m_default_depths[i];
      }

      // Clears the dragged tile only when nothing else did, then reports a drop that landed on no
      // tile or socket.
      if(!m_did_something_else_handle_drop_already)
      {
         WhichLetterButtonIsBeingDragged = null;

         if(m_letter_button_dropped_somewhere_event != null)
            m_letter_button_dropped_somewhere_event(this);
      }
   }

   /// <summary>
   /// Called on app pause or when a sub screen opens, and acts only if this tile is being dragged.
   /// </summary>
   private void force_drop(bool new_session = false)
   {      
      if(WhichLetterButtonIsBeingDragged == this)
      {
         drop();
         // drop() has already run here, so setting the flag stops the drop queued by a later
         // release from reporting it a second time.
         drop_handled_by_something_else();     //We don't want ot get the message
      }
   }

   private void drop_if_subscreen_activated(GameUIManager.PanelScreenTypes unused = GameUIManager.PanelScreenTypes.None) //Required for subscribed event
   {
      force_drop();
   }

   /// <summary>
   /// Alpha steps by 0.25 each frame between -1 and 1: starting at 1 it goes 0.75, 0.5, … down to
   /// -1, then climbs back, for as long as the particle effect's duration.
   /// </summary>
   private IEnumerator incorrect_answer_flashing_display()
   {
      SolutionUIManager.s_num_letters_flashing++;
      m_is_flashing = true;
      
      Color color = Color.red;
      float amount_alpha_to_modify_per_frame = 0.25f;
      float current_flashing_timer = 0;
      float sign = 0;
      
      float duration = SolutionLetterIncorrectFX.duration;
      
      while(current_flashing_timer <= duration )
      {
         // sign starts at 0, and red's alpha of 1 sets it to -1 on the first frame.
         if(color.a <= -1)
            sign = 1;
         else if(color.a >= 1)
            sign = -1;
         
         color.a += (sign * amount_alpha_to_modify_per_frame);
         ActiveLabel.color = color;
         current_flashing_timer += Time.deltaTime;
         yield return new WaitForEndOfFrame();
      }
      
      //Go back to the previous state the button had
      m_is_flashing = false;
      // m_is_flashing was cleared first, so the set_state call below does not reduce the count a
      // second time.
      SolutionUIManager.s_num_letters_flashing--;
      // Returns to the state held before Incorrect, because set_state never stores Incorrect as
      // the previous state.
      set_state(m_previous_state);
   }   
   
   // Modifier to the bounding box of our colider
   [System.Serializable]
   public class ButtonElements
   {
      /// <summary>
      /// Sprites enabled or disabled together as one look of the tile.
      /// </summary>
      public UISprite[] sprites;
      /// <summary>
      /// Used as the BoxCollider size while this look is shown.
      /// </summary>
      public Vector3    box_collider_scale = Vector3.one;
   }
}
