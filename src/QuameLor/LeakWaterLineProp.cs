/*
 * Exposes a leak-water line's custom ID and its pick-in-preview setting to the property editor.
 * The ID is typed into tempID and committed through EditEndUseID as a CmdChangeUserID command,
 * after checking that no other object holds it. PickEnabled reads and writes the scene's display
 * setting, keyed by the line's ID rather than stored on the line itself.
 */
using System;
using UnityEngine;
using QuameLor;
using Dranonor;

namespace QuameLor
{
    [Beebyte.Obfuscator.Skip]
    public partial class LeakWaterLineProp : ObjectProp
    {
        public string Title = "漏水线属性设置";
        LeakWaterLine target;

        string tempID;

        public LeakWaterLineProp(LeakWaterLine waterLine)
        {
            SetTarget(waterLine);
        }

        public void SetTarget(LeakWaterLine waterLine)
        {
            // A repeat call with the same line keeps tempID, so unsaved text is not overwritten.
            if (waterLine != null && target != waterLine)
            {
                target = waterLine;
                tempID = target.UserID;
            }
        }

        public override void Reset()
        {
            target = null;
            tempID = string.Empty;
        }

        [Prop("自定义ID", "EditEndUseID")]
        public string UserID
        {
            get
            {
                return tempID;
            }
            set
            {
                tempID = value;
            }
        }
        /// <summary>
        /// Returns what the field should show: the raw input after a change or clear, otherwise the
        /// line's current UserID.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string value = ((string)uid).Trim();
            if (string.IsNullOrEmpty(value))
            {
                if (target.UserID != value)
                {
                    Dranonor.CommandManager.Instance.Execute(new CmdChangeUserID(target, string.Empty));
                }

                return uid;
            }

            // No command is issued when the lookup finds the line itself, or when a free ID equals
            // the current one.
            Dranonor.BaseObject cur = Dranonor.UserObjectManager.Instance.FindObject(value);
            if (cur == null)
            {
                if (target.UserID != value)
                {
                    Dranonor.CommandManager.Instance.Execute(new CmdChangeUserID(target, value));
                    return uid;
                }
            }
            else if (cur != target)
            {
                if(Dranonor.InfoPushPanel.Instance != null)
                {
                    Dranonor.InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + value, 3.0f);
                }
                else
                {
                    Debug.Log("存在同名的UserID : " + value);
                }
                
                // The object already holding the ID gets a ColorFlash component carrying its own
                // ID; the line's ID stays as it was.
                Dranonor.ColorFlash cf = cur.gameObject.AddComponent<Dranonor.ColorFlash>();
                cf.id = cur.ID;
            }

            return target.UserID;

        }


        [Prop("预览时可选")]
        public bool PickEnabled
        {
            get
            {
                // The flag lives in SceneLoader's display setting, keyed by the line's ID.
                return Dranonor.SceneLoader.Instance.GetDisplaySetting().GetPickable(target.ID);
            }
            set
            {
                Dranonor.SceneLoader.Instance.GetDisplaySetting().SetPickable(target.ID, value);
            }
        }
    }
}
