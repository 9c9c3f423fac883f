/*
 * Exposes a door or window's ID, size, height above floor, opening direction and open state to the
 * property editor. Geometry setters change the DoorOrWindow, call its Build, and then have the
 * wall it is attached to rebuild its door and window data. The height setter first checks that the
 * result still fits inside that wall. The custom ID is held as unsaved text and committed through
 * EditEndUseID with the same clash check as the other props.
 */
using System;
using UnityEngine;
using QuameLor;
using Dranonor;

namespace QuameLor
{
    [Beebyte.Obfuscator.Skip]
    public class DoorProp : ObjectProp
    {
        public string Title = "门窗属性设置";
        DoorOrWindow target;

        /// <summary>
        /// Unsaved custom ID text, committed only by EditEndUseID.
        /// </summary>
        string tempID;

        public DoorProp(DoorOrWindow door)
        {
            SetTarget(door);
        }

        public void SetTarget(DoorOrWindow door)
        {
            if (door != null && target != door)
            {
                target = door;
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
        /// The Prop attribute on UserID refers to this method by name. It returns the raw input
        /// after a successful change or clear. It returns the door's current UserID when another
        /// object holds the ID or the ID is unchanged.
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
                // Without an InfoPushPanel instance, the clash is only written to the Unity log.
                if(Dranonor.InfoPushPanel.Instance != null)
                {
                    Dranonor.InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + value, 3.0f);
                }
                else
                {
                    Debug.Log("存在同名的UserID : " + value);
                }

                Dranonor.ColorFlash cf = cur.gameObject.AddComponent<Dranonor.ColorFlash>();
                cf.id = cur.ID;
            }

            return target.UserID;

        }

        [Prop("门窗尺寸")]
        public Vector3 Size
        {
            get
            {
                return target.Size;
            }
            set
            {
                // Util.Vector3Equal decides whether the size changed; an equal size skips the
                // rebuild of both door and wall.
                if (!Util.Vector3Equal(target.Size, value))
                {
                    target.Size = value;

                    target.Build();

                    Wall parentWall = target.AttachWall;
                    parentWall.BuildAboutDoorOrWinsInfo();
                }
            }
        }


        [Prop("离地高度 ")]
        public float AboveHeight
        {
            get
            {

                return target.Suspend;

            }
            set
            {
                if (!Util.FloatEqual(target.Suspend, value))
                {
                    float height = value;
                    DoorOrWindow door = target;
                    Wall parentWall = door.AttachWall;

                    //加上门有斜角伸出墙体后的高度
                    float allHeight;
                    // The top of the opening is the height plus the door's vertical extent. With
                    // no incline, a height of 1 and Size.y of 2, that is 3. With InclineDir
                    // (1,1,0), the projection of (0,2,0) onto it is (1,1,0), so only 1 is added
                    // and the total is 2.
                    if (target.InclineDir != Vector3.zero)
                        allHeight = height + Vector3.Project(door.Size.y * Vector3.up, door.InclineDir).y;
                    else
                        allHeight = height + door.Size.y;                

                    // The check runs before Suspend is assigned, so a rejected value leaves the
                    // door and wall unchanged. For example, a total of 3 on a wall of Height 2.8
                    // shows the ExceedHeight prompt and returns.
                    if (allHeight > parentWall.Height || allHeight < 0)
                    {
                        //提示：此高度门窗已超出所在墙体高度范围！
                        PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                        return;
                    }
                    else
                    {
                        // An accepted value clears any earlier prompt by showing empty text.
                        PromptPanel.Instance.ShowInfo(string.Empty);
                    }

                    door.Suspend = height;

                    door.Build();

                    parentWall.BuildAboutDoorOrWinsInfo();
                }


            }
        }

        [Prop(1, "改变开门方向")]
        public void ChangeOpenDir()
        {
            target.ChangeOpenDir();
        }

        [Prop(2, "是否打开")]
        public bool Opened
        {
            get
            {
                // The getter reads the closed state from the decorate param, while the setter
                // tests target.IsClosed.
                return !target.GetDecorateParam().IsClosed;
            }
            set
            {
                // Open or Close is called only when the requested state differs, so setting the
                // current state does nothing.
                if(value && target.IsClosed)
                {
                    target.Open();
                }
                else if(!value && !target.IsClosed)
                {
                    target.Close();
                }
            }
        }

    }
}
