using UnityEngine;

/// <summary>
/// The registered instance, else the one found in the scene, else a new GameObject named after the
/// type; kept across scene loads.
/// </summary>
public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T s_instance = null;

	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType(typeof(T)) as T;
				if (s_instance == null)
				{
					s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				DontDestroyOnLoad(s_instance.gameObject);
			}
			return s_instance;
		}

		protected set
		{
			s_instance = value;
		}
	}
}
