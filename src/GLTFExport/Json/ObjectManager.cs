/*
 * Shared registry that creates scene objects by class id and indexes them by ID. Each CreateObject
 * overload builds a concrete subtype, or a plain BaseObject when the id is unknown, then adds it
 * to a dictionary and a creation-order list. The overload that takes a parent also sets the ID,
 * class id and parent and runs the parent's AddChild, which is how FloorPlan and the others fill
 * their typed lists. FindObject records every ID it could not find, and ClearAllObjects empties
 * all three collections.
 */
using TorveLin;
using LitJson;
using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace GLTFExport.Json
{
    public class ObjectManager
    {
        private static ObjectManager _instance;
        /// <summary>
        /// Every created object, in creation order.
        /// </summary>
        private List<BaseObject> objList = new List<BaseObject>();
        /// <summary>
        /// Gets one entry for each failed FindObject call, so the same missing ID can appear
        /// several times.
        /// </summary>
        public List<string> notFindList = new List<string>();
        /// <summary>
        /// ID to object; a second create with the same ID throws from Dictionary.Add.
        /// </summary>
        private Dictionary<string, BaseObject> objDic = new Dictionary<string, BaseObject>();

        public static ObjectManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ObjectManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Picks the type from the other object's ClsID but never sets ID, CLS_ID or ParentObject
        /// on the result; only the registry key comes from uBaseObject.ID. Corners and the two wall
        /// kinds are missing from this switch, so they come back as plain BaseObject.
        /// </summary>
        public BaseObject CreateObject(Dranonor.BaseObject uBaseObject)
        {
            BaseObject baseObject = null;
            switch (uBaseObject.ClsID)
            {
                case CLSID.WORLD:
                    baseObject = new World();
                    break;
                case CLSID.BUILDING:
                    baseObject = new Building();
                    break;
                case CLSID.FLOOR_PLAN:
                    baseObject = new FloorPlan();
                    break;
                case CLSID.PLACEMENT:
                    baseObject = new Placement();
                    break;
                case CLSID.PLACE_GROUP:
                    baseObject = new PlacementGroup();
                    break;
                case CLSID.ROOM:
                    baseObject = new Room();
                    break;
                case CLSID.ROOF:
                    baseObject = new Roof();
                    break;
                case CLSID.CEILING:
                    baseObject = new Ceiling();
                    break;
                case CLSID.FLOOR:
                    baseObject = new Floor();
                    break;
                case CLSID.VIDEO_PROBE:
                    baseObject = new VideoProbe();
                    break;
                case CLSID.DOOR_OR_WINDOW:
                    baseObject = new DoorOrWindow();
                    break;
                case CLSID.FACADE:
                    baseObject = new Facade();
                    break;
                default:
                    baseObject = NewLine(uBaseObject.ClsID) ?? new BaseObject();
                    break;
            }
            // A duplicate or null ID throws here, before the object reaches objList.
            objDic.Add(uBaseObject.ID,baseObject);
            objList.Add(baseObject);
            return baseObject;
        }

        /// <summary>
        /// The line and route kinds, which both CreateObject overloads with a class id map alike;
        /// null for any other class id.
        /// </summary>
        private static BaseObject NewLine(int clsID)
        {
            switch (clsID)
            {
                case CLSID.ARROW_DATA_LINE:
                    return new ArrowDataLine();
                case CLSID.ARROW_LINE:
                    return new ArrowLine();
                case CLSID.PIPE_LINE:
                    return new PipeLine();
                case CLSID.CURVE_LINE:
                    return new CurveLine();
                case CLSID.ROUTE:
                    return new Route();
                case CLSID.LEAK_WATER_LINE:
                    return new LeakWaterLine();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Registers a plain BaseObject with only its ID set: no class id and no parent, so no
        /// AddChild runs.
        /// </summary>
        public BaseObject CreateObject(string id)
        {
            BaseObject baseObject = new BaseObject();
            baseObject.ID = id;

            objDic.Add(id, baseObject);

            objList.Add(baseObject);

            return baseObject;
        }

        /// <summary>
        /// ID, class id and parent are set, and AddChild runs, before registration. A duplicate ID
        /// therefore throws after the object is already attached to its parent.
        /// </summary>
        public BaseObject CreateObject(string id, BaseObject parentObject, int clsID)
        {
            BaseObject baseObject = null;

            switch (clsID)
            {
                case CLSID.WORLD:
                    baseObject = new World();
                    break;
                case CLSID.BUILDING:
                    baseObject = new Building();
                    break;
                case CLSID.FLOOR_PLAN:
                    baseObject = new FloorPlan();
                    break;
                case CLSID.PLACEMENT:
                    baseObject = new Placement();
                    break;
                case CLSID.PLACE_GROUP:
                    baseObject = new PlacementGroup();
                    break;
                case CLSID.ROOM:
                    baseObject = new Room();
                    break;
                case CLSID.ROOF:
                    baseObject = new Roof();
                    break;
                case CLSID.CEILING:
                    baseObject = new Ceiling();
                    break;
                case CLSID.FLOOR:
                    baseObject = new Floor();
                    break;
                case CLSID.VIDEO_PROBE:
                    baseObject = new VideoProbe();
                    break;
                case CLSID.DOOR_OR_WINDOW:
                    baseObject = new DoorOrWindow();
                    break;
                case CLSID.CORNER:
                    baseObject = new WallCorner();
                    break;
                case CLSID.STRAIGHT_MANUAL_WALL:
                    baseObject = new StraightManualWall();
                    break;
                case CLSID.PREFAB_WALL:
                    baseObject = new PrefabWall();
                    break;
                default:
                    baseObject = NewLine(clsID) ?? new BaseObject();
                    break;
            }

            // An unknown class id still gives a plain BaseObject with that CLS_ID set, so a
            // parent's AddChild can see the id even though the type is generic.
            baseObject.ID = id;
            baseObject.CLS_ID = clsID;
            baseObject.ParentObject = parentObject;

            if (parentObject != null)
            {
                parentObject.AddChild(baseObject);
            }

            objDic.Add(id, baseObject);

            objList.Add(baseObject);

            return baseObject;
        }

        /// <summary>
        /// The null-or-empty check comes first because Dictionary.ContainsKey throws on a null key.
        /// </summary>
        public bool ContainObject(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            else if (objDic.ContainsKey(id))
            {

                return true;
            }
            else
            {

                return false;
            }
        }

        /// <summary>
        /// Only empties the registry; objects already created stay attached to their parents and
        /// keep their own child lists.
        /// </summary>
        public void ClearAllObjects()
        {
            objList.Clear();
            objDic.Clear();
            notFindList.Clear();
        }

        /// <summary>
        /// Unlike ContainObject it does not test for null, so a null ID throws from ContainsKey.
        /// </summary>
        public BaseObject FindObject(string id)
        {
            if (objDic.ContainsKey(id))
            {

                return objDic[id];
            }
            else
            {
                notFindList.Add(id);
                return null;
            }
        }
    }
}
