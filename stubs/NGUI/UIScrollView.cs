// Stand-in for the NGUI UI toolkit's UIScrollView and SpringPanel, written for this project; not the vendor's code.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public float momentumAmount = 35f;

	public OnDragNotification onDragFinished;
}

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;

	public float strength = 10f;

	public OnFinished onFinished;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength, OnFinished on_finished = null)
	{
		SpringPanel spring = go.GetComponent<SpringPanel>();
		if (spring == null)
		{
			spring = go.AddComponent<SpringPanel>();
		}
		spring.target = pos;
		spring.strength = strength;
		spring.onFinished = on_finished;
		spring.enabled = true;
		return spring;
	}

	private void Update()
	{
		// Moves only the local position; NGUI's SpringPanel also shifts the panel's clip offset by
		// the opposite amount.
		Vector3 pos = Vector3.Lerp(transform.localPosition, target, System.Math.Min(1f, strength * Time.deltaTime));
		Vector3 left = target - pos;
		if (left.x * left.x + left.y * left.y + left.z * left.z < 0.0001f)
		{
			pos = target;
			enabled = false;
		}
		transform.localPosition = pos;
		if (!enabled && onFinished != null)
		{
			onFinished();
		}
	}
}
