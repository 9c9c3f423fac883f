/*
 * Undoable commands that create, destroy, move, reattach, clone, open or close, and redecorate
 * doors and windows on walls. Each command stores object IDs rather than references and looks the
 * objects up through ObjectManager.Instance whenever it executes or undoes, so ToJson and FromJson
 * can save a command and rebuild it for replay. Whenever a wall gains, loses or changes an
 * opening, that wall runs BuildAboutDoorOrWinsInfo. Create and clone commands fix the new object's
 * ID in their constructor, so a redo recreates the object under the same ID that later commands
 * refer to.
 */
using System;
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo
{
    public class CmdCreateDoorOrWin : BaseCommand
    {
        public CmdCreateDoorOrWin() { }

        /// <summary>
        /// 新增
        /// </summary>
        public CmdCreateDoorOrWin(string name, string bundleID, Vector3 pos, bool isWin, Wall wall)
        {
            // The ID is generated once, here, so every Execute after an UnExecute recreates the
            // object under this same ID.
            mID = ObjectManager.Instance.GenObjectID();
            mName = name;
            mBundleID = bundleID;
            mPosition = pos;
            // Only the wall's ID is kept, and Execute looks the wall up again.
            mWallID = wall.ID;
            mIsWin = isWin;
        }

        /// <summary>
        /// undo, redo
        /// </summary>
        public CmdCreateDoorOrWin(string id, string bundleID, Vector3 pos, bool isWin, string wallID)
        {
            // This constructor leaves mName null, and mIsClosed and mOpenDirIndex keep their field
            // defaults of true and 0.
            mID = id;
            mBundleID = bundleID;
            mPosition = pos;
            mWallID = wallID;
            mIsWin = isWin;
        }

        /// <summary>
        /// 复制
        /// </summary>
        public CmdCreateDoorOrWin(string id, Vector3 pos, string wallID, DoorOrWinDecorateParam param)
        {
            // Here the closed state, opening direction and full decoration are taken from param;
            // mName stays null.
            mID = id;
            mBundleID = param.BundleID;
            mPosition = pos;
            mWallID = wallID;
            mIsWin = param.IsWindow;
            mIsClosed = param.IsClosed;
            mOpenDirIndex = param.OpenDirIndex;
            mParam = param;
        }

        public static string CmdName = "CreateDoorOrWin";

        public DoorOrWindow GetResult()
        {
            return mDoorOrWin;
        }

        public override void Execute()
        {
            // The wall with mWallID must exist, and its ParentObject becomes the parent of the new
            // door or window.
            Wall wall = ObjectManager.Instance.FindObject<Wall>(mWallID);
            DoorOrWindow doorOrWin = ObjectManager.Instance.CreateObject<DoorOrWindow>(mID, wall.ParentObject);
            doorOrWin.AttachWall = wall;
            doorOrWin.IsWindow = mIsWin;
            doorOrWin.IsClosed = mIsClosed;
            doorOrWin.CurOpenDirIndex = mOpenDirIndex;
            // mParam is set only by the copy constructor, so the decoration is applied before
            // BuildParam builds from the name and bundle ID.
            if (mParam != null)
            {
                doorOrWin.SetDecorateParam(mParam);
            }
            doorOrWin.BuildParam(mName, mBundleID);

            // The position is set after building, and then the wall recomputes its door and window
            // info, which now includes this object.
            doorOrWin.Position = mPosition;
            wall.BuildAboutDoorOrWinsInfo();

            mDoorOrWin = doorOrWin;

            // Collision is enabled only when the wall belongs to the current FloorPlan, so an
            // opening created on another floor is placed without collision.
            if (FloorPlan.current.ID.Equals( wall.ParentObject.ID))
            {
                doorOrWin.EnableCollide = true;
            }
            else
            {
                doorOrWin.EnableCollide = false;
            }
        }

        public override void UnExecute()
        {
            Wall wall = ObjectManager.Instance.FindObject<Wall>(mWallID);
            // The object is destroyed only if it is still found; the wall's info is rebuilt either
            // way.
            if (ObjectManager.Instance.FindObject<DoorOrWindow>(mID))
            {
                ObjectManager.Instance.DestroyObject(mID);
            }
            wall.BuildAboutDoorOrWinsInfo();
        }

        public override string ToJson()
        {
            // Defaults are omitted: isWin is written only when true, closed only when false, and
            // dirIdx only when non-zero. For example, an open window with direction 2 gives
            // "isWin":"True","closed":"False","dirIdx":2, and FromJson restores the defaults for
            // any missing key.
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id"); writer.Write(mID);
            writer.WritePropertyName("name"); writer.Write(mName);
            writer.WritePropertyName("bID"); writer.Write(mBundleID);
            writer.WritePropertyName("pos"); writer.Write(StringConverter.ToString(mPosition));
            writer.WritePropertyName("wID"); writer.Write(mWallID);
            if (mIsWin)
            {
                writer.WritePropertyName("isWin"); writer.Write(mIsWin.ToString());
            }
            if (!mIsClosed)
            {
                writer.WritePropertyName("closed"); writer.Write(mIsClosed.ToString());
            }
            if (mOpenDirIndex != 0)
            {
                writer.WritePropertyName("dirIdx"); writer.Write(mOpenDirIndex);
            }
            writer.WritePropertyName("cmd"); writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            // The fields are reset first, because a missing key means the default and this
            // instance may already hold values from earlier use.
            mIsWin = false;
            mIsClosed = true;
            mOpenDirIndex = 0;

            base.FromJson(jsonData);
            mID = jsonData["id"].ToString();
            // The name can be null, as it is for commands built by the undo/redo or copy
            // constructors.
            mName = jsonData["name"] != null ? jsonData["name"].ToString() : null;
            mBundleID = jsonData["bID"].ToString();
            mPosition = StringConverter.ParseVector3(jsonData["pos"].ToString());
            mWallID = jsonData["wID"].ToString();
            if (jsonData.ContainsKey("isWin"))
            {
                // bool.ToString writes "True" or "False", and bool.Parse reads both back.
                mIsWin = bool.Parse(jsonData["isWin"].ToString());
            }
            if (jsonData.ContainsKey("closed"))
            {
                mIsClosed = bool.Parse(jsonData["closed"].ToString());
            }
            if (jsonData.ContainsKey("dirIdx"))
            {
                mOpenDirIndex = int.Parse(jsonData["dirIdx"].ToString());
            }
        }

        private string mName;
        private string mID;
        private Vector3 mPosition;
        private string mBundleID;
        private string mWallID;
        private bool mIsWin;
        private bool mIsClosed = true;
        private int mOpenDirIndex = 0;

        /// <summary>
        /// This is set by Execute; GetResult returns null until then.
        /// </summary>
        private DoorOrWindow mDoorOrWin;
        private DoorOrWinDecorateParam mParam;
    }

    public class CmdDestroyDoorOrWin : BaseCommand
    {
        public CmdDestroyDoorOrWin()
        {
            // An empty memento is created here so that FromJson has an object to fill.
            mMemo = new DoorOrWindow.DoorOrWindowMemento();
        }

        public CmdDestroyDoorOrWin(string id)
        {
            Init(ObjectManager.Instance.FindObject<DoorOrWindow>(id));
        }

        public CmdDestroyDoorOrWin(DoorOrWindow doorOrWin)
        {
            Init(doorOrWin);
        }

        public static string CmdName = "DestroyDoorOrWin";

        /// <summary>
        /// Everything needed to rebuild the object later is captured now: its ID, a memento of its
        /// state, the ID of its wall's parent and the wall ID. The object must be attached to a
        /// wall.
        /// </summary>
        private void Init(DoorOrWindow doorOrWin)
        {
            mID = doorOrWin.ID;
            mMemo = doorOrWin.CreateMemento();
            mParentId = doorOrWin.AttachWall.ParentObject.ID;
            mAttachWallId = doorOrWin.AttachWall.ID;
        }

        public override void Execute()
        {
            DoorOrWindow doorOrWin = ObjectManager.Instance.FindObject<DoorOrWindow>(mID);
            // If the object is already gone, nothing happens, so running Execute twice is
            // harmless.
            if (doorOrWin != null)
            {
                // The wall is looked up before the object is destroyed, because its door and
                // window info is rebuilt after the object is gone.
                Wall wall = ObjectManager.Instance.FindObject<Wall>(doorOrWin.AttachWall.ID);
                ObjectManager.Instance.DestroyObject(mID);
                wall.BuildAboutDoorOrWinsInfo();
            }
        }

        public override void UnExecute()
        {
            // Does nothing if the object is already back (another command of the same group
            // brought it back first).
            if (ObjectManager.Instance.FindObject<DoorOrWindow>(mID) != null)
                return;
            BaseObject parent = ObjectManager.Instance.FindObject<BaseObject>(mParentId);
            // The object is recreated under its old ID and parent. The memento is then restored,
            // the wall is attached, and Build and the wall's info rebuild run in that order.
            DoorOrWindow doorOrWin = ObjectManager.Instance.CreateObject<DoorOrWindow>(mID, parent);
            Wall wall = ObjectManager.Instance.FindObject<Wall>(mAttachWallId);
            doorOrWin.RestoreMemento(mMemo);
            doorOrWin.AttachWall = wall;
            doorOrWin.Build();
            wall.BuildAboutDoorOrWinsInfo();
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id"); writer.Write(mID);
            writer.WritePropertyName("pID"); writer.Write(mParentId);
            writer.WritePropertyName("wID"); writer.Write(mAttachWallId);

            // The memento is written as an object nested under "mem".
            writer.WritePropertyName("mem");
            writer.WriteObjectStart();
            mMemo.SerializeToJson(writer);
            writer.WriteObjectEnd();

            writer.WritePropertyName("cmd"); writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            mID = jsonData["id"].ToString();
            mParentId = jsonData["pID"].ToString();
            // wID is optional; when it is missing, mAttachWallId keeps its current value, which is
            // null for a new instance.
            if (jsonData.ContainsKey("wID"))
            {
                mAttachWallId = jsonData["wID"].ToString();
            }
            JsonData memJson = jsonData["mem"];
            // This relies on the parameterless constructor having created mMemo.
            mMemo.DeseriallizeFromJson(memJson);
        }

        private string mID;
        private IMemento mMemo;
        private string mParentId;
        private string mAttachWallId;
    }

    public class CmdMoveDoorOrWin : BaseCommand
    {
        public CmdMoveDoorOrWin()
        {
        }

        public CmdMoveDoorOrWin(DoorOrWindow corner, Vector3 offset, Wall oldWall, Wall newWall)
        {
            doorOrWinID = corner.ID;
            offSetMove = offset;
            mOldWallID = oldWall.ID;
            mNewWallID = newWall.ID;
        }

        public static string CmdName = "MoveDoorOrWin";

        /// <summary>
        /// The offset is added to the position. For example, (1,0,2) with an offset of (0.5,0,0)
        /// becomes (1.5,0,2), and UnExecute subtracts it again to get back (1,0,2).
        /// </summary>
        public override void Execute()
        {
            Wall oldWall = ObjectManager.Instance.FindObject<Wall>(mOldWallID);
            Wall newWall = ObjectManager.Instance.FindObject<Wall>(mNewWallID);
            DoorOrWindow doorOrWin = ObjectManager.Instance.FindObject<DoorOrWindow>(doorOrWinID);
            doorOrWin.Position = doorOrWin.Position + offSetMove;
            // After the door or window moves to the new wall, the old wall only refreshes its
            // opening info, while the new wall is fully built and then refreshed.
            doorOrWin.AttachWall = newWall;
            oldWall.BuildAboutDoorOrWinsInfo();
            newWall.Build();
            newWall.BuildAboutDoorOrWinsInfo();
        }

        public override void UnExecute()
        {
            // The walls swap roles here: the local oldWall holds the new wall and newWall holds
            // the original one, so the original wall gets the full Build.
            Wall oldWall = ObjectManager.Instance.FindObject<Wall>(mNewWallID);
            Wall newWall = ObjectManager.Instance.FindObject<Wall>(mOldWallID);
            DoorOrWindow doorOrWin = ObjectManager.Instance.FindObject<DoorOrWindow>(doorOrWinID);
            doorOrWin.Position = doorOrWin.Position - offSetMove;
            doorOrWin.AttachWall = newWall;
            oldWall.BuildAboutDoorOrWinsInfo();
            newWall.Build();
            newWall.BuildAboutDoorOrWinsInfo();
        }

        public void Parse(string cmd)
        {
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id"); writer.Write(doorOrWinID);
            writer.WritePropertyName("oWID"); writer.Write(mOldWallID);
            writer.WritePropertyName("nWID"); writer.Write(mNewWallID);
            // The offset is stored as a string through StringConverter and read back with
            // ParseVector3.
            writer.WritePropertyName("offset"); writer.Write(StringConverter.ToString(offSetMove));
            writer.WritePropertyName("cmd"); writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            doorOrWinID = jsonData["id"].ToString();
            mOldWallID = jsonData["oWID"].ToString();
            mNewWallID = jsonData["nWID"].ToString();
            offSetMove = StringConverter.ParseVector3(jsonData["offset"].ToString());
        }

        private Vector3 offSetMove;
        private string doorOrWinID;
        private string mOldWallID;
        private string mNewWallID;
    }

    public class CmdChangeDoorOrWinParent : BaseCommand
    {
        public CmdChangeDoorOrWinParent()
        {
        }

        public CmdChangeDoorOrWinParent(DoorOrWindow doorOrWin, Wall newWall)
        {
            mDoorOrWinID = doorOrWin.ID;
            mNewWallID = newWall.ID;
            // The old wall is the door or window's current AttachWall at construction, not at
            // Execute.
            mOldWallID = doorOrWin.AttachWall.ID;
        }

        public static string CmdName = "ChangeDoorOrWinParent";

        public override void Execute()
        {
            Wall newWall = ObjectManager.Instance.FindObject<Wall>(mNewWallID);
            DoorOrWindow doorOrWin = ObjectManager.Instance.FindObject<DoorOrWindow>(mDoorOrWinID);
            // Only the attachment changes and the position is left as it is; both walls then
            // rebuild their door and window info.
            doorOrWin.AttachWall = newWall;
            newWall.BuildAboutDoorOrWinsInfo();
            ObjectManager.Instance.FindObject<Wall>(mOldWallID).BuildAboutDoorOrWinsInfo();
        }

        public override void UnExecute()
        {
            Wall oldWall = ObjectManager.Instance.FindObject<Wall>(mOldWallID);
            DoorOrWindow doorOrWin = ObjectManager.Instance.FindObject<DoorOrWindow>(mDoorOrWinID);
            // This is the mirror of Execute: the door or window is reattached to the old wall, and
            // both walls refresh.
            doorOrWin.AttachWall = oldWall;
            oldWall.BuildAboutDoorOrWinsInfo();
            ObjectManager.Instance.FindObject<Wall>(mNewWallID).BuildAboutDoorOrWinsInfo();
        }

        public void Parse(string cmd)
        {
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id"); writer.Write(mDoorOrWinID);

            writer.WritePropertyName("oWID"); writer.Write(mOldWallID);
            writer.WritePropertyName("nWID"); writer.Write(mNewWallID);
            writer.WritePropertyName("cmd"); writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            mDoorOrWinID = jsonData["id"].ToString();
            mOldWallID = jsonData["oWID"].ToString();
            mNewWallID = jsonData["nWID"].ToString();
        }

        private string mDoorOrWinID;
        private string mOldWallID;
        private string mNewWallID;
    }

    public class CmdCloneDoorOrWin : BaseCommand
    {
        public CmdCloneDoorOrWin()
        {
        }

        public CmdCloneDoorOrWin(DoorOrWindow doorOrWin)
        {
            // The clone's ID is fixed here, so a redo recreates the clone under the same ID.
            mNewID = ObjectManager.Instance.GenObjectID();
            mDoorOrWinID = doorOrWin.ID;
        }

        public static string CmdName = "CloneDoorOrWin";

        public override void Execute()
        {
            DoorOrWindow willCloneDoorOrWin = ObjectManager.Instance.FindObject<DoorOrWindow>(mDoorOrWinID);
            // The clone is attached to the source's wall, built, and then registered with that
            // wall through BuildAboutDoorOrWinsInfo.
            var doorOrWin = willCloneDoorOrWin.Clone(mNewID) as DoorOrWindow;
            doorOrWin.AttachWall = willCloneDoorOrWin.AttachWall;

            doorOrWin.Build();
            doorOrWin.AttachWall.BuildAboutDoorOrWinsInfo();
            mResult = doorOrWin;
        }

        public override void UnExecute()
        {
            var doorOrWin = ObjectManager.Instance.FindObject<DoorOrWindow>(mNewID);
            // The wall is read from the clone before it is destroyed, since the clone cannot be
            // asked afterwards.
            var attachedWall = doorOrWin.AttachWall;
            ObjectManager.Instance.DestroyObject(mNewID);
            attachedWall.BuildAboutDoorOrWinsInfo();
        }

        public DoorOrWindow GetResult()
        {
            return mResult;
        }

        public void Parse(string cmd)
        {
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id"); writer.Write(mDoorOrWinID);
            writer.WritePropertyName("nID"); writer.Write(mNewID);
            writer.WritePropertyName("cmd"); writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            mDoorOrWinID = jsonData["id"].ToString();
            mNewID = jsonData["nID"].ToString();
        }

        private string mNewID;
        private string mDoorOrWinID;
        private DoorOrWindow mResult;
    }

    public class CmdOpenOrCloseDoorOrWin : BaseCommand
    {
        public CmdOpenOrCloseDoorOrWin()
        {
        }

        public CmdOpenOrCloseDoorOrWin(DoorOrWindow doorOrWin, bool open)
        {
            mDoorOrWinID = doorOrWin.ID;
            mOpen = open;
        }

        public static string CmdName = "OpenOrCloseDoorOrWin";

        public override void Execute()
        {
            DoorOrWindow doorOrWin = ObjectManager.Instance.FindObject<DoorOrWindow>(mDoorOrWinID);
            // Execute opens when mOpen is true and closes otherwise.
            if (mOpen)
            {
                doorOrWin.Open();
            }
            else
            {
                doorOrWin.Close();
            }
        }

        public override void UnExecute()
        {
            DoorOrWindow doorOrWin = ObjectManager.Instance.FindObject<DoorOrWindow>(mDoorOrWinID);
            // Undo always applies the opposite of mOpen, whatever state the door or window was in
            // before Execute.
            if (!mOpen)
            {
                doorOrWin.Open();
            }
            else
            {
                doorOrWin.Close();
            }
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id"); writer.Write(mDoorOrWinID);
            // open is written as a JSON boolean, and FromJson parses its string form with
            // bool.Parse.
            writer.WritePropertyName("open"); writer.Write(mOpen);
            writer.WritePropertyName("cmd"); writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            mDoorOrWinID = jsonData["id"].ToString();
            mOpen = bool.Parse(jsonData["open"].ToString());
        }

        private string mDoorOrWinID;
        private bool mOpen;
    }

    public class CmdChangeDoorOrWinParam : BaseCommand
    {
        public CmdChangeDoorOrWinParam()
        {
            // Empty parameter objects are allocated so that FromJson can deserialize into them.
            mOldParam = new DoorOrWinDecorateParam();
            mNewParam = new DoorOrWinDecorateParam();
        }

        public CmdChangeDoorOrWinParam(DoorOrWindow doorOrWin, DoorOrWinDecorateParam param)
        {
            mID = doorOrWin.ID;
            // The old decoration is read from the door or window at construction, so it is the
            // state before Execute.
            mOldParam = doorOrWin.GetDecorateParam();
            mNewParam = param;
        }

        public CmdChangeDoorOrWinParam(DoorOrWindow doorOrWin, DoorOrWinDecorateParam oldParam, DoorOrWinDecorateParam newParam)
        {
            mID = doorOrWin.ID;
            mOldParam = oldParam;
            mNewParam = newParam;
        }

        public static string CmdName = "ChangeDoorOrWinParam";

        public override void Execute()
        {
            DoorOrWindow doorOrWin = ObjectManager.Instance.FindObject<DoorOrWindow>(mID);
            // The new decoration is applied, the object is rebuilt, and then the attached wall
            // refreshes its opening info.
            doorOrWin.SetDecorateParam(mNewParam);
            doorOrWin.Build();

            Wall wall = doorOrWin.AttachWall;
            wall.BuildAboutDoorOrWinsInfo();

            // Switch3D gets true when the main camera is perspective, so the rebuilt object
            // matches the current view. For example, an orthographic camera gives Switch3D(false).
            doorOrWin.Switch3D(!Global.mainCamera.orthographic);
        }

        public override void UnExecute()
        {
            DoorOrWindow doorOrWin = ObjectManager.Instance.FindObject<DoorOrWindow>(mID);
            // This mirrors Execute, using mOldParam in place of mNewParam.
            doorOrWin.SetDecorateParam(mOldParam);
            doorOrWin.Build();

            Wall wall = doorOrWin.AttachWall;
            wall.BuildAboutDoorOrWinsInfo();

            doorOrWin.Switch3D(!Global.mainCamera.orthographic);
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id"); writer.Write(mID);

            // Both parameter sets are nested as objects under oParam and nParam.
            writer.WritePropertyName("oParam");
            writer.WriteObjectStart();
            mOldParam.SerializeToJson(writer);
            writer.WriteObjectEnd();

            writer.WritePropertyName("nParam");
            writer.WriteObjectStart();
            mNewParam.SerializeToJson(writer);
            writer.WriteObjectEnd();

            writer.WritePropertyName("cmd"); writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            mID = jsonData["id"].ToString();
            // This relies on the parameterless constructor having allocated both parameter
            // objects.
            mOldParam.DeseriallizeFromJson(jsonData["oParam"]);
            mNewParam.DeseriallizeFromJson(jsonData["nParam"]);
        }

        private string mID;
        private DoorOrWinDecorateParam mOldParam;
        private DoorOrWinDecorateParam mNewParam;
    }
}
