using UnityEngine;
using UnityEngine.UI;

public class AutoScrollbar : MonoBehaviour {

	public GameObject scrollBar;
	private Scrollbar bar;
	// Use this for initialization
	void Start () {

		bar = scrollBar.GetComponent<Scrollbar>();
		if (bar == null)
		{
			Debug.Log("scroolbar is null");
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Checked every frame because the content size can change at runtime. The activeSelf
		// checks stop the bar being toggled each frame.
		if (bar) // maybe size changed at runtime
		{
			// A size above 0.98 means the content almost fits the view.
			if (bar.size > 0.98f) // full view, no need to show scroll bar
			{
				if (scrollBar.activeSelf)
				{
					scrollBar.SetActive(false);
				}
			}
			else if (bar.size <= 0.98f && !scrollBar.activeSelf) // may need scroll bar
			{
				scrollBar.SetActive(true);
			}
			
		}
	}
}
