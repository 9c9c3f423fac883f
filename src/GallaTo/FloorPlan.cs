/*
 * Adds to the base floor plan for one storey: a reference-only display mode, undo snapshots,
 * cloning, JSON save and load, and wall and corner geometry lookups. Child objects are kept in one
 * list per kind on the base class, and Awake creates one container transform per kind under this
 * object. The memento's Restore, Clone and LoadJson all recreate children through the object
 * manager with the plan as parent, and each creates corners before walls. SaveJson first destroys
 * invalid or overlapping walls and duplicate or orphaned corners, then writes each non-empty child
 * list as a JSON object keyed by child ID. LoadJson reads those objects back in a fixed order and,
 * for old file versions, leaves room creation to Build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// One storey of a building or world. Visibility goes through Show, which does nothing while
    /// reference mode is on, and through ShowRefereceMode, which hides every child kind.
    /// </summary>
    public class FloorPlan : Dranonor.FloorPlan
    {
        bool mEnableReferenceMode;//IsplayReferenceModel 参看被其他模型引用时 加载效果（只有墙）

        /// <summary>
        /// The setter only acts while isShown is false. If the plan is currently visible, the
        /// assignment is dropped and the getter keeps returning the old value. When it does act,
        /// the whole scene is re-hidden at once through ShowRefereceMode.
        /// </summary>
        public bool EnableReferenceMode
        {
            get
            {
                return mEnableReferenceMode;
            }
            set
            {
                if (!isShown)
                {
                    mEnableReferenceMode = value;
                    // The new flag is passed on only to walls and corners. Every other child kind
                    // is hidden whichever value is set, so setting false here does not make the
                    // children visible again.
                    ShowRefereceMode(mEnableReferenceMode);
                }
            }
        }

        /// <summary>
        /// The snapshot holds the plan's scalar fields plus one memento per child, each taken from
        /// the child's own CreateMemento. It can be restored later or written to JSON through
        /// SerializeToJson.
        /// </summary>
        public override IMemento CreateMemento()
        {
            FloorPlanMemento mem = new FloorPlanMemento(this);
            return mem;
        }

        /// <summary>
        /// The cast uses 'as', so a memento of any other type becomes null and Restore throws
        /// NullReferenceException. Restore only adds children and never removes existing ones.
        /// </summary>
        public override void RestoreMemento(IMemento mem)
        {
            FloorPlanMemento memento = mem as FloorPlanMemento;
            memento.Restore(this);
        }

        /// <summary>
        /// A plain-data copy of a plan. It can be filled from a live plan by the constructor, or
        /// from JSON by DeseriallizeFromJson. Restore then replays it onto a plan, and
        /// SerializeToJson writes it out again.
        /// </summary>
        public class FloorPlanMemento : IMemento
        {
            private string _id;
            private string _parentId;
            private string _name;
            /// <summary>
            /// Identity stays in place when DeseriallizeFromJson finds no "localRot" key.
            /// </summary>
            private Quaternion localRot = Quaternion.identity;
            private float _offset;
            private float _height;
            /// <summary>
            /// When set, holds two vectors, index 0 and index 1, the only entries serialized. Null
            /// means no camera info: no "camInfo" property is written and Restore passes null on to
            /// the plan.
            /// </summary>
            protected Vector3 [] _camInfo;
            /// <summary>
            /// The four base-map values are kept as strings and pass through serialization and
            /// Restore unparsed.
            /// </summary>
            private string _baseMapUrl;
            private string _baseMapAlpha;
            private string _baseMapScale;
            private string _baseMapCenter;

            /// <summary>
            /// One list per child kind. The order in which the lists are filled, serialized and
            /// restored is the same in each method below, and the cross-method code relies on that
            /// order matching.
            /// </summary>
            List<IMemento> _groupMemList = new List<IMemento>();
            List<IMemento> _placeMemList = new List<IMemento>();
            List<IMemento> _cornerMemList = new List<IMemento>();
            List<IMemento> _wallMemList = new List<IMemento>();
            List<IMemento> _roomMemList = new List<IMemento>();
            List<IMemento> _routeMemList = new List<IMemento>();
            List<IMemento> _text3DMemList = new List<IMemento>();
            List<IMemento> _wayPointMemList = new List<IMemento>();
            List<IMemento> _pipeLineMemList = new List<IMemento>();
            List<IMemento> _leakWaterLineMemList = new List<IMemento>();
            List<IMemento> _doorOrWindowMemList = new List<IMemento>();
            List<IMemento> _lineMemList = new List<IMemento>();
            List<IMemento> _curveLineMemList = new List<IMemento>();
            List<IMemento> _arrowLineMemList = new List<IMemento>();
            List<IMemento> _arrowDataLineMemList = new List<IMemento>();

            /// <summary>
            /// Leaves every field at its default so DeseriallizeFromJson can fill it from scratch.
            /// </summary>
            public FloorPlanMemento() { }

            /// <summary>
            /// Reads pl.ParentObject.ID, so the plan must already have a parent when it is
            /// snapshotted. Each child's memento is taken in list order, which is the order Restore
            /// recreates them in.
            /// </summary>
            public FloorPlanMemento(FloorPlan pl)
            {
                _id = pl.ID;
                _parentId = pl.ParentObject.ID;
                _name = pl.name;
                _offset = pl.offset;
                _height = pl.Height;
                localRot = pl.transform.localRotation;
                _baseMapUrl = pl.baseMapUrl;
                _baseMapAlpha = pl.baseMapAlpha;
                _baseMapScale = pl.baseMapScale;
                _baseMapCenter = pl.baseMapCenter;
                // Stores whatever array CamInfo returns. If that is null, no camera info is
                // serialized.
                _camInfo = pl.CamInfo;

                for (int i = 0; i < pl.groupList.Count; i++)
                {
                    _groupMemList.Add(pl.groupList[i].CreateMemento());
                }

                for (int i = 0; i < pl.placementList.Count; i++)
                {
                    _placeMemList.Add(pl.placementList[i].CreateMemento());
                }

                for (int i = 0; i < pl.cornerList.Count; i++)
                {
                    _cornerMemList.Add(pl.cornerList[i].CreateMemento());
                }

                for (int i = 0; i < pl.wallList.Count; i++)
                {
                    _wallMemList.Add(pl.wallList[i].CreateMemento());
                }

                for (int i = 0; i < pl.roomList.Count; i++)
                {
                    _roomMemList.Add(pl.roomList[i].CreateMemento());
                }

                for (int i = 0; i < pl.routeList.Count; i++)
                {
                    _routeMemList.Add(pl.routeList[i].CreateMemento());
                }

                for (int i = 0; i < pl.pipeLineList.Count; i++)
                {
                    _pipeLineMemList.Add(pl.pipeLineList[i].CreateMemento());
                }

                for (int i = 0; i < pl.leakWaterLineList.Count; i++)
                {
                    _leakWaterLineMemList.Add(pl.leakWaterLineList[i].CreateMemento());
                }

                for (int i = 0; i < pl.lineList.Count; i++)
                {
                    _lineMemList.Add(pl.lineList[i].CreateMemento());
                }

                for (int i = 0; i < pl.text3DList.Count; i++)
                {
                    _text3DMemList.Add(pl.text3DList[i].CreateMemento());
                }

                for (int i = 0; i < pl.wayPointList.Count; i++)
                {
                    _wayPointMemList.Add(pl.wayPointList[i].CreateMemento());
                }

                for (int i = 0; i < pl.curveLineList.Count; i++)
                {
                    _curveLineMemList.Add(pl.curveLineList[i].CreateMemento());
                }

                for (int i = 0; i < pl.arrowLineList.Count; i++)
                {
                    _arrowLineMemList.Add(pl.arrowLineList[i].CreateMemento());
                }

                for (int i = 0; i < pl.arrowDataLineList.Count; i++)
                {
                    _arrowDataLineMemList.Add(pl.arrowDataLineList[i].CreateMemento());
                }
            }

            public string GetID()
            {
                return _id;
            }

            public string GetParentID()
            {
                return _parentId;
            }

            public string MementoType()
            {
                // In this nested class, typeof(FloorPlan) names the enclosing GallaTo.FloorPlan,
                // so the result is "FloorPlan".
                return typeof(FloorPlan).Name;
            }

            /// <summary>
            /// Writes only properties, with no WriteObjectStart or WriteObjectEnd, so the caller
            /// must already have opened the enclosing JSON object. Each child memento writes one
            /// element into an open array. Because DeseriallizeFromJson reads "type" from every
            /// element, each child must write a complete object that includes its own "type".
            /// </summary>
            public void SerializeToJson(JsonWriter jsonWriter)
            {
                List<IMemento> mementoList = new List<IMemento>();

                jsonWriter.WritePropertyName("type");
                // The class ID goes out under "type". Child arrays are read back by passing each
                // element's "type" to ObjectFactory.CreateMemento, and this property serves that
                // same purpose for the plan's own entry.
                jsonWriter.Write(GetClassID.FloorPlan);
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(_id);
                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(_parentId);
                jsonWriter.WritePropertyName("name");
                jsonWriter.Write(_name);
                jsonWriter.WritePropertyName("_offset");
                // Offset and height are written as strings with the current culture's ToString.
                // DeseriallizeFromJson parses them back with the culture-dependent float.Parse,
                // which differs from SaveJson's invariant "F3" format.
                jsonWriter.Write(_offset.ToString());
                jsonWriter.WritePropertyName("_height");
                jsonWriter.Write(_height.ToString());
                jsonWriter.WritePropertyName("_baseMapUrl");
                jsonWriter.Write(_baseMapUrl);
                jsonWriter.WritePropertyName("_baseMapAlpha");
                jsonWriter.Write(_baseMapAlpha);
                jsonWriter.WritePropertyName("_baseMapScale");
                jsonWriter.Write(_baseMapScale);
                jsonWriter.WritePropertyName("_baseMapCenter");
                jsonWriter.Write(_baseMapCenter);

                // Every list becomes an array even when empty. That lets DeseriallizeFromJson read
                // the twelve non-arrow list keys without checking that they exist.
                jsonWriter.WritePropertyName("_groupMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _groupMemList.Count; i++)
                {
                    _groupMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                // Placements follow groups, matching the order used by the constructor and
                // Restore.
                jsonWriter.WritePropertyName("_placeMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _placeMemList.Count; i++)
                {
                    _placeMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                // Corners are serialized before walls, and Restore recreates them in that order.
                jsonWriter.WritePropertyName("_cornerMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _cornerMemList.Count; i++)
                {
                    _cornerMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                jsonWriter.WritePropertyName("_wallMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _wallMemList.Count; i++)
                {
                    _wallMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                jsonWriter.WritePropertyName("_roomMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _roomMemList.Count; i++)
                {
                    _roomMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                jsonWriter.WritePropertyName("_routeMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _routeMemList.Count; i++)
                {
                    _routeMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                jsonWriter.WritePropertyName("_pipeLineMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _pipeLineMemList.Count; i++)
                {
                    _pipeLineMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                jsonWriter.WritePropertyName("_leakWaterLineMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _leakWaterLineMemList.Count; i++)
                {
                    _leakWaterLineMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                jsonWriter.WritePropertyName("_lineMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _lineMemList.Count; i++)
                {
                    _lineMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                jsonWriter.WritePropertyName("_text3DMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _text3DMemList.Count; i++)
                {
                    _text3DMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                jsonWriter.WritePropertyName("_wayPointMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _wayPointMemList.Count; i++)
                {
                    _wayPointMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                jsonWriter.WritePropertyName("_curveLineMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _curveLineMemList.Count; i++)
                {
                    _curveLineMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                jsonWriter.WritePropertyName("_arrowLineMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _arrowLineMemList.Count; i++)
                {
                    _arrowLineMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                jsonWriter.WritePropertyName("_arrowDataLineMemList");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < _arrowDataLineMemList.Count; i++)
                {
                    _arrowDataLineMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();

                // The rotation is stored as Euler angles through StringConverter and rebuilt with
                // Quaternion.Euler. The round trip gives the same rotation, though the angle
                // triple may differ from the one first entered.
                jsonWriter.WritePropertyName("localRot");
                jsonWriter.Write(StringConverter.ToString(localRot.eulerAngles));

                // When camInfo is present, exactly two entries are written. An array shorter than
                // two would throw IndexOutOfRangeException here.
                if (_camInfo != null)
                {
                    jsonWriter.WritePropertyName("camInfo");
                    jsonWriter.WriteArrayStart();
                    jsonWriter.Write(StringConverter.ToString(_camInfo[0]));
                    jsonWriter.Write(StringConverter.ToString(_camInfo[1]));
                    jsonWriter.WriteArrayEnd();
                }
            }

            /// <summary>
            /// The ID, name, offset, height, base-map fields and twelve list keys are read without
            /// a ContainsKey check, so the input must contain them. The two arrow lists, "localRot"
            /// and "camInfo" are optional. Most lists are cleared before they are refilled, so one
            /// memento can be deserialized again.
            /// </summary>
            public void DeseriallizeFromJson(JsonData jsonData)
            {
                _id = jsonData["id"].ToString();
                _parentId = jsonData["pID"].ToString();
                _name = jsonData["name"].ToString();
                // Parsed with the current culture, matching the ToString used in SerializeToJson.
                _offset = float.Parse(jsonData["_offset"].ToString());
                _height = float.Parse(jsonData["_height"].ToString());
                _baseMapUrl = jsonData["_baseMapUrl"].ToString();
                _baseMapAlpha = jsonData["_baseMapAlpha"].ToString();
                _baseMapScale = jsonData["_baseMapScale"].ToString();
                _baseMapCenter = jsonData["_baseMapCenter"].ToString();

                _groupMemList.Clear();
                // Each element is its own memento object. Its "type" string picks the memento
                // class through ObjectFactory.CreateMemento, and the new memento then reads the
                // rest of the element.
                JsonData jsonGroupArray = jsonData["_groupMemList"];
                for (int i = 0; i < jsonGroupArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonGroupArray[i];
                    IMemento group = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    group.DeseriallizeFromJson(mementodata);
                    _groupMemList.Add(group);
                }

                // The same pattern repeats for each list: clear it, read the array, create a
                // memento per element by its "type", deserialize it, then append it.
                _placeMemList.Clear();
                JsonData jsonPlaceArray = jsonData["_placeMemList"];
                for (int i = 0; i < jsonPlaceArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonPlaceArray[i];
                    IMemento place = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    place.DeseriallizeFromJson(mementodata);
                    _placeMemList.Add(place);
                }

                _cornerMemList.Clear();
                JsonData jsonCornerArray = jsonData["_cornerMemList"];
                for (int i = 0; i < jsonCornerArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonCornerArray[i];
                    IMemento corner = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    corner.DeseriallizeFromJson(mementodata);
                    _cornerMemList.Add(corner);
                }

                _wallMemList.Clear();
                JsonData jsonWallArray = jsonData["_wallMemList"];
                for (int i = 0; i < jsonWallArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonWallArray[i];
                    IMemento wall = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    wall.DeseriallizeFromJson(mementodata);
                    _wallMemList.Add(wall);
                }

                _roomMemList.Clear();
                JsonData jsonRoomArray = jsonData["_roomMemList"];
                for (int i = 0; i < jsonRoomArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonRoomArray[i];
                    IMemento room = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    room.DeseriallizeFromJson(mementodata);
                    _roomMemList.Add(room);
                }

                _routeMemList.Clear();
                JsonData jsonRouteArray = jsonData["_routeMemList"];
                for (int i = 0; i < jsonRouteArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonRouteArray[i];
                    IMemento route = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    route.DeseriallizeFromJson(mementodata);
                    _routeMemList.Add(route);
                }

                _pipeLineMemList.Clear();
                JsonData jsonPipeLineArray = jsonData["_pipeLineMemList"];
                for (int i = 0; i < jsonPipeLineArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonPipeLineArray[i];
                    IMemento pipeLine = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    pipeLine.DeseriallizeFromJson(mementodata);
                    _pipeLineMemList.Add(pipeLine);
                }

                _leakWaterLineMemList.Clear();
                JsonData jsonLeakWaterLineArray = jsonData["_leakWaterLineMemList"];
                for (int i = 0; i < jsonLeakWaterLineArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonLeakWaterLineArray[i];
                    IMemento leakWaterLine = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    leakWaterLine.DeseriallizeFromJson(mementodata);
                    _leakWaterLineMemList.Add(leakWaterLine);
                }

                // _lineMemList
                JsonData jsonLineArray = jsonData["_lineMemList"];
                for (int i = 0; i < jsonLineArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonLineArray[i];
                    IMemento line = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    line.DeseriallizeFromJson(mementodata);
                    _lineMemList.Add(line);
                }

                _text3DMemList.Clear();
                JsonData jsonText3DArray = jsonData["_text3DMemList"];
                for (int i = 0; i < jsonText3DArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonText3DArray[i];
                    IMemento text3D = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    text3D.DeseriallizeFromJson(mementodata);
                    _text3DMemList.Add(text3D);
                }

                _wayPointMemList.Clear();
                JsonData jsonWayPointArray = jsonData["_wayPointMemList"];
                for (int i = 0; i < jsonWayPointArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonWayPointArray[i];
                    IMemento wayPoint = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    wayPoint.DeseriallizeFromJson(mementodata);
                    _wayPointMemList.Add(wayPoint);
                }

                _curveLineMemList.Clear();
                JsonData jsonCurveLineArray = jsonData["_curveLineMemList"];
                for (int i = 0; i < jsonCurveLineArray.Count; i++)
                {
                    JsonData mementodata = (JsonData)jsonCurveLineArray[i];
                    IMemento curveLine = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                    curveLine.DeseriallizeFromJson(mementodata);
                    _curveLineMemList.Add(curveLine);
                }

                // Cleared before the key check, so data without "_arrowLineMemList" leaves an
                // empty list rather than stale entries.
                _arrowLineMemList.Clear();
                if (jsonData.Inst_Object.ContainsKey("_arrowLineMemList"))
                {
                    JsonData jsonArrowLineArray = jsonData["_arrowLineMemList"];
                    for (int i = 0; i < jsonArrowLineArray.Count; i++)
                    {
                        JsonData mementodata = (JsonData)jsonArrowLineArray[i];
                        IMemento arrowLine = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                        arrowLine.DeseriallizeFromJson(mementodata);
                        _arrowLineMemList.Add(arrowLine);
                    }
                }

                _arrowDataLineMemList.Clear();
                // Also optional, and also cleared first so that missing data means an empty list.
                if (jsonData.Inst_Object.ContainsKey("_arrowDataLineMemList"))
                {
                    JsonData jsonArrowDataLineArray = jsonData["_arrowDataLineMemList"];
                    for (int i = 0; i < jsonArrowDataLineArray.Count; i++)
                    {
                        JsonData mementodata = (JsonData)jsonArrowDataLineArray[i];
                        IMemento arrowDataLine = ObjectFactory.CreateMemento(mementodata["type"].ToString());
                        arrowDataLine.DeseriallizeFromJson(mementodata);
                        _arrowDataLineMemList.Add(arrowDataLine);
                    }
                }

                // Without the key, localRot keeps its current value, which is identity on a fresh
                // memento.
                if (jsonData.Inst_Object.ContainsKey("localRot"))
                {
                    localRot = Quaternion.Euler(StringConverter.ParseVector3(jsonData["localRot"].ToString()));
                }

                // Always allocates two slots. A shorter array leaves the remaining slots at
                // Vector3.zero, and a third entry would throw IndexOutOfRangeException. When the
                // key is missing or not an array, _camInfo keeps its prior value.
                if (jsonData.Inst_Object.ContainsKey("camInfo") && jsonData["camInfo"].IsArray)
                {
                    int index = 0;
                    _camInfo = new Vector3[2];
                    foreach (JsonData camEntry in (IList)jsonData["camInfo"])
                    {
                        _camInfo[index++] = StringConverter.ParseVector3(camEntry.ToString());
                    }
                }
            }

            /// <summary>
            /// Copies the scalar fields onto pl, then recreates each child by its saved ID with pl
            /// as parent and lets it restore its own state. _id is never applied, so pl keeps its
            /// own ID. Nothing is removed beforehand, so restoring onto a plan that already has
            /// children adds the saved ones alongside them.
            /// </summary>
            public void Restore(FloorPlan pl)
            {
                pl.offset = _offset;
                pl.name = _name;
                pl.Height = _height;
                pl.transform.localRotation = localRot;
                pl.baseMapUrl = _baseMapUrl;
                pl.baseMapAlpha = _baseMapAlpha;
                pl.baseMapScale = _baseMapScale;
                pl.baseMapCenter = _baseMapCenter;
                pl.CamInfo = _camInfo;
                // The parent is looked up by ID only when pl has none, so a plan that is already
                // attached keeps its current parent.
                if (pl.ParentObject == null)
                {
                    pl.ParentObject = ObjectManager.Instance.FindObject<BaseObject>(_parentId);
                }

                // Groups come first and placements second, the same order as capture and
                // serialization.
                for (int i = 0; i < _groupMemList.Count; i++)
                {
                    IMemento mem = _groupMemList[i];
                    PlacementGroup group = ObjectManager.Instance.CreateObject<PlacementGroup>(mem.GetID(), pl);
                    group.RestoreMemento(mem);
                }

                for (int i = 0; i < _placeMemList.Count; i++)
                {
                    IMemento mem = _placeMemList[i];
                    Placement plc = ObjectManager.Instance.CreateObject<Placement>(mem.GetID(), pl);
                    plc.RestoreMemento(mem);
                }

                // Corners are created before walls, the same order as in Clone and LoadJson.
                for (int i = 0; i < _cornerMemList.Count; i++)
                {
                    IMemento mem = _cornerMemList[i];
                    WallCorner corner = ObjectManager.Instance.CreateObject<WallCorner>(mem.GetID(), pl);
                    corner.RestoreMemento(mem);
                }

                for (int i = 0; i < _wallMemList.Count; i++)
                {
                    IMemento mem = _wallMemList[i];
                    // Walls use the non-generic CreateObject with the memento's MementoType
                    // string, so the concrete wall class comes from the memento rather than being
                    // fixed here.
                    BaseObject obj = ObjectManager.Instance.CreateObject(mem.GetID(), pl, mem.MementoType());
                    obj.RestoreMemento(mem);
                }

                // Rooms, routes, pipes, leak lines, lines, text, way points, curves and both arrow
                // kinds follow, each created as its own fixed type.
                for (int i = 0; i < _roomMemList.Count; i++)
                {
                    IMemento mem = _roomMemList[i];
                    Room room = ObjectManager.Instance.CreateObject<Room>(mem.GetID(), pl);
                    room.RestoreMemento(mem);
                }

                for (int i = 0; i < _routeMemList.Count; i++)
                {
                    IMemento mem = _routeMemList[i];
                    Route route = ObjectManager.Instance.CreateObject<Route>(mem.GetID(), pl);
                    route.RestoreMemento(mem);
                }

                for (int i = 0; i < _pipeLineMemList.Count; i++)
                {
                    IMemento mem = _pipeLineMemList[i];
                    PipeLine pipeLine = ObjectManager.Instance.CreateObject<PipeLine>(mem.GetID(), pl);
                    pipeLine.RestoreMemento(mem);
                }

                for (int i = 0; i < _leakWaterLineMemList.Count; i++)
                {
                    IMemento mem = _leakWaterLineMemList[i];
                    LeakWaterLine leakWaterLine = ObjectManager.Instance.CreateObject<LeakWaterLine>(mem.GetID(), pl);
                    leakWaterLine.RestoreMemento(mem);
                }

                for (int i = 0; i < _lineMemList.Count; i++)
                {
                    IMemento mem = _lineMemList[i];
                    Line line = ObjectManager.Instance.CreateObject<Line>(mem.GetID(), pl);
                    line.RestoreMemento(mem);
                }

                for (int i = 0; i < _text3DMemList.Count; i++)
                {
                    IMemento mem = _text3DMemList[i];
                    Text3D text3d = ObjectManager.Instance.CreateObject<Text3D>(mem.GetID(), pl);
                    text3d.RestoreMemento(mem);
                }

                for (int i = 0; i < _wayPointMemList.Count; i++)
                {
                    IMemento mem = _wayPointMemList[i];
                    WayPoint wayPoint = ObjectManager.Instance.CreateObject<WayPoint>(mem.GetID(), pl);
                    wayPoint.RestoreMemento(mem);
                }

                for (int i = 0; i < _curveLineMemList.Count; i++)
                {
                    IMemento mem = _curveLineMemList[i];
                    CurveLine curveLine = ObjectManager.Instance.CreateObject<CurveLine>(mem.GetID(), pl);
                    curveLine.RestoreMemento(mem);
                }

                for (int i = 0; i < _arrowLineMemList.Count; i++)
                {
                    IMemento mem = _arrowLineMemList[i];
                    ArrowLine arrowLine = ObjectManager.Instance.CreateObject<ArrowLine>(mem.GetID(), pl);
                    arrowLine.RestoreMemento(mem);
                }

                for (int i = 0; i < _arrowDataLineMemList.Count; i++)
                {
                    IMemento mem = _arrowDataLineMemList[i];
                    ArrowDataLine arrowDataLine = ObjectManager.Instance.CreateObject<ArrowDataLine>(mem.GetID(), pl);
                    arrowDataLine.RestoreMemento(mem);
                }
            }
        }

        /// <summary>
        /// Creates one empty container per child kind under this plan, so children can be grouped
        /// by kind in the hierarchy. It also subscribes Switch3D_CallBack to OrbitCamera's 3D
        /// switch, so OrbitCamera.Instance must already exist when a plan awakes.
        /// </summary>
        void Awake()
        {
            placementRoot = new GameObject("Placements").transform;
            wallRoot = new GameObject("Walls").transform;
            cornerRoot = new GameObject("Corners").transform;
            roomRoot = new GameObject("Rooms").transform;
            routeRoot = new GameObject("Routes").transform;
            text3DRoot = new GameObject("Text3Ds").transform;
            wayPointRoot = new GameObject("WayPoints").transform;
            heatmapObjRoot = new GameObject("HeatmapObjs").transform;
            posPointRoot = new GameObject("PosPoints").transform;
            pipeLineRoot = new GameObject("PipeLines").transform;
            leakWaterLineRoot = new GameObject("LeakWaterLines").transform;
            lineRoot = new GameObject("lines").transform;
            curveLineRoot = new GameObject("curveLines").transform;
            arrowLineRoot = new GameObject("arrowLines").transform;

            // Setting parent keeps each container's world position. New GameObjects start at the
            // world origin, so a plan at (0, 3, 0) would leave a container at local (0, -3, 0)
            // until the reset below.
            Transform root = transform;
            placementRoot.parent = root;
            wallRoot.parent = root;
            cornerRoot.parent = root;
            roomRoot.parent = root;
            routeRoot.parent = root;
            text3DRoot.parent = root;
            wayPointRoot.parent = root;
            heatmapObjRoot.parent = root;
            posPointRoot.parent = root;
            pipeLineRoot.parent = root;
            leakWaterLineRoot.parent = root;
            lineRoot.parent = root;
            curveLineRoot.parent = root;
            arrowLineRoot.parent = root;

            // The containers that are reset here are re-centred on the plan itself.
            placementRoot.localPosition = Vector3.zero;
            wallRoot.localPosition = Vector3.zero;
            cornerRoot.localPosition = Vector3.zero;
            roomRoot.localPosition = Vector3.zero;
            routeRoot.localPosition = Vector3.zero;
            text3DRoot.localPosition = Vector3.zero;
            wayPointRoot.localPosition = Vector3.zero;
            heatmapObjRoot.localPosition = Vector3.zero;
            pipeLineRoot.localPosition = Vector3.zero;
            leakWaterLineRoot.localPosition = Vector3.zero;
            lineRoot.localPosition = Vector3.zero;

            OrbitCamera.Instance.OnChange3D += Switch3D_CallBack;

            // Containers for combined walls, floors, ceilings, roofs, doors or windows, placements
            // and polygons follow. Some of them have their local position zeroed and some do not.
            combineWallRoot = new GameObject("CombineWall").transform;
            combineWallRoot.parent = root;
            combineFloorRoot = new GameObject("CombineFloor").transform;
            combineFloorRoot.parent = root;
            combineCeilingRoot = new GameObject("CombineCeiling").transform;
            combineCeilingRoot.parent = root;
            combineRoofRoot = new GameObject("CombineRoof").transform;
            combineRoofRoot.parent = root;
            combineWinOrDoorRoot = new GameObject("CombineDoorOrWin").transform;
            combineWinOrDoorRoot.parent = root;
            combineWinOrDoorRoot.localPosition = Vector3.zero;
            combinePlacmentRoot = new GameObject("CombinePlacement").transform;
            combinePlacmentRoot.parent = root;
            combinePlacmentRoot.localPosition = Vector3.zero;
            doorOrWindowRoot = new GameObject("DoorOrWins").transform;
            doorOrWindowRoot.parent = root;
            doorOrWindowRoot.localPosition = Vector3.zero;
            arrowDataLineRoot = new GameObject("ArrowDataLines").transform;
            arrowDataLineRoot.parent = root;
            arrowDataLineRoot.localPosition = Vector3.zero;
            polygonRoot = new GameObject("Polygon").transform;
            polygonRoot.parent = root;
            polygonRoot.localPosition = Vector3.zero;
            cubePolygonRoot = new GameObject("CubePolygon").transform;
            cubePolygonRoot.parent = root;
            cubePolygonRoot.localPosition = Vector3.zero;

            // Created only once. The cube is given a translucent green material (alpha 0.3) but
            // its renderer is disabled, so it stays invisible until that renderer is enabled
            // elsewhere.
            if (colliderCube == null)
            {
                colliderCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                colliderCube.name = "ColliderCube";
                colliderCube.transform.parent = transform;
                MeshRenderer cubeRenderer = colliderCube.GetComponent<MeshRenderer>();
                cubeRenderer.enabled = false;
                cubeRenderer.material = new Material(Shader.Find("Transparent/Diffuse"));
                cubeRenderer.material.color = new Color(0f, 1f, 0f, 0.3f);
            }
        }

        /// <summary>
        /// Handles two kinds of parent. Under a World, the plan becomes the world's single plan and
        /// overwrites world.plan. Any other parent is cast to Building, the plan is appended to
        /// planList and parented under planRoot. A parent of any third type makes the cast null and
        /// throws.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            if (parentObject.ClsID == GetClassID.World)
            {
                transform.parent = parentObject.transform;
                World world = parentObject as World;
                world.plan = this;
            }
            else
            {
                Building building = parentObject as Building;
                building.planList.Add(this);
                transform.parent = building.planRoot;
            }
        }

        /// <summary>
        /// Offset is the plan's height above its container. SetOffset(3.2f) places it at local (0,
        /// 3.2, 0) and zeroes x and z.
        /// </summary>
        void SetOffset(float poffset)
        {
            offset = poffset;
            transform.localPosition = new Vector3(0, poffset, 0);
        }
		
        /// <summary>
        /// Builds in dependency order: corners, then walls together with their door and window
        /// info, then rooms. For files that LoadJson marked as versions 0.1 to 0.3, rooms are
        /// regenerated from the plan instead of being built from roomList. inited and
        /// BuildAfterCallback follow only after all of that.
        /// </summary>
        public override void Build()
        {
            base.Build();

            for (int i = 0, n = cornerList.Count; i < n; i++)
            {
                WallCorner c = cornerList[i] as WallCorner;
                c.Build();
            }
            for (int i = 0, n = wallList.Count; i < n; i++)
            {
                Wall w = wallList[i] as Wall;
                w.Build();
                w.BuildAboutDoorOrWinsInfo();
            }

            // loadVersion02 is cleared after regeneration, so a later Build uses the rooms that
            // were just regenerated.
            if (loadVersion02) {
                ReGenerateAllRooms.GenerateAllRooms(this);
                loadVersion02 = false;
            } else {
                for (int i = 0, n = roomList.Count; i < n; i++)
                {
                Room r = roomList[i] as Room;
                r.Build();
                }
            }

            inited = true;

            BuildAfterCallback();
        }

        /// <summary>
        /// Copies the plan settings into a new plan under parentObj and clones every child with a
        /// fresh ID from GenObjectID. References are then rewired so they point at clones rather
        /// than sources: wall corners through wcMap, door and window AttachWall through nwallMap,
        /// and way-point links through wpMap. The clone gets the localized default floor name and
        /// an identity rotation.
        /// </summary>
        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            FloorPlan npl = manager.CreateObject<FloorPlan>(cloneId, parentObj);
            npl.transform.localRotation = Quaternion.identity;
            npl.offset = offset;
            npl.Height = height;
            npl.name = Language.get("新楼层");
            npl.baseMapUrl = baseMapUrl;
            npl.baseMapAlpha = baseMapAlpha;
            npl.baseMapScale = baseMapScale;
            npl.baseMapCenter = baseMapCenter;
            npl.CamInfo = CamInfo;


            for (int i = 0, n = groupList.Count; i < n; i++)
            {
                PlacementGroup group = groupList[i] as PlacementGroup;
                group.Clone(manager.GenObjectID(), npl);
            }

            for (int i = 0, n = placementList.Count; i < n; i++)
            {
                Placement plc = placementList[i] as Placement;
                plc.Clone(manager.GenObjectID(), npl);
            }

            // Maps each source corner ID to its clone. The wall rewiring below depends on it.
            Dictionary<string,WallCorner> wcMap = new Dictionary<string, WallCorner>();
            for (int i = 0, n = cornerList.Count; i < n; i++)
            {
                WallCorner c = cornerList[i] as WallCorner;
                WallCorner nc = c.Clone(manager.GenObjectID(), npl) as WallCorner;
                wcMap[c.ID] = nc;
            }

            List<Wall> nwalls = new List<Wall>();
            // wallMap maps a clone ID to its source wall, and nwallMap maps a source ID to its
            // clone. Two directions are needed because corners are looked up from the clone's
            // side, while doors are looked up from the source door's AttachWall.
            Dictionary<string, Wall> wallMap = new Dictionary<string, Wall>();
            Dictionary<string, Wall> nwallMap = new Dictionary<string, Wall>();

            for (int i = 0, n = wallList.Count; i < n; i++)
            {
                Wall w = wallList[i] as Wall;
                Wall nw = w.Clone(manager.GenObjectID(),npl) as Wall;
                nwalls.Add(nw);
                wallMap[nw.ID] = w;
                nwallMap[w.ID] = nw;
            }

            // Points each cloned wall at the clones of its source wall's corners. A source corner
            // that is missing from cornerList throws KeyNotFoundException.
            for (int i = 0, n = nwalls.Count; i < n; i++)
            {
                Wall w = nwalls[i];
                Wall oldWall = wallMap[w.ID];
                w.StartCorner = wcMap[oldWall.StartCorner.ID];
                w.EndCorner = wcMap[ oldWall.EndCorner.ID];
            }

            // Iterates the plan's own doorOrWindowList and attaches each clone to the clone of its
            // source's wall. That wall must be in wallList, or the lookup throws.
            for (int i = 0, n = doorOrWindowList.Count; i < n; i++)
            {
                DoorOrWindow dw = doorOrWindowList[i] as DoorOrWindow;
                DoorOrWindow ndw = dw.Clone(manager.GenObjectID(), npl) as DoorOrWindow;
                Wall nw = nwallMap[dw.AttachWall.ID];
                ndw.AttachWall = nw;
            }

            for (int i = 0, n = roomList.Count; i < n; i++)
            {
                Room r = roomList[i] as Room;
                r.Clone(manager.GenObjectID(), npl);
            }

            for (int i = 0, n = routeList.Count; i < n; i++)
            {
                Route r = routeList[i] as Route;
                r.Clone(manager.GenObjectID(), npl);
            }

            for (int i = 0, n = pipeLineList.Count; i < n; i++)
            {
                PipeLine pl = pipeLineList[i] as PipeLine;
                pl.Clone(manager.GenObjectID(), npl);
            }

            for (int i = 0, n = leakWaterLineList.Count; i < n; i++)
            {
                LeakWaterLine lwl = leakWaterLineList[i] as LeakWaterLine;
                lwl.Clone(manager.GenObjectID(), npl);
            }

            for (int i = 0, n = lineList.Count; i < n; i++)
            {
                Line l = lineList[i] as Line;
                l.Clone(manager.GenObjectID(), npl);
            }

            for (int i = 0, n = text3DList.Count; i < n; i++)
            {
                Text3D t3d = text3DList[i] as Text3D;
                t3d.Clone(manager.GenObjectID(), npl);
            }

            for (int i = 0, n = curveLineList.Count; i < n; i++)
            {
                CurveLine cl = curveLineList[i] as CurveLine;
                cl.Clone(manager.GenObjectID(), npl);
            }
			
			 for (int i = 0, n = arrowLineList.Count; i < n; i++)
            {
                ArrowLine al = arrowLineList[i] as ArrowLine;
                al.Clone(manager.GenObjectID(), npl);
            }

            for (int i = 0, n = arrowDataLineList.Count; i < n; i++)
            {
                ArrowDataLine al = arrowDataLineList[i] as ArrowDataLine;
                al.Clone(manager.GenObjectID(), npl);
            }

            // Keyed by the source WayPoint object. The maps are filled first so that links can be
            // rewired once every clone exists.
            Dictionary<WayPoint, WayPoint> wpMap = new Dictionary<WayPoint, WayPoint>();
            for (int i = 0, n = wayPointList.Count; i < n; i++)
            {
                WayPoint wp = wayPointList[i] as WayPoint;
                WayPoint nwp = wp.Clone(manager.GenObjectID(), npl) as WayPoint;
                wpMap.Add(wp, nwp);
            }

            // inPts and outPts hold way-point IDs. Each clone's lists are rebuilt by resolving the
            // source's linked IDs to objects and mapping those to their clones' IDs. A link to a
            // way point outside this plan has no entry in wpMap and throws.
            foreach (var dic in wpMap)
            {
                WayPoint wp = dic.Key;
                WayPoint nwp = dic.Value;
                nwp.inPts.Clear();
                nwp.outPts.Clear();

                for (int i = 0; i < wp.inPts.Count; i++)
                {
                    WayPoint pt = ObjectManager.Instance.FindObject<WayPoint>(wp.inPts[i]);
                    nwp.inPts.Add(wpMap[pt].ID);
                }

                for (int i = 0; i < wp.outPts.Count; i++)
                {
                    WayPoint pt = ObjectManager.Instance.FindObject<WayPoint>(wp.outPts[i]);
                    nwp.outPts.Add(wpMap[pt].ID);
                }
            }

            return npl;
        }

        /// <summary>
        /// A coarse filter that keeps the walls whose Bound rectangle overlaps rect. walls is
        /// always a new list, which is empty when nothing overlaps.
        /// </summary>
        public void GetPossibleIntersectedWall(Rect rect, out List<Wall> walls) 
        {
            walls = new List<Wall>();
            for (int i = 0; i < wallList.Count; i++)
            {
                if (wallList[i].Bound.Overlaps(rect))
                {
                    walls.Add(wallList[i]);
                }
            }
        }

        /// <summary>
        /// Checks bounds first, then runs the exact WallsAlgorithm test only on candidates. The
        /// wall itself is skipped through Equals, and the method returns on the first hit.
        /// </summary>
        public bool IsIntersectWall(Wall wall)//检测任意一面墙是否相交
        {
            List<Wall> walls;
            GetPossibleIntersectedWall(wall.Bound, out walls);
            for(int i =0;i < walls.Count; i++)
            {
                Wall tmp = walls[i];
                if (tmp.Equals(wall))
                {
                    continue;
                }
                if (WallsAlgorithm.IsWallsIntersect(tmp, wall))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Throws unless exactly two points are given. It returns the walls whose two path
        /// endpoints both lie on the segment, which means walls contained within it. For a segment
        /// from (0,0,0) to (10,0,0), a wall from (2,0,0) to (5,0,0) is returned and a wall from
        /// (8,0,0) to (12,0,0) is not.
        /// </summary>
        public List<Wall> GetWallsBySegment(Vector3[] points)
        {
            if (points.Length != 2)
            {
                throw new Exception("points length is not 2");
            }
            Vector2 [] ps = new Vector2[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                Vector3 pp = points[i];
                ps[i] = new Vector2(pp.x, pp.z);
            }

            Vector3 dir = points[1] - points[0];
            dir.Normalize();

            List<Wall> sameWalls = new List<Wall>();
            for (int wIdx = 0; wIdx < wallList.Count; wIdx++)
            {
                Vector3[] wallPathPoints = wallList[wIdx].PathPoints;
                if (GraphicAlgorithm.IsPointOnSegment(wallPathPoints[0], points) &&
                    GraphicAlgorithm.IsPointOnSegment(wallPathPoints[1], points))
                {
                    sameWalls.Add(wallList[wIdx]);
                }
            }
            return sameWalls;
        }

        /// <summary>
        /// Has the same containment rule as the array overload, but takes the two endpoints
        /// directly and has no length check. GetOutSideWalls calls it for each room edge.
        /// </summary>
        public List<Wall> GetWallsBySegment(Vector3 posA, Vector3 posB)
        {
            Vector3 dir = posB - posA;
            dir.Normalize();

            List<Wall> sameWalls = new List<Wall>();
            for (int wIdx = 0; wIdx < wallList.Count; wIdx++)
            {
                Vector3[] wallPathPoints = wallList[wIdx].PathPoints;
                if (GraphicAlgorithm.IsPointOnSegment(wallPathPoints[0], posA, posB) &&
                   GraphicAlgorithm.IsPointOnSegment(wallPathPoints[1], posA, posB))
                {
                    sameWalls.Add(wallList[wIdx]);
                }
            }
            return sameWalls;
        }

        /// <summary>
        /// Returns the corner nearest to pos among those closer than 0.01 units, or null if there
        /// is none. With corners at distances 0.004 and 0.008 it returns the first of them; a
        /// corner 0.02 away is ignored.
        /// </summary>
        public WallCorner GetWallCornerByPos(Vector3 pos)
        {
            WallCorner corner = null;
            float dist = -1.0f;
            for (int i = 0; i < cornerList.Count; i++)
            {
                float newDist = Vector3.Distance(pos, cornerList[i].Position);
                if (newDist < 0.01f)
                {
                    if (corner == null)
                    {
                        corner = cornerList[i] as WallCorner;
                        dist = newDist;
                    }
                    else if (newDist < dist)
                    {
                        dist = newDist;
                        corner = cornerList[i] as WallCorner;
                    }
                }
            }
            return corner;
        }

        /// <summary>
        /// Uses the same 0.01-unit nearest search, but skips the given corner, so it finds another
        /// corner that sits on the same spot. If corner is null, no corner is skipped.
        /// </summary>
        public WallCorner GetWallCornerByPos(Vector3 pos, WallCorner corner)
        {
            WallCorner wc = null;
            float dist = -1.0f;
            for(int i =0;i <cornerList.Count;i++)
            {
                if (cornerList[i].Equals(corner))
                {
                    continue;
                }
                float newDist = Vector3.Distance(pos, cornerList[i].Position);
                if (newDist < 0.01f)
                {
                    if (wc == null)
                    { 
                        wc = cornerList[i] as WallCorner;
                        dist = newDist;
                    }
                    else if (newDist < dist)
                    {
                        dist = newDist;
                        wc = cornerList[i] as WallCorner;
                    }
                }
            }
            return wc;
        }

        /// <summary>
        /// Returns one entry per room in roomList order, holding whatever GetCeiling returns,
        /// without filtering.
        /// </summary>
        public List<Ceiling> GetAllCeiling()
        {
            List<Ceiling> celingList = new List<Ceiling>();
            for (int i = 0; i < roomList.Count; i++)
            {
                Room r = roomList[i] as Room;
                Ceiling celing = r.GetCeiling();
                celingList.Add(celing);
            }
            return celingList;
        }

        /// <summary>
        /// Works like GetAllCeiling but uses each room's hung ceiling.
        /// </summary>
        public List<HungCeiling> GetAllHungCeiling()
        {
            List<HungCeiling> hungCelingList = new List<HungCeiling>();
            for (int i = 0; i < roomList.Count; i++)
            {
                Room r = roomList[i] as Room;
                HungCeiling celing = r.GetHungCeiling();
                hungCelingList.Add(celing);
            }
            return hungCelingList;
        }

        /// <summary>
        /// Requires a Building parent, because a World parent makes myBuilding null and the call
        /// throws. Returns the first plan in GetSortedPlanList whose Offset exceeds this plan's, or
        /// null if none does. Plans at an equal offset are never returned.
        /// </summary>
        public FloorPlan GetUpperPlan()
        {
            FloorPlan myFloorPlan = null;
            Building myBuilding = ParentObject as Building;
            List<Dranonor.FloorPlan> sortedList = myBuilding.GetSortedPlanList();
            for (int i = 0; i < sortedList.Count; i++)
            {
                FloorPlan plan = sortedList[i] as FloorPlan;
                if (plan.ID != ID && plan.Offset > Offset)
                {
                    myFloorPlan = plan;
                    break;
                }
            }
            return myFloorPlan;
        }

        /// <summary>
        /// Passes flag straight to each corner's Show.
        /// </summary>
        public void ShowAllCorners(bool flag)
        {
            for (int i = 0; i < cornerList.Count; i++)
            {
                cornerList[i].Show(flag);
            }
        }

        /// <summary>
        /// Recomputes bounds after the base selection handling.
        /// </summary>
        public override void OnSelect()
        {
            base.OnSelect();
            CalBounds();
        }

        public override void OnDeselect()
        {
            base.OnDeselect();
        }

        /// <summary>
        /// Hides the dump plane and every child kind. Picking is disabled for groups, placements,
        /// pipes, leak lines, way points, heatmap objects and curves. Routes, lines and text are
        /// only hidden. Rooms are deactivated with SetActive rather than Show. flag reaches only
        /// walls and corners, through their own EnableReferenceMode.
        /// </summary>
        void ShowRefereceMode(bool flag)
        {
            // Unity's implicit bool check skips a dump plane that is missing or destroyed.
            if (dumpPlane)
            {
                dumpPlane.SetActive(false);
            }

            for (int i = 0; i < groupList.Count; i++)
            {
                groupList[i].Show(false);
                groupList[i].PickEnabled = false;
            }

            int count = placementList.Count;
            for (int i = 0; i < count; i++)
            {
                placementList[i].Show(false);
                placementList[i].PickEnabled = false;
            }

            count = roomList.Count;
            for (int i = 0; i < count; i++)
            {
                Room room = roomList[i];
                room.gameObject.SetActive(false);
            }

            count = wallList.Count;
            for (int i = 0; i < count; i++)
            {
                Wall wall = wallList[i];
                wall.Show(false);
                wall.EnableReferenceMode = flag;
                // Wall length labels are hidden only while the static EnableAllLengthText switch
                // is on.
                if (Wall.EnableAllLengthText)
                {
                    wall.ShowWallLengthTxt(false);
                }
            }

            count = cornerList.Count;
            for (int i = 0; i < count; i++)
            {
                WallCorner corner = cornerList[i] as WallCorner;
                corner.Show(false);
                corner.EnableReferenceMode = flag;
            }

            count = routeList.Count;
            for (int i = 0; i < count; i++)
            {
                Route route = routeList[i];
                route.Show(false);
            }

            count = pipeLineList.Count;
            for (int i = 0; i < count; i++)
            {
                PipeLine pipeLine = pipeLineList[i];
                pipeLine.Show(false);
                pipeLine.PickEnabled = false;
            }

            count = leakWaterLineList.Count;
            for (int i = 0; i < count; i++)
            {
                LeakWaterLine leakWaterLine = leakWaterLineList[i];
                leakWaterLine.Show(false);
                leakWaterLine.PickEnabled = false;
            }

            for (int i = 0; i < lineList.Count; i++)
            {
                lineList[i].Show(false);
            }

            count = text3DList.Count;
            for (int i = 0; i < count; i++)
            {
                Text3D text3d = text3DList[i];
                text3d.Show(false);
            }

            for (int i = 0; i < wayPointList.Count; i++)
            {
                WayPoint wayPoint = wayPointList[i];
                wayPoint.Show(false);
                wayPoint.PickEnabled = false;
            }

            for (int i = 0; i < heatmapObjList.Count; i++)
            {
                HeatmapObj heatmapObj = heatmapObjList[i];
                heatmapObj.Show(false);
                heatmapObj.PickEnabled = false;
            }

            for (int i = 0; i < curveLineList.Count; i++)
            {
                CurveLine curveLine = curveLineList[i];
                curveLine.Show(false);
                curveLine.PickEnabled = false;
            }
        }

        /// <summary>
        /// Marks a wall for destruction when IsExpection returns true, or when its parent's ID is
        /// not this plan's ID. Destroy errors are logged and swallowed so that saving can continue.
        /// </summary>
        void CheckWallValid()
        {
            for (int i = 0; i < wallList.Count; i++)
            {
                Wall wall = wallList[i];
                bool invalid = wall.IsExpection();
                if (!invalid && !ID.Equals(wall.ParentObject.ID))
                {
                    invalid = true;
                }
                if (invalid)
                {
                    try
                    {
                        manager.DestroyObject(wall);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("destroy expectionObj error :" + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Runs three passes. First, for each pair of overlapping walls the later wall is marked,
        /// unless it is DoNotSave. Second, for coincident corners the earlier corner is dropped and
        /// its walls move to the later one. Third, corners left with no walls are destroyed. For
        /// example, if walls 0 and 2 overlap, wall 2 is destroyed; if corners 0 and 3 share a
        /// position, corner 0's walls are re-pointed to corner 3 and corner 0 is destroyed.
        /// </summary>
        void ClearWrongDataAboutWallOrCorner()
        {
            List<Wall> wrongWalls = new List<Wall>();
            List<WallCorner> wrongCorners = new List<WallCorner>();
            List<Wall> walls = wallList;
            List<Dranonor.WallCorner> corners = cornerList;

            for (int i = 0; i < walls.Count; i++)
            {
                Wall wall = walls[i];
                // A wall already marked as a duplicate is not used to mark others.
                if (wrongWalls.Contains(wall))
                {
                    continue;
                }
                for (int j = i + 1; j < walls.Count; j++)
                {
                    Wall other = walls[j];
                    if (wrongWalls.Contains(other) || other.DoNotSave)
                    {
                        continue;
                    }
                    if (GraphicAlgorithm.IsSegmentsOverlap(wall.PathPoints, other.PathPoints))
                    {
                        wrongWalls.Add(other);
                    }
                }
            }

            for (int i = 0; i < corners.Count; i++)
            {
                WallCorner corner = corners[i] as WallCorner;
                // Skips corners already dropped or flagged DoNotSave, on either side of the pair.
                if (wrongCorners.Contains(corner) || corner.DoNotSave)
                {
                    continue;
                }
                for (int j = i + 1; j < corners.Count; j++)
                {
                    WallCorner other = corners[j] as WallCorner;
                    if (wrongCorners.Contains(other) || other.DoNotSave)
                    {
                        continue;
                    }
                    if (Util.IsVector3ApproximatelyEqual(corner.Position, other.Position))
                    {
                        // Each wall on the dropped corner is re-pointed. If that corner is the
                        // wall's start, the start moves to other; otherwise the end moves.
                        for (int k = 0; k < corner.Walls.Count; k++)
                        {
                            Wall wall = corner.Walls[k];
                            if (wall.StartCorner.ID.Equals(corner.ID))
                            {
                                wall.StartCorner = other;
                            }
                            else
                            {
                                wall.EndCorner = other;
                            }
                        }
                        wrongCorners.Add(corner);
                    }
                }
            }

            for (int i = 0; i < wrongWalls.Count; i++)
            {
                Wall wall = wrongWalls[i];
                // Only objects the manager still knows are destroyed, so an object that is already
                // gone is skipped.
                if (ObjectManager.Instance.FindObject(wall.ID) != null)
                {
                    Debug.LogWarning("Find overlap wall " + wall.ID);
                    ObjectManager.Instance.DestroyObject(wall);
                }
            }

            for (int i = 0; i < wrongCorners.Count; i++)
            {
                WallCorner corner = wrongCorners[i];
                if (ObjectManager.Instance.FindObject(corner.ID) != null)
                {
                    Debug.LogWarning("Find same wall " + corner.ID);
                    ObjectManager.Instance.DestroyObject(corner);
                }
            }

            // Reuses the list for the third pass, which runs after the merges so that corners
            // emptied by re-pointing are caught.
            wrongCorners.Clear();
            for (int i = 0; i < corners.Count; i++)
            {
                if (corners[i].Walls.Count == 0)
                {
                    wrongCorners.Add(corners[i] as WallCorner);
                }
            }

            for (int i = 0; i < wrongCorners.Count; i++)
            {
                WallCorner corner = wrongCorners[i];
                if (ObjectManager.Instance.FindObject(corner.ID) != null)
                {
                    Debug.LogWarning("Find the count of walls in corner is zero " + corner.ID);
                    ObjectManager.Instance.DestroyObject(corner);
                }
            }
        }

        /// <summary>
        /// Saving changes the scene: after the base fields are written, invalid walls and duplicate
        /// or orphaned corners are destroyed before any child is serialized. Optional fields are
        /// written only when they differ from their default, and LoadJson leaves current values in
        /// place when a key is absent.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);

            CheckWallValid();//保存之前检查墙的合法性
			
			ClearWrongDataAboutWallOrCorner();


            if (camInfo != null)
            {
                jsonWriter.WritePropertyName("camInfo");
                jsonWriter.WriteArrayStart();
                jsonWriter.Write(StringConverter.ToString(camInfo[0]));
                jsonWriter.Write(StringConverter.ToString(camInfo[1]));
                jsonWriter.WriteArrayEnd();
            }

            // The base-map group is written only when the URL is non-empty, and then all four keys
            // are written.
            if (!String.IsNullOrEmpty(baseMapUrl))
            {
                jsonWriter.WritePropertyName("bmUrl");
                jsonWriter.Write(baseMapUrl);
                jsonWriter.WritePropertyName("bmAlpha");
                jsonWriter.Write(baseMapAlpha);
                jsonWriter.WritePropertyName("bmScale");
                jsonWriter.Write(baseMapScale);
                jsonWriter.WritePropertyName("bmCenter");
                jsonWriter.Write(baseMapCenter);
            }

            // Offsets of about zero are omitted. Written with "F3" in the invariant culture,
            // 3.14159 becomes "3.142", so three decimals survive.
            if (!Mathf.Approximately(offset, 0))
            {
                jsonWriter.WritePropertyName("offset");
                jsonWriter.Write(offset.ToString("F3", CultureInfo.InvariantCulture));
            }

            // Height is written only when it differs from DefaultHeight.
            if (height != DefaultHeight)
            {
                jsonWriter.WritePropertyName("ht");
                jsonWriter.Write(height.ToString("F3", CultureInfo.InvariantCulture));
            }
            //SavePlacemens
            if (placementList.Count > 0 || groupList.Count > 0)
            {
                jsonWriter.WritePropertyName("plcs");
                jsonWriter.WriteObjectStart();

                for (int i = 0; i < placementList.Count; i++)
                {
                    Placement plc = placementList[i] as Placement;
                    // Placements with ShouldSaveJson off are skipped silently. Those whose
                    // GetBundleObj returns null are skipped with a warning.
                    if(!plc.ShouldSaveJson)
					{
						continue;
					}
					if(plc.GetBundleObj() != null)
					{
						jsonWriter.WritePropertyName(plc.ID);
						jsonWriter.WriteObjectStart();
						plc.SaveJson(jsonWriter);
						jsonWriter.WriteObjectEnd();
					}else
					{
						Debug.LogWarning("Placement Skip "+plc.ID + "Saving ");
					}
                }

                for (int i = 0; i < groupList.Count; i++)
                {
                    PlacementGroup group = groupList[i] as PlacementGroup;
                    jsonWriter.WritePropertyName(group.ID);
                    jsonWriter.WriteObjectStart();
                    group.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }

                jsonWriter.WriteObjectEnd();
            }

            // Corners marked DoNotSave are left out, so this object can end up empty.
            if (cornerList.Count > 0)
            {
                jsonWriter.WritePropertyName("corners");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < cornerList.Count; i++)
                {
                    WallCorner corner = cornerList[i] as WallCorner;
                    if (corner.DoNotSave)
                    {
                        continue;
                    }

                    jsonWriter.WritePropertyName(corner.ID);
                    jsonWriter.WriteObjectStart();
                    corner.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            //SaveWalls
            if (wallList.Count > 0)
            {
                jsonWriter.WritePropertyName("walls");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < wallList.Count; i++)
                {
                    Wall wall = wallList[i] as Wall;
                    if (wall.DoNotSave)
                    {
                        continue;
                    }

                    jsonWriter.WritePropertyName(wall.ID);
                    jsonWriter.WriteObjectStart();
                    wall.SaveJson(jsonWriter);

                    // A wall's doors and windows are nested under it as "dws", so LoadJson can
                    // attach each one to the wall that contains it.
                    if (wall.doorOrWinList.Count > 0)
                    {
                        jsonWriter.WritePropertyName("dws");
                        jsonWriter.WriteObjectStart();
                        for (int j = 0; j < wall.doorOrWinList.Count; j++)
                        {
                            DoorOrWindow dw = wall.doorOrWinList[j] as DoorOrWindow;
                            jsonWriter.WritePropertyName(dw.ID);
                            jsonWriter.WriteObjectStart();
                            dw.SaveJson(jsonWriter);
                            jsonWriter.WriteObjectEnd();
                        }
                        jsonWriter.WriteObjectEnd();
                    }

                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            // Rooms are always written, but LoadJson ignores them when the file version is 0.1,
            // 0.2 or 0.3.
            if (roomList.Count > 0)
            {
                jsonWriter.WritePropertyName("rooms");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < roomList.Count; i++)
                {
                    Room room = roomList[i] as Room;
                    jsonWriter.WritePropertyName(room.ID);
                    jsonWriter.WriteObjectStart();
                    room.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            if (routeList.Count > 0)
            {
                jsonWriter.WritePropertyName("routes");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < routeList.Count; i++)
                {
                    Route route = routeList[i] as Route;
                    jsonWriter.WritePropertyName(route.ID);
                    jsonWriter.WriteObjectStart();
                    route.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            if (text3DList.Count > 0)
            {
                jsonWriter.WritePropertyName("text3Ds");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < text3DList.Count; i++)
                {
                    Text3D text3d = text3DList[i];
                    jsonWriter.WritePropertyName(text3d.ID);
                    jsonWriter.WriteObjectStart();
                    text3d.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            if (wayPointList.Count > 0)
            {
                jsonWriter.WritePropertyName("wayPoints");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < wayPointList.Count; i++)
                {
                    WayPoint waypoint = wayPointList[i];
                    jsonWriter.WritePropertyName(waypoint.ID);
                    jsonWriter.WriteObjectStart();
                    waypoint.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            if (pipeLineList.Count > 0)
            {
                jsonWriter.WritePropertyName("pipeLines");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < pipeLineList.Count; i++)
                {
                    PipeLine pipeline = pipeLineList[i];
                    jsonWriter.WritePropertyName(pipeline.ID);
                    jsonWriter.WriteObjectStart();
                    pipeline.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            if (leakWaterLineList.Count > 0)
            {
                jsonWriter.WritePropertyName("leakWaterLines");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < leakWaterLineList.Count; i++)
                {
                    LeakWaterLine leakWaterLine = leakWaterLineList[i];
                    jsonWriter.WritePropertyName(leakWaterLine.ID);
                    jsonWriter.WriteObjectStart();
                    leakWaterLine.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }
            if (curveLineList.Count > 0)
            {
                jsonWriter.WritePropertyName("curveLines");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < curveLineList.Count; i++)
                {
                    CurveLine curveLine = curveLineList[i];
                    jsonWriter.WritePropertyName(curveLine.ID);
                    jsonWriter.WriteObjectStart();
                    curveLine.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            if (arrowLineList.Count > 0)
            {
                jsonWriter.WritePropertyName("arrowLines");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < arrowLineList.Count; i++)
                {
                    CurveLine arrowLine = arrowLineList[i];
                    jsonWriter.WritePropertyName(arrowLine.ID);
                    jsonWriter.WriteObjectStart();
                    arrowLine.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            if (arrowDataLineList.Count > 0)
            {
                jsonWriter.WritePropertyName("arrowDataLines");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < arrowDataLineList.Count; i++)
                {
                    CurveLine arrowDataLine = arrowDataLineList[i];
                    jsonWriter.WritePropertyName(arrowDataLine.ID);
                    jsonWriter.WriteObjectStart();
                    arrowDataLine.SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }

            // Written only when true. When the key is absent, LoadJson keeps the current value.
            if(alwaysShowInsideObjs)
            {
                jsonWriter.WritePropertyName("showObjs");
                jsonWriter.Write(alwaysShowInsideObjs);
            }
        }

        /// <summary>
        /// Reads children in a fixed order: placements and groups, corners, walls with their doors
        /// and windows, routes, text, way points, curves, arrows, pipes, leak lines, then rooms.
        /// Every section is optional. A missing name, or the literal "FloorPlan", is replaced with
        /// the localized default floor name.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            if (jsonData.Inst_Object.ContainsKey("name"))
            {
                name = jsonData["name"].ToString();
                if (name.Equals("FloorPlan"))
                {
                    name = Language.get("新楼层");
                }
            }
            else
            {
                name = Language.get("新楼层");
            }
            //camInfo
            if (jsonData.Inst_Object.ContainsKey("camInfo") && jsonData.Inst_Object["camInfo"].IsArray)
            {
                camInfo = new Vector3[2];
                JsonData data = jsonData["camInfo"];

                for (int i = 0; i < data.Count; i++)
                {
                    camInfo[i] = StringConverter.ParseVector3(data[i].ToString());
                }
            }
            // When "bmUrl" is present, "bmAlpha" and "bmScale" must also be present. "bmCenter" is
            // optional.
            if (jsonData.Inst_Object.ContainsKey("bmUrl"))
            {
                baseMapUrl = jsonData["bmUrl"].ToString();
                baseMapAlpha = jsonData["bmAlpha"].ToString();
                baseMapScale = jsonData["bmScale"].ToString();
                if (jsonData.Inst_Object.ContainsKey("bmCenter"))
                {
                    baseMapCenter = jsonData["bmCenter"].ToString();
                }
            }

            if (jsonData.Inst_Object.ContainsKey("offset"))
            {
                // Uses the invariant culture to match the "F3" format written by SaveJson.
                offset = float.Parse(jsonData["offset"].ToString(), CultureInfo.InvariantCulture);
            }

            if (jsonData.Inst_Object.ContainsKey("ht"))
            {
                height = float.Parse(jsonData["ht"].ToString(), CultureInfo.InvariantCulture);
            }

            if (jsonData.Inst_Object.ContainsKey("plcs"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["plcs"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    // clsId selects the child type. Entries with any other clsId are skipped
                    // without a warning.
                    int clsId = int.Parse(data["clsId"].ToString());
                    if (clsId == GetClassID.Placement)
                    {
                        Placement plc = manager.CreateObject<Placement>(id, this);
                        plc.LoadJson(data);
                    }
                    else if (clsId == GetClassID.Placement_Group)
                    {
                        PlacementGroup group = manager.CreateObject<PlacementGroup>(id, this);
                        group.LoadJson(data);
                    }
                    else if(clsId == GetClassID.VideoProbe)
					{
						VideoProbe vp = manager.CreateObject<VideoProbe>(id, this);
                        vp.LoadJson(data);
                        // The license counter is incremented only when a LicenseManager instance
                        // exists.
                        if (LicenseManager.Instance)
                        {
                            LicenseManager.Instance.VideoProbeCount++;
                        }
					}
                }
            }


            //Load角点
            if (jsonData.Inst_Object.ContainsKey("corners"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["corners"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    WallCorner corner = manager.CreateObject<WallCorner>(id, this);
                    corner.LoadJson(data);
                }
            }

            //Load墙
            if (jsonData.Inst_Object.ContainsKey("walls"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["walls"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;
                    // Invalid wall data is logged and skipped, and its nested doors and windows
                    // are skipped with it.
                    if (!Wall.IsDataValid(data))
                    {
                        Debug.LogWarning("wall "+id+" data error,can not load");
                        continue;
                    }
                    // The concrete wall class comes from clsId. The wall is placed at the plan's
                    // world position before its own LoadJson runs.
                    BaseObject obj = manager.CreateObject(id, this, int.Parse(data["clsId"].ToString()));
                    obj.transform.position = this.transform.position;
                    obj.LoadJson(data);

                    //load门窗
                    if (data.Inst_Object.ContainsKey("dws"))
                    {
                        foreach (KeyValuePair<string, JsonData> idc in (JsonData)data["dws"])
                        {
                            string did = idc.Key.ToString();
                            JsonData dvalue = idc.Value;
                            DoorOrWindow dw = ObjectManager.Instance.CreateObject<DoorOrWindow>(did, this);
                            // AttachWall is assigned before the door or window's own LoadJson
                            // runs. For a skipped or non-Wall object it would be null.
                            dw.AttachWall = obj as Wall;
                            dw.LoadJson(dvalue);
                        }
                    }
                }
            }

            if (jsonData.Inst_Object.ContainsKey("routes"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["routes"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    Route route = manager.CreateObject<Route>(id, this);
                    route.LoadJson(data);
                }
            }

            if (jsonData.Inst_Object.ContainsKey("text3Ds"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["text3Ds"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    Text3D text3d = manager.CreateObject<Text3D>(id, this);
                    text3d.LoadJson(data);
                }
            }

            if (jsonData.Inst_Object.ContainsKey("wayPoints"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["wayPoints"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    WayPoint wayPoint = manager.CreateObject<WayPoint>(id, this);
                    wayPoint.LoadJson(data);
                }
            }
            if (jsonData.Inst_Object.ContainsKey("curveLines"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["curveLines"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    CurveLine curveLine = manager.CreateObject<CurveLine>(id, this);
                    curveLine.LoadJson(data);
                }
            }

            if (jsonData.Inst_Object.ContainsKey("arrowLines"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["arrowLines"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    ArrowLine arrowLine = manager.CreateObject<ArrowLine>(id, this);
                    arrowLine.LoadJson(data);
                }
            }

            if (jsonData.Inst_Object.ContainsKey("arrowDataLines"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["arrowDataLines"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    ArrowDataLine arrowDataLine = manager.CreateObject<ArrowDataLine>(id, this);
                    arrowDataLine.LoadJson(data);
                }
            }

            if (jsonData.Inst_Object.ContainsKey("pipeLines"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["pipeLines"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    PipeLine pipeLine = manager.CreateObject<PipeLine>(id, this);
                    pipeLine.LoadJson(data);
                }
            }

            if (jsonData.Inst_Object.ContainsKey("leakWaterLines"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["leakWaterLines"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    LeakWaterLine leakWaterLine = manager.CreateObject<LeakWaterLine>(id, this);
                    leakWaterLine.LoadJson(data);
                }
            }

            //Load房间
            string sceneVersion = SceneLoader.Instance.FileVersion;
            if (sceneVersion == "0.2" || sceneVersion == "0.3" || sceneVersion == "0.1")
            {
                loadVersion02 = true;
            }
            else if (jsonData.Inst_Object.ContainsKey("rooms"))
            {
                foreach (KeyValuePair<string, JsonData> kv in (JsonData)jsonData["rooms"])
                {
                    string id = kv.Key.ToString();
                    JsonData data = kv.Value;

                    Room room = manager.CreateObject<Room>(id, this);
                    if (!SceneLoader.Instance.IsReplaceWorldByRenderedBundle)
                    {
                        room.LoadJson(data);
                    }
                    else if (data.Inst_Object.ContainsKey("pos"))
                    {
                        room.transform.localPosition = StringConverter.ParseVector3(data["pos"].ToString());
                    }
                }
            }
			
			if(jsonData.Inst_Object.ContainsKey("showObjs"))
			{
				alwaysShowInsideObjs = bool.Parse(jsonData["showObjs"].ToString());
			}
        }

        /// <summary>
        /// Returns early while reference mode is on, so ordinary show and hide calls cannot undo
        /// the hiding that reference mode applied.
        /// </summary>
        public override void Show(bool bShow)
        {
            if (mEnableReferenceMode)
            {
                return;
            }

            base.Show(bShow);

        }
		/// <summary>
		/// Walks each outside room's outline as closed edges; for 4 points the edges are 0-1, 1-2,
		/// 2-3 and 3-0. Points are shifted by the room's world position, and the walls lying on
		/// each edge are collected. No duplicate check is made, so a wall lying on two edges
		/// appears twice. The result is empty when there are no outside rooms.
		/// </summary>
		private List<Wall> GetOutSideWalls() {
            List<Wall> result = new List<Wall>();
			List<Room> outsideRooms = GetOutsideRooms();
			if(outsideRooms.Count == 0) {return result;}
			
			for(int i = 0;i < outsideRooms.Count; i++) {
				Room room = outsideRooms[i];
				List<Vector3> surroundPoints = room.SurroundPointsV3;
				Vector3 offset = room.transform.position;
				for(int k =0;k < surroundPoints.Count;k++) {
					Vector3 start = surroundPoints[k] + offset;
					Vector3 end;
					if (k == (surroundPoints.Count - 1))
					{
						end = surroundPoints[0] + offset;
					}
					else
					{
						end = surroundPoints[k + 1] + offset;
					}
					result.AddRange(GetWallsBySegment(start,end));
				}	
			}
			return result;
        }
		
		/// <summary>
		/// Returns true only when two rooms that should be built both contain the wall's two corner
		/// positions. The first such room ends the outer search, and only later rooms are checked
		/// for the second, because earlier ones have already failed.
		/// </summary>
		private bool IsInnerWall(Dranonor.Wall wall) {
			for(int i =0;i < roomList.Count; i++)
			{
				Room room = roomList[i];
				if (!room.ShouldBuild) continue;
				if(room.ContainPoint(wall.StartCorner.Position) && room.ContainPoint(wall.EndCorner.Position))
				{
					for(int j =i +1;j < roomList.Count; j++)
					{
						Room r1 = roomList[j];
						if (!r1.ShouldBuild) continue;
						if(r1.ContainPoint(wall.StartCorner.Position) && r1.ContainPoint(wall.EndCorner.Position)) {
							return true;
						}
					}
					return false;
				}	
			}
			return false;
		}
		
		
		//获取面积，主要用以计算2D房间面积
		public double GetArea()
		{
            // Adds up the polygon area of every room, counting only positive results. Rooms with
            // areas 12.5, 0 and -3 give a total of 12.5.
            double ts = 0;
            for (int i = 0; i < roomList.Count; i++)
            {
                double v =  GeometricAlgorithm.area_of_polygon(roomList[i].SurroundPoints);
				if(v > 0)
					ts+=v;
                
            }
            return ts;
		}
    }
}
