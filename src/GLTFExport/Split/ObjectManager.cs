using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace GLTFExport.Split
{
    using GLTFExport.All;
    /// <summary>
    /// Lazily created singleton registry of every export object created, kept both in creation
    /// order and by ID.
    /// </summary>
    public class ObjectManager
    {
        private static ObjectManager _instance;

        private List<BaseObject> objList = new List<BaseObject>();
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
        /// Picks the export type from ClsID. An unknown value gives a plain BaseObject, so a
        /// caller's as cast to a subclass yields null. Dictionary.Add throws on a repeated ID
        /// before anything reaches objList.
        /// </summary>
        public BaseObject CreateObject(Dranonor.BaseObject uBaseObject)
        {
            BaseObject baseObject = null;

            switch (uBaseObject.ClsID)
            {
                case 0:
                    baseObject = new World();
                    break;
                case 1:
                    baseObject = new Building();
                    break;
                case 2:
                    baseObject = new FloorPlan();
                    break;
                case 3:
                    baseObject = new Placement();
                    break;
                case 4:
                    baseObject = new PlacementGroup();
                    break;
                case 14:
                    baseObject = new Room();
                    break;
                case 12:
                    baseObject = new Roof();
                    break;
                case 13:
                    baseObject = new Ceiling();
                    break;
                case 11:
                    baseObject = new Floor();
                    break;
                case 25:
                    baseObject = new VideoProbe();
                    break;
                case 10:
                    baseObject = new DoorOrWindow();
                    break;
                case 27:
                    baseObject = new Facade();
                    break;
                case 32:
                    baseObject = new ArrowDataLine();
                    break;
                case 31:
                    baseObject = new ArrowLine();
                    break;
                case 21:
                    baseObject = new PipeLine();
                    break;
                case 28:
                    baseObject = new CurveLine();
                    break;
                case 15:
                    baseObject = new Route();
                    break;
                case 24:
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
        /// Always a plain BaseObject. Used for merged meshes that only need an ID.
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
        /// Maps fewer class IDs than the overload above. Here 15, 21, 24, 27, 28, 31 and 32 give a
        /// plain BaseObject.
        /// </summary>
        public BaseObject CreateObject(string id, int clsID)
        {
            BaseObject baseObject = null;

            switch (clsID)
            {
                case 0:
                    baseObject = new World();
                    break;
                case 1:
                    baseObject = new Building();
                    break;
                case 2:
                    baseObject = new FloorPlan();
                    break;
                case 3:
                    baseObject = new Placement();
                    break;
                case 4:
                    baseObject = new PlacementGroup();
                    break;
                case 14:
                    baseObject = new Room();
                    break;
                case 12:
                    baseObject = new Roof();
                    break;
                case 13:
                    baseObject = new Ceiling();
                    break;
                case 11:
                    baseObject = new Floor();
                    break;
                case 25:
                    baseObject = new VideoProbe();
                    break;
                case 10:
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
        /// Must run between exports. Otherwise every ID from the previous run makes CreateObject
        /// throw.
        /// </summary>
        public void ClearAllObjects()
        {
            objList.Clear();
            objDic.Clear();
            notFindList.Clear();
        }

        /// <summary>
        /// Each miss is appended to notFindList, repeats included, until ClearAllObjects runs.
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
