using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    /// <summary>
    /// The uGUI search box of the prefab "SearchPanel", the counterpart of SearchPage: the
    /// objects whose name or user ID match the typed text get billboards, and clearing the text
    /// takes them away. The InputField is on the child "input", made when the prefab lacks it.
    /// </summary>
    public class SearchPanel : MonoBehaviour
    {
        public static SearchPanel Instance { get; private set; }

        InputField input;
        List<BaseObject> searchResult = new List<BaseObject>();

        void Awake()
        {
            Instance = this;
            input = GUIPanel.FindOrMake<InputField>(transform, "input");
            input.onValueChanged.AddListener(OnSearch);
        }

        /// <summary>
        /// Shows the box, empty, with the keyboard in it.
        /// </summary>
        public void Open()
        {
            gameObject.SetActive(true);
            input.text = string.Empty;
            input.ActivateInputField();
        }

        void OnSearch(string text)
        {
            text = text.Replace("\n", string.Empty).Replace("\r", string.Empty);
            if (string.IsNullOrEmpty(text))
            {
                searchResult.Clear();
                BillboardManager.Instance.Clear();
            }
            else
            {
                searchResult = Searcher.Search(text);
                BillboardManager.Instance.PopupBillboard(searchResult);
            }
        }
    }
}
