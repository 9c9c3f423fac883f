/*
 * Acts as registry and factory for export wrappers. Each CreateObject overload builds a wrapper,
 * stores it in a dictionary keyed by ID and then in a list, and returns it. FindObject resolves
 * IDs back to wrappers and records every miss in notFindList. One lazily created instance is
 * shared by all parse code, so ClearAllObjects must run between exports. IDs must stay unique
 * until then, because Dictionary.Add throws ArgumentException on a repeated key before the object
 * reaches objList.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace GLTFExport.Split
{
    using GLTFExport.All;
    public class ObjectManager
    {
        private static ObjectManager _instance;

        private List<BaseObject> objList = new List<BaseObject>();
        /// <summary>
        /// Gets one entry per failed FindObject call, so an ID that misses repeatedly appears
        /// repeatedly.
        /// </summary>
        public List<string> notFindList = new List<string>();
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
        /// Picks the wrapper type from the source's ClsID, falling back to plain BaseObject for any
        /// other value, and registers it under the source's ID. The wrapper's own ID is not
        /// assigned here; in every shown caller, Parse on the new object follows.
        /// </summary>
        public BaseObject CreateObject(Dranonor.BaseObject uBaseObject)
        {
            BaseObject baseObject = null;

            switch (uBaseObject.ClsID)
            {
                case ObjectFactory.CLSID_WORLD:
                    baseObject = new World();
                    break;
                case ObjectFactory.CLSID_BUILDING:
                    baseObject = new Building();
                    break;
                case ObjectFactory.CLSID_FLOORPLAN:
                    baseObject = new FloorPlan();
                    break;
                case ObjectFactory.CLSID_PLACEMENT:
                    baseObject = new Placement();
                    break;
                case ObjectFactory.CLSID_PLACEMENTGROUP:
                    baseObject = new PlacementGroup();
                    break;
                case ObjectFactory.CLSID_ROOM:
                    baseObject = new Room();
                    break;
                case ObjectFactory.CLSID_ROOF:
                    baseObject = new Roof();
                    break;
                case ObjectFactory.CLSID_CEILING:
                    baseObject = new Ceiling();
                    break;
                case ObjectFactory.CLSID_FLOOR:
                    baseObject = new Floor();
                    break;
                case ObjectFactory.CLSID_VIDEOPROBE:
                    baseObject = new VideoProbe();
                    break;
                case ObjectFactory.CLSID_DOORORWINDOW:
                    baseObject = new DoorOrWindow();
                    break;
                case ObjectFactory.CLSID_FACADE:
                    baseObject = new Facade();
                    break;
                case ObjectFactory.CLSID_ARROWDATALINE:
                    baseObject = new ArrowDataLine();
                    break;
                case ObjectFactory.CLSID_ARROWLINE:
                    baseObject = new ArrowLine();
                    break;
                case ObjectFactory.CLSID_PIPELINE:
                    baseObject = new PipeLine();
                    break;
                case ObjectFactory.CLSID_CURVELINE:
                    baseObject = new CurveLine();
                    break;
                case ObjectFactory.CLSID_ROUTE:
                    baseObject = new Route();
                    break;
                case ObjectFactory.CLSID_LEAKWATERLINE:
                    baseObject = new LeakWaterLine();
                    break;
                default:
                    baseObject = new BaseObject();
                    break;
            }
            objDic.Add(uBaseObject.ID, baseObject);
            objList.Add(baseObject);

            return baseObject;
        }

        /// <summary>
        /// Creates a plain BaseObject carrying the given ID. FloorPlan uses it for combined meshes
        /// keyed by transform instance ID.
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
        /// Maps fewer class IDs than the ClsID overload: facades, the line kinds and leak-water
        /// lines fall through to a plain BaseObject. Unlike that overload, it also sets the
        /// wrapper's ID.
        /// </summary>
        public BaseObject CreateObject(string id, int clsID)
        {
            BaseObject baseObject = null;

            switch (clsID)
            {
                case ObjectFactory.CLSID_WORLD:
                    baseObject = new World();
                    break;
                case ObjectFactory.CLSID_BUILDING:
                    baseObject = new Building();
                    break;
                case ObjectFactory.CLSID_FLOORPLAN:
                    baseObject = new FloorPlan();
                    break;
                case ObjectFactory.CLSID_PLACEMENT:
                    baseObject = new Placement();
                    break;
                case ObjectFactory.CLSID_PLACEMENTGROUP:
                    baseObject = new PlacementGroup();
                    break;
                case ObjectFactory.CLSID_ROOM:
                    baseObject = new Room();
                    break;
                case ObjectFactory.CLSID_ROOF:
                    baseObject = new Roof();
                    break;
                case ObjectFactory.CLSID_CEILING:
                    baseObject = new Ceiling();
                    break;
                case ObjectFactory.CLSID_FLOOR:
                    baseObject = new Floor();
                    break;
                case ObjectFactory.CLSID_VIDEOPROBE:
                    baseObject = new VideoProbe();
                    break;
                case ObjectFactory.CLSID_DOORORWINDOW:
                    baseObject = new DoorOrWindow();
                    break;
                default:
                    baseObject = new BaseObject();
                    break;
            }
            baseObject.ID = id;
            objDic.Add(id, baseObject);
            objList.Add(baseObject);
            return baseObject;
        }

        /// <summary>
        /// Resets both the registry and the miss log. Wrappers already handed out keep working, but
        /// can no longer be found by ID.
        /// </summary>
        public void ClearAllObjects()
        {
            objList.Clear();
            objDic.Clear();
            notFindList.Clear();
        }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing, after appending the ID to
        /// notFindList.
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
