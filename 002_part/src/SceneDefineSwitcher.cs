/*
 * Inspector-set pair of a scene name and a define symbol name.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SceneDefineSwitcher : MonoBehaviour
{
    [SerializeField]
    string m_scene_name = "PritezaScene";

	[SerializeField]
	string m_define_variable = "PRITEZA";
}
