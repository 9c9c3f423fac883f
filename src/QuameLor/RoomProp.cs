/*
 * Edits a room through its Floor. The custom ID and name belong to the room returned by GetRoom,
 * while block size, height and the pick flag belong to the floor. The custom ID is held in tempID
 * and committed through EditEndUseID, with the CmdChangeUserID command issued against the room.
 */
using System;
using UnityEngine;
using Dranonor;

namespace QuameLor
{
    [Beebyte.Obfuscator.Skip]
    public class RoomProp : ObjectProp
    {
        public string Title = "房间属性设置";
        Floor target;

        string tempID;

        public RoomProp(Floor floor)
        {
            SetTarget(floor);
        }

        public void SetTarget(Floor floor)
        {
            if (floor != null && target != floor)
            {
                target = floor;
                // tempID is seeded from the room, not the floor.
                tempID = target.GetRoom().UserID;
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
        /// Every read and command goes to target.GetRoom(). Returns the raw input after a change or
        /// clear, and the room's current UserID after a clash or no change.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string value = ((string)uid).Trim();
            if (string.IsNullOrEmpty(value))
            {
                if (target.GetRoom().UserID != value)
                {
                    Dranonor.CommandManager.Instance.Execute(new CmdChangeUserID(target.GetRoom(), string.Empty));
                }

                return uid;
            }

            // The clash test compares the found object with the room, so an ID already on this
            // room is not treated as taken.
            Dranonor.BaseObject cur = Dranonor.UserObjectManager.Instance.FindObject(value);
            if (cur == null)
            {
                if (target.GetRoom().UserID != value)
                {
                    Dranonor.CommandManager.Instance.Execute(new CmdChangeUserID(target.GetRoom(), value));
                    return uid;
                }
            }
            else if (cur != target.GetRoom())
            {
                if(Dranonor.InfoPushPanel.Instance != null)
                {
                    Dranonor.InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + value, 3.0f);
                }
                else
                {
                    Debug.Log("存在同名的UserID : " + value);
                }
                
                // The other holder of the ID gets a ColorFlash tagged with its ID; the room keeps
                // its old ID.
                Dranonor.ColorFlash cf = cur.gameObject.AddComponent<Dranonor.ColorFlash>();
                cf.id = cur.ID;
            }

            return target.GetRoom().UserID;

        }

        [Prop("名称")]
        public string Name
        {
            get
            {
                return target.GetRoom().Name;
            }
            set
            {
                target.GetRoom().Name = value;
            }
        }

        [Prop("贴图尺寸")]
        public Vector2 BlockSize
        {
            get
            {
                return target.BlockSize;
            }
            set
            {
                target.BlockSize = value;
            }
        }

        [Prop("离地高度")]
        public float Height
        {
            get
            {
                return target.Height;
            }
            set
            {
                target.Height = value;
            }
        }


        [Prop("预览时可选")]
        public bool PickEnabled
        {
            get
            {
                // Keyed by the floor's ID, not the room's.
                return Dranonor.SceneLoader.Instance.GetDisplaySetting().GetPickable(target.ID);
            }
            set
            {
                Dranonor.SceneLoader.Instance.GetDisplaySetting().SetPickable(target.ID, value);
            }
        }
    }
}
