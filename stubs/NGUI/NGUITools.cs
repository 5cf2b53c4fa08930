// Stand-in for the NGUI UI toolkit's NGUITools, written for this project; not the vendor's code.
using UnityEngine;

public static class NGUITools
{
	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		GameObject go = GameObject.Find("NGUI Sound") ?? new GameObject("NGUI Sound");
		AudioSource source = go.GetComponent<AudioSource>() ?? go.AddComponent<AudioSource>();
		source.PlayOneShot(clip, volume);
		return source;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
		{
			go.SetActive(state);
		}
	}

	public static void SetActiveChildren(GameObject go, bool state)
	{
		foreach (Transform child in go.transform)
		{
			SetActive(child.gameObject, state);
		}
	}
}
