// Stand-in for the Android load-test harness hook GCLoadTestHandlerAndroid, written for this project; not the vendor's code.
using UnityEngine;

public static class GCLoadTestHandlerAndroid
{
	public static void finished_loading()
	{
		Debug.Log("GCLoadTestHandlerAndroid: finished loading");
	}
}
