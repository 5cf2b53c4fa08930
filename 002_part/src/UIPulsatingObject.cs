using UnityEngine;
using System.Collections;

/// <summary>
/// A UI object with the ability to pulsate itself after a specified idle time.
/// Use this component for UI elements to let the player know about items that 
/// have hints to give.
/// </summary>
public class UIPulsatingObject : MonoBehaviour 
{
   [SerializeField] private bool    m_pulse_continuously   = false;
   
   private Transform m_cached_transform = null;
   
   //Pulse parameters
   private float     m_time_spent_idling                 = 0;
   private bool      m_is_currently_pulsing              = false;
   [SerializeField] private float     m_seconds_to_idle_before_pulsing    = 12.0f;
   [SerializeField] private float     m_scale_factor                      = 1.1f;
   [SerializeField] private int       m_num_times_to_pulse                = 3;
   [SerializeField] private float     m_time_for_scale                    = 1.0f;
   
   /// <summary>
   /// Default reciprocal, replaced in Awake from m_time_for_scale when that is positive.
   /// </summary>
   private float     m_inverse_time_for_scale            = 10.0f;
   
   private Vector3   m_original_scale                = Vector3.one;
   private Vector3   m_desired_scale                 = Vector3.one;

   void Awake()
   {
      if(m_time_for_scale > 0)
      {
         m_inverse_time_for_scale = 1.0f / m_time_for_scale;
      }
   }
   
   // Used by external classes to decide when these actually begin doing stuff
   public void set_initial_values()
   {
      m_cached_transform = transform;
      
      // Set our original scale
      m_original_scale = m_cached_transform.localScale;
      
      m_desired_scale = m_original_scale * m_scale_factor;
      // Only x and y are scaled. For example, scale (1,1,1) with factor 1.1 becomes (1.1,1.1,1).
      m_desired_scale.z = m_original_scale.z; // Don't scale z for UI objects
   }
   
   void OnDisable()
   {  
      reset();
   }
   
   void Update()
   {
      // Pulsing from idle time only happens in continuous mode. In other modes, other classes call
      // update_idle_time and pulsate.
      if(m_pulse_continuously)
      {
         update_idle_time();
         
         if(m_time_spent_idling >= m_seconds_to_idle_before_pulsing)
            pulsate();
      }
   }
   
   /// Moves between scale factors to create "pulsing" effect
   public void pulsate()
   {
      if(!m_is_currently_pulsing)
      {
         if(m_cached_transform == null)
            set_initial_values();
         
         // Two half-cycles per pulse. For example, 3 pulses means 6 scale moves: grow, shrink and
         // so on.
         StartCoroutine(pulsate_coroutine(m_num_times_to_pulse*2, m_desired_scale, true));
      }
   }
   
   // Scales in and out a specified number of times
   private IEnumerator pulsate_coroutine(int num_half_pulse_cycles, Vector3 ending_scale, bool get_larger)
   {  
      // Each half-cycle starts the next as a new coroutine. Once the count reaches zero, reset
      // clears the busy flag and the idle time.
      if(num_half_pulse_cycles > 0)
      {
         m_is_currently_pulsing = true;
         
         Vector3 starting_scale = m_cached_transform.localScale;
         
         float t = 0;
         while(t < 1)
         {
            m_cached_transform.localScale = Vector3.Lerp(starting_scale, ending_scale, t);
            
            yield return new WaitForEndOfFrame();
            t += (m_inverse_time_for_scale * Time.deltaTime);
         }
         
         // Guarantee that we have the ending scale
         m_cached_transform.localScale = ending_scale;
         
         // Pulsate in the other direction
         StartCoroutine(pulsate_coroutine(--num_half_pulse_cycles, (get_larger) ? starting_scale : m_desired_scale, !get_larger));
      }
      else
      {
         // We're done scaling back and forth, so reset
         reset();
      }
   }   
   
   public void update_idle_time()
   {
      m_time_spent_idling += Time.deltaTime;
   }
   
   /// <summary>
   /// Called from OnDisable, so a pulse cut short by deactivation snaps back to the original scale.
   /// </summary>
   public void reset()
   {
      m_time_spent_idling = 0;
      m_is_currently_pulsing = false;
      
      if(m_cached_transform)
         m_cached_transform.localScale = m_original_scale;
   }
}
