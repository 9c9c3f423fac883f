/*
 * Exposes a pipeline's editable properties to a property panel: a buffered custom ID, the section
 * radius and two preview display flags. SetTarget binds the pipeline and copies its ID into
 * tempID. The UserID setter only edits that buffer, and EditEndUseID commits it through
 * CommandManager after checking uniqueness with UserObjectManager. Radius and display flags are
 * written to the pipeline or to the scene display settings as soon as they are set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Dranonor;
using Beebyte.Obfuscator;
namespace GallaTo
{
    /// <summary>
    /// 管线自身的属性
    /// </summary>
    [Skip]
    public class PipelineProp:ObjectProp
    {
        PipeLine target;
        string tempID; //自定义ID

        public string Title = "管线属性设置";

        public PipelineProp(PipeLine line)
        {
            SetTarget(line, true);
        }

        public void SetTarget(PipeLine line, bool first)
        {

            // A null line keeps the current binding. Rebinding the same pipeline is skipped so
            // that an ID edit in progress in tempID is not overwritten.
            if (line != null && target != line)
            {
                target = line;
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
            get { return tempID; }
            set
            {
                tempID = value;
            }
        }

        /// <summary>
        /// 编辑自定义ID
        /// </summary>
        /// <param name="uid"></param>
        public object EditEndUseID(object uid) {
            // Returns uid when the ID is cleared or newly applied. Otherwise it returns the
            // pipeline's current UserID, so the panel shows the value actually kept, for example
            // after a duplicate is rejected.
            string sid = ((string)uid).Trim();
            if (string.IsNullOrEmpty(sid))
            {
                if (target.UserID != sid)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(target, string.Empty));
                }
                return uid;
            }

            var obj = UserObjectManager.Instance.FindObject(sid); //查找自定义ID的物体
            if (obj == null)
            {
                if (target.UserID != sid)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(target, sid));
                    return uid;
                }
            }
            else if (obj != target)
            {
                if (InfoPushPanel.Instance != null)
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + sid, 3);
                else
                    Debug.Log("存在同名的UserID : " + sid);

                ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                cf.id = obj.ID;
            }

            return target.UserID;
        }

        [Prop("半径")]
        public float Rauis
        {
            get
            {
                return target.SectionRadius;
            }
            set
            {
                // Only a changed radius triggers SetSectionRadius and a full Build.
                if (!Util.FloatEqual(target.SectionRadius, value))
                {
                    target.SetSectionRadius(value);
                    target.Build();
                }
            }
        }

        [Prop("预览时隐藏")]
        public bool PreviewHide
        {
            get
            {
                return SceneLoader.Instance.GetDisplaySetting().GetHidden(target.ID);
            }
            set
            {
                // Written straight to the scene display settings under the pipeline's ID, with no
                // CommandManager command.
                SceneLoader.Instance.GetDisplaySetting().SetHidden(target.ID, value);
            }
        }

        [Prop("预览时可选")]
        public bool PickEnabled
        {
            set { SceneLoader.Instance.GetDisplaySetting().SetPickable(target.ID, value); }
            get { return SceneLoader.Instance.GetDisplaySetting().GetPickable(target.ID); }
        }

    }

}
