/*
 * Base behaviour for scene objects: it keeps an identity (an ID plus a user ID registered with
 * UserObjectManager), a string property dictionary that is written to and read from JSON, and
 * selection, visibility and collider state applied through cached renderers and colliders. Scripts
 * drive it through two parallel APIs, one taking Jurassic ObjectInstance parameters and one taking
 * Scorpio ScriptTable parameters, both built on iTween. Every move or scale tween is named
 * "MoveTo_BaseObj_" plus ID, and the ScriptTable rotateTo overload names its tween
 * "RotateTo_BaseObj_" plus ID. stopMoving and stopRotating cancel by those names, and the move,
 * path and scale methods call stopMoving first, so a new move replaces the one started before it.
 * Tweens that set oncomplete call OnTweenCompleteInJur or OnTweenComplete by name on this
 * GameObject, and those methods run the callbacks stored by the last script call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Scorpio;
using Scorpio.Exception;
using Jurassic.Library;
using Jurassic;
using System;
using System.Reflection;
using Beebyte.Obfuscator;

namespace Dranonor
{
    public abstract partial class BaseObject : MonoBehaviour
    {

        /// <summary>
        /// Backing flag for the read-only Inited property.
        /// </summary>
        protected bool inited = false;
        /// <summary>
        /// Only written by setTrigger.
        /// </summary>
        protected bool isTrigger = false;
        /// <summary>
        /// Set by OnSelect and cleared by OnDeselect; it is public, so writing it directly changes
        /// IsSelected without touching the selection effect.
        /// </summary>
        public bool selected = false;
        /// <summary>
        /// Backing field of IsCandidated, which reads and writes it with no other side effect.
        /// </summary>
        protected bool candidate = false; //Candidate Select
        /// <summary>
        /// Show walks this array; when it is null Show only updates isShown.
        /// </summary>
        public RendererWrapper[] cachedRenderers;	//缓存本身所有的Renders
		/// <summary>
		/// SetColliderEnabled toggles every entry; when null only the flag changes.
		/// </summary>
		public Collider[] cachedColliders;
		/// <summary>
		/// Created in the constructor from ClsID and used by OnSelect and OnDeselect, which call it
		/// without a null check.
		/// </summary>
		protected SelectEffect selEffect;   //选取效果
        /// <summary>
        /// The parameterless Clone asks this manager for a new ID, so it must be assigned before
        /// that call.
        /// </summary>
        public ObjectManager manager = null;

        //内部共享变量
        private int groupCount = 0;	//组内个数,仅Group物体使用
        /// <summary>
        /// The ParentObject setter changes this and fires the parent-change hooks; a subclass
        /// writing the field directly skips those hooks.
        /// </summary>
        protected BaseObject parentObject = null;  //父对象

        #region jurassic 支持
        /// <summary>
        /// Filled lazily by the jsObject getter through the JS side, or by its setter.
        /// </summary>
        private ObjectInstance _jsObject; // Jurassic 对象
        /// <summary>
        /// Holds the parameter object of the latest JS moveTo or movePath call.
        /// </summary>
        private ObjectInstance moveToCompleteObj;
        /// <summary>
        /// Set from a "complete" or "oncomplete" key by the JS moveTo, movePath and ScaleTo, and
        /// run by OnTweenCompleteInJur. A later call without such a key leaves the previous
        /// function in place.
        /// </summary>
        public FunctionInstance moveToCallBackFunctionInstance;
        /// <summary>
        /// Run by OnTweenCompleteInJur after the move callback, whichever tween finished.
        /// </summary>
        public FunctionInstance rotateToCallBackFunctionInstance;
        #endregion

        #region Scorpio支持

        public ScriptTable data;
        //机器人移动结束处理回调
        private ScriptFunction moveToCompleteFunction = null;
        /// <summary>
        /// Set true after each move or scale tween starts; stopMoving only calls iTween when it is
        /// true and then clears it.
        /// </summary>
        private bool isMoving = false;      //是否正在移动过程中
        /// <summary>
        /// Same role as isMoving for the rotation tween named "RotateTo_BaseObj_" plus ID.
        /// </summary>
        private bool isRotating = false;    //是否正在旋转过程中

        //机器人旋转结束处理回调
        private ScriptFunction rotateToCompleteFunction = null;
        #endregion

        /// <summary>
        /// ClsID is a virtual call made during construction, so a subclass override runs before
        /// that subclass's own constructor body and should not depend on its fields.
        /// </summary>
        public BaseObject()
        {
            selEffect = SelectEffectManager.Instance.CreateEffect(this.ClsID);
        }

        #region Property

        //ID

        public string ID { get; set; }
        /// <summary>
        /// Empty by default; SaveJson leaves out "uid" while it is empty.
        /// </summary>
        protected string userID = string.Empty;
        /// <summary>
        /// Keeps UserObjectManager in step with the user ID: the object is removed first, while it
        /// still carries the old ID, and re-added only when the new value is not null or empty.
        /// Assigning null or "" therefore just unregisters it.
        /// </summary>
        public virtual string UserID
        {
            get { return userID; }
            set
            {
                UserObjectManager.Instance.RemoveObject(this);
                userID = value;
                if (!string.IsNullOrEmpty(userID))
                {
                    UserObjectManager.Instance.AddObject(this);
                }
            }
        }
        /// <summary>
        /// Lower-case read-only alias of ID for scripts.
        /// </summary>
        public string id { get { return ID; } }
        /// <summary>
        /// The setter goes through UserID, so script writes also update the UserObjectManager
        /// registration.
        /// </summary>
        public string uid { get { return userID; } set { UserID = value; } }
        //Cls
        public abstract string Cls { get; }
        /// <summary>
        /// Used by the constructor to pick the selection effect and written by SaveJson as "clsId".
        /// </summary>
        public abstract int ClsID { get; }
        public abstract string TagString { get; }

        /// <summary>
        /// Lower-case alias of ClsID for scripts.
        /// </summary>
        public int clsid { get { return ClsID; } }

        /// <summary>
        /// Free-form string properties: written under "prop" by SaveJson, replaced by LoadJson and
        /// edited by the script accessors below.
        /// </summary>
        public Dictionary<String, String> propertyDict = new Dictionary<string, string>();


        /// <summary>
        /// Returns the same dictionary instance, not a copy, so a caller's edits change this
        /// object's properties.
        /// </summary>
        public Dictionary<String, String> props { get { return propertyDict; } }

        //Name
        public string Name { get { return base.name; } set { base.name = value; } }


        /// <summary>
        /// Same instance as props and propertyDict.
        /// </summary>
        public Dictionary<String, String> PropertyDict
        {
            get { return propertyDict; }
        }

        //Inited
        public bool Inited
        {
            get { return inited; }
        }

        /// <summary>
        /// Select
        /// </summary>
        protected Color highColor = Color.blue;
        /// <summary>
        /// Reflects the selected flag set by OnSelect and OnDeselect.
        /// </summary>
        public bool IsSelected
        {
            get { return selected; }
        }

        //Candidate Select
        public bool IsCandidated
        {
            get { return candidate; }
            set { candidate = value; }
        }
        //Show
        public bool isShown = true;
        /// <summary>
        /// Changes only through Show, which also toggles the renderers.
        /// </summary>
        public bool IsShown
        {
            get { return isShown; }
        }


        /// <summary>
        /// Only stored here; SetPickEnabled is virtual so subclasses can act on the change.
        /// </summary>
        protected bool isPickEnabled = true;
        /// <summary>
        /// 是否响应鼠标
        /// </summary>
        public bool PickEnabled
        {
            get { return isPickEnabled; }
            // Routed through the virtual SetPickEnabled rather than the field.
            set { SetPickEnabled(value); }
        }

        /// <summary>
        /// Starts true, so a first SetColliderEnabled(true) returns early without touching
        /// cachedColliders.
        /// </summary>
        protected bool isColliderEnabled = true;
        /// <summary>
        /// 碰撞体是否启用
        /// </summary>
        public bool ColliderEnabled
        {
            get
            {
                return isColliderEnabled;
            }
            set
            {
                // Routed through the virtual SetColliderEnabled so the cached colliders follow the
                // flag.
                SetColliderEnabled(value);
            }
        }

        /// <summary>
        /// 组内个数,仅组类使用
        /// </summary>
        public int GroupCount
        {
            get { return groupCount; }
            set { groupCount = value; }
        }

        /// <summary>
        /// 父对象
        /// </summary>
        public BaseObject ParentObject
        {
            get { return parentObject; }
            set
            {
                // Assigning the current parent again fires neither hook.
                if (this.parentObject != value)
                {
                    // BeforeParentChanged still sees the old parent; NotifyParentChanged runs
                    // after the field holds the new one.
                    BeforeParentChanged();
                    this.parentObject = value;
                    NotifyParentChanged();
                }

            }
        }

        /// <summary>
        /// Lower-case alias that goes through ParentObject, so the hooks still fire.
        /// </summary>
        public BaseObject parent
        {
            get { return ParentObject; }
            set { ParentObject = value; }
        }
        /// <summary>
        /// Empty hook for subclasses, called before the parent field changes.
        /// </summary>
        protected virtual void BeforeParentChanged()
        {

        }
        /// <summary>
        /// Empty hook for subclasses, called after the parent field changes.
        /// </summary>
        protected virtual void NotifyParentChanged()
        {

        }
        #endregion Property


        /// <summary>
        /// Default has no memento to give and returns null.
        /// </summary>
        public virtual IMemento CreateMemento()
        {
            return null;
        }
        //还原物体元素
        public virtual void RestoreMemento(IMemento mem)
        {

        }

        //保存物体到JSON
        public virtual void SaveJson(JsonWriter jsonWriter)
        {
            // Writes only property names and values, with no object start or end, so the caller
            // must open the JSON object before this and close it after.
            jsonWriter.WritePropertyName("name");
            jsonWriter.Write(this.name);

            // LoadJson here does not read clsId back; it reads name, uid and prop.
            jsonWriter.WritePropertyName("clsId");
            jsonWriter.Write(ClsID);

            // The uid key is omitted for a null or empty user ID.
            if (!string.IsNullOrEmpty(UserID))
            {
                jsonWriter.WritePropertyName("uid");
                jsonWriter.Write(UserID);
            }

            // The prop object is omitted when the dictionary is empty. Example output:
            // {"name":"Box","clsId":3,"uid":"u1","prop":{"color":"red"}} for one property
            // color=red.
            if (propertyDict.Count != 0)
            {
                jsonWriter.WritePropertyName("prop");
                jsonWriter.WriteObjectStart();
                foreach (KeyValuePair<String, String> kv in propertyDict)
                {
                    jsonWriter.WritePropertyName(kv.Key);
                    jsonWriter.Write(kv.Value);
                }
                jsonWriter.WriteObjectEnd();
            }

        }
        //由JSON创建物体
        public virtual void LoadJson(JsonData jsonData)
        {
            // A missing key leaves the current value in place.
            if (jsonData.Inst_Object.ContainsKey("name"))
            {
                this.name = jsonData["name"].ToString();
            }

            if (jsonData.Inst_Object.ContainsKey("uid"))
            {
                // Goes through UserID so the object is re-registered under the loaded user ID.
                UserID = jsonData["uid"].ToString();
            }

            // Cleared before reading, so input without "prop" leaves the dictionary empty rather
            // than keeping old entries.
            propertyDict.Clear();
            if (jsonData.Inst_Object.ContainsKey("prop"))
            {
                JsonData prop = jsonData["prop"];
                foreach (KeyValuePair<String, JsonData> kv in prop.Inst_Object)
                {
                    // Each value is stored as its ToString text, so a JSON number 5 becomes "5".
                    propertyDict.Add(kv.Key, kv.Value.ToString());
                }
            }
        }

        /// <summary>
        /// Empty default for subclasses.
        /// </summary>
        public virtual void Build()
        {

        }

        /// <summary>
        /// The base version only raises ClearBeforeEvent, so overrides should call it to keep that
        /// event firing.
        /// </summary>
        public virtual void Clear()
        {
            ClearBeforeCallback();
        }

        /// <summary>
        /// Signature shared by the build and clear events; the argument is the object raising them.
        /// </summary>
        public delegate void ObjectDelegate(BaseObject bo);
        public event ObjectDelegate BuildAfterEvent;
        public event ObjectDelegate ClearBeforeEvent;

        /// <summary>
        /// The null check skips the call when nobody has subscribed.
        /// </summary>
        public void ClearBeforeCallback()
        {
            if (ClearBeforeEvent != null)
            {
                ClearBeforeEvent(this);
            }
        }


        /// <summary>
        /// Raised on demand; Build itself does not call it.
        /// </summary>
        public void BuildAfterCallback()
        {
            if (BuildAfterEvent != null)
            {
                BuildAfterEvent(this);
            }
        }

        /// <summary>
        /// Generates a new ID and passes the current parent down the chain; the base three-argument
        /// overload returns null, so the whole chain yields null unless a subclass overrides it.
        /// </summary>
        public virtual BaseObject Clone()
        {
            return Clone(manager.GenObjectID());
        }

        /// <summary>
        /// Keeps the current parent for the clone.
        /// </summary>
        public virtual BaseObject Clone(string cloneId)
        {
            return Clone(cloneId, ParentObject);
        }

        /// <summary>
        /// Base version has nothing to copy and returns null.
        /// </summary>
        public virtual BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            return null;
        }

        /// <summary>
        /// 支持Candidate Select
        /// </summary>
        /// <param name="cloneId"></param>
        /// <returns></returns>
        public virtual BaseObject Clone(string cloneId, string uid, BaseObject parentObj)
        {
            // Base version returns null.
            return null;
        }

        /// <summary>
        /// Uses highColor, which defaults to blue.
        /// </summary>
        public virtual void OnSelect()
        {
            selected = true;
            selEffect.Select(this.gameObject, highColor);
        }

        /// <summary>
        /// Same as OnSelect but with the caller's highlight color.
        /// </summary>
        public virtual void OnSelect(Color c)
        {
            selected = true;
            selEffect.Select(this.gameObject, c);
        }

        /// <summary>
        /// Clears the flag and removes the effect from this GameObject.
        /// </summary>
        public virtual void OnDeselect()
        {
            selected = false;
            selEffect.Deselect(this.gameObject);
        }

        /// <summary>
        /// Returns early when the state is unchanged, so calling Show(false) twice walks the
        /// renderers only once.
        /// </summary>
        public virtual void Show(bool bShow)
        {
            if (bShow == isShown)
            {
                return;
            }


            if (cachedRenderers != null)
            {
                for (int i = 0, len = cachedRenderers.Length; i < len; i++)
                    MatChanger.SetEnable(cachedRenderers[i], bShow);
            }
            // Updated even when there are no cached renderers.
            isShown = bShow;
        }
		/// <summary>
		/// 设置碰撞体
		/// </summary>
		/// <param name="bEnable"></param>
		public virtual void SetColliderEnabled(bool bEnable){
			// Same early-out as Show: no collider is touched when the flag already matches.
			if (bEnable == isColliderEnabled)
			{
				return;
			}

			if (cachedColliders != null)
			{
				for (int i = 0, len = cachedColliders.Length; i < len; i++)
					cachedColliders[i].enabled = bEnable;
			}
			isColliderEnabled = bEnable;
		}
        /// <summary>
        /// Only stores the flag; subclasses may override to act on it.
        /// </summary>
        public virtual void SetPickEnabled(bool bEnable)
        {
            isPickEnabled = bEnable;
        }

        /// <summary>
        /// 判断对象是否相等
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static bool Eqauls(BaseObject p1, BaseObject p2)
        {
            // Null and objects tagged "Finish" both count as null here, so two "Finish" objects
            // compare equal and a "Finish" object equals null. Any other pair goes to
            // System.Object.Equals, which uses the instance Equals.
            BaseObject Tp1 = null;
            BaseObject Tp2 = null;
            if (!System.Object.Equals(null, p1) && !p1.CompareTag("Finish"))
            {
                Tp1 = p1 as BaseObject;
            }

            if (!System.Object.Equals(null, p2) && !p2.CompareTag("Finish"))
            {
                Tp2 = p2 as BaseObject;
            }

            return System.Object.Equals(Tp1, Tp2);
        }

        #region JS API

        /// <summary>
        /// When nothing is cached the getter asks the JS side to run initJsObject with this ID and
        /// then returns whatever _jsObject holds. It relies on that script assigning the value back
        /// through the setter; otherwise it returns null and repeats the call on the next read.
        /// </summary>
        public ObjectInstance jsObject
        {
            get
            {
                if (_jsObject == null)
                {
                    JSUtil.jsUtilObject.CallMemberFunction("initJsObject", this.ID);
                }
                return _jsObject;
            }
            set { _jsObject = value; }
        }

        /// <summary>
        /// Cancels any running move, then builds an iTween move from the JS object's properties.
        /// Defaults are 2 seconds, no delay, linear easing, no loop and orient to path. Unknown
        /// keys are ignored.
        /// </summary>
        public void moveTo(ObjectInstance param)
        {
            stopMoving();
            Vector3 pos = Vector3.zero;
            float time = 2f;
            float delay = 0f;
            string easeType = "linear";
            bool orientToPath = true;

            Vector3 lookPos = Vector3.zero;
            bool isHasLookTarget = false;
            string loopType = "none";
            float speed = 0f;
            bool isUseSpeed = false;

            // Recorded before parsing, so it holds this call's object even if parsing later
            // throws.
            moveToCompleteObj = param;

            string iTweenType = string.Empty;

            IEnumerator<PropertyNameAndValue> it = param.Properties.GetEnumerator();
            while (it.MoveNext())
            {
                PropertyNameAndValue kvp = it.Current;
                // Keys are lower-cased, so "easeType", "EaseType" and "easetype" all match.
                string key = kvp.Key.ToString().ToLower();
                string value = kvp.Value.ToString();
                if (key.Equals("pos"))
                {
                    pos = StringConverter.ParseVector3(value);
                }
                else if (key.Equals("time"))
                {
                    // float.Parse uses the current culture and throws on text it cannot read.
                    time = float.Parse(value.ToString());
                }
                else if (key.Equals("speed"))
                {
                    // Any speed key switches to speed mode, whatever its value.
                    speed = float.Parse(value.ToString());
                    isUseSpeed = true;
                }
                else if (key.Equals("delay"))
                {
                    delay = float.Parse(value);
                }
                else if (key.Equals("orienttopath"))
                {
                    orientToPath = bool.Parse(value);
                }
                else if (key.Equals("lookpos"))
                {
                    lookPos = StringConverter.ParseVector3(value);
                    isHasLookTarget = true;
                }
                else if (key.Equals("easetype"))
                {
                    easeType = value;
                }
                else if (key.Equals("looptype"))
                {
                    loopType = value;
                }
                else if (key.Equals("itweentype"))
                {
                    // Compared later against the exact text "MoveFrom", with case kept.
                    iTweenType = value.ToString();
                }
                else if (key.Equals("complete") || key.Equals("oncomplete"))
                {
                    // A value that is not a JS function is cast to null, clearing the callback.
                    moveToCallBackFunctionInstance = kvp.Value as FunctionInstance;
                }
            }

            // The name lets stopMoving cancel this tween; iTween calls OnTweenCompleteInJur by
            // name on this GameObject when it ends.
            Hashtable ht = iTween.Hash(new object[] {"name", "MoveTo_BaseObj_"+ID,
                "position",pos
                , "delay",delay
                , "orienttopath",orientToPath
                , "easetype",easeType
                , "looptype",loopType
				, "oncomplete", "OnTweenCompleteInJur"
                ,"oncompletetarget",gameObject});
            // Speed and time exclude each other: {speed: 5, time: 1} runs by speed only.
            if (isUseSpeed)
            {
                ht["speed"] = speed;
            }
            else
            {
                ht["time"] = time;
            }
            // When a lookpos is given, looktarget is added but the orienttopath entry from the
            // hash above stays; the else branch only reassigns the same value.
            if (isHasLookTarget)
            {
                ht["looktarget"] = lookPos;
            }
            else
            {
                ht["orienttopath"] = orientToPath;
            }

            if (iTweenType == "MoveFrom")
            {
                iTween.MoveFrom(gameObject, ht);
            }
            else
            {
                iTween.MoveTo(gameObject, ht);
            }
            // Marked only after the tween has started.
            isMoving = true;
        }

        /// <summary>
        /// Adds iTweenType to the caller's own object, so the change stays on that object after the
        /// call.
        /// </summary>
        public void moveFrom(ObjectInstance param)
        {
            param.SetPropertyValue("iTweenType", "MoveFrom", false);
            this.moveTo(param);
        }

        /// <summary>
        /// Like moveTo but follows a list of points. The object is first placed on the first point.
        /// </summary>
        public void movePath(ObjectInstance param)
        {
            stopMoving();
            Vector3[] path = null;
            float time = 2f;
            float delay = 0f;
            string easeType = "linear";
            bool orientToPath = true;
            string loopType = "none";
            float speed = 0f;
            bool isUseSpeed = false;

            Vector3 lookPos = Vector3.zero;
            bool isHasLookTarget = false;
            moveToCompleteObj = param;

            IEnumerator<PropertyNameAndValue> it = param.Properties.GetEnumerator();
            while (it.MoveNext())
            {
                PropertyNameAndValue kvp = it.Current;
                string key = kvp.Key.ToString().ToLower();
                string value = kvp.Value.ToString();
                if (key.Equals("path"))
                {
                    ArrayInstance pathArr = kvp.Value as ArrayInstance;
                    List<Vector3> listPos = new List<Vector3>();
                    // Reads entries until as many as the array's Length have been read, so an
                    // array of 3 points stops after the third.
                    IEnumerator<PropertyNameAndValue> it2 = pathArr.Properties.GetEnumerator();
                    long idx = 0;
                    while (it2.MoveNext())
                    {
                        PropertyNameAndValue kvp2 = it2.Current;
                        string value2 = kvp2.Value.ToString();
                        Vector3 p = StringConverter.ParseVector3(value2);
                        listPos.Add(p);
                        idx++;
                        if (idx >= (long)pathArr.Length)
                        {
                            break;
                        }
                    }
                    path = listPos.ToArray();
                }
                else if (key.Equals("time"))
                {
                    time = float.Parse(value.ToString());
                }
                else if (key.Equals("speed"))
                {
                    speed = float.Parse(value.ToString());
                    isUseSpeed = true;
                }
                else if (key.Equals("delay"))
                {
                    delay = float.Parse(value);
                }
                else if (key.Equals("orienttopath"))
                {
                    orientToPath = bool.Parse(value);
                }
                else if (key.Equals("lookpos"))
                {
                    lookPos = StringConverter.ParseVector3(value);
                    isHasLookTarget = true;
                }
                else if (key.Equals("easetype"))
                {
                    easeType = value;
                }
              
                else if (key.Equals("looptype"))
                {
                    loopType = value;
                }
                else if (key.Equals("complete") || key.Equals("oncomplete"))
                {
                    moveToCallBackFunctionInstance = kvp.Value as FunctionInstance;
                }
            }

            // An empty or missing path ends the call after stopMoving has already cancelled the
            // previous move, so the object is left standing.
            if (path == null || path.Length == 0)
            {
                return;
            }
            Hashtable ht = iTween.Hash(new object[] {"name", "MoveTo_BaseObj_"+ID,
                "path",path, "delay",delay
                , "easetype",easeType
                , "looptype",loopType
				, "oncomplete", "OnTweenCompleteInJur"
                ,"oncompletetarget",gameObject});
            if (isUseSpeed)
            {
                ht["speed"] = speed;
            }
            else
            {
                ht["time"] = time;
            }
            if (isHasLookTarget)
            {
                ht["looktarget"] = lookPos;
            }
            else
            {
                ht["orienttopath"] = orientToPath;
            }

            // Snapping to the first point makes the tween start from the path's beginning.
            transform.position = path[0];
            iTween.MoveTo(gameObject, ht);
            isMoving = true;
        }

        /// <summary>
        /// Shares the move tween name, so a scale cancels a running move and the other way round.
        /// It clears the Scorpio move callback while keeping the JS one.
        /// </summary>
        public void ScaleTo(ObjectInstance param)
        {
            stopMoving();
            Vector3 scale = Vector3.one;

            float scaleY = 1;
            //等比缩放标志
            bool isProportionalScale = false;

            float time = 2f;
            float delay = 0f;
            string easeType = "linear";
            string loopType = "none";
            float speed = 0f;
            bool isUseSpeed = false;

            moveToCompleteFunction = null;

            IEnumerator<PropertyNameAndValue> it = param.Properties.GetEnumerator();
            while (it.MoveNext())
            {
                PropertyNameAndValue kvp = it.Current;
                string key = kvp.Key.ToString().ToLower();
                string value = kvp.Value.ToString();
                if (key.Equals("scale"))
                {
                    scale = StringConverter.ParseVector3(value);
                }
                else if (key.Equals("y"))
                {
                    // When a y key is present only that single value goes to iTween and any scale
                    // vector is ignored.
                    scaleY = float.Parse(value.ToString());
                    isProportionalScale = true;
                }
                else if (key.Equals("time"))
                {
                    time = float.Parse(value.ToString());
                }
                else if (key.Equals("speed"))
                {
                    speed = float.Parse(value.ToString());
                    isUseSpeed = true;
                }
                else if (key.Equals("delay"))
                {
                    delay = float.Parse(value);
                }
                else if (key.Equals("easetype"))
                {
                    easeType = value;
                }
                
                else if (key.Equals("looptype"))
                {
                    loopType = value;
                }
                else if (key.Equals("complete") || key.Equals("oncomplete"))
                {
                    moveToCallBackFunctionInstance = kvp.Value as FunctionInstance;
                }
            }

            Hashtable ht = iTween.Hash(new object[] {"name", "MoveTo_BaseObj_"+ID
                , "delay",delay
                , "easetype",easeType
                , "looptype",loopType
				, "oncomplete", "OnTweenCompleteInJur"
                ,"oncompletetarget",gameObject});
            if (isUseSpeed)
            {
                ht["speed"] = speed;
            }
            else
            {
                ht["time"] = time;
            }
            if (isProportionalScale)
            {
                //添加等比缩放功能
                ht["y"] = scaleY;
            }
            else
            {
                // A scale equal to Vector3.one is left out of the hash.
                if (scale != Vector3.one)
                {
                    ht["scale"] = scale;
                }
            }

            iTween.ScaleTo(gameObject, ht);
            isMoving = true;
        }

        /// <summary>
        /// Builds a new JS object with one string property per dictionary entry; writing to it does
        /// not change propertyDict.
        /// </summary>
        public ObjectInstance GetPropertiesObjectInstance()
        {
            ObjectInstance jsScriptObject = JSManager.Instance.engine.Object.Construct();
            foreach (KeyValuePair<String, String> kv in PropertyDict)
            {
                string key = kv.Key;
                jsScriptObject.SetPropertyValue(key, kv.Value, false);
            }
            return jsScriptObject;
        }

        /// <summary>
        /// Called by iTween through the "OnTweenCompleteInJur" name, so renaming it breaks JS
        /// completion. Each stored callback runs with an undefined this, the move callback before
        /// the rotate callback.
        /// </summary>
        protected void OnTweenCompleteInJur()
        {
            if (moveToCallBackFunctionInstance != null)
            {
                moveToCallBackFunctionInstance.Call(Undefined.Value);
            }
            if (rotateToCallBackFunctionInstance != null)
            {
                rotateToCallBackFunctionInstance.Call(Undefined.Value);
            }
        }

        #endregion JS API


        #region script api
        #region 脚本API
        /// <summary>
        /// 设置脚本属性值
        /// </summary>
        public virtual void InitScriptInfo()
        {
        }

        /// <summary>
        /// Looks the type up by name in the UnityEngine assembly, so a full name such as
        /// "UnityEngine.Rigidbody" is needed; GetType returns null for unknown names.
        /// </summary>
        public Component GetComponentInScript(String type)
        {
            Assembly asm = Assembly.Load("UnityEngine");
            System.Type t = asm.GetType(type);
            return gameObject.GetComponent(t);
        }

        /// <summary>
        /// js版本
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public Jurassic.Library.ObjectInstance AddScript(ObjectInstance table)
        {
            // Unnamed scripts all share the name "No Name".
            return AddScript(table, "No Name");
        }

        public Jurassic.Library.ObjectInstance AddScript(ObjectInstance table, string scName)
        {
            // A null table registers nothing and returns null.
            if (table == null)
                return null;
            // The table itself is registered and returned, with no copy, unlike the Scorpio
            // addScript.
            JSManager.Instance.AddScript(this.gameObject, table, scName);
            return table;
        }

        public void RemoveScript(string scName)
        {
            JSManager.Instance.RemoveScript(this.gameObject, scName);
        }

        public Jurassic.Library.ObjectInstance GetScript(string scName)
        {
            return JSManager.Instance.GetScript(this.gameObject, scName);
        }

        


        /// <summary>
        /// 判断物体属性是否存在
        /// </summary>
        /// <param name="key"></param>
        [Skip]
        public bool hasProperty(string key)
        {
            // Key lookup is case-sensitive, as in the default Dictionary comparer.
            return propertyDict.ContainsKey(key);
        }

        /// <summary>
        /// 获取物体属性
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [Skip]
        public string getProperty(string key)
        {
            // Returns null for a missing key, which callers can tell apart from an empty value.
            if (!propertyDict.ContainsKey(key))
            {
                return null;
            }
            return propertyDict[key];
        }
        [Skip]
        public void addProperty(string key, string value)
        {
            // Adds the key or overwrites its value.
            propertyDict[key] = value;
        }
        [Skip]
        public void removeProperty(string key)
        {
            // Removing a missing key does nothing.
            propertyDict.Remove(key);
        }

        #endregion script api


        

        /// <summary>
        /// 设置是否触发状态
        /// 由于机器人的移动会改变编辑器中标记的移动状态,所以需要将其更新
        /// </summary>
        public virtual void setTrigger(bool b)
        {
            // Only stores the flag; subclasses can override to act on it.
            isTrigger = b;
        }

        /// <summary>
        /// 相对偏移(位置是相对Root节点,而不是自身)
        /// </summary>
        /// <param name="pos"></param>
        [Skip]
        public void offsetTo(Vector3 pos, float time)
        {
            // Uses the move tween name, so it cancels a running move. It is linear, does not
            // orient to path and sets no completion callback.
            stopMoving();

            iTween.MoveTo(gameObject, iTween.Hash(new object[] {"name", "MoveTo_BaseObj_"+ID,
                "time", time
                , "orienttopath", false
                , "position", pos
                , "easetype", iTween.EaseType.linear
                , "looptype", iTween.LoopType.none,
                "movetopath",false}));
            isMoving = true;
        }
        //重载方法 支持js
        [Skip]
        public void moveTo(Vector3 pos, float time)
        {
            // Like offsetTo but with orient to path turned on.
            stopMoving();

            iTween.MoveTo(gameObject, iTween.Hash(new object[] {"name", "MoveTo_BaseObj_"+ID,
                "time", time
                , "orienttopath", true
                , "position", pos
                , "easetype", iTween.EaseType.linear
                , "looptype", iTween.LoopType.none,
                "movetopath",false}));
            isMoving = true;
        }

        [Skip]
        public void moveTo(ScriptTable param)
        {
            // Scorpio version of the JS moveTo. The completion callback is cleared at the start of
            // each call, so a call without "complete" leaves none.
            stopMoving();
            Vector3 pos = Vector3.zero;
            float time = 2f;
            float delay = 0f;
            string easeType = "linear";
            bool orientToPath = true;

            Vector3 lookPos = Vector3.zero;
            bool isHasLookTarget = false;
            string loopType = "none";
            float speed = 0f;
            bool isUseSpeed = false;

            moveToCompleteFunction = null;

            string iTweenType = string.Empty;

            Dictionary<object, ScriptObject>.Enumerator it = param.GetIterator();
            while (it.MoveNext())
            {
                KeyValuePair<object, ScriptObject> kvp = it.Current;
                string key = kvp.Key.ToString().ToLower();
                string value = kvp.Value.ToString();
                if (key.Equals("pos"))
                {
                    // ObjectValue must hold a Vector3; any other value throws
                    // InvalidCastException.
                    pos = (Vector3)(kvp.Value.ObjectValue);
                }
                else if (key.Equals("time"))
                {
                    time = float.Parse(value.ToString());
                }
                else if (key.Equals("speed"))
                {
                    speed = float.Parse(value.ToString());
                    isUseSpeed = true;
                }
                else if (key.Equals("delay"))
                {
                    delay = float.Parse(value);
                }
                else if (key.Equals("orienttopath"))
                {
                    orientToPath = bool.Parse(value);
                }
                else if (key.Equals("lookpos"))
                {
                    lookPos = (Vector3)(kvp.Value.ObjectValue);
                    isHasLookTarget = true;
                }
                else if (key.Equals("easetype"))
                {
                    easeType = value;
                }
                
                else if (key.Equals("looptype"))
                {
                    loopType = value;
                }
                else if (key.Equals("complete") || key.Equals("oncomplete"))
                {
                    moveToCompleteFunction = kvp.Value as ScriptFunction;
                }
                else if(key.Equals("itweentype"))
                {
                    iTweenType = value.ToString();
                }
            }

            // Completes through OnTweenComplete, the Scorpio handler, instead of the JS one.
            Hashtable ht = iTween.Hash(new object[] {"name", "MoveTo_BaseObj_"+ID,
                "position",pos
                , "delay",delay
                , "orienttopath",orientToPath
                , "easetype",easeType
                , "looptype",loopType
				, "oncomplete", "OnTweenComplete"
                ,"oncompletetarget",gameObject});
            if (isUseSpeed)
            {
                ht["speed"] = speed;
            }
            else
            {
                ht["time"] = time;
            }
            if (isHasLookTarget)
            {
                ht["looktarget"] = lookPos;
            }
            else
            {
                ht["orienttopath"] = orientToPath;
            }

            if (iTweenType == "MoveFrom")
            {
                iTween.MoveFrom(gameObject, ht);
            }
            else
            {
                iTween.MoveTo(gameObject, ht);
            }
            isMoving = true;
        }

        [Skip]
        public void moveFrom(Vector3 pos, float time)
        {
            stopMoving();

            iTween.MoveFrom(gameObject, iTween.Hash(new object[] {"name", "MoveTo_BaseObj_"+ID,
                "time", time
                , "orienttopath", true
                , "position", pos
                , "easetype", iTween.EaseType.linear
                , "looptype", iTween.LoopType.none,
                "movetopath",false}));
            isMoving = true;
        }

        [Skip]
        public void moveFrom(ScriptTable param)
        {
            // Stores the key in the caller's table; moveTo lower-cases it to "itweentype" when
            // reading.
            param.SetValue("iTweenType", new ScriptString(param.Script, "MoveFrom"));
            this.moveTo(param);
        }

        [Skip]
        public void scaleTo(Vector3 scale, float time)
        {
            // Fixed linear scale with no delay, callback or loop.
            stopMoving();
            iTween.ScaleTo(gameObject, iTween.Hash(new object[] { "scale",scale
                , "time", time
                , "easetype", iTween.EaseType.linear
                , "looptype", iTween.LoopType.none}));
            isMoving = true;
        }

        [Skip]
        public void scaleTo(ScriptTable param)
        {
            // Scorpio version of ScaleTo; the y key and the one-vector rule work the same way.
            stopMoving();
            Vector3 scale = Vector3.one;

            float scaleY = 1;
            //等比缩放标志
            bool isProportionalScale = false;

            float time = 2f;
            float delay = 0f;
            string easeType = "linear";
            string loopType = "none";
            float speed = 0f;
            bool isUseSpeed = false;

            moveToCompleteFunction = null;

            Dictionary<object, ScriptObject>.Enumerator it = param.GetIterator();
            while (it.MoveNext())
            {
                KeyValuePair<object, ScriptObject> kvp = it.Current;
                string key = kvp.Key.ToString().ToLower();
                string value = kvp.Value.ToString();
                if (key.Equals("scale"))
                {
                    scale = (Vector3)(kvp.Value.ObjectValue);
                }
                else if (key.Equals("y"))
                {
                    scaleY = float.Parse(value.ToString());
                    isProportionalScale = true;
                }
                else if (key.Equals("time"))
                {
                    time = float.Parse(value.ToString());
                }
                else if (key.Equals("speed"))
                {
                    speed = float.Parse(value.ToString());
                    isUseSpeed = true;
                }
                else if (key.Equals("delay"))
                {
                    delay = float.Parse(value);
                }
                else if (key.Equals("easetype"))
                {
                    easeType = value;
                }
                
                else if (key.Equals("looptype"))
                {
                    loopType = value;
                }
                else if (key.Equals("complete") || key.Equals("oncomplete"))
                {
                    moveToCompleteFunction = kvp.Value as ScriptFunction;
                }
            }

            Hashtable ht = iTween.Hash(new object[] {"name", "MoveTo_BaseObj_"+ID
                , "delay",delay
                , "easetype",easeType
                , "looptype",loopType
				, "oncomplete", "OnTweenComplete"
                ,"oncompletetarget",gameObject});
            if (isUseSpeed)
            {
                ht["speed"] = speed;
            }
            else
            {
                ht["time"] = time;
            }
            if (isProportionalScale)
            {
                //添加等比缩放功能
                ht["y"] = scaleY;
            }
            else
            {
                if (scale != Vector3.one)
                {
                    ht["scale"] = scale;
                }
            }
            
            iTween.ScaleTo(gameObject, ht);
            isMoving = true;
        }

        /// <summary>
        /// Stops the tween by name, for example "MoveTo_BaseObj_7" for ID "7". The completion
        /// handlers do not clear isMoving, so after a tween ends on its own the next call still
        /// reaches StopByName.
        /// </summary>
        [Skip]
        public void stopMoving()
        {
            if (!isMoving)
            {
                return;
            }
            iTween.StopByName(gameObject, "MoveTo_BaseObj_" + ID);
            isMoving = false;
        }

        [Skip]
        public void movePath(ScriptTable param)
        {
            // Scorpio version of movePath; the "path" value must wrap a List<Vector3>, otherwise
            // the cast throws.
            stopMoving();
            Vector3[] path = null;
            float time = 2f;
            float delay = 0f;
            string easeType = "linear";
            bool orientToPath = true;
            string loopType = "none";
            float speed = 0f;
            bool isUseSpeed = false;

            Vector3 lookPos = Vector3.zero;
            bool isHasLookTarget = false;
            moveToCompleteFunction = null;

            Dictionary<object, ScriptObject>.Enumerator it = param.GetIterator();
            while (it.MoveNext())
            {
                KeyValuePair<object, ScriptObject> kvp = it.Current;
                string key = kvp.Key.ToString().ToLower();
                string value = kvp.Value.ToString();
                if (key.Equals("path"))
                {
                    List<Vector3> pos = (List<Vector3>)(kvp.Value.ObjectValue);
                    path = pos.ToArray();
                }
                else if (key.Equals("time"))
                {
                    time = float.Parse(value.ToString());
                }
                else if (key.Equals("speed"))
                {
                    speed = float.Parse(value.ToString());
                    isUseSpeed = true;
                }
                else if (key.Equals("delay"))
                {
                    delay = float.Parse(value);
                }
                else if (key.Equals("orienttopath"))
                {
                    orientToPath = bool.Parse(value);
                }
                else if (key.Equals("lookpos"))
                {
                    lookPos = (Vector3)(kvp.Value.ObjectValue);
                    isHasLookTarget = true;
                }
                else if (key.Equals("easetype"))
                {
                    easeType = value;
                }
                
                else if (key.Equals("looptype"))
                {
                    loopType = value;
                }
                else if (key.Equals("complete") || key.Equals("oncomplete"))
                {
                    moveToCompleteFunction = kvp.Value as ScriptFunction;
                }
            }

            if (path == null || path.Length == 0)
            {
                return;
            }
            Hashtable ht = iTween.Hash(new object[] {"name", "MoveTo_BaseObj_"+ID,
                "path",path, "delay",delay
                , "easetype",easeType
                , "looptype",loopType
				, "oncomplete", "OnTweenComplete"
                ,"oncompletetarget",gameObject});
            if (isUseSpeed)
            {
                ht["speed"] = speed;
            }
            else
            {
                ht["time"] = time;
            }
            if (isHasLookTarget)
            {
                ht["looktarget"] = lookPos;
            }
            else
            {
                ht["orienttopath"] = orientToPath;
            }

            // The object starts on the first point, as in the JS version.
            transform.position = path[0];
            iTween.MoveTo(gameObject, ht);
            isMoving = true;
        }
        /************************旋转***********************/
        [Skip]
        public void rotateTo(Vector3 rot, float time)
        {
            // Uses its own tween name, so it runs alongside a move and cancels only an earlier
            // rotation.
            stopRotating();

            iTween.RotateTo(gameObject, iTween.Hash(new object[] {"name", "RotateTo_BaseObj_"+ID,
                "time", time
                , "rotation", rot
                , "easetype", iTween.EaseType.linear
                , "looptype", iTween.LoopType.none}));
            isRotating = true;
        }

        [Skip]
        public void rotateTo(ScriptTable param)
        {
            stopRotating();
            Vector3 rot = Vector3.zero;
            float time = 2f;
            float delay = 0f;
            string easeType = "linear";
            string loopType = "none";
            float speed = 0f;
            bool isUseSpeed = false;

            rotateToCompleteFunction = null;

            Dictionary<object, ScriptObject>.Enumerator it = param.GetIterator();
            while (it.MoveNext())
            {
                KeyValuePair<object, ScriptObject> kvp = it.Current;
                string key = kvp.Key.ToString().ToLower();
                string value = kvp.Value.ToString();
                if (key.Equals("rotation") || key.Equals("rot"))
                {
                    rot = (Vector3)(kvp.Value.ObjectValue);
                }
                else if (key.Equals("time"))
                {
                    time = float.Parse(value.ToString());
                }
                else if (key.Equals("speed"))
                {
                    speed = float.Parse(value.ToString());
                    isUseSpeed = true;
                }
                else if (key.Equals("delay"))
                {
                    delay = float.Parse(value);
                }
                else if (key.Equals("easetype"))
                {
                    easeType = value;
                }
                
                else if (key.Equals("looptype"))
                {
                    loopType = value;
                }
                else if (key.Equals("complete") || key.Equals("oncomplete"))
                {
                    rotateToCompleteFunction = kvp.Value as ScriptFunction;
                }
            }
            // Completes through OnTweenComplete, which also runs a stored move callback.
            Hashtable ht = iTween.Hash(new object[] {"name", "RotateTo_BaseObj_"+ID
                ,"rotation",rot
                , "delay",delay
                , "easetype",easeType
                , "looptype",loopType
				, "oncomplete", "OnTweenComplete"
                ,"oncompletetarget",gameObject});

            if (isUseSpeed)
            {
                ht["speed"] = speed;
            }
            else
            {
                ht["time"] = time;
            }
            iTween.RotateTo(gameObject, ht);
            isRotating = true;
        }


        [Skip]
        public void stopRotating()
        {
            // Cancels only when a rotation was started; the flag is not reset when a tween
            // finishes by itself.
            if (!isRotating)
            {
                return;
            }
            iTween.StopByName(gameObject, "RotateTo_BaseObj_" + ID);
            isRotating = false;
        }

        

        /// <summary>
        /// Called by iTween through the "OnTweenComplete" name. Both stored Scorpio callbacks run,
        /// so a finished move also fires a still-stored rotate callback.
        /// </summary>
        [Skip]
        protected void OnTweenComplete()
        {
            if (moveToCompleteFunction != null)
            {
                moveToCompleteFunction.Call();
            }
            if (rotateToCompleteFunction != null)
            {
                rotateToCompleteFunction.Call();
            }
        }

        /// <summary>
        /// Scorpio版本
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        [Skip]
        public ScriptTable addScript(ScriptTable table)
        {
            // Unnamed scripts all share the name "No Name".
            return addScript(table, "No Name");
        }

        [Skip]
        public ScriptTable addScript(ScriptTable table, string scName)
        {
            if (table == null)
                return null;
            // Each object gets its own clone of the table, and the clone is registered and
            // returned instead of the argument.
            ScriptTable scrTable = table.Clone() as ScriptTable;
            ScriptManager.GetInstance().AddComponent(this.gameObject, scrTable, scName);
            return scrTable;
        }

        [Skip]
        public void removeScript(string scName)
        {
            // Removal is keyed by the name given to addScript.
            ScriptManager.GetInstance().DelComponent(this.gameObject, scName);
        }

        [Skip]
        public ScriptTable getScript(string scName)
        {
            // Looks up by this GameObject and the name given to addScript.
            return ScriptManager.GetInstance().GetComponent(this.gameObject, scName);
        }
        #endregion
    }
}
