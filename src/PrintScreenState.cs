/*
 * While enabled, this turns the Selector off if it was on, and turns it back on when disabled;
 * isEnabled records whether it did so.
 */
using UnityEngine;
using Dranonor;

public class PrintScreenState : MonoBehaviour {

	public static PrintScreenState Instance {
		get;
		private set;
	}

	bool isEnabled = false;

	void Awake() {
		Instance = this;
	}

	void OnEnable() {
		if (Selector.Instance.enabled) {
			Selector.Instance.enabled = false;
			isEnabled = true;
		}
	}

	void OnDisable() {
		if (isEnabled) {
			Selector.Instance.enabled = true;
		}
	}
}
