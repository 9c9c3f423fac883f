/*
 * Label that doubles as an in-place editor: a click copies the label's text into a child
 * InputField, shows it and focuses it, and each keystroke is mirrored back into the label. Ending
 * an edit with non-empty text hides the field. Ending it with empty text leaves the field showing,
 * and Awake also starts the field visible when the text is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class EditText : Text, IPointerClickHandler {
	public InputField input;
	/// <summary>
	/// Set by EndInput so the next click does not reopen the field. OnPointerClick clears it on
	/// every click, so only that one click is skipped.
	/// </summary>
	public bool closing = false;

	string defaultText = string.Empty;
	public void SetText(string txt)	{
		text = txt;
		input.text = txt;
	}
	public void SetDefaultText() {
		text = defaultText;
		input.text = defaultText;
	}
	void Awake()	{
		if (input == null) {
			input = transform.GetComponentInChildren<InputField> (true);
		}
		if (input != null) {
			input.text = text;
			input.onValueChange.AddListener (ChangeInput);
			input.onEndEdit.AddListener (EndInput);

			if (string.IsNullOrEmpty (input.text)) {
				input.gameObject.SetActive (true);
			} else {
				input.gameObject.SetActive (false);
			}
		}
		defaultText = text;
	}
	public void OnPointerClick(PointerEventData eventData) {
		if (!closing) {
			if (input.text != text) {
				input.text = text;
			}
			input.gameObject.SetActive (true);
			input.Select ();
		}
		closing = false;
	}

	public void ChangeInput(string txt) {
		if (text != txt) {
			text = txt;
		}
	}
	public void EndInput(string txt) {
		if (text != txt) {
			text = txt;
		}
		if (!string.IsNullOrEmpty (txt)) {
			input.gameObject.SetActive (false);
			closing = true;
		}
	}
}
