/*
 * Draws one on-screen button that destroys all managed objects and then runs three scene-loader
 * coroutines in turn, each one waiting for the previous to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;
public class ChangeScene : MonoBehaviour {

	void OnGUI()
	{
		if(GUI.Button(new Rect(100,200,100,30),"切换场景"))
		{
            ObjectManager.Instance.DestroyAllObjects();
            StartCoroutine(LoadScene());
        }
	}

	IEnumerator LoadScene()
	{
        yield return StartCoroutine(SceneLoader.Instance.InitSceneBundleForCombine());
        yield return StartCoroutine(SceneLoader.Instance.DelayLoadJson());
        yield return StartCoroutine(SceneLoader.Instance.DelayBuild());
    }
}
