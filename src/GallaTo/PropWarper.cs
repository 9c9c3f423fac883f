/*
 * Maps a selected scene object to one of a set of shared property adapters, whose attributed
 * properties and methods expose that object's editable values; GetPropWarper picks the adapter by
 * the object's type and binds it. Each adapter holds one target, and most also hold a pending
 * custom ID string that is edited through UserID and committed by EditEndUseID through
 * CommandManager after a uniqueness check. GetPropWarper remembers the previous target and adapter
 * and resets adapters when either changes. An adapter therefore reloads only for a new object and
 * keeps pending edits while the same object stays selected.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace GallaTo
{
    using Dranonor;
    using Beebyte.Obfuscator;

    [Skip]
    public static class PropWarper
    {
        /// <summary>
        /// Shared adapters built with no target; the guarded SetTarget calls ignore null, while
        /// FloorProp and TextProp simply store it.
        /// </summary>
        private static PlacementProp plcProp = new PlacementProp(null);
        private static BuildingProp buildProp = new BuildingProp(null);
        private static FloorProp floorProp = new FloorProp(null);
        private static RoomProp roomProp = new RoomProp(null);
        private static DoorProp doorProp = new DoorProp(null);
        private static TextProp textProp = new TextProp(null);
        private static RouteProp routeProp = new RouteProp(null);
        private static PipelineProp lineProp = new PipelineProp(null);
        private static LeakWaterLineProp waterProp = new LeakWaterLineProp(null);
        private static WallProp wallProp = new WallProp(null);
        private static PrefabWallProp prefabWallProp = new PrefabWallProp(null);

        /// <summary>
        /// The last adapter returned and the last object passed; comparing against these decides
        /// when to reset.
        /// </summary>
        private static ObjectProp prevProp = null;
        private static object prevTarget = null;

        /// <summary>
        /// Extension method, callable as obj.GetPropWarper(). The same adapter instance serves
        /// every object of a kind, so only one object per kind can be bound at a time.
        /// </summary>
        public static object GetPropWarper(this object target)
        {
            // A null target clears the binding, so the next object always counts as new.
            if (target == null)
            {
                if (prevProp != null) { prevProp.Reset(); prevProp = null; }
                prevTarget = target;
                return null;
            }

            bool diff = false;
            // Resetting first clears the adapter's target, so the SetTarget below, which skips a
            // target it already holds, reloads the ID, the animation list and the cached angle.
            if (prevTarget != target)
            {
                if (prevProp != null) { prevProp.Reset();  }

                diff = true;
            }

            ObjectProp pp = null;

            // Only the first matching test applies: DoorOrWindow comes before Placement, Ceiling,
            // HungCeiling and Roof come before Floor, and PrefabWall comes before Wall, so an
            // object that matches both gets the earlier adapter.
            if (target is DoorOrWindow)
            {
                // diff tells SetTarget whether the object has changed since the last call.
                doorProp.SetTarget(target as DoorOrWindow, diff); 
                pp = doorProp;
            }
            else if (target is Placement)
            {
                Placement plc = target as Placement;
                // Placements of class BIAODAI get no adapter, so pp stays null and the call
                // returns null after resetting the previous adapter.
                if (plc.ClsID != CLASS_TYPE.BIAODAI)
                {
                    plcProp.SetTarget(plc, diff);
                    pp = plcProp;
                }
            }           
            else if (target is Building) { buildProp.SetTarget(target as Building, diff); pp = buildProp; }
            else if (target is Ceiling) { floorProp.SetTarget(target as Floor, diff); floorProp.Title = Language.get("天花板属性设置"); pp = floorProp; }
            else if (target is HungCeiling) { floorProp.SetTarget(target as Floor, diff); floorProp.Title = Language.get("吊顶属性设置"); pp = floorProp; }
            else if (target is Roof) { floorProp.SetTarget(target as Floor, diff); floorProp.Title = Language.get("天花板属性设置"); pp = floorProp; }
            else if (target is Floor) { roomProp.SetTarget(target as Floor, diff); pp = roomProp; }
            else if (target is Text3D) { textProp.SetTarget(target as Text3D, diff); pp = textProp; }
            else if (target is Route) { routeProp.SetTarget(target as Route, diff); pp = routeProp; }
            else if (target is PipeLine) { lineProp.SetTarget(target as PipeLine, diff); pp = lineProp; }
            else if (target is LeakWaterLine) { waterProp.SetTarget(target as LeakWaterLine, diff); pp = waterProp; }
            else if (target is PrefabWall) { prefabWallProp.SetTarget(target as PrefabWall, diff); pp = prefabWallProp; }
            else if (target is Wall) { wallProp.SetTarget(target as Wall, diff); pp = wallProp; }

            // Switching to another adapter, or to none, resets the old one so that it drops its
            // target and detaches its animation callback.
            if (pp != prevProp)
            {
                if (prevProp != null) prevProp.Reset();
                prevProp = pp;
            }

            // Recorded even when no adapter matched, so passing the same object again is not
            // treated as new.
            prevTarget = target;
            return pp;
        }
    }

    /// <summary>
    /// Base of all adapters; Reset does nothing unless overridden, so FloorProp and TextProp keep
    /// their target after a reset.
    /// </summary>
    [Skip]
    public class ObjectProp
    {
        public ObjectProp() { } 

        public virtual void Reset() { }
    }

    [Skip]
    public class PlacementProp : ObjectProp
    {
        Placement target;
        /// <summary>
        /// Pending custom ID text shown in the field; only EditEndUseID writes an ID to the object.
        /// </summary>
        string tempID;
        DropList animInfo;
        public string Title = "物品属性设置";

        public PlacementProp(Placement plc)
        {
            SetTarget(plc, true);
        }

        /// <summary>
        /// Loads only when given a new, non-null placement. The animation list is built only when
        /// the placement has valid clips; otherwise it stays as Reset left it.
        /// </summary>
        public void SetTarget(Placement plc, bool first)
        {
            if (plc != null && target != plc)
            {
                target = plc;
                tempID = target.UserID;

                if (target.animInfo != null && !target.animInfo.invalid && target.animInfo.animClips.Length > 0)
                {
                    animInfo = new DropList(target.animInfo.animClips, target.animInfo.curAnim);
                    // Picking an entry in the list calls ChangeAnim, which sets the chosen clip on
                    // the placement.
                    animInfo.ChangeIndex = ChangeAnim;
                }

                // Cached so that the RotYAngle setter can ignore unchanged writes.
                rotYAngle = target.RotYAngle;
            }
        }

        public override void Reset()
        {
            target = null;
            tempID = string.Empty;
            if (animInfo != null)
            {
                // Detaching the callback keeps the old list from driving a placement that is no
                // longer bound.
                animInfo.ChangeIndex = null;
                animInfo = null;
            }
        }

        [PropAttribute("模型ID")]
        public string BundleId
        {
            get
            {
                return target.BundleId;
            }
            // The empty setter makes the bundle ID display-only.
            set{ }
        }

        /// <summary>
        /// The second attribute argument names the method run when editing ends; until then, typing
        /// only updates tempID.
        /// </summary>
        [PropAttribute("自定义ID", "EditEndUseID")]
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
        /// Commits the edited ID and returns the text the field should show. The input is trimmed,
        /// and empty text clears the ID. An ID that no object uses is applied through a
        /// CmdChangeUserID command. An ID owned by another object is refused and reported, and that
        /// object gets a ColorFlash. Example: the bound object has "P1" and the user types "P2",
        /// which is held elsewhere, so "P1" is returned.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            // This local hides the tempID field, which is not changed here.
            string tempID = ((string)uid).Trim();
            if (string.IsNullOrEmpty(tempID))
            {
                if (target.UserID != tempID) { CommandManager.Instance.Execute(new CmdChangeUserID(target, string.Empty)); }

                return uid;
            }

            BaseObject obj = UserObjectManager.Instance.FindObject(tempID);
            if (obj == null)
            {
                // If the object already has this ID, no command runs and the bound ID is returned
                // below.
                if (target.UserID != tempID) { CommandManager.Instance.Execute(new CmdChangeUserID(target, tempID)); return uid; }
            }
            else if (obj != target)
            {

                if (InfoPushPanel.Instance != null) InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tempID, 3.0f);
                else { Debug.Log("存在同名的UserID : " + tempID); }

                ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                cf.id = obj.ID;
            }

            return target.UserID;
        }

        [PropAttribute("名称")]
        public string Name
        {
            get { return target.Name; }
            set { target.Name = value; }
        }

        [PropAttribute("尺寸", "EndBodySize")]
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
        /// Logs the size and returns it unchanged, so the edit stands as typed.
        /// </summary>
        public object EndBodySize(object size)
        {
            Debug.Log("end" + size.ToString());
            return size;
        }

        [PropAttribute("悬空")]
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

        float rotYAngle;
        [PropAttribute("旋转")]
        public float RotYAngle
        {
            get
            {
                return rotYAngle;
            }
            set
            {
                // Writes reach the placement only when the value differs from the cached one, so
                // redrawing the same value on each pass does nothing.
                if (rotYAngle != value)
                {
                    rotYAngle = value;
                    target.RotYAngle = value;
                }
            }
        }

        /// <summary>
        /// The third argument names PlayAnimShowCheck, the check that gates showing this entry and
        /// PlayAnim.
        /// </summary>
        [PropAttribute("动画", "", "PlayAnimShowCheck")]
        public DropList Anim
        {
            get
            {
                return animInfo;
            }
            set { }
        }

        [PropAttribute("播放动画", "", "PlayAnimShowCheck")]
        public bool PlayAnim
        {
            get
            {
                // Precondition: PlayAnimShowCheck holds, since animInfo is read here without a
                // check.
                return target.animInfo.IsPlay;
            }
            set
            {
                // Play and Stop run only when the state changes, so repeated writes of the same
                // flag do nothing.
                if (value && !target.animInfo.IsPlay)
                    target.animInfo.Play();
                else if (!value && target.animInfo.IsPlay)
                    target.animInfo.Stop();
            }
        }

        public bool PlayAnimShowCheck()
        {
            if (target == null || target.animInfo == null || target.animInfo.invalid)
                return false;
            return true;
        }

        void ChangeAnim(int idx)
        {
            // The clip name comes from the list's current item, not from idx.
            string idle = animInfo.CurItem;
            target.animInfo.SetAnim(idle);
        }

        [PropAttribute("预览时隐藏")]
        public bool PreviewHide
        {
            get
            {
                // Stored in the scene's display setting under the object's ID, not on the object
                // itself.
                return SceneLoader.Instance.GetDisplaySetting().GetHidden(target.ID);
            }
            set
            {
                SceneLoader.Instance.GetDisplaySetting().SetHidden(target.ID, value);
            }
        }

        [PropAttribute("预览时可选")]
        public bool PickEnabled
        {
            get
            {
                return SceneLoader.Instance.GetDisplaySetting().GetPickable(target.ID);
            }
            set
            {
                SceneLoader.Instance.GetDisplaySetting().SetPickable(target.ID, value);
            }
        }

        [PropAttribute("接收数据")]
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
        [PropAttribute(1, "___")]
        [PropAttribute(2, "自定义属性")]
        public Dictionary<string, string> PropDict
        {
            get
            {
                // Returns the object's own dictionary, so entries edited through it change the
                // object directly.
                return target.propertyDict;
            }

            set
            {
                target.propertyDict = value;
            }
        }

        [PropAttribute(10, "___")]
        [PropAttribute(11, "保存视点")]
        public void SaveCamera()
        {
            // Both positions are converted into the placement's local space, so the saved
            // viewpoint moves, turns and scales with the object; CamInfo holds the camera position
            // first and the look-at point second.
            Vector3 camPos = OrbitCamera.Instance.cam.transform.position;
            Vector3 targetPos = OrbitCamera.Instance.target.transform.position;

            Vector3 viewInCam = target.transform.InverseTransformPoint(camPos);
            Vector3 targetInCam = target.transform.InverseTransformPoint(targetPos);

            target.CamInfo = new Vector3[2] { viewInCam, targetInCam };
        }
    }

    [Skip]
    public class BuildingProp : ObjectProp
    {
        private Building target;
        private string tempID;
        public string Title = "建筑属性设置";

        public BuildingProp(Building bd)
        {
            SetTarget(bd, true);
        }

        public void SetTarget(Building bd, bool first)
        {
                // Same reload rule as PlacementProp: only a new, non-null building replaces the
                // target and its ID text.
                if (bd != null && target != bd)
                {
                    target = bd;
                    tempID = target.UserID;
                }
        }

        public override void Reset()
        {
            target = null; 
            tempID = string.Empty;
        }

        [PropAttribute("自定义ID", "EditEndUseID")]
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
        /// Same commit rules as PlacementProp.EditEndUseID.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string tempID = ((string)uid).Trim();
            if (string.IsNullOrEmpty(tempID))
            {
                if (target.UserID != tempID) { CommandManager.Instance.Execute(new CmdChangeUserID(target, string.Empty)); }

                return uid;
            }

            BaseObject obj = UserObjectManager.Instance.FindObject(tempID);
            if (obj == null)
            {
                if (target.UserID != tempID) { CommandManager.Instance.Execute(new CmdChangeUserID(target, tempID)); return uid; }
            }
            else if (obj != target)
            {
                InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tempID, 3.0f);
                ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                cf.id = obj.ID;
            }

            return target.UserID;
        }

        [PropAttribute("名称")]
        public string Name
        {
            get { return target.Name; }
            set { target.Name = value; }
        }

        [PropAttribute("宽度")]
        public float Width
        {
            get
            {
                return target.Volume.z;
            }
            set
            {
                // Volume is copied, changed and assigned back because Vector3 is a value type;
                // width is the z size and length is the x size.
                Vector3 size = target.Volume;
                size.z = value;
                target.Volume = size;
            }
        }

        [PropAttribute("长度")]
        public float Lenth
        {
            get
            {
                return target.Volume.x;
            }
            set
            {
                Vector3 size = target.Volume;
                size.x = value;
                target.Volume = size;
            }
        }

        [PropAttribute("下沉")]
        public float Snik
        {
            // Sinking is the depth below zero: y = -2.5 reads as 2.5, and any y at or above 0
            // reads as 0.
            get
            {
                float sk = target.transform.position.y;
                if (sk >= 0)
                {
                    sk = 0;
                }
                else
                {
                    sk = Mathf.Abs(sk);
                }
                return sk;
            }
            set
            {
                // Clamped to 0..50 and stored as a negative y: 70 gives y = -50 and -3 gives y =
                // 0, so any write also brings a raised building down to 0.
                float sk = Mathf.Clamp(value, 0, 50);
                var pos = target.transform.position;
                pos.y = -sk;
                target.transform.position = pos;
            }
        }

        [PropAttribute(1, "___")]
        [PropAttribute(2, "自定义属性")]
        public Dictionary<string, string> PropDict
        {
            get
            {
                return target.propertyDict;
            }

            set
            {
                target.propertyDict = value;
            }
        }
    }

    [Skip]
    public class FloorProp : ObjectProp
    {
        Floor target;

        /// <summary>
        /// Overwritten by GetPropWarper for each floor kind.
        /// </summary>
        public string Title = "地板属性设置";

        public FloorProp(Floor floor)
        {
            SetTarget(floor, true);
        }

        /// <summary>
        /// Stores the floor unconditionally, null included; no Reset override clears it.
        /// </summary>
        public void SetTarget(Floor floor, bool first)
        {
            target = floor;
        }

        [PropAttribute("贴图尺寸", "EndSize")]
        public Vector2 BlockSize
        {
            get
            {
                return target.BlockSize;
            }
            set
            {
                // The room is rebuilt only when the size changes by more than 1e-5, so redrawing
                // the same value costs nothing.
                if (!Dranonor.Util.Vector2Equal(target.BlockSize, value, 1e-5f))
                {
                    target.BlockSize = value;
                    target.GetRoom().Build();
                }

            }
        }

        public object EndSize(object size)
        {
            Debug.Log("end" + size.ToString());
            return size;
        }

        [PropAttribute("离地高度")]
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
    }
    
    /// <summary>
    /// Edits a room through one of its floors. ID, name and custom properties go to
    /// floor.GetRoom(), while BlockSize, Height and pickability use the floor itself.
    /// </summary>
    [Skip]
    public class RoomProp : ObjectProp
    {
        Floor target;
        string tempID;
        public string Title = "房间属性设置";

        public RoomProp(Floor floor)
        {
            SetTarget(floor, true);
        }

        public void SetTarget(Floor floor, bool first)
        {
                if (floor != null && target != floor)
                {
                    target = floor;
                    // The pending ID text is the room's, not the floor's.
                    tempID = target.GetRoom().UserID;
                }
        }

        public override void Reset()
        {
            target = null; 
            tempID = string.Empty;
        }

        [PropAttribute("自定义ID", "EditEndUseID")]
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
        /// Same commit rules as PlacementProp.EditEndUseID, with the room as the object that owns
        /// the ID.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string tempID = ((string)uid).Trim();
            if (string.IsNullOrEmpty(tempID))
            {
                if (target.GetRoom().UserID != tempID) { CommandManager.Instance.Execute(new CmdChangeUserID(target.GetRoom(), string.Empty)); }

                return uid;
            }

            BaseObject obj = UserObjectManager.Instance.FindObject(tempID);
            if (obj == null)
            {
                if (target.GetRoom().UserID != tempID) { CommandManager.Instance.Execute(new CmdChangeUserID(target.GetRoom(), tempID)); return uid; }
            }
            else if (obj != target.GetRoom())
            {

                if (InfoPushPanel.Instance != null)
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tempID, 3.0f);
                else
                    Debug.Log("存在同名的UserID : " + tempID);

                ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                cf.id = obj.ID;
            }

            return target.GetRoom().UserID;
        }
        

        [PropAttribute("名称")]
        public string Name
        {
            get { return target.GetRoom().Name; }
            set { target.GetRoom().Name = value; }
        }

        [PropAttribute("贴图尺寸")]
        public Vector2 BlockSize
        {
            get
            {
                return target.BlockSize;
            }
            set
            {
                // Unlike FloorProp.BlockSize, this writes straight through with no rebuild and no
                // tolerance check.
                target.BlockSize = value;
            }
        }

        [PropAttribute("离地高度")]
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

        [PropAttribute("预览时可选")]
        public bool PickEnabled
        {
            get
            {
                // Keyed by the floor's ID, not the room's.
                return SceneLoader.Instance.GetDisplaySetting().GetPickable(target.ID);
            }
            set
            {
                SceneLoader.Instance.GetDisplaySetting().SetPickable(target.ID, value);
            }
        }

        [PropAttribute(1, "___")]
        [PropAttribute(2, "自定义属性")]
        public Dictionary<string, string> PropDict
        {
            get
            {
                return target.GetRoom().propertyDict;
            }

            set
            {
                target.GetRoom().propertyDict = value;
            }
        }
    }
    
    [Skip]
    public class DoorProp : ObjectProp
    {
        DoorOrWindow target;
        string tempID;
        public string Title = "门窗属性设置";

        public DoorProp(DoorOrWindow door)
        {
            SetTarget(door, true);
        }

        public void SetTarget(DoorOrWindow door, bool first)
        {
                // Same reload rule as PlacementProp.SetTarget.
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

        [PropAttribute("自定义ID", "EditEndUseID")]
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

        public object EditEndUseID(object uid)
        {
            string tempID = ((string)uid).Trim();
            if (string.IsNullOrEmpty(tempID))
            {
                if (target.UserID != tempID) { CommandManager.Instance.Execute(new CmdChangeUserID(target, string.Empty)); }

                return uid;
            }

            BaseObject obj = UserObjectManager.Instance.FindObject(tempID);
            if (obj == null)
            {
                if (target.UserID != tempID) { CommandManager.Instance.Execute(new CmdChangeUserID(target, tempID)); return uid; }
            }
            else if (obj != target)
            {

                if (InfoPushPanel.Instance != null)
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tempID, 3.0f);
                else
                    Debug.Log("存在同名的UserID : " + tempID);

                ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                cf.id = obj.ID;
            }

            return target.UserID;
        }
        
        [PropAttribute("门窗尺寸")]
        public Vector3 Size
        {
            get
            {
                return target.Size;
            }
            set
            {
                // Rebuilds the door and then the wall it sits in; nothing runs when the new size
                // is within 1e-5 of the current one.
                if (!Dranonor.Util.Vector3Equal(target.Size, value, 1e-5f))
                {
                    target.Size = value;
                    target.Build();

                    Wall wall = target.AttachWall;
                    wall.BuildAboutDoorOrWinsInfo();
                }
            }
        }

        [PropAttribute("离地高度 ")]
        public float AboveHeight
        {
            get
            {
                return target.Suspend;
            }
            set
            {
                if (!Dranonor.Util.FloatEqual(target.Suspend, value, 1e-5f))
                {
                    float initVal = value;
                    DoorOrWindow door = this.target;
                    Wall wall = door.AttachWall;
                    
                    // totalHei is the height of the door's top above the floor; for an inclined
                    // door, only the vertical part of its height along InclineDir counts. Example:
                    // a height of 2 projected onto a 45-degree incline gives 1.
                    float totalHei;
                    if (target.InclineDir != Vector3.zero)   //斜坡门窗
                        totalHei = initVal + Vector3.Project(door.Size.y * Vector3.up, door.InclineDir).y;
                    else
                        totalHei = initVal + door.Size.y;

                    // Out-of-range values are refused with a prompt and leave the door unchanged.
                    // Example: with a wall 3.0 high and a door 2.1 high, an input of 1.0 gives 3.1
                    // and is refused, while 0.5 gives 2.6 and is applied.
                    if ((totalHei) > wall.Height || (totalHei) < 0)
                    {
                        PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                        return;
                    }

                    // Clears any earlier out-of-range prompt once a value fits.
                    PromptPanel.Instance.ShowInfo(string.Empty);
                    door.Suspend = initVal;
                    door.Build();

                    wall.BuildAboutDoorOrWinsInfo();
                }
            }
        }

        [PropAttribute(1, "改变开门方向")]
        public void ChangeOpenDir()
        {
            target.ChangeOpenDir();
        }

        [PropAttribute(2, "是否打开")]
        public bool Opened
        {
            get
            {
                return !target.GetDecorateParam().IsClosed;
            }
            set
            {
                // Open and Close run only when the state changes; the getter reads the state from
                // GetDecorateParam, while this setter reads target.IsClosed.
                if (value && target.IsClosed)
                {
                    target.Open();
                }
                else if (!value && !target.IsClosed)
                {
                    target.Close();
                }
            }
        }

        [PropAttribute(3, "___")]
        [PropAttribute(4, "自定义属性")]
        public Dictionary<string, string> PropDict
        {
            get
            {
                return target.propertyDict;
            }

            set
            {
                target.propertyDict = value;
            }
        }
    }

    [Skip]
    public class TextProp : ObjectProp
    {
        Text3D target;
        public string Title = "文属性设置";

        public TextProp(Text3D text)
        {
            SetTarget(text, true);
        }

        /// <summary>
        /// Stores the text object unconditionally; with no Reset override, it stays bound after a
        /// reset.
        /// </summary>
        public void SetTarget(Text3D text, bool first)
        {
            target = text;
        }

        [PropAttribute("内容")]
        public string Content
        {
            get
            {
                return target.Text;
            }
            set
            {
                target.Text = value;
            }
        }

        [PropAttribute("大小 ")]
        public int FontSize
        {
            get
            {
                return target.GetFontSize();
            }
            set
            {
                target.SetFontSize(value);
            }
        }

        [PropAttribute("悬空")]
        public float AboveHeight
        {
            get
            {
                return target.Suspend;
            }
            set
            {
                target.Suspend = value;
            }
        }

        [PropAttribute("角度")]
        public float Angle
        {
            get
            {
                return target.RotateY;
            }
            set
            {
                // Angle here and orientation in HV rebuild the text only when the value actually
                // changes; content, font size and height are written straight through.
                if (!Dranonor.Util.FloatEqual(target.RotateY, value, 1e-5f))
                {
                    target.RotateY = value;
                    target.Build();
                }
            }
        }

        [PropAttribute("水平或垂直")]
        public bool HV
        {
            get
            {
                return target.IsVertical;
            }
            set
            {
                if (target.IsVertical != value)
                {
                    target.IsVertical = value;
                    target.Build();
                }
            }
        }
    }

    [Skip]
    public class RouteProp : ObjectProp
    {
        Route target;
        string tempID;
        public string Title = "线路属性设置";

        public RouteProp(Route route)
        {
            SetTarget(route, true);
        }

        public void SetTarget(Route route, bool first)
        {
                // Same reload rule as PlacementProp.SetTarget.
                if (route != null && target != route)
                {
                    target = route;
                    tempID = target.UserID;
                }
        }

        public override void Reset()
        {
            target = null; 
            tempID = string.Empty;
        }

        [PropAttribute("自定义ID", "EditEndUseID")]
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
        /// Same commit rules as PlacementProp.EditEndUseID, applied to the route.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string tempID = ((string)uid).Trim();
            if (string.IsNullOrEmpty(tempID))
            {
                if (target.UserID != tempID) { CommandManager.Instance.Execute(new CmdChangeUserID(target, string.Empty)); }

                return uid;
            }

            BaseObject obj = UserObjectManager.Instance.FindObject(tempID);
            if (obj == null)
            {
                if (target.UserID != tempID) { CommandManager.Instance.Execute(new CmdChangeUserID(target, tempID)); return uid; }
            }
            else if (obj != target)
            {

                if (InfoPushPanel.Instance != null)
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tempID, 3.0f);
                else
                    Debug.Log("存在同名的UserID : " + tempID);

                ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                cf.id = obj.ID;
            }

            return target.UserID;
        }

        [PropAttribute("预览时隐藏")]
        public bool PreviewHide
        {
            get
            {
                // As in PlacementProp, stored in the scene display setting under the route's ID.
                return SceneLoader.Instance.GetDisplaySetting().GetHidden(target.ID);
            }
            set
            {
                SceneLoader.Instance.GetDisplaySetting().SetHidden(target.ID, value);
            }
        }

        [PropAttribute("预览时可选")]
        public bool PickEnabled
        {
            get
            {
                return SceneLoader.Instance.GetDisplaySetting().GetPickable(target.ID);
            }
            set
            {
                SceneLoader.Instance.GetDisplaySetting().SetPickable(target.ID, value);
            }
        }

    }

}
