/*
 * Turns an imported building model into a tree of export nodes and writes that tree into one flat
 * JSON object keyed by node ID. Building, FloorPlan and Room are groups whose constructors build
 * their children from the source object's lists and attach them with AddChild, while walls and
 * placements are leaves under a floor plan. Rooms and walls are also appended to the shared
 * World.Current lists, and their slot there is kept and exported as an index. Export walks the
 * tree depth first: each group has every child write its own record into the same data object,
 * then writes its own record under its ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HUAWEIDATA;



namespace GallaTo.Export.Class_GALVORIOData
{
    /// <summary>
    /// Top node of the tree, with one FloorPlan child per floor plan in the source building, in
    /// source order.
    /// </summary>
    public class Building : BaseGroup//建筑物
    {
        private HUAWEIDATA.Building uBuilding;
        private Vector3 offset;

        public Building(HUAWEIDATA.BaseObject obj,BaseClass_3 pt) :
            base(obj, pt)
        {
            uBuilding = obj as HUAWEIDATA.Building;
 
            for (int i = 0; i < uBuilding.FloorPlans.Count; i++)
            {
                FloorPlan floor = new FloorPlan(uBuilding.FloorPlans[i], this);
                AddChild(floor);
            }
            // Offset is this building's position relative to its parent with z negated; position
            // (5,0,3) and parent position (1,0,1) give (4,0,-2).
            offset = Position - parent.Position;
            offset.z = -offset.z;

            pickedEnable = true;
        }
        override public void Export(ref LitJson.JsonData data)
        {
            LitJson.JsonData jd = new LitJson.JsonData();
            LitJson.JsonData vecData;
            base.Export(ref jd);
            // Children write into data, not into jd, so floor records sit beside the building
            // record in the same flat object rather than nested inside it.
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_3 child = mChildrenList[i];
                child.Export(ref data);
            }
            jd[ExportDataKeys.SHAPECLASS] = LanguageE.get("建筑");

            // The offset key is left out entirely when NoExportParent is set.
            if (!NoExportParent)
            {
                vecData = Util.ChangeVector3ToListF(offset);
                jd["_OFFSET_"] = vecData;
            }

            // Records are stored under their ID, so a later record with the same ID replaces this
            // one.
            data[ID] = jd;
        }
    }
    public class FloorPlan : BaseGroup
    {
        private HUAWEIDATA.FloorPlan uFloorPlan;
        private Vector3 offset;

        private List<Room> roomList = new List<Room>();
        private List<StraightWall> straightWallList = new List<StraightWall>();

        public FloorPlan():base()
        {
        }
        public FloorPlan(HUAWEIDATA.BaseObject obj, BaseClass_3 pt):
            base(obj,pt)
        {
            // Children are built before the offset is computed, and each is constructed with this
            // floor plan as its parent.
            ParseChildren(obj, this);
            offset = Position - parent.Position;
            offset.z = -offset.z;
        }
        /// <summary>
        /// Builds rooms, then walls, then placements, so mChildrenList and therefore export order
        /// follow that sequence.
        /// </summary>
        protected void ParseChildren(HUAWEIDATA.BaseObject obj, BaseClass_3 pt)
        {
            uFloorPlan = obj as HUAWEIDATA.FloorPlan;
            for (int i = 0; i < uFloorPlan.Rooms.Count; i++)
            {
                HUAWEIDATA.Room galvoRioRoom = uFloorPlan.Rooms[i];
                //处理房间Rooms为空的情况  
                if (galvoRioRoom.ShapePoints.Count > 0)
                {
                    // Rooms with no shape points are skipped here, so every Room created on this
                    // path averages at least one point for its center.
                    Room room = new Room(galvoRioRoom, pt);
                    roomList.Add(room);
                    World.Current.CadRooms.Add(room);
                    // The index is the room's slot in the shared list right after appending: if
                    // the list already held 3 rooms, this one gets 3. It is exported as ROOMINDEX.
                    room.CadJsonArrayIndex = World.Current.CadRooms.Count - 1;
                    AddChild(room);
                }
            }
            for (int i = 0; i < uFloorPlan.Walls.Count; i++)
            {
                HUAWEIDATA.Wall wall = uFloorPlan.Walls[i];
                StraightWall straightWall = new StraightWall(wall, pt);
                straightWallList.Add(straightWall);
                World.Current.CadWalls.Add(straightWall);
                // Walls use the same scheme against World.Current.CadWalls, and the index is
                // exported as WALLINDEX.
                straightWall.WallArrayIndex = World.Current.CadWalls.Count - 1;
                AddChild(straightWall);
            }
            for (int i = 0; i < uFloorPlan.Placements.Count; i++)
            {
                HUAWEIDATA.Placement placement = uFloorPlan.Placements[i];
                Placement pace = new Placement(placement, pt);
                AddChild(pace);
            }
        }
        /// <summary>
        /// Unlike ParseChildren, this adds every room without checking whether it has shape points.
        /// </summary>
        virtual protected void ParseRooms(HUAWEIDATA.FloorPlan uFloorPlan, BaseClass_3 pt)
        {
            for (int i = 0; i < uFloorPlan.Rooms.Count; i++)
            {
                HUAWEIDATA.Room galvoRioRoom = uFloorPlan.Rooms[i];
                Room room = new Room(galvoRioRoom, pt);
                roomList.Add(room);
                World.Current.CadRooms.Add(room);
                room.CadJsonArrayIndex = World.Current.CadRooms.Count - 1;
                AddChild(room);
            }
        }
        /// <summary>
        /// Each child writes its record into the caller's flat data object, not into this node's
        /// own record.
        /// </summary>
        protected void ExportChildren(ref LitJson.JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_3 child = mChildrenList[i];
                child.Export(ref data);
            }
        }
        public void ExportPlacments(ref LitJson.JsonData data)
        {
        }

        override public void Export(ref LitJson.JsonData data)
        {
            LitJson.JsonData jd = new LitJson.JsonData();
            LitJson.JsonData vecData;
            base.Export(ref jd);
                
            // Child records are written first; this floor's own record is added to data last.
            ExportChildren(ref data);
            vecData = Util.ChangeVector3ToListF(offset);
            jd["_OFFSET_"] = vecData;
            jd[ExportDataKeys.SHAPECLASS] = LanguageE.get("楼层");
            data[ID] = jd;
        }

    }
    public class Placement : BaseClass_3
    {
        protected string product;
        protected UnityEngine.Vector3 offset;
        protected float rotAngle;

        protected UnityEngine.Vector3 volume = Vector3.one;
        protected UnityEngine.Color color = Color.red;
        protected Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
        protected Quaternion quat = Quaternion.identity;

        string customTexBundleID = null;



        /// <summary>
        /// Copies the class ID, product and source position, and the position is exported unchanged
        /// as the offset, without the z negation the groups apply.
        /// </summary>
        public Placement(HUAWEIDATA.BaseObject obj,BaseClass_3 parent):
            base(obj,parent)
        {
            HUAWEIDATA.Placement pObj = obj as HUAWEIDATA.Placement;
            clsId = pObj.ClsID;
            product = pObj.Product;
            offset = pObj.Position;
        }
        /// <summary>
        /// Seven numbers: volume x, y, z, then color r, g, b, a scaled from 0..1 to 0..255; with
        /// the field defaults this is [1,1,1,255,0,0,255].
        /// </summary>
        private LitJson.JsonData GetManualData()
        {
            LitJson.JsonData manualData = new LitJson.JsonData();
            manualData.Add((double)volume.x);
            manualData.Add((double)volume.y);
            manualData.Add((double)volume.z);

            manualData.Add((double)(color.r * 255));
            manualData.Add((double)(color.g * 255));
            manualData.Add((double)(color.b * 255));
            manualData.Add((double)(color.a * 255));
            return manualData;
        }
        override public void Export(ref LitJson.JsonData data)
        {
            LitJson.JsonData json = new LitJson.JsonData();
            LitJson.JsonData offsetData;
            base.Export(ref json);
            json[ExportDataKeys.SHAPETYPE] = product;
            offsetData = Util.ChangeVector3ToListF(offset);
            json["_OFFSET_"] = offsetData;

            // BELONGTO links this record to its parent's record in the same flat object.
            json[ExportDataKeys.BELONGTO] = parent.ID;

            LitJson.JsonData angleData = new LitJson.JsonData();
            // The angle is written as a string, not as a number.
            json["_ANGLE_"] = rotAngle.ToString();
            json["_MANUAL_"] = GetManualData();
            data[ID] = json;
        }
    }
    public class StraightWall : BaseClass_3
    {
        private HUAWEIDATA.Wall uWall;


        private Mesh mesh;
        Vector3[] vertices;
        Vector3[] normals;
        Vector2[] uvs;
        Vector3 parentPos;

        public UnityEngine.Vector3 StartPosition;
        public UnityEngine.Vector3 EndPosition;
        public int WallArrayIndex;

        public StraightWall(HUAWEIDATA.BaseObject obj, BaseClass_3 parent):
            base(obj,parent)
        {
            // Only the start and end points are copied from the source wall.
            uWall = obj as HUAWEIDATA.Wall;
            name = Language.get("墙");
            StartPosition = uWall.StartPosition;
            EndPosition = uWall.EndPosition;
        }
        override public void Export(ref LitJson.JsonData data)
        {
            // Builds its record directly instead of calling base.Export, so only the keys set here
            // appear in it.
            LitJson.JsonData json = new LitJson.JsonData();
            json[ExportDataKeys.ID] = id;
            json[ExportDataKeys.NAME] = Language.get("墙");
            json[ExportDataKeys.SHAPECLASS] = "ManualObject";
            json[ExportDataKeys.BELONGTO] = Parent.ID;
            LitJson.JsonData customJson = new LitJson.JsonData();

            // The extend block marks the record as a wall and carries its index into
            // World.Current.CadWalls and its pick flag.
            customJson["IsWall"] = true;
            customJson["WALLINDEX"] = WallArrayIndex;
            customJson["pickEnabled"] = pickedEnable;

            json["_EXTEND_"] = customJson;
            data[id] = json;
        }
    }
    public class Room : BaseGroup
    {
        private HUAWEIDATA.Room uRoom;

        private Vector3 roomPosition;
        private Vector3 offset;
        /// <summary>
        /// Position returns the averaged shape-point center rather than the base position, so
        /// anything reading a room's Position gets that center.
        /// </summary>
        override public Vector3 Position
        {
            get { return center; }
        }
        public Vector3 Offset
        {
            get { return offset; }
        }
        public UnityEngine.Vector3 Center
        {
            get { return center; }
        }

        public float Height;
        public int CadJsonArrayIndex;

        public Vector3 ParentPosition;

        List<Vector3> mPointsPosList = new List<Vector3>();      //房间的点位置列表

        string floorImageName = "FloorDefault.jpg";
        string ceilingImageName = "CeilingDefault.jpg";
        string roofImageName = "RoofDefault.jpg";

        private UnityEngine.Vector3 center = UnityEngine.Vector3.zero;

        public List<UnityEngine.Vector3> SurroundPoints = new List<UnityEngine.Vector3>();
        public Room(HUAWEIDATA.BaseObject obj,BaseClass_3 pt):
            base(obj,pt)
        {
            uRoom = obj as HUAWEIDATA.Room;
            if (!string.IsNullOrEmpty(uRoom.ID)) { name = uRoom.ID; }
            //计算矩形中心，为了避免用户使用sketchupmake时选择了曲面，求平均值
            List<UnityEngine.Vector3> ls = uRoom.ShapePoints;
            // Sums the points for the average and keeps a copy of each in SurroundPoints.
            for (int i = 0; i < ls.Count; i++)
            {
                Vector3 p = ls[i];
                center += p;
                SurroundPoints.Add(p);
            }
            // Points (0,0,0), (4,0,0), (4,0,2), (0,0,2) give center (2,0,1), and the loop below
            // turns them into (-2,0,-1), (2,0,-1), (2,0,1), (-2,0,1).
            center = center / ls.Count;
            for (int i = 0; i < SurroundPoints.Count; i++)
            {
                //计算出相对中心位置的坐标
                SurroundPoints[i] -= center;
            }
            // Offset from the parent's position, flattened to the horizontal plane by zeroing y;
            // center (6,2,4) with parent position (1,3,1) gives (5,0,3).
            offset = center - Parent.Position;
            offset.y = 0;
        }

        public void ExportChildren(ref LitJson.JsonData data)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                BaseClass_3 child = mChildrenList[i];
                child.Export(ref data);
            }
        }
        override public void Export(ref LitJson.JsonData data)
        {
            LitJson.JsonData jd = new LitJson.JsonData();
            base.Export(ref jd);
            ExportChildren(ref data);

            jd[ExportDataKeys.SHAPECLASS] = LanguageE.get("房间");

            LitJson.JsonData offsetData = Util.ChangeVector3ToListF(offset);
            jd["_OFFSET_"] = offsetData;
            LitJson.JsonData extendData = new LitJson.JsonData();
            // ROOMINDEX points back into World.Current.CadRooms.
            extendData["ROOMINDEX"] = CadJsonArrayIndex;
            jd["_EXTEND_"] = extendData;

            data[id] = jd;
        }

    }
    /// <summary>
    /// Shared base for nodes that own a list of children and export them.
    /// </summary>
    public class BaseGroup : BaseClass_3
    {
        protected List<BaseClass_3> mChildrenList = new List<BaseClass_3>();

        public BaseGroup():base()
        {
        }
        public BaseGroup(HUAWEIDATA.BaseObject obj, BaseClass_3 pt) :
            base(obj, pt)
        {
        }
        public List<BaseClass_3> ChildrenList
        {
            get { return mChildrenList; }
        }
        /// <summary>
        /// Clears the child's Parent after removal, whether or not the child was in the list.
        /// </summary>
        public void RemoveChild(BaseClass_3 child)
        {
            mChildrenList.Remove(child);
            child.Parent = null;
        }
        /// <summary>
        /// A child already present by Equals is skipped, so adding it twice keeps one entry and
        /// leaves its Parent unchanged; otherwise the child is claimed by setting Parent before it
        /// is appended.
        /// </summary>
        public void AddChild(BaseClass_3 child)
        {
            for (int i = 0; i < mChildrenList.Count; i++)
            {
                if (mChildrenList[i].Equals(child))
                {
                    return;
                }
            }
            child.Parent = this;
            mChildrenList.Add(child);

        }
    }
}
