/*
 * Tag editor over a dropdown. Pressing the area opens a hidden InputField holding the selected
 * tag. Ending the edit adds the entered tag, refills the dropdown and selects that tag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Dranonor;
namespace GallaTo {
	public class InputArea : MonoBehaviour, IPointerDownHandler {
		public InputField input;
		public Dropdown dropDown;
		void Awake() {
			if (input == null) {
				input = GetComponentInChildren<InputField> (true);
			}
			if (input != null) {
				input.onValueChange.AddListener (ChangeInput);
				input.onEndEdit.AddListener (EndInput);

				input.gameObject.SetActive (false);
			}
		}
		public void OnPointerDown(PointerEventData eventData) {
			List<System.String> tags = BillboardConfiger.Instance.GetTags ();
			// The dropdown index is assumed to line up with the BillboardConfiger tag list.
			input.text = tags [ dropDown.value ];
			input.gameObject.SetActive (true);
			input.Select ();
		}

		void ChangeInput(string v) {
		}
		void EndInput(string v) {
			string ret = v;
			// Empty input is replaced by the localized default label, so a tag is always added.
			if (string.IsNullOrEmpty (ret)) {
				ret = Language.get ("默认");
			}
			BillboardConfiger.Instance.AddTag ( ret );
			dropDown.ClearOptions ();
			dropDown.AddOptions ( BillboardConfiger.Instance.GetTags() );
			dropDown.value = BillboardConfiger.Instance.GetTagIdx (ret);

			input.gameObject.SetActive (false);
		}
	}
}
