/*
 * Logs a GameObject's Awake, Start, OnEnable, OnDisable and OnDestroy callbacks to the console,
 * each prefixed with Time.time and the object's name.
 */
using UnityEngine;

public class DebugGameObjectStateChange : MonoBehaviour
{
    /// <summary>
    /// Per-callback switches set in the Inspector, each silencing one message. Passing gameObject
    /// as the log context lets a click on the message highlight the object in the Hierarchy.
    /// </summary>
    [SerializeField] private bool m_show_awake_message = true;
    [SerializeField] private bool m_show_start_message = true;
    [SerializeField] private bool m_show_enable_message = true;
    [SerializeField] private bool m_show_disable_message = true;
    [SerializeField] private bool m_show_destroy_message = true;

    private void Awake() {
        if (m_show_awake_message) {
            Debug.Log(Time.time + ": " + gameObject.name + " Awake.", gameObject);
        } // m_show_awake_message
    } // Awake()

    private void Start() {
        if (m_show_start_message) {
            Debug.Log(Time.time + ": " + gameObject.name + " Start.", gameObject);
        } // m_show_start_message
    } // Start()

    private void OnEnable() {
        if (m_show_enable_message) {
            Debug.Log(Time.time + ": " + gameObject.name + " OnEnable.", gameObject);
        } // m_show_enable_message
    }

    private void OnDisable() {
        if (m_show_disable_message) {
            Debug.Log(Time.time + ": " + gameObject.name + " OnDisable.", gameObject);
        } // m_show_disable_message
    }

    private void OnDestroy() {
        if (m_show_destroy_message) {
            Debug.Log(Time.time + ": " + gameObject.name + " OnDestroy.", gameObject);
        } // m_show_destroy_message
    } // OnDestroy()
}
