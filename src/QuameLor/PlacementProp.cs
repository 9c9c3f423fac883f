/*
 * Exposes a placed model's fields to the property editor: model ID, custom ID, name, size, height
 * above floor, Y rotation, animation choice and playback, preview flags, data reception, custom
 * properties and a saved viewpoint. Most properties pass straight through to the Placement. The
 * custom ID is buffered in tempID and committed by EditEndUseID. The animation entries use a
 * DropList built in SetTarget, whose ChangeIndex callback points back at ChangeAnim. Reset drops
 * that callback and the list, so the shared instance starts clean when the selection changes.
 */
using System;
using UnityEngine;
using Dranonor;
using System.Collections.Generic;
using QuameLor;

namespace QuameLor
{
    [Beebyte.Obfuscator.Skip]
    public class PlacementProp : ObjectProp
    {
        public string Title = "物品属性设置";
        Dranonor.Placement target;

        
        string tempID;
        /// <summary>
        /// Animation picker built from the placement's clips; it stays null when the placement has
        /// no valid animation info.
        /// </summary>
        DropList animInfo;

        public PlacementProp(Dranonor.Placement plc)
        {
            SetTarget(plc);
        }

        public void SetTarget(Dranonor.Placement plc)
        {
            if (plc != null && target != plc)
            {
                target = plc;
                tempID = target.UserID;

                // Outside Reset, animInfo is only replaced here, so a placement without valid
                // animation keeps whatever list was left unless Reset ran first. PropWarper calls
                // Reset when the selection changes.
                if(target.animInfo != null && target.animInfo.invalid == false)
                {
                    animInfo = new DropList(target.animInfo.animClips, target.animInfo.curAnim);
                    // The list calls ChangeAnim when the chosen index changes.
                    animInfo.ChangeIndex = ChangeAnim;
                }
            }
        }

        public override void Reset()
        {
            target = null;
            tempID = string.Empty;

            if (animInfo != null)
            {
                // Unhooking first keeps the dropped list from calling back into this prop.
                animInfo.ChangeIndex = null;
                animInfo = null;
            }
        }


        [Prop("模型ID")]
        public string BundleId
        {
            // The empty setter makes this a display-only value.
            get
            {
                return target.BundleId;
            }
            set 
            {
                
            }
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
        /// Returns the raw input after a successful change or clear. Returns the placement's
        /// current UserID when the ID belongs to another object or nothing changed, so the field
        /// reverts.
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

            // UserObjectManager looks up the trimmed ID; only a null result lets the ID be
            // applied.
            Dranonor.BaseObject cur = Dranonor.UserObjectManager.Instance.FindObject(value);
            if (cur == null)
            {
                if (target.UserID != value)
                {
                    Dranonor.CommandManager.Instance.Execute(new CmdChangeUserID(target, value));
                    return uid;
                }
            }
            else if(cur != target)
            {
                if(Dranonor.InfoPushPanel.Instance != null)
                {
                    Dranonor.InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + value, 3.0f);
                }
                else
                {
                    Debug.Log("存在同名的UserID : " + value);
                }
                
                // The clashing object, not the placement, gets the ColorFlash component, tagged
                // with its own ID.
                Dranonor.ColorFlash cf = cur.gameObject.AddComponent<Dranonor.ColorFlash>();
                cf.id = cur.ID;
            }

            return target.UserID;

        }

        [Prop("名称")]
        public string Name
        {
            get
            {
                return target.Name;
            }
            set
            {
                target.Name = value;
            }
        }

        [Prop("尺寸","EndBodySize")]
        public Vector3 BodySize
        {
            get
            {
                return target.BodySize;
            }
            set
            {
                target.BodySize = value;
            }
        }



        /// <summary>
        /// Named by BodySize's Prop attribute; it logs the final size and returns it unchanged.
        /// </summary>
        public object EndBodySize(object size)
        {
            Debug.Log("end" + size.ToString());
            return size;
        }



        [Prop("悬空")]
        public float AboveFloor
        {
            get
            {
                return target.AboveFloor;
            }
            set
            {
                target.AboveFloor = value;
            }
        }

        [Prop("旋转")]
        public float RotYAngle
        {
            get
            {
                return target.RotYAngle;
            }
            set
            {
                target.RotYAngle = value;
            }
        }

        /// <summary>
        /// The third Prop argument names PlayAnimShowCheck, which reports whether the placement has
        /// usable animation info.
        /// </summary>
        [Prop("动画","","PlayAnimShowCheck")]
        public DropList Anim
        {
            get
            {
                return animInfo;
            }
            set
            {
                
            }
        }

        [Prop("播放动画","","PlayAnimShowCheck")]
        public bool PlayAnim
        {
            get
            {
                // Dereferences target.animInfo directly, so this entry depends on
                // PlayAnimShowCheck returning true.
                return target.animInfo.IsPlay;
            }
            set
            {
                // Play or Stop runs only when the requested state differs from IsPlay.
                if(value && !target.animInfo.IsPlay)
                {
                    target.animInfo.Play();
                }
                else if(!value && target.animInfo.IsPlay)
                {
                    target.animInfo.Stop();
                }
 
            }
        }

        /// <summary>
        /// Returns false when there is no target, no animation info, or animation info marked
        /// invalid.
        /// </summary>
        public bool PlayAnimShowCheck()
        {
            if(target == null || target.animInfo == null || target.animInfo.invalid == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The index argument is not read; the chosen clip name comes from the list's CurItem.
        /// </summary>
        void ChangeAnim(int idx)
        {
            string animName = animInfo.CurItem;
            target.animInfo.SetAnim(animName);
        }

        [Prop("预览时隐藏")]
        public bool PreviewHide
        {
            get
            {
                return Dranonor.SceneLoader.Instance.GetDisplaySetting().GetHidden(target.ID);
            }
            set
            {
                Dranonor.SceneLoader.Instance.GetDisplaySetting().SetHidden(target.ID, value);
            }
        }

        [Prop("预览时可选")]
        public bool PickEnabled
        {
            get
            {
                return Dranonor.SceneLoader.Instance.GetDisplaySetting().GetPickable(target.ID);
            }
            set
            {
                Dranonor.SceneLoader.Instance.GetDisplaySetting().SetPickable(target.ID, value);
            }
        }

        [Prop("接收数据")]
        public bool ReceiveDataEnabled
        {
            get
            {
                return target.ReceiveDataEnabled;
            }
            set
            {
                target.ReceiveDataEnabled = value;
            }
        }

        [Prop(1, "___")]
        [Prop(2, "自定义属性")]
        public Dictionary<string, string> PropDict
        {
            get
            {
                // Returns whatever target.propertyDict yields, with no copy made here.
                return target.propertyDict;
            }
            set
            {
                target.propertyDict = value;
            }
        }

        [Prop(10, "___")]
        [Prop(11, "保存视点")]
        public void SaveCamera()
        {
            // Both points are read from the orbit camera in world space.
            Vector3 camPos = Dranonor.OrbitCamera.Instance.cam.transform.position;
            Vector3 targetPos = Dranonor.OrbitCamera.Instance.target.transform.position;

            Vector3 newCamPos = target.transform.InverseTransformPoint(camPos); //世界坐标的相机位置转为相对物体的相对坐标
            Vector3 newTargetPos = target.transform.InverseTransformPoint(targetPos); //世界坐标的target位置转为相对物体的相对坐标

            // Stored as { camera, look target }, both relative to the placement's transform,
            // including its rotation and scale.
            target.CamInfo = new Vector3[] { newCamPos, newTargetPos };
        }
    }
}
