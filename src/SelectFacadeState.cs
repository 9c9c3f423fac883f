using UnityEngine;
using Dranonor;

public class SelectFacadeState : MonoBehaviour {
	//选墙面
	Building build;

	void OnEnable() {
		Selector.Instance.enabled = false;
		build = StateManager.Instance.Param as Building;
		// Without a Building parameter the state reverts to the previous one at once.
		if (build == null) {
			StateManager.Instance.ChangePrevState();
		}
	}

	void OnDisable() {
		Selector.Instance.enabled = true;
	}

	void Update() {
		// Clicks over any GUI element are ignored, including the right-click that exits.
		if (GUIManager.Instance.IsMouseOverAny()) {
			return;
		}
		if (Input.GetMouseButtonDown(0)) {
			var temp = Pick();
			if (temp != null) {
				Debug.Log(temp.BundleId);
			}
		}

		if (Input.GetMouseButtonDown(1)) {
			StateManager.Instance.ChangePrevState();
			return;
		}
	}

	private Placement Pick() {
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, Mathf.Infinity)) {
			// Search up through hit.transform's ancestors until we find a
			// parent that both is tagged and also has an untagged parent.
			for (Transform t = hit.transform; t != null; t = t.parent) {
				// Nested placements under a tagged parent are skipped. The first tagged ancestor
				// whose parent is untagged is picked.
				if (t.CompareTag("Placement") && (t.parent != null) && (t.parent.CompareTag("Untagged"))) {
					return t.GetComponent<Placement>();
				}
			}
		}

		// If we did not return above, then nothing was selected.
		return null;
	}
}
