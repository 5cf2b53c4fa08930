/*
 * Signals the Android load-test handler once the first frame after Start has rendered; shut_down
 * quits the app.
 */
using UnityEngine;
using System.Collections;

public class SceneLoadedDetection : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(loading_coroutine());
    }

    IEnumerator loading_coroutine()
    {
        yield return new WaitForEndOfFrame();

        GCLoadTestHandlerAndroid.finished_loading();
    }


	public void shut_down()
	{
		Application.Quit();
    }
}
