/*
 * Turns a JSON description into a UI label, either a world-space billboard or a screen-space
 * overlay, and keeps it placed, turned and shown or hidden each frame. Callers first supply the
 * JSON, the label type, a parent or preset position and the tracking settings, then call Build.
 * Build runs the IECreatePlacemark coroutine, which loads the prefab, sizes it and creates one
 * widget per "showMapping" entry in sortOrder order. GetColorSprite hands each loaded sprite back
 * through the shared PublicImageSprite field. Until the coroutine sets isBuild, Update keeps the
 * root hidden; afterwards it repositions, rotates and hides the label each frame and calls the
 * throttled _Update hook.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

using UnityEngine.EventSystems;

namespace Dranonor {
    public class Placemark : MonoBehaviour {

        // 自定义属性
        private string placemarkId = string.Empty;
        public string PlacemarkId {
            get { return placemarkId; }
            set { placemarkId = value; }
        }

        // 自定义属性
        private string des = string.Empty;
        public string ExternalDes {
            get { return des; }
            set { des = value; }
        }
        // 自定义属性
        private Vector3 presetPos = Vector3.zero;
        public Vector3 ExternalPresetPos {
            get { return presetPos; }
            set { presetPos = value; }
        }

        /// <summary>
        /// Set through SetHost; it is passed to every created button and toggle and is also stored
        /// in DataObjects under "_host_".
        /// </summary>
        private Placement hostObj;
        /// <summary>
        /// Becomes true once SetParent or SetHost is called. Update uses it to tell a parent that
        /// was assigned and later destroyed apart from one that was never assigned.
        /// </summary>
        private bool existParentOrHostOb = false;
        private Placement parentObj;
        private GameObject parentGameObject;

        private Placement trackObj;
        private GameObject trackGameObject;
        /// <summary>
        /// True after SetPresetPos2d and false after SetPresetPos. When there is no parent, it
        /// switches UpdatePos to screen-fraction or pixel layout and makes the screen branch of
        /// UpdateRotation skip its visibility test.
        /// </summary>
        private bool trackPos2d = false;
        private TrackType trackType = TrackType.NONE;
        /// <summary>
        /// Kept normalized by SetAxis. The AXIS modes only act when it exactly equals up, right or
        /// forward.
        /// </summary>
        private Vector3 axis = Vector3.up;
        /// <summary>
        /// Seconds between calls to _Update. Update adds frame time to deltaTime and fires the hook
        /// once the total reaches this value.
        /// </summary>
        private float updateTime = 1.0f;

        private bool turnWhenNegative = false;
        private bool ignoreHidden = false;
        public float ExternalUpdateTime {
            get { return updateTime; }
            set { updateTime = value; }
        }

        /// <summary>
        /// In World mode this is the instantiated prefab itself; in Screen mode it is the prefab's
        /// child named "Root", and the prefab instance is its parent.
        /// </summary>
        private GameObject placemarkRoot;
        private RectTransform placemarkRootRectTransform;
        /// <summary>
        /// The Canvas on the instantiated prefab. In Screen mode it sits on the parent of
        /// placemarkRoot, so showing or hiding it affects a different object than Show does.
        /// </summary>
        private Canvas PlacemarkObject;

        /// <summary>
        /// Applied to the canvas only during build, and only when it differs and the orbit camera
        /// is not being controlled. SetSort later overwrites it with distance-based values.
        /// </summary>
        private int sortOrder = 0;
        // 扩展属性。
        private bool isBuild = false;
        /// <summary>
        /// Makes sure the root is reactivated only once, on the first Update after the build
        /// finishes.
        /// </summary>
        private bool exe = false;
        /// <summary>
        /// Lets callers attach arbitrary objects by key. AddDataObject never replaces an entry, so
        /// the first value stored under a key is the one kept.
        /// </summary>
        private Dictionary<string, object> DataObjects = new Dictionary<string, object>();
        public bool IgnoreHidden {
            get {
                return ignoreHidden;
            }
            set {
                ignoreHidden = value;
            }
        }
        public JsonData jsonDataRoot; // 图标的元数据
        public Dictionary<string, string> propertyDict = new Dictionary<string, string>();
        public Dictionary<string, string> PropertyDict {
            get { return propertyDict; }
        }
        /// <summary>
        /// Widgets by their "showMapping" key, used by the Get* lookups. Since the keys come from a
        /// JSON object, each key occurs once per build.
        /// </summary>
        private Dictionary<string, WidgetText> TextDict = new Dictionary<string, WidgetText>();
        private Dictionary<string, WidgetImage> ImageDict = new Dictionary<string, WidgetImage>();
        private Dictionary<string, WidgetButton> ButtonDict = new Dictionary<string, WidgetButton>();
        private Dictionary<string, WidgetToggle> ToggleDict = new Dictionary<string, WidgetToggle>();
        private Dictionary<string, WidgetProgress> ProgressDict = new Dictionary<string, WidgetProgress>();
        private Dictionary<string, WidgetPropList> PropListDict = new Dictionary<string, WidgetPropList>();
        // 图元
        private List<WidgetText> TextDictList = new List<WidgetText>();
        private List<WidgetImage> ImageDictList = new List<WidgetImage>();
        private List<WidgetButton> ButtonDictList = new List<WidgetButton>();
        private List<WidgetToggle> ToggleDictList = new List<WidgetToggle>();
        private List<WidgetProgress> ProgressDictList = new List<WidgetProgress>();
        private List<WidgetPropList> PropListDictList = new List<WidgetPropList>();
        /// <summary>
        /// Output slot for GetColorSprite. The coroutine writes it, and the caller reads it right
        /// after yielding on that coroutine, so only one sprite load can be in progress at a time.
        /// </summary>
        private Sprite PublicImageSprite = null;
        private Color PublicImageColor = Color.white;

        // 图标默认尺寸
        private Vector2 placemarkSize = new Vector2(1.0f, 1.0f);
        // 图标类型
        private PlacemarkType pmkType = PlacemarkType.Screen;

        void Start() {
        }

        public Dictionary<string, object> GetDataObjects() {
            return DataObjects;
        }

        /// <summary>
        /// Ignores keys that already exist, so a second SetHost changes hostObj but leaves the
        /// "_host_" entry pointing at the first host.
        /// </summary>
        public void AddDataObject(string key, object value) {
            if (DataObjects.ContainsKey(key) == false) {
                DataObjects.Add(key, value);
            }
        }

        public bool IsBuild {
            get { return isBuild; }
        }

        /// <summary>
        /// Works on placemarkRoot, so it needs Build to have created the root first; it only calls
        /// SetActive when the state actually changes.
        /// </summary>
        public void Show(bool bo) {
            if (placemarkRoot.gameObject.activeSelf != bo) {
                placemarkRoot.gameObject.SetActive(bo);
            }
        }

        //在场景中删除图标，整个图标对象
        public GameObject GetMarkObject() {
            // World mode returns the billboard itself. Screen mode returns the prefab instance
            // that holds "Root", which is the whole object to remove from the scene.
            if (PlacemarkType.World == pmkType) {
                return placemarkRoot;
            } else {
                return placemarkRoot.transform.parent.gameObject;
            }

        }
        //图标对象的缩放
        public GameObject GetMarkObjectRoot() {
            return placemarkRoot;
        }

        public Placement GetParent() {
            return parentObj;
        }

        public void SetBillboardType(PlacemarkType t) {
            pmkType = t;
        }
        /// <summary>
        /// Marks the label as attached, which turns on the destroyed-parent check in Update.
        /// </summary>
        public void SetHost(Placement pm) {
            existParentOrHostOb = true;
            hostObj = pm;
            AddDataObject("_host_", hostObj);
        }

        public Placement GetHost() {
            return hostObj;
        }

        public void SetSortOrder(int s) {
            sortOrder = s;
        }

        /// <summary>
        /// Normalizing here lets a caller pass, say, (0, 3, 0) and still match Vector3.up in
        /// UpdateRotation.
        /// </summary>
        public void SetAxis(Vector3 v) {
            v.Normalize();
            axis = v;
        }
        public void SetTrackType(TrackType t) {
            trackType = t;
        }
        /// <summary>
        /// The parent's collider bounds drive both the position (top centre of the bounds) and, in
        /// Screen mode, visibility and sort order. Reading p.gameObject means p must not be null.
        /// </summary>
        public void SetParent(Placement p) {
            existParentOrHostOb = true;
            parentObj = p; // 父构造物，设备那些
            parentGameObject = p.gameObject;
        }

        public void SetPresetPos(Vector3 p) {
            presetPos = p;
            trackPos2d = false;
        }
        /// <summary>
        /// The Vector2 becomes a Vector3 with z = 0. Each component is read by UpdatePos as a
        /// fraction of the screen when it is at most 1, and as pixels otherwise.
        /// </summary>
        public void SetPresetPos2d(Vector2 p) {
            presetPos = p;
            trackPos2d = true;
        }

        public void SetlayoutOffset(Vector3 p) {
            layoutOffset = p;
        }

        /// <summary>
        /// Sets both the Placement and its GameObject; the GameObject overload below leaves
        /// trackObj unchanged. World-mode UpdateRotation reads trackGameObject.name, so one of the
        /// two overloads must be called before a World label is built.
        /// </summary>
        public void SetTrackObject(Placement go) { // 目标跟踪对象
            trackObj = go;
            trackGameObject = trackObj.gameObject;
        }
        public void SetTrackObject(GameObject go) { // 目标跟踪对象
            trackGameObject = go;
        }

        public void SetTrackPos(Vector3 v3) {
            trackPos = v3;
        }

        /// <summary>
        /// The order is negated, so a smaller index draws in front. UpdateRotation passes the
        /// camera distance: a label 12.7 units away gets -12 and one 40 units away gets -40, which
        /// puts the nearer label on top.
        /// </summary>
        public void SetSort(int idx) {
            if (PlacemarkObject) {
                PlacemarkObject.sortingOrder = -idx;
            }
        }

        public int GetSort() {
            if (PlacemarkObject) {
                return PlacemarkObject.sortingOrder;
            }
            // Returned when no canvas exists yet, that is, before Build has created one.
            return 50;
        }

        public void SetScale(float scale) {
            SetScale(new Vector3(scale, scale, scale));
        }
        public void SetScale(Vector3 scale) {
            if (placemarkRoot) {
                placemarkRoot.transform.localScale = scale;
            }
        }
        /// <summary>
        /// An empty or null string returns without touching any earlier jsonDataRoot.
        /// IECreatePlacemark reads jsonDataRoot without checking it, so some JSON must be set
        /// before Build.
        /// </summary>
        public void SetJson(string json) { // 配置文件
            if (string.IsNullOrEmpty(json)) {
                return;
            }
            jsonDataRoot = JsonMapper.ToObject(json);
        }
        public void SetJson(JsonData json) { // 配置文件
            jsonDataRoot = json;
        }

        public void SetTurnWhenNegative(bool b) {
            turnWhenNegative = b;
        }

        Vector3 trackPos = Vector3.zero;
        Vector3 layoutOffset = Vector3.zero;
        /// <summary>
        /// Starts the build coroutine; widgets and placemarkRoot exist only once it has finished.
        /// </summary>
        public void Build() {
            StartCoroutine(IECreatePlacemark());
        }

        /// <summary>
        /// Instantiates the world billboard prefab and adds a child Image with a background sprite
        /// from Resources, sized to placemarkSize.
        /// </summary>
        private void CreatePlane() {
            GameObject PrefabObject = Resources.Load<GameObject>("uGUI/Prefabs/BillboardWorld");
            GameObject BillboardWorldObject = (GameObject)Instantiate(PrefabObject);
            GameObject ImageObject = new GameObject("Image"); // 背景框
            Image im = ImageObject.AddComponent<Image>();
            im.overrideSprite = Resources.Load<Sprite>("GUI/Background/DuringA");
            ImageObject.transform.SetParent(BillboardWorldObject.transform);
            RectTransform imRect = ImageObject.GetComponent<RectTransform>();
            imRect.sizeDelta = placemarkSize;
        }


        /// <summary>
        /// Starts at 1 so that, with the default updateTime of 1, _Update fires on the first frame
        /// after the build.
        /// </summary>
        float deltaTime = 1f;
        /// <summary>
        /// Override point for subclasses; Update calls it at most once every updateTime seconds.
        /// </summary>
        public virtual void _Update() { // 用于不同模式的重新设置
        }

        void Update() {
            // While the coroutine is still building, the half-made root is forced inactive so
            // widgets do not show up as they are added.
            if (isBuild == false) {
                if (placemarkRoot != null && placemarkRoot.activeSelf == true) {
                    placemarkRoot.SetActive(false);
                }
                return;
            } else {
                if (exe == false) {
                    if (placemarkRoot != null && placemarkRoot.activeSelf == false) {
                        placemarkRoot.SetActive(true);
                    }
                    exe = true;
                }
            }

            if (isBuild == false) {
                return;
            }
            if (null != placemarkRoot) {
                if (isBuild) {
                    // Throttle: deltaTime is reset when the hook fires and then builds up by frame
                    // time. With updateTime 0.5 at 60 fps, the hook runs about every 30 frames.
                    if (deltaTime >= updateTime) {
                        deltaTime = 0.0f;
                        _Update();
                    }
                    deltaTime += UnityEngine.Time.deltaTime;
                }
                // Unity's overloaded == reports a destroyed object as null, while ReferenceEquals
                // still sees the stored reference. Together they detect a parent that was set and
                // has since been destroyed, and the manager is then asked to remove this label by
                // its id.
                if (null == parentGameObject && existParentOrHostOb && !ReferenceEquals(parentGameObject, null)) {
                    PlacemarkManager.Instance.DestroyPlacemark(placemarkId);
                    UnityEngine.Debug.Log("DestroyPlacemar [" + placemarkId + "]");
                }
                // A hidden parent hides the label and returns before any position or rotation
                // update, unless ignoreHidden is set.
                if (parentObj != null && !ignoreHidden && parentObj.IsShown == false) {
                    if (PlacemarkObject.gameObject.activeSelf == true) {
                        Show(false);
                    }
                    return;
                }
                if (!ignoreHidden && PlacemarkObject.gameObject.activeSelf == false) {
                    Show(true);
                }
                if (parentObj != null && parentObj.IsShown == true) {
                    Show(true);
                }
                UpdatePos();

                UpdateRotation();
            }
        }

        /// <summary>
        /// World mode turns the billboard according to trackType. Screen mode, for labels placed in
        /// world space, hides labels behind the camera and orders them by distance.
        /// </summary>
        private void UpdateRotation() {
            if (pmkType == PlacemarkType.World) {
                // A tracked object named "Main Camera" is replaced by Global.mainCamera, and its
                // position is used directly. Any other target is aimed at through the centre of
                // its collider bounds.
                GameObject goTarget = trackGameObject.name == "Main Camera" ? Global.mainCamera.gameObject : trackGameObject;
                Vector3 targetPos = trackGameObject.name == "Main Camera" ? goTarget.transform.position : ObjectUtil.CalculateColliderBounds(goTarget.transform).center;

                if (trackType == TrackType.NONE) {

                } else if (trackType == TrackType.POINT) {// 跟踪相机的位置
                    // Looks at the point mirrored through the label, so its forward axis points
                    // straight away from the target. Example: with the label at the origin and the
                    // target at (0,0,5), it looks at (0,0,-5).
                    Vector3 dir = targetPos - placemarkRoot.transform.position;
                    Vector3 powin = placemarkRoot.transform.position - dir;
                    placemarkRoot.transform.LookAt(powin);

                } else if (trackType == TrackType.POINT_PARALLEL) { // 跟踪相机的位置，并且保持与相机平行
                    Quaternion quaternion = Quaternion.LookRotation(goTarget.transform.forward, Vector3.up);
                    placemarkRoot.transform.rotation = quaternion;
                } else if (trackType == TrackType.AXIS) {// 跟踪相机的轴
                    // Only the component of the offset along the chosen axis is kept. An axis
                    // other than the three unit vectors leaves the offset whole.
                    Vector3 dir = goTarget.transform.position - placemarkRoot.transform.position;
                    if (axis == Vector3.up) {
                        dir.x = 0;
                        dir.z = 0;
                    } else if (axis == Vector3.right) {
                        dir.y = 0;
                        dir.z = 0;
                    } else if (axis == Vector3.forward) {
                        dir.x = 0;
                        dir.y = 0;
                    }
                    // 注：以该图标为中心的而不是相机
                    placemarkRoot.transform.LookAt(dir - goTarget.transform.position);
                } else if (trackType == TrackType.AXIS_PARALLEL) { // 跟踪相机的轴，并且保持与相机平行
                    // Uses the target's forward direction with the component along the axis
                    // removed. For axis up and a camera looking down at (0,-0.5,0.87), the label
                    // faces (0,0,0.87) and stays upright.
                    Vector3 dir = goTarget.transform.rotation * Vector3.forward;
                    if (axis == Vector3.up) {
                        dir.y = 0;
                    } else if (axis == Vector3.right) {
                        dir.x = 0;
                    } else if (axis == Vector3.forward) {
                        dir.z = 0;
                    }
                    placemarkRoot.transform.rotation = Quaternion.LookRotation(dir);
                }

            } else if (pmkType == PlacemarkType.Screen) {
                if (trackPos2d == false) {

                    // Uses the parent's bounds centre when there is a parent, and the preset world
                    // position otherwise.
                    Vector3 pos = parentGameObject != null ? ObjectUtil.CalculateColliderBounds(parentGameObject.transform).center : presetPos;
                    Vector3 screenPos = RectTransformUtility.WorldToScreenPoint(Global.mainCamera, pos);

                    // A negative screen z means the point lies behind the camera, where the
                    // projected x and y would mirror onto the screen, so the canvas is hidden in
                    // that case.
                    float _z = Global.mainCamera.WorldToScreenPoint(pos).z;

                    bool visible = false;
                    if (_z < 0) { // 图标的位置在摄像机背后不显示
                        visible = false;
                    } else {
                        visible = true;
                    }

                    // Truncated to an int and passed to SetSort, so labels closer than one unit
                    // apart in distance can share the same order.
                    float dis = Vector3.Distance(Global.mainCamera.transform.position, pos); // 和相机的距离
                    SetSort((int)dis);

                    if (PlacemarkObject.gameObject.activeSelf != visible) {
                        PlacemarkObject.gameObject.SetActive(visible);
                    }
                }
            }
        }

        /// <summary>
        /// Places the root for the current frame. It is called from Update after the visibility
        /// checks, and once at the end of the build so the first visible frame is already in place.
        /// </summary>
        private void UpdatePos() {
            if (parentGameObject != null) {
                Vector3 pos = Vector3.zero;
                // Anchors at the top centre of the parent's bounds. Example: centre (2,1,3) and
                // max.y 2.5 give (2,2.5,3). In Screen mode this point is converted to pixels, and
                // layoutOffset is then added in pixels rather than world units.
                Bounds bd = ObjectUtil.CalculateColliderBounds(parentGameObject.transform);
                pos = bd.center;
                pos.y = bd.max.y;
                if (pmkType == PlacemarkType.Screen) {
                    pos = RectTransformUtility.WorldToScreenPoint(Global.mainCamera, pos);
                }
                pos += layoutOffset;
                placemarkRoot.transform.position = pos;
            } else { // 固定位置点
                Vector3 pos = Vector3.zero;
                if (pmkType == PlacemarkType.Screen) {
                    if (trackPos2d) {
                        float scrW = UnityEngine.Screen.width;
                        float scrH = UnityEngine.Screen.height;

                        float px = 0;
                        float py = 0;
                        // Values up to 1 are fractions of the screen, larger values are pixels. On
                        // a 1920x1080 screen, presetPos (0.5, 200) gives px 960 and py 200.
                        if (presetPos.x <= 1) {
                            px = scrW * presetPos.x;
                        } else {
                            px = presetPos.x;
                        }
                        if (presetPos.y <= 1) {
                            py = scrH * presetPos.y;
                        } else {
                            py = presetPos.y;
                        }

                        // Negative values count back from the right or bottom edge. On a 1920-wide
                        // screen, x -0.25 gives 1920 - 480 = 1440 and x -100 gives 1820. Without
                        // this flag a negative fraction simply produces a negative pixel position.
                        if (turnWhenNegative) { // 负向当做镜像
                            if (presetPos.x < 0) {
                                if (presetPos.x >= -1) {
                                    px = scrW + scrW * presetPos.x;
                                } else {
                                    px = scrW + presetPos.x;
                                }
                            }
                            if (presetPos.y < 0) {
                                if (presetPos.y >= -1) {
                                    py = scrH + scrH * presetPos.y;
                                } else {
                                    py = scrH + presetPos.y;
                                }
                            }
                        }
                        pos.x = px;
                        // y is negated because it is measured downward from the top, and
                        // anchoredPosition grows upward. With py 200 the anchored position is
                        // (960, -200).
                        pos.y = -py;
                        placemarkRootRectTransform.anchoredPosition = pos;
                    } else {
                        // Projects the preset world point, plus the offset, to screen pixels every
                        // frame so the overlay follows camera movement.
                        pos = RectTransformUtility.WorldToScreenPoint(Global.mainCamera, presetPos + layoutOffset);
                        placemarkRoot.transform.position = pos;
                    }

                } else {
                    placemarkRoot.transform.position = presetPos + layoutOffset;
                }

            }
        }

        /// <summary>
        /// Matches the UI root of each raycast hit against the UI roots of this label's widgets.
        /// Any match means the pointer is over this label. PropLists are covered only through their
        /// items in TextDictList.
        /// </summary>
        public bool isPointOver(List<RaycastResult> results) {
            for (int i = 0; i < results.Count; i++) {
                GameObject go = getUIRoot(results[i].gameObject);
                for (int j = 0; j < ImageDictList.Count; j++) {
                    if (go == getUIRoot(ImageDictList[j].gameObject)) {
                        return true;
                    }
                }
                for (int j = 0; j < TextDictList.Count; j++) {
                    if (go == getUIRoot(TextDictList[j].gameObject)) {
                        return true;
                    }
                }
                for (int j = 0; j < ProgressDictList.Count; j++) {
                    if (go == getUIRoot(ProgressDictList[j].gameObject)) {
                        return true;
                    }
                }
                for (int j = 0; j < ButtonDictList.Count; j++) {
                    if (go == getUIRoot(ButtonDictList[j].gameObject)) {
                        return true;
                    }
                }
                for (int j = 0; j < ToggleDictList.Count; j++) {
                    if (go == getUIRoot(ToggleDictList[j].gameObject)) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Single-object form of the raycast overload, using the same UI-root comparison.
        /// </summary>
        public bool isPointOver(GameObject g) {
            GameObject go = getUIRoot(g);
            for (int j = 0; j < ImageDictList.Count; j++) {
                if (go == getUIRoot(ImageDictList[j].gameObject)) {
                    return true;
                }
            }
            for (int j = 0; j < TextDictList.Count; j++) {
                if (go == getUIRoot(TextDictList[j].gameObject)) {
                    return true;
                }
            }
            for (int j = 0; j < ProgressDictList.Count; j++) {
                if (go == getUIRoot(ProgressDictList[j].gameObject)) {
                    return true;
                }
            }
            for (int j = 0; j < ButtonDictList.Count; j++) {
                if (go == getUIRoot(ButtonDictList[j].gameObject)) {
                    return true;
                }
            }
            for (int j = 0; j < ToggleDictList.Count; j++) {
                if (go == getUIRoot(ToggleDictList[j].gameObject)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the first non-empty description of a hit widget and stops there. Image, text,
        /// progress and button entries must be hit directly, while a toggle only needs to share the
        /// UI root. A toggle picks entry 1 of its ExternalDes when on and entry 0 when off. When
        /// nothing matches, the empty string is returned.
        /// </summary>
        public string getWidgetDes(List<RaycastResult> results) {
            string des = string.Empty;
            for (int i = 0; i < results.Count; i++) {
                GameObject go = getUIRoot(results[i].gameObject);
                GameObject go1 = results[i].gameObject;
                for (int j = 0; j < ImageDictList.Count; j++) {
                    if (go == getUIRoot(ImageDictList[j].gameObject) && go1 == ImageDictList[j].gameObject) {
                        des = ImageDictList[j].ExternalDes;
                        if (des != string.Empty) {
                            return des;
                        }
                    }
                }
                for (int j = 0; j < TextDictList.Count; j++) {
                    if (go == getUIRoot(TextDictList[j].gameObject) && go1 == TextDictList[j].gameObject) {
                        des = TextDictList[j].ExternalDes;
                        if (des != string.Empty) {
                            return des;
                        }
                    }
                }
                for (int j = 0; j < ProgressDictList.Count; j++) {
                    if (go == getUIRoot(ProgressDictList[j].gameObject) && go1 == ProgressDictList[j].gameObject) {
                        des = ProgressDictList[j].ExternalDes;
                        if (des != string.Empty) {
                            return des;
                        }
                    }
                }
                for (int j = 0; j < ButtonDictList.Count; j++) {
                    if (go == getUIRoot(ButtonDictList[j].gameObject) && go1 == ButtonDictList[j].gameObject) {
                        des = ButtonDictList[j].ExternalDes;
                        if (des != string.Empty) {
                            return des;
                        }
                    }
                }
                for (int j = 0; j < ToggleDictList.Count; j++) {
                    if (go == getUIRoot(ToggleDictList[j].gameObject)) {
                        des = ToggleDictList[j].isOn ? ToggleDictList[j].ExternalDes[1] : ToggleDictList[j].ExternalDes[0];
                        if (des != string.Empty) {
                            return des;
                        }
                    }
                }
            }
            return des;
        }
        /// <summary>
        /// Walks up the parents until it finds an object on the "UI" layer not named "Root". The
        /// prefab container "Root" is skipped so that each widget resolves to itself, or to its
        /// nearest UI ancestor, rather than to the shared root.
        /// </summary>
        public GameObject getUIRoot(GameObject go) {
            if (go.layer == LayerMask.NameToLayer("UI") && go.name != "Root") {
                return go;
            }
            return getUIRoot(go.transform.parent.gameObject);
        }

        /// <summary>
        /// Finds only widgets created from "showMapping" entries of type "image"; an unknown key
        /// returns null.
        /// </summary>
        public WidgetImage GetImage(string key) {
            if (ImageDict.ContainsKey(key)) {
                return ImageDict[key];
            } else {
                return null;
            }
        }
        public WidgetText GetText(string key) {
            if (TextDict.ContainsKey(key)) {
                return TextDict[key];
            } else {
                return null;
            }
        }

        public WidgetProgress GetProgress(string key) {
            if (ProgressDict.ContainsKey(key)) {
                return ProgressDict[key];
            } else {
                return null;
            }
        }

        public WidgetButton GetButton(string key) {
            if (ButtonDict.ContainsKey(key)) {
                return ButtonDict[key];
            } else {
                return null;
            }
        }

        public WidgetPropList GetPropList(string key) {
            if (PropListDict.ContainsKey(key)) {
                return PropListDict[key];
            } else {
                return null;
            }
        }

        public WidgetToggle GetToggle(string key) {
            if (ToggleDict.ContainsKey(key)) {
                return ToggleDict[key];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Must run after SetJson and SetBillboardType. The widget dictionaries are filled here and
        /// never cleared, so building the same instance twice would make Add throw on the repeated
        /// keys. bgWidth and bgHeight default to 100.
        /// </summary>
        private IEnumerator IECreatePlacemark() {
            string panelName = jsonDataRoot.ContainsKey("name") ? jsonDataRoot["name"].ToString() : string.Empty;
            string caption = jsonDataRoot.ContainsKey("caption") ? jsonDataRoot["caption"].ToString() : string.Empty;
            des = jsonDataRoot.ContainsKey("des") ? jsonDataRoot["des"].ToString() : string.Empty;
            float bgWidth = jsonDataRoot.ContainsKey("bgWidth") ? (float.Parse(jsonDataRoot["bgWidth"].ToString())) : 100;
            float bgHeight = jsonDataRoot.ContainsKey("bgHeight") ? (float.Parse(jsonDataRoot["bgHeight"].ToString())) : 100;

            if (jsonDataRoot.ContainsKey("layoutOffset")) {
                JsonData layoutOffsetData = jsonDataRoot["layoutOffset"];
                // A two-element offset leaves z at 0. Any other length reads exactly three
                // elements.
                if (layoutOffsetData.Count == 2) {
                    layoutOffset = new Vector3(float.Parse(layoutOffsetData[0].ToString()), float.Parse(layoutOffsetData[1].ToString()));
                } else {
                    layoutOffset = new Vector3(float.Parse(layoutOffsetData[0].ToString()), float.Parse(layoutOffsetData[1].ToString()), float.Parse(layoutOffsetData[2].ToString()));
                }
            }
            if (pmkType == PlacemarkType.World) {
                GameObject bors = Resources.Load<GameObject>("uGUI/Prefabs/BillboardWorld");
                var BillboardScreenObject = Object.Instantiate(bors) as GameObject;
                BillboardScreenObject.name = panelName;
                placemarkRoot = BillboardScreenObject;
                PlacemarkObject = BillboardScreenObject.GetComponent<Canvas>();
            } else if (pmkType == PlacemarkType.Screen) {
                
                GameObject bors = Resources.Load<GameObject>("uGUI/Prefabs/BillboardScreen");
                var BillboardScreenObject = Object.Instantiate(bors) as GameObject;
                BillboardScreenObject.name = panelName;
                // Widgets hang under the child "Root", while the canvas sits on the prefab
                // instance above it; pixelPerfect is set only for this screen overlay.
                placemarkRoot = BillboardScreenObject.transform.FindChild("Root").gameObject;
                PlacemarkObject = BillboardScreenObject.GetComponent<Canvas>();

                PlacemarkObject.pixelPerfect = true;
            }

            if (!OrbitCamera.Instance.isControlling && sortOrder != PlacemarkObject.sortingOrder)
            {
                PlacemarkObject.sortingOrder = sortOrder;
            }

            // 背景设置
            placemarkRootRectTransform = placemarkRoot.GetComponent<RectTransform>();

            placemarkSize = new Vector2(bgWidth, bgHeight);

            // Defaults to the bottom centre. The alignment keys replace it through
            // JsonToUGUI.GetPivot, and an explicit "pivot" array overrides both.
            Vector2 rootPivot = new Vector2(0.5f, 0);
            if (jsonDataRoot.ContainsKey("verticalAlignment") || jsonDataRoot.ContainsKey("horizontalAlignment")) {
                rootPivot = JsonToUGUI.GetPivot(jsonDataRoot, placemarkSize);
            }
            if (jsonDataRoot.ContainsKey("pivot")) {
                JsonData pivotArray = jsonDataRoot["pivot"];
                rootPivot = new Vector2(float.Parse(pivotArray[0].ToString()), float.Parse(pivotArray[1].ToString()));
            }
            placemarkRootRectTransform.pivot = rootPivot;

            placemarkRootRectTransform.sizeDelta = placemarkSize;
            // UI元素的构建
            if (jsonDataRoot.ContainsKey("showMapping")) {
                // Entries are created in ascending sortOrder, which sets the order of the widgets
                // under the root.
                List<KeyValuePair<string, JsonData>> mappingList = SortJsonData(jsonDataRoot["showMapping"]);
                for (int i = 0; i < mappingList.Count; i++) {
                    KeyValuePair<string, JsonData> mapping = mappingList[i];
                    string key = mapping.Key.ToString();
                    JsonData values = mapping.Value;

                    string elementType = values["type"].ToString();
                    Vector2 dSize = placemarkSize;
                    Vector2 initSize = Vector2.zero;
                    if (values.ContainsKey("drawSize")) {
                        JsonData drawSize = values["drawSize"];
                        initSize = new Vector2(float.Parse(drawSize[0].ToString()), float.Parse(drawSize[1].ToString()));
                    }
                    // drawSize entries up to 1 are fractions of the background and larger ones are
                    // pixels. With a 200x100 background, [0.5, 40] gives 100x40. Only x is tested
                    // for zero, and a missing or zero x makes the widget the full background size.
                    // The resolved size is written back into the JSON for the JsonToUGUI factory
                    // to read.
                    if (initSize.x != 0) {
                        if (initSize.x <= 1) {
                            dSize.x = placemarkSize.x * initSize.x;
                        } else {
                            dSize.x = initSize.x;
                        }
                        if (initSize.y <= 1) {
                            dSize.y = placemarkSize.y * initSize.y;
                        } else {
                            dSize.y = initSize.y;
                        }
                        JsonData va = new JsonData();
                        va.SetJsonType(JsonType.Array);
                        va.Add((double)dSize.x);
                        va.Add((double)dSize.y);
                        values["drawSize"] = va;
                    } else {
                        JsonData va = new JsonData();
                        va.SetJsonType(JsonType.Array);
                        va.Add((double)placemarkSize.x);
                        va.Add((double)placemarkSize.y);
                        values["drawSize"] = va;
                    }

                    if (elementType.Equals("image")) {
                        // Cleared before each load so that a failed or skipped load cannot pass on
                        // the previous widget's sprite. With neither key present, a blank sprite
                        // is used.
                        PublicImageSprite = null;
                        if (values.ContainsKey("image")) {
                            yield return StartCoroutine(GetColorSprite(values["image"])); // 图片的来源
                        } else if (values.ContainsKey("presetValue")) {
                            yield return StartCoroutine(GetColorSprite(values["presetValue"]));
                        } else {
                            PublicImageSprite = new Sprite();
                        }
                        WidgetImage pbImage = JsonToUGUI.CreateImage(key, PublicImageSprite, values, placemarkRoot.transform);
                        ImageDict.Add(key, pbImage);
                        ImageDictList.Add(pbImage);
                    }
                    if (elementType.Equals("text")) {
                        WidgetText text = JsonToUGUI.CreateText(key, values, placemarkRoot.transform);
                        if (pmkType == PlacemarkType.World) {
                            text.transform.rotation = new Quaternion(0, 0, 0, 1);
                        }
                        TextDict.Add(key, text);
                        TextDictList.Add(text);
                    }
                    // Each image key present is loaded in turn, overwriting the shared sprite, so
                    // the last one listed (ring, then pie, then bar) is the one used. If none is
                    // present, null is passed.
                    if (elementType.Equals("progressBar") || elementType.Equals("progressPie") || elementType.Equals("progressRing")) {
                        PublicImageSprite = null;
                        if (values.ContainsKey("barImage")) {
                            yield return StartCoroutine(GetColorSprite(values["barImage"]));
                        }
                        if (values.ContainsKey("pieImage")) {
                            yield return StartCoroutine(GetColorSprite(values["pieImage"]));
                        }
                        if (values.ContainsKey("ringImage")) {
                            yield return StartCoroutine(GetColorSprite(values["ringImage"]));
                        }
                        WidgetProgress progress = JsonToUGUI.CreateProgress(key, PublicImageSprite, values, placemarkRoot.transform);
                        ProgressDict.Add(key, progress);
                        ProgressDictList.Add(progress);
                    }
                    if (elementType.Equals("button")) {
                        List<Sprite> sprites = new List<Sprite>();
                        if (values.ContainsKey("images")) {
                            JsonData images = values["images"];
                            // Images are loaded one after another. Any load that leaves the sprite
                            // null is dropped, and an empty list is passed as null.
                            for (int btnIdx = 0; btnIdx < images.Count; btnIdx++) {
                                PublicImageSprite = null;
                                yield return StartCoroutine(GetColorSprite(images[btnIdx]));
                                if (PublicImageSprite != null) {
                                    sprites.Add(PublicImageSprite);
                                }
                            }
                        }
                        WidgetButton wButton = JsonToUGUI.CreateButton(key, sprites.Count == 0 ? null : sprites, values, placemarkRoot.transform, hostObj);
                        ButtonDict.Add(key, wButton);
                        ButtonDictList.Add(wButton);
                    }

                    if (elementType.Equals("toggle")) {
                        List<Sprite> sprites = new List<Sprite>();
                        if (values.ContainsKey("images")) {
                            JsonData images = values["images"];
                            for (int btnIdx = 0; btnIdx < images.Count; btnIdx++) {
                                PublicImageSprite = null;
                                yield return StartCoroutine(GetColorSprite(images[btnIdx]));
                                if (PublicImageSprite != null) {
                                    sprites.Add(PublicImageSprite);
                                }
                            }
                        }
                        WidgetToggle wToggle = JsonToUGUI.CreateToggle(key, sprites.Count == 0 ? null : sprites, values, placemarkRoot.transform, hostObj);
                        ToggleDict.Add(key, wToggle);
                        ToggleDictList.Add(wToggle);
                    }
                    // Its item texts are also added to TextDictList so hit testing can reach them.
                    if (elementType.Equals("PropList")) {
                        WidgetPropList wPropList = JsonToUGUI.CreatePropList(key, values, placemarkRoot.transform);
                        TextDictList.AddRange(wPropList.GetItems());
                        PropListDict.Add(key, wPropList);
                        PropListDictList.Add(wPropList);
                    }
                }
            }

            GameObject Billboards = GUIManager.Instance.BillboardRoot;
            if (pmkType == PlacemarkType.Screen) {
                // In Screen mode the whole prefab instance, the parent of "Root", is moved under
                // the shared billboard root. In World mode the billboard itself is moved, and it
                // starts facing away from the parent's forward direction.
                placemarkRoot.transform.parent.SetParent(Billboards.transform); // 挂接对象
            } else if (pmkType == PlacemarkType.World) {
                placemarkRoot.transform.SetParent(Billboards.transform); // 挂接对象
                if (parentObj != null) {
                    placemarkRoot.transform.rotation = Quaternion.LookRotation(-parentObj.transform.forward, Vector3.up);
                }
            }

            UpdatePos();
            yield return new WaitForEndOfFrame();

            // Set only after a frame has ended, so Update keeps the root hidden until widgets and
            // position are complete, and then activates it once.
            isBuild = true;
        }

        /// <summary>
        /// Leaves its result in PublicImageSprite, and sometimes PublicImageColor, instead of
        /// returning it. Accepted forms are "url@path", "color@r,g,b[,a]", "res@resourcePath", a
        /// plain address, or empty. Only the text after the first '@' is used.
        /// </summary>
        private IEnumerator GetColorSprite(JsonData obj) {
            string imageString = obj.ToString();

            if (imageString.IndexOf("@") != -1) {
                string[] stringSplit = imageString.Split('@');

                if (stringSplit[0].ToLower() == "url") {
                    Texture2D tex = null;
                    string imgUrl = stringSplit[1];
                    // A relative path is joined to the application's host address with a '/'.
                    // Example: "img/a.png" becomes hostUrl + "/img/a.png".
                    if (imgUrl.IndexOf("http://") == -1 && imgUrl.IndexOf("https://") == -1) {
                        imgUrl = BaseApp.Instance.hostUrl + "/" + imgUrl;
                    }
                    // Takes the texture from the manager's buffer when buffering is on. Otherwise,
                    // or on a miss, it downloads the texture and stores it under the same URL key.
                    if (PlacemarkManager.Instance.TextureBufferEnable) {
                        tex = PlacemarkManager.Instance.GetBufferTexture(imgUrl);
                    }
                    if (tex == null) {
                        WWW www = new WWW(imgUrl);
                        yield return www;
                        tex = www.texture;

                        PlacemarkManager.Instance.SetBufferTexture(imgUrl, tex);
                    }

                    PublicImageSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                } else if (stringSplit[0].ToLower() == "color") {
                    PublicImageSprite = new Sprite();
                    string[] colos = stringSplit[1].Split(',');
                    // Components are parsed as floats in the 0 to 1 Color range; with three of
                    // them alpha is 1. The sprite is a blank one, so the colour is what the value
                    // carries.
                    if (colos.Length == 4) {
                        PublicImageColor = new Color(float.Parse(colos[0].ToString()), float.Parse(colos[1].ToString()), float.Parse(colos[2].ToString()), float.Parse(colos[3].ToString()));
                    } else {
                        PublicImageColor = new Color(float.Parse(colos[0].ToString()), float.Parse(colos[1].ToString()), float.Parse(colos[2].ToString()), 1);
                    }
                } else if (stringSplit[0].ToLower() == "res") {
                    PublicImageSprite = Resources.Load<Sprite>(stringSplit[1]);

                } else {
                    // An unknown prefix, like an empty string below, gives a blank sprite with a
                    // fully transparent colour.
                    PublicImageSprite = new Sprite();
                    PublicImageColor = new Color(0, 0, 0, 0);
                }
            } else if (imageString != string.Empty) {//网络path
                Texture2D tex = null;
                if (PlacemarkManager.Instance.TextureBufferEnable) {
                    tex = PlacemarkManager.Instance.GetBufferTexture(imageString);
                }
                if (tex == null) {
                    WWW www = new WWW(imageString);
                    yield return www;

                    UnityEngine.Debug.Log(www.url);

                    tex = www.texture;
                    PlacemarkManager.Instance.SetBufferTexture(imageString, tex);
                }

                PublicImageSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            } else {
                PublicImageSprite = new Sprite();
                PublicImageColor = new Color(0, 0, 0, 0);
            }
        }
        /// <summary>
        /// Copies the object's entries in their stored order and bubble-sorts them by "sortOrder".
        /// Missing or unparsable values count as 0. Swaps happen only on a strictly greater value,
        /// so ties keep their JSON order. Example: a:2, b missing, c:1 sorts to b, c, a.
        /// </summary>
        public List<KeyValuePair<string, JsonData>> SortJsonData(JsonData obj) {
            List<KeyValuePair<string, JsonData>> mappingList = new List<KeyValuePair<string, JsonData>>();
            foreach (KeyValuePair<string, JsonData> mapping in obj.Inst_Object) {
                mappingList.Add(mapping);
            }

            for (int i = 0; i < mappingList.Count; i++) {
                for (int j = 0; j < (mappingList.Count - 1) - i; j++) {
                    IDictionary<string, JsonData> dict = mappingList[j].Value.Inst_Object;
                    int sortOA = 0;
                    if (dict.ContainsKey("sortOrder")) {
                        int.TryParse(dict["sortOrder"].ToString(), out sortOA);
                    }
                    IDictionary<string, JsonData> dict1 = mappingList[j + 1].Value.Inst_Object;
                    int sortOB = 0;
                    if (dict1.ContainsKey("sortOrder")) {
                        int.TryParse(dict1["sortOrder"].ToString(), out sortOB);
                    }

                    if (sortOA > sortOB) {
                        KeyValuePair<string, JsonData> temp = mappingList[j];
                        mappingList[j] = mappingList[j + 1];
                        mappingList[j + 1] = temp;

                    }
                }
            }
            return mappingList;
        }
    }

}
