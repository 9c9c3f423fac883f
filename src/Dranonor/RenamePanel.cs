/*
 * Implements a small rename dialog with a text field, a confirm button and a cancel button, laid
 * out from the panel's top-left corner. It also keeps a list of names that are already taken.
 * showRenamePanel opens the dialog, DrawGUI applies the new name only when it is not in
 * UniqueNames, and addUniqueName and removeUniqueName maintain that list.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;
namespace Dranonor
{
    public class RenamePanel : GUIPanel
    {
        public const string DefaultTitle = "Untitled";
        /// <summary>
        /// Set by showRenamePanel; while it is false, each DrawGUI call clears the target object
        /// and the edited name.
        /// </summary>
        private bool isDrawGUI;

        private GameObject curObj;
        private string curObjName = string.Empty;
    
        [HideInInspector]
        public List<string> UniqueNames = new List<string>();

        public static RenamePanel Instance
        {
            get;
            private set;
        }
        void Awake()
        {
            Instance = this;
        
            // These are fixed 200x200 sizes; CalculateRect reads them, so they must be set before
            // the first layout.
            panelWidth = 200;
            panelHeight = 200;
        }
        public override void CalculateRect()
        {
            // For example, on a 1920-pixel-wide screen x = 960 - 200 = 760.
            int x = (Screen.width)/2 - panelWidth;
            int y = (Screen.height)/2 - PanelHeight;

            rcPanel = new Rect(x, y, panelWidth, panelHeight);
        }
    
        /// <summary>
        /// The component must be enabled here, since the Cancel button turns it off.
        /// </summary>
        public void showRenamePanel(GameObject obj, string sname){
            enabled = true;

            isDrawGUI = true;
            this.curObj = obj;
            this.curObjName = sname;
        }

        public override void DrawGUI()
        {
        
            if(!isDrawGUI){
                curObjName = string.Empty;
                curObj = null;
                return;
            }

        
            int w = 0, h = 0;
            curObjName = GUI.TextField(new Rect(w, h, 100, 20), curObjName);
        
            w += 100;
            if(GUI.Button(new Rect(w, h, 50, 20), "确定")){
                // Matching is exact and case-sensitive through List.Contains. A taken name leaves
                // the dialog open with the text unchanged.
                if(!UniqueNames.Contains(curObjName)){
                    this.curObj.name = curObjName;
                    Debug.LogError("未实现");

                    isDrawGUI = false;
                }else{
                
                    print("名称已经存在!");
                }
            }
            w += 50;
            if(GUI.Button(new Rect(w, h, 50, 20), "取消")){
                isDrawGUI = false;
                enabled = false;
            }
        
        }

        public void addUniqueName(string checkName){

            // The name "Placement" and the default title are never recorded, so several objects
            // may share them. checkName must not be null, because CompareTo is called on it.
            if(checkName.CompareTo("Placement") == 0 || checkName.CompareTo(DefaultTitle) == 0){
                return;
            }

            if(!UniqueNames.Contains(checkName)){
                UniqueNames.Add(checkName);
            }
        }

        /// <summary>
        /// Removing a name that was never added only writes a log line.
        /// </summary>
        public void removeUniqueName(string checkName){
            if(UniqueNames.Contains(checkName)){
                UniqueNames.Remove(checkName);
            }else{
                Debug.Log("删除的物品不存在! ["+checkName+"]");
            }
        
        }

    }
}
