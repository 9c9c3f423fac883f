/*
 * Polls the keyboard each frame and, while the app is in editing mode, turns releases of the
 * top-row number keys 1 to 6 into values of the toolbox's CurrentStageAndAction. Awake publishes
 * the component through the static Instance.
 */
using UnityEngine;
namespace GallaTo {
    public class ShortcutKeyManager : MonoBehaviour {
        public static ShortcutKeyManager Instance { get; private set; }
        void Awake() {
            Instance = this;
        }

        // Use this for initialization
        void Start() {

        }

        // Update is called once per frame
        void Update() {
            bool mouseOverAny = Dranonor.GUIManager.Instance.IsMouseOverAny();
			// Key handling is skipped for the frame while the pointer is over any GUI element or
			// the mini menu is visible; MiniMenu is null-checked, but the GUIManager and BaseApp
			// instances must already exist.
			if(mouseOverAny || ((MiniMenu.Instance != null) && MiniMenu.Instance.IsShow()))
			{
				return;
			}
			
            if (Dranonor.BaseApp.Instance.IsEditing)
            {
                // Keys 1 to 6 set -2, -1, 0, 2, 3 and 4, and no key gives 1. Keys 2 to 6 record
                // the toolbox's previous selection before changing it; key 1 does not. If several
                // keys are released in one frame, every branch runs and the highest key's value
                // wins.
                if (Input.GetKeyUp(KeyCode.Alpha1))
                {
                    Dranonor.ToolBoxPanel.Instance.CurrentStageAndAction = -2;
                }
                if (Input.GetKeyUp(KeyCode.Alpha2))
                {
                    
                    Dranonor.ToolBoxPanel.Instance.RecordLastSelectButtonState();
                    Dranonor.ToolBoxPanel.Instance.CurrentStageAndAction = -1;
                }
                if (Input.GetKeyUp(KeyCode.Alpha3))
                {
                    
                    Dranonor.ToolBoxPanel.Instance.RecordLastSelectButtonState();
                    Dranonor.ToolBoxPanel.Instance.CurrentStageAndAction = 0;
                }
                if (Input.GetKeyUp(KeyCode.Alpha4))
                {
                    
                    Dranonor.ToolBoxPanel.Instance.RecordLastSelectButtonState();
                    Dranonor.ToolBoxPanel.Instance.CurrentStageAndAction = 2;
                }
                if (Input.GetKeyUp(KeyCode.Alpha5))
                {
                    
                    Dranonor.ToolBoxPanel.Instance.RecordLastSelectButtonState();
                    Dranonor.ToolBoxPanel.Instance.CurrentStageAndAction = 3;
                }
                if (Input.GetKeyUp(KeyCode.Alpha6))
                {
                    
                    Dranonor.ToolBoxPanel.Instance.RecordLastSelectButtonState();
                    Dranonor.ToolBoxPanel.Instance.CurrentStageAndAction = 4;
                }
            }
        }


    }
}
