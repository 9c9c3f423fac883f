/*
 * Builds the property models that the property panel edits for a selected scene object.
 * GetPropWarper is an extension on any object: it picks one of eleven shared static models by
 * runtime type, points it at the object and returns it, or returns null when no type matches. The
 * static fields prevProp and prevTarget remember the last model and object, so a model is reset
 * whenever the selection moves to another object or another model. That reset clears the model's
 * cached edit state before SetTarget refills it. String arguments of PropAttribute, such as
 * "EditEndUseID" or "PlayAnimShowCheck", name methods of the same class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beebyte.Obfuscator;
using LitJson;

namespace Dranonor
{
    [Skip]
    public static class PropWarper
    {
        /// <summary>
        /// Built once with null targets and reused on every call, so one instance serves each
        /// object of its kind in turn.
        /// </summary>
        private static PlacementProp plcProp = new PlacementProp(null);
        private static BuildingProp buildProp = new BuildingProp(null);
        /// <summary>
        /// floorProp serves Ceiling, HungCeiling and Roof targets. Its Title is rewritten on each
        /// such call because the instance is shared.
        /// </summary>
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
        /// Model and object returned by the last call. The next call reads them to decide what to
        /// reset.
        /// </summary>
        private static ObjectProp prevProp = null;
        private static System.Object prevTarget = null;

        /// <summary>
        /// 获取对象的属性集合
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static System.Object GetPropWarper(this System.Object target)
        {
            // Null selection: the last model is reset and forgotten, so the next non-null call
            // starts fresh.
            if (target == null)
            {
                if (prevProp != null)
                {
                    prevProp.Reset();
                    prevProp = null;
                }
                prevTarget = target;
                return null;
            }

            // Resetting before SetTarget matters. The Reset overrides clear target, so the
            // SetTarget guard 'target != new' passes and tempID is reloaded from the new object.
            // Reselecting the same object skips both steps and keeps an unsaved UserID edit.
            if (prevTarget != target && prevProp != null)
            {
                prevProp.Reset();
            }
            ObjectProp prop = null;
            // The first matching branch wins, so reordering these type tests can change which
            // model an object gets. An object of none of these types leaves prop null, and null is
            // returned.
            if (target is DoorOrWindow)
            {
                doorProp.SetTarget(target as DoorOrWindow);
                prop = doorProp;
            }
            else if (target is Placement)
            {
                plcProp.SetTarget(target as Placement);
                prop = plcProp;
            }
            else if (target is Building)
            {
                buildProp.SetTarget(target as Building);
                prop = buildProp;
            }
            else if (target is Ceiling)
            {
                floorProp.SetTarget(target as Floor);
                floorProp.Title = Language.get("天花板属性设置");
                prop = floorProp;
            }
            else if (target is HungCeiling)
            {
                floorProp.SetTarget(target as Floor);
                floorProp.Title = Language.get("吊顶属性设置");
                prop = floorProp;
            }
            else if (target is Roof)
            {
                floorProp.SetTarget(target as Floor);
                floorProp.Title = Language.get("天花板属性设置");
                prop = floorProp;
            }
            else if (target is Floor)
            {
                roomProp.SetTarget(target as Floor);
                prop = roomProp;
            }
            else if (target is Text3D)
            {
                textProp.SetTarget(target as Text3D);
                prop = textProp;
            }
            else if (target is Route)
            {
                routeProp.SetTarget(target as Route);
                prop = routeProp;
            }
            else if (target is PipeLine)
            {
                lineProp.SetTarget(target as PipeLine);
                prop = lineProp;
            }
            else if (target is LeakWaterLine)
            {
                waterProp.SetTarget(target as LeakWaterLine);
                prop = waterProp;
            }
            else if (target is PrefabWall)
            {
                prefabWallProp.SetTarget(target as PrefabWall);
                prop = prefabWallProp;
            }
            else if (target is Wall)
            {
                wallProp.SetTarget(target as Wall);
                prop = wallProp;
            }
            // Switching to another kind of model resets the old one as well. When prop is null,
            // prevProp becomes null too.
            if (prop != prevProp)
            {
                if (prevProp != null)
                {
                    prevProp.Reset();
                }
                prevProp = prop;
            }
            prevTarget = target;
            return prop;
        }
    }

    /// <summary>
    /// Base of every model. Reset does nothing here, so models without an override, such as
    /// FloorProp and TextProp, keep their target after deselection.
    /// </summary>
    [Skip]
    public class ObjectProp
    {
        public virtual void Reset()
        {

        }
    }

    /// <summary>
    /// 物件属性面板实现类
    /// </summary>
    [Skip]
    public class PlacementProp : ObjectProp
    {
        public string Title = "物品属性设置";
        private Placement target;
        /// <summary>
        /// Edited UserID text. It is copied from the object only in SetTarget and written back only
        /// through EditEndUseID, so typing alone does not rename the object.
        /// </summary>
        private string tempID; // only change once
        /// <summary>
        /// Drop list built from the object's animation clips. It stays null when the object has no
        /// valid animation info.
        /// </summary>
        private DropList animInfo;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="plc"></param>
        public PlacementProp(Placement plc)
        {
            SetTarget(plc);
        }

        public void SetTarget(Placement plc)
        {
            // The same object again is ignored, which keeps tempID and animInfo. A null argument,
            // as in the static constructor call, leaves the model empty.
            if (plc != null && target != plc)
            {
                target = plc;
                tempID = target.UserID;
                if (target.animInfo != null && !target.animInfo.invalid)
                {
                    animInfo = new DropList(target.animInfo.animClips,
                        target.animInfo.curAnim);
                    // Picking an entry calls ChangeAnim, which applies the chosen clip to the
                    // current target.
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
                // The callback is detached first so a dropped list can no longer switch clips on
                // the old object.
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
            // Assignments are ignored, so the model ID is read-only in effect.
            set
            {

            }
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
        /// Commits the edited ID and returns the text the field should show. The ID is trimmed
        /// first. An empty ID clears the object's ID through CmdChangeUserID. An ID no object uses
        /// is applied the same way, and the argument is returned as given. An ID held by another
        /// object is refused: a notice is shown, that object gets a ColorFlash, and the current
        /// UserID is returned so the field reverts. Example: the object has "A" and the entry is
        /// "B", owned elsewhere; nothing changes and "A" comes back.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            // uid must be a non-null string; any other value makes Trim throw.
            string tttid = (uid as string).Trim();
            if (string.IsNullOrEmpty(tttid))
            {
                // The command runs only when the object currently has a non-empty ID.
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, string.Empty));
                }
                return uid;
            }
            // This lookup by user ID decides between applying the new ID and refusing it.
            BaseObject obj = UserObjectManager.Instance.FindObject(tttid);
            if (obj == null)
            {
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, tttid));
                    return uid;
                }
            }
            else
            {
                if (obj != target)
                {
                    if (InfoPushPanel.Instance != null)
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tttid, 3f);
                    }
                    else
                    {
                        Debug.Log("存在同名的UserID : " + tttid);
                    }
                    // The flash goes on the object that already holds the ID, not on the edited
                    // one.
                    ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                    cf.id = obj.ID;
                }
            }
            // Reached when the entry is refused or equals the ID the object already has. Returns
            // the committed ID.
            return target.UserID;
        }

        [PropAttribute("名称")]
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
        /// Logs the final size and returns it unchanged as the committed value.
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
        [PropAttribute("旋转")]
        public float RotYAngle
        {
            get { return target.RotYAngle; }
            set { target.RotYAngle = value; }
        }

        /// <summary>
        /// The third argument names PlayAnimShowCheck below, the check for a usable animation.
        /// </summary>
        [PropAttribute("动画", "", "PlayAnimShowCheck")]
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

        [PropAttribute("播放动画", "", "PlayAnimShowCheck")]
        public bool PlayAnim
        {
            get
            {
                return target.animInfo.IsPlay;
            }
            set
            {
                // Play or Stop is called only when the requested state differs from the current
                // one.
                if (value == true && !target.animInfo.IsPlay)
                {
                    target.animInfo.Play();
                }
                else if (value == false && target.animInfo.IsPlay)
                {
                    target.animInfo.Stop();
                }
            }
        }

        /// <summary>
        /// Returns false with no target, no animation info, or invalid info. The PlayAnim accessors
        /// dereference target.animInfo directly and rely on this check being true.
        /// </summary>
        public bool PlayAnimShowCheck()
        {
            if (target == null || target.animInfo == null || target.animInfo.invalid)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// idx is not read; the chosen clip name comes from animInfo.CurItem.
        /// </summary>
        private void ChangeAnim(int idx)
        {
            string animName = animInfo.CurItem;
            target.animInfo.SetAnim(animName);
        }

        [PropAttribute("预览时隐藏")]
        public bool PreviewHide
        {
            get
            {
                // Stored in the scene's display setting, keyed by target.ID, not on the object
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

        [PropAttribute(1, "___"), PropAttribute(2, "自定义属性")]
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

        [PropAttribute(10, "___"), PropAttribute(11, "保存视点")]
        public void SaveCamera()
        {

            // Both points are stored in the object's local space, so the saved view stays relative
            // to the object if it is moved or rotated. CamInfo holds the camera position first and
            // the look-at point second.
            Vector3 camPos = OrbitCamera.Instance.cam.transform.position;
            Vector3 targetPos = OrbitCamera.Instance.target.transform.position;
            Vector3 camPosL = target.transform.InverseTransformPoint(camPos);
            Vector3 targetPosL = target.transform.InverseTransformPoint(targetPos);
            target.CamInfo = new[] { camPosL, targetPosL };
        }
    }

    [Skip]
    public class BuildingProp : ObjectProp
    {
        public string Title = "建筑属性设置";
        private Building target;
        private string tempID; // only change once

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="bd"></param>
        public BuildingProp(Building bd)
        {
            SetTarget(bd);
        }

        /// <summary>
        /// Same guard and ID buffering as PlacementProp.SetTarget, without any animation list.
        /// </summary>
        public void SetTarget(Building bd)
        {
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
        /// Same commit flow as PlacementProp.EditEndUseID, except that the clash notice is always
        /// sent to InfoPushPanel.Instance.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string tttid = (uid as string).Trim();
            if (string.IsNullOrEmpty(tttid))
            {
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, string.Empty));
                }
                return uid;
            }
            BaseObject obj = UserObjectManager.Instance.FindObject(tttid);
            if (obj == null)
            {
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, tttid));
                    return uid;
                }
            }
            else
            {
                if (obj != target)
                {
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tttid, 3f);
                    ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                    cf.id = obj.ID;
                }
            }
            return target.UserID;
        }

        [PropAttribute("名称")]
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

        [PropAttribute("宽度")]
        public float Width
        {
            get
            {
                return target.Volume.z;
            }
            set
            {
                // Width maps to the Volume z component and length to the x component. Volume is
                // copied, changed and assigned back because a component of a struct returned by a
                // property cannot be set in place.
                Vector3 vol = target.Volume;
                vol.z = value;
                target.Volume = vol;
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
                Vector3 vol = target.Volume;
                vol.x = value;
                target.Volume = vol;
            }
        }

        [PropAttribute("下沉")]
        public float Snik
        {
            get
            {
                // Depth below ground is read from the y position: y = -3 gives 3, and any y at or
                // above 0 gives 0.
                float snik = target.transform.position.y;
                if (snik >= 0)
                {
                    snik = 0;
                }
                else
                {
                    snik = Mathf.Abs(snik);
                }
                return snik;
            }
            set
            {
                // Clamped to 0–50 and stored as a negative y, so 70 becomes y = -50 and reads back
                // as 50.
                float snik = Mathf.Clamp(value, 0, 50);
                Vector3 pos = target.transform.position;
                pos.y = -snik;
                target.transform.position = pos;
            }
        }

    }

    [Skip]
    public class FloorProp : ObjectProp
    {
        public string Title = "地板属性设置";
        private Floor target;

        /// <summary>
        /// 构造
        /// </summary>
        public FloorProp(Floor floor)
        {
            SetTarget(floor);
        }

        public void SetTarget(Floor floor)
        {
            // Assigns unconditionally, null included. With no Reset override, the old target stays
            // until the next call.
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
                target.BlockSize = value;
            }
        }

        /// <summary>
        /// Logs the size and returns it unchanged.
        /// </summary>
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

    [Skip]
    public class RoomProp : ObjectProp
    {
        public string Title = "房间属性设置";
        /// <summary>
        /// A floor stands for its room. UserID, Name and the duplicate-ID check use
        /// target.GetRoom(), while BlockSize, Height and PickEnabled use the floor itself.
        /// </summary>
        private Floor target;
        private string tempID; // only change once

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="floor"></param>
        public RoomProp(Floor floor)
        {
            SetTarget(floor);
        }

        public void SetTarget(Floor floor)
        {
            if (floor != null && target != floor)
            {
                target = floor;
                // The buffered ID is the room's, not the floor's.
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
        /// Same commit flow as PlacementProp.EditEndUseID, applied to the floor's room.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string tttid = (uid as string).Trim();
            if (string.IsNullOrEmpty(tttid))
            {
                if (target.GetRoom().UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target.GetRoom(), string.Empty));
                }
                return uid;
            }
            BaseObject obj = UserObjectManager.Instance.FindObject(tttid);
            if (obj == null)
            {
                if (target.GetRoom().UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target.GetRoom(), tttid));
                    return uid;
                }
            }
            else
            {
                // Compared against the room, since the room is what holds the ID.
                if (obj != target.GetRoom())
                {
                    if (InfoPushPanel.Instance != null)
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tttid, 3f);
                    }
                    else
                    {
                        Debug.Log("存在同名的UserID : " + tttid);
                    }
                    ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                    cf.id = obj.ID;
                }
            }
            return target.GetRoom().UserID;
        }

        [PropAttribute("名称")]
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

        [PropAttribute("贴图尺寸")]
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
                return SceneLoader.Instance.GetDisplaySetting().GetPickable(target.ID);
            }
            set
            {
                SceneLoader.Instance.GetDisplaySetting().SetPickable(target.ID, value);
            }
        }
    }

    [Skip]
    public class DoorProp : ObjectProp
    {
        public string Title = "门窗属性设置";
        private DoorOrWindow target;
        private string tempID;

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
        /// Same commit flow as PlacementProp.EditEndUseID.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string tttid = (uid as string).Trim();
            if (string.IsNullOrEmpty(tttid))
            {
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, string.Empty));
                }
                return uid;
            }
            BaseObject obj = UserObjectManager.Instance.FindObject(tttid);
            if (obj == null)
            {
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, tttid));
                    return uid;
                }
            }
            else
            {
                if (obj != target)
                {
                    if (InfoPushPanel.Instance != null)
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tttid, 3f);
                    }
                    else
                    {
                        Debug.Log("存在同名的UserID : " + tttid);
                    }
                    ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                    cf.id = obj.ID;
                }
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
                // Only a real change rebuilds: the door first, then its wall's door and window
                // data so the wall matches the new size.
                if (!Util.Vector3Equal(target.Size, value))
                {
                    target.Size = value;
                    target.Build();
                    Wall aw = target.AttachWall;
                    aw.BuildAboutDoorOrWinsInfo();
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
                if (!Util.FloatEqual(target.Suspend, value))
                {
                    float s = value;
                    DoorOrWindow door = target;
                    Wall aw = door.AttachWall;

                    float h;
                    // Vertical reach of the door. With an incline, only the y part of Size.y
                    // projected onto InclineDir counts; otherwise the full Size.y does.
                    if (target.InclineDir != Vector3.zero)
                    {
                        h = s + Vector3.Project(door.Size.y * Vector3.up, door.InclineDir).y;
                    }
                    else
                        h = s + door.Size.y;
                    // The top must stay within the wall. Example: Size.y 2.1 with suspend 0.8
                    // gives 2.9, refused on a 2.8 wall. A negative total is refused too, and the
                    // old value stays.
                    if (h > aw.Height || h < 0)
                    {
                        PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.ExceedHeight));
                    }
                    else
                    {
                        // Clears any earlier warning before the new height is applied and the door
                        // and wall are rebuilt.
                        PromptPanel.Instance.ShowInfo(string.Empty);
                        door.Suspend = s;
                        door.Build();
                        aw.BuildAboutDoorOrWinsInfo();
                    }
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
                // Open or Close is called only when the state actually changes.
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
    }

    [Skip]
    public class TextProp : ObjectProp
    {
        public string Title = "文属性设置";
        private Text3D target;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="text"></param>
        public TextProp(Text3D text)
        {
            SetTarget(text);
        }

        public void SetTarget(Text3D text)
        {
            // Assigns unconditionally, with no Reset override.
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
                // Angle and HV rebuild the text only when the value changes. Content, FontSize and
                // AboveHeight pass to the object without a Build call here.
                if (!Util.FloatEqual(target.RotateY, value))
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
        public string Title = "线路属性设置";
        private Route target;
        private string tempID; // only change once

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="route"></param>
        public RouteProp(Route route)
        {
            SetTarget(route);
        }

        /// <summary>
        /// Same guard and ID buffering as the other models with a UserID field.
        /// </summary>
        public void SetTarget(Route route)
        {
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
        /// Same commit flow as PlacementProp.EditEndUseID.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string tttid = (uid as string).Trim();
            if (string.IsNullOrEmpty(tttid))
            {
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, string.Empty));
                }
                return uid;
            }
            BaseObject obj = UserObjectManager.Instance.FindObject(tttid);
            if (obj == null)
            {
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, tttid));
                    return uid;
                }
            }
            else
            {
                if (obj != target)
                {
                    if (InfoPushPanel.Instance != null)
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tttid, 3f);
                    }
                    else
                    {
                        Debug.Log("存在同名的UserID : " + tttid);
                    }
                    ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                    cf.id = obj.ID;
                }
            }
            return target.UserID;
        }

        [PropAttribute("预览时隐藏")]
        public bool PreviewHide
        {
            get
            {
                // Hide and pick flags live in the display setting keyed by target.ID, as for
                // PlacementProp.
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

    [Skip]
    public class PipelineProp : ObjectProp
    {
        public string Title = "管线属性设置";
        private PipeLine target;
        private string tempID; // only change once

        public PipelineProp(PipeLine line)
        {
            SetTarget(line);
        }

        public void SetTarget(PipeLine line)
        {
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
        /// Same commit flow as PlacementProp.EditEndUseID.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string tttid = (uid as string).Trim();
            if (string.IsNullOrEmpty(tttid))
            {
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, string.Empty));
                }
                return uid;
            }
            BaseObject obj = UserObjectManager.Instance.FindObject(tttid);
            if (obj == null)
            {
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, tttid));
                    return uid;
                }
            }
            else
            {
                if (obj != target)
                {
                    if (InfoPushPanel.Instance != null)
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tttid, 3f);
                    }
                    else
                    {
                        Debug.Log("存在同名的UserID : " + tttid);
                    }
                    ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                    cf.id = obj.ID;
                }
            }
            return target.UserID;
        }

        [PropAttribute("半径")]
        public float Rauis
        {
            get
            {
                return target.SectionRadius;
            }
            set
            {
                // A radius change goes through SetSectionRadius and then Build. Both are skipped
                // when Util.FloatEqual finds no change.
                if (!Util.FloatEqual(target.SectionRadius, value))
                {
                    target.SetSectionRadius(value);
                    target.Build();
                }
            }
        }

        [PropAttribute("预览时隐藏")]
        public bool PreviewHide
        {
            get
            {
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

    [Skip]
    public class LeakWaterLineProp : ObjectProp
    {
        public string Title = "漏水线属性设置";
        private LeakWaterLine target;
        private string tempID; // only change once

        public LeakWaterLineProp(LeakWaterLine line)
        {
            SetTarget(line);
        }

        public void SetTarget(LeakWaterLine line)
        {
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
        /// Same commit flow as PlacementProp.EditEndUseID.
        /// </summary>
        public object EditEndUseID(object uid)
        {
            string tttid = (uid as string).Trim();
            if (string.IsNullOrEmpty(tttid))
            {
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, string.Empty));
                }
                return uid;
            }
            BaseObject obj = UserObjectManager.Instance.FindObject(tttid);
            if (obj == null)
            {
                if (target.UserID != tttid)
                {
                    CommandManager.Instance.Execute(
                        new CmdChangeUserID(target, tttid));
                    return uid;
                }
            }
            else
            {
                if (obj != target)
                {
                    if (InfoPushPanel.Instance != null)
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + tttid, 3f);
                    }
                    else
                    {
                        Debug.Log("存在同名的UserID : " + tttid);
                    }
                    ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                    cf.id = obj.ID;
                }
            }
            return target.UserID;
        }

        [PropAttribute("预览时隐藏")]
        public bool PreviewHide
        {
            get
            {
                // Read from and written to the scene display setting by target.ID, like the other
                // models' preview flags.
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
