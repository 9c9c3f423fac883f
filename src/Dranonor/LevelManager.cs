using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Which object the view has entered (the world, a building, a floor plan or a room) and the
    /// level handler for it. The app fills LevelDic, keyed by class id, and ChangeObjLevel leaves
    /// the current level and enters the one of the given object. While a level is current it gets
    /// OnUpdate every frame and OnClick / OnDoubleClick for mouse clicks away from the panels.
    /// </summary>
    public class LevelManager : MonoBehaviour
    {
        public static LevelManager Instance { get; private set; }

        public delegate void ChangeObjLevelDelegate(BaseObject obj);

        /// <summary>
        /// Raised after a level has been entered, with the entered object.
        /// </summary>
        public event ChangeObjLevelDelegate OnChangeObjLevel;

        public Dictionary<int, ObjLevel> LevelDic = new Dictionary<int, ObjLevel>();

        public BaseObject CurBaseObj { get; private set; }
        public BaseObject PreBaseObj { get; private set; }
        public ObjLevel CurObjLevel { get; private set; }

        /// <summary>
        /// Whether entering a level flies the camera to it.
        /// </summary>
        public bool EnableFlyCamera = true;

        /// <summary>
        /// True while a floor plan or room of a building is entered; the levels set it.
        /// </summary>
        public bool InPlanOfBuilding = false;

        /// <summary>
        /// A press released within this many pixels is a click; two clicks of one button within
        /// DoubleClickTime seconds and DoubleClickPixels of each other are a double click.
        /// </summary>
        private const float ClickPixels = 5f;
        private const float DoubleClickTime = 0.3f;
        private const float DoubleClickPixels = 10f;

        private Vector3[] pressPos = new Vector3[3];
        private bool[] pressed = new bool[3];
        private float[] lastClickTime = new float[] { -1f, -1f, -1f };
        private Vector3[] lastClickPos = new Vector3[3];

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Leaves the current level and enters the level of obj's class. Entering the object that
        /// is already current does nothing. A level may change again from its OnEnter (a room
        /// that cannot be entered goes back to the previous object); the events of the first
        /// change are then not raised.
        /// </summary>
        public void ChangeObjLevel(BaseObject obj)
        {
            if (obj == null)
            {
                return;
            }
            ObjLevel level;
            if (LevelDic == null || !LevelDic.TryGetValue(obj.ClsID, out level) || level == null)
            {
                Debug.LogWarning("LevelManager: no level for class " + obj.ClsID + " (" + obj.name + ")");
                return;
            }
            if (obj == CurBaseObj && level == CurObjLevel)
            {
                return;
            }

            EventManager.Instance.FireEvent(obj, EventType.BeforeEnterObjectLevel, null);

            BaseObject prev = CurBaseObj;
            ObjLevel prevLevel = CurObjLevel;
            if (prevLevel != null)
            {
                EventManager.Instance.FireEvent(prev, EventType.LeaveObjectLevel, null);
                prevLevel.OnLeave();
            }

            PreBaseObj = prev;
            CurBaseObj = obj;
            CurObjLevel = level;

            level.OnEnter(obj);

            if (CurBaseObj != obj)
            {
                return;
            }

            EventManager.Instance.FireEvent(obj, EventType.ChangeObjectLevel, null);
            if (OnChangeObjLevel != null)
            {
                OnChangeObjLevel(obj);
            }
        }

        /// <summary>
        /// Called by a level when its camera flight has ended and the object is fully entered.
        /// Ignored for an object that is no longer current.
        /// </summary>
        public void CompleteDelayLoadLevel(BaseObject obj)
        {
            if (obj == null || obj != CurBaseObj)
            {
                return;
            }
            EventManager.Instance.FireEvent(obj, EventType.EnterObjectLevel, null);
        }

        /// <summary>
        /// Leaves the current level and forgets the current and previous objects, before a new
        /// scene is set up.
        /// </summary>
        public void Reset()
        {
            if (CurObjLevel != null)
            {
                CurObjLevel.OnLeave();
            }
            CurObjLevel = null;
            CurBaseObj = null;
            PreBaseObj = null;
            InPlanOfBuilding = false;
            for (int i = 0; i < 3; i++)
            {
                pressed[i] = false;
                lastClickTime[i] = -1f;
            }
        }

        #region Snapshot
        /// <summary>
        /// The current level's object, for the snapshot module "LevelManager"; null while no
        /// level is current.
        /// </summary>
        public JsonData Snapshot()
        {
            if (CurBaseObj == null)
            {
                return null;
            }
            JsonData data = new JsonData();
            data["id"] = CurBaseObj.ID;
            return data;
        }

        /// <summary>
        /// Enters the level of the snapshot's object again.
        /// </summary>
        public void Recover(JsonData data)
        {
            BaseObject obj = ObjectManager.Instance.FindObject(data["id"].ToString());
            if (obj == null)
            {
                Debug.LogWarning("LevelManager: snapshot object [" + data["id"] + "] not found");
                return;
            }
            ChangeObjLevel(obj);
        }

        /// <summary>
        /// The level is entered once the camera has ended the flight that entering started.
        /// </summary>
        public bool IsRecoverOk()
        {
            return OrbitCamera.Instance == null || !OrbitCamera.Instance.Flying;
        }

        public void RecoverClear(JsonData data)
        {
        }
        #endregion

        void Update()
        {
            ObjLevel level = CurObjLevel;
            if (level == null)
            {
                return;
            }
            level.OnUpdate();
            if (level != CurObjLevel)
            {
                return;
            }

            bool overUI = GUIManager.Instance != null && GUIManager.Instance.IsMouseOverAny();
            Vector3 mouse = Input.mousePosition;
            for (int b = 0; b < 2; b++)
            {
                if (Input.GetMouseButtonDown(b))
                {
                    pressed[b] = !overUI;
                    pressPos[b] = mouse;
                }
                if (!Input.GetMouseButtonUp(b) || !pressed[b])
                {
                    continue;
                }
                pressed[b] = false;
                if (overUI || (mouse - pressPos[b]).magnitude > ClickPixels)
                {
                    continue;
                }

                bool isDouble = lastClickTime[b] >= 0f && Time.time - lastClickTime[b] <= DoubleClickTime
                    && (mouse - lastClickPos[b]).magnitude <= DoubleClickPixels;
                if (isDouble)
                {
                    lastClickTime[b] = -1f;
                    level.OnDoubleClick(b);
                }
                else
                {
                    lastClickTime[b] = Time.time;
                    lastClickPos[b] = mouse;
                    level.OnClick(b);
                }
                if (level != CurObjLevel)
                {
                    return;
                }
            }
        }
    }
}
