/*
 * Keeps a pool of inactive text objects under a Canvas on a singleton that is created on first
 * use. Update starts one refill coroutine whenever fewer than 20 objects are pooled. GetTextObj
 * takes an object from the pool or instantiates a new one, and DestoryTextObj either returns an
 * object to the pool or destroys it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Dranonor {
public class WallTextManager : MonoBehaviour {
	protected static WallTextManager instance;
	public static WallTextManager Instance {
		get {
			// The first access builds the manager under the scene object named "Singleton", so
			// that object must already exist.
			if (instance == null) {
				var parent = GameObject.Find("Singleton");
				var obj = new GameObject("WallTextManager");
				obj.transform.parent = parent.transform;
				instance = obj.AddComponent<WallTextManager>();
			}
			return instance;
		}
	}

	const int PoolCount = 20;
	const int MAXPOOLCOUNT = 100;
	const float Iters = 2f;

	Queue<GameObject> textObjPool = new Queue<GameObject>();
	bool fillingPool = false;

	Canvas cv;

	void Awake() {
		cv = this.gameObject.AddComponent<Canvas>();
	}

	void Update() {
		// fillingPool stays true while the coroutine runs, so only one refill runs at a time.
		if (!fillingPool && textObjPool.Count < PoolCount) {
			StartCoroutine(DelayFillPool());
		}
	}

	public IEnumerator DelayFillPool() {
		fillingPool = true;
		while (true) {
			if (textObjPool.Count < PoolCount) {
				var wallText = GameObject.Instantiate(DefaultResources.WallTextPrefab);
				wallText.GetComponent<Text>().rectTransform.SetParent(cv.transform);
				wallText.SetActive(false);
				textObjPool.Enqueue(wallText);
				// One object is added every 1/Iters = 0.5 s, so refilling an empty pool to 20
				// takes about 10 s.
				yield return new WaitForSeconds(1f / Iters);
			} else {
				fillingPool = false;
				break;
			}
		}
		yield return new WaitForSeconds(1f / Iters);
	}

	public GameObject GetTextObj() {
		if (textObjPool.Count > 0) {
			var obj = textObjPool.Dequeue();
			obj.SetActive(true);
			return obj;
		} else {
			var wallText = GameObject.Instantiate(DefaultResources.WallTextPrefab);
			return wallText;
		}
	}

	public void DestoryTextObj(GameObject textObj) {
		// The count is checked before enqueuing, so the pool can reach 101 objects before returned
		// objects start being destroyed.
		if (textObjPool.Count > MAXPOOLCOUNT) {
			Destroy(textObj);
		} else {
			textObj.GetComponent<Text>().rectTransform.SetParent(cv.transform);
			textObj.SetActive(false);
			textObjPool.Enqueue(textObj);
		}
	}
}
}
