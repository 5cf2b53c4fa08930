/*
 * Spins its GameObject every frame about a configurable axis at a fixed rate, and the Rotating
 * property pauses or resumes the spin.
 */
using UnityEngine;

public class AutomaticRotation : MonoBehaviour
{
    Transform m_trans;

    [SerializeField]
    float m_degrees_per_second = -5.0f;

    [SerializeField]
    Vector3 m_axis_to_rotate_around = Vector3.forward;

    bool m_is_rotating = true;

    // Use this for initialization
    void Start()
    {
        m_trans = transform;
    }

    // Update is called once per frame
    void Update()
    {
        if(m_is_rotating)
        {
            // Scaling by Time.deltaTime keeps the rate independent of frame rate: at -5 degrees
            // per second about forward, two seconds turn the object -10 degrees about its local z
            // axis.
            m_trans.Rotate(m_axis_to_rotate_around * m_degrees_per_second * Time.deltaTime);
        }
    }

    /// <summary>
    /// Setting false freezes the current angle; true resumes from there.
    /// </summary>
    public bool Rotating
    {
        get
        {
            return m_is_rotating;
        }

        set
        {
            m_is_rotating = value;
        }
    }
}
