using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GallaTo
{
    /// <summary>
    /// The uGUI panel of the prefab "AutoSavePanel" that lists the scene's automatic saves kept
    /// by AutoSaveManager, one name a line, in the Text of its child "List" (made when the
    /// prefab lacks it). UpdateList refreshes it after each save.
    /// </summary>
    public class AutoSavePanel : MonoBehaviour
    {
        public static AutoSavePanel Instance { get; private set; }

        Text listText;

        void Awake()
        {
            Instance = this;
            listText = Dranonor.GUIPanel.FindOrMake<Text>(transform, "List");
        }

        void Start()
        {
            UpdateList();
        }

        void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public void UpdateList()
        {
            if (AutoSaveManager.Instance == null)
            {
                listText.text = string.Empty;
                return;
            }
            List<string> names = AutoSaveManager.Instance.GetAutoSaveList();
            listText.text = string.Join("\n", names.ToArray());
        }
    }
}
