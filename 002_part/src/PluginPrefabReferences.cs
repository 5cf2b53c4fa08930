/*
 * Holds references to plugin prefab objects and reaches them through static getters on one shared
 * instance. Awake or the Instance getter sets that instance, and Instance looks for a scene object
 * named "Plugins" if none is set yet.
 */
using UnityEngine;

/// <summary>
/// Plugin prefab references.
/// </summary>
public class PluginPrefabReferences : MonoBehaviour
{
    private static PluginPrefabReferences s_instance = null;

    [SerializeField]
    private GameObject m_ad_system;

    [SerializeField]
    private GameObject m_gc_twitter;

    [SerializeField]
    private GameObject m_song_plugin_hookups;

    [SerializeField]
    private GameObject m_case_study_manager;

    public static PluginPrefabReferences Instance
    {
        get
        {
            if (s_instance == null)
            {
                // Only used when Awake has not run yet. It searches the scene by name and reads
                // that object's component.
                s_instance = GameObject.Find("Plugins").GetComponent<PluginPrefabReferences>();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// These getters read the static instance directly, so Awake or Instance must have set it
    /// first.
    /// </summary>
    public static GameObject AdSystem
    {
        get { return s_instance.m_ad_system; }
    }

    public static GameObject GCTwitter
    {
        get { return s_instance.m_gc_twitter; }
    }

    public static GameObject SongPluginHookups
    {
        get { return s_instance.m_song_plugin_hookups; }
    }

    public static GameObject CaseStudyManager
    {
        get { return s_instance.m_case_study_manager; }
    }

    private void Awake()
    {
        // The first instance to wake is kept and later ones leave the reference unchanged.
        if (s_instance == null)
        {
            s_instance = this;
        }
    }
}
