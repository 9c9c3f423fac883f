/*
 * Defines a point of an ArrowDataLine, with its own JSON format, cloning and undo snapshot. Its
 * user ID is either set explicitly (AutoGenUid false, saved as "uid") or generated by the owning
 * line (AutoGenUid true, not saved). Each change of the ID through UserID or AutoUserID
 * re-registers the point with UserObjectManager. A point made by Clone keeps its position in
 * loadPos and applies it on its first Build.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    public class ArrowDataLinePoint : CurveLinePoint
    {
        private string autoUserID;
        /// <summary>
        /// Local position that a clone should take; Build copies it into initPos once.
        /// </summary>
        private Vector3 loadPos;
        /// <summary>
        /// True while the point's user ID is generated rather than set explicitly; SaveJson writes
        /// "uid" only when it is false.
        /// </summary>
        public bool AutoGenUid = true;
        /// <summary>
        /// False only for clones until their first Build, so freshly created or loaded points
        /// ignore loadPos.
        /// </summary>
        private bool isLoaded = true;

        public ArrowDataLinePoint()
        {
        }

        private static string DefaultBundleId = "B723E9E1B279467EBC9433D30D35F683";
        public override string Cls
        {
            get
            {
                return "ArrowDataLinePoint";
            }
        }

        public override int ClsID
        {
            get
            {
                return 33;
            }
        }
        public override string UserID
        {
            get { return userID; }
            set
            {
                // The point is removed from UserObjectManager under its old ID and added back only
                // for a non-empty new one. An empty value also marks the point as auto-named
                // again.
                UserObjectManager.Instance.RemoveObject(this);
                userID = value;
                if (!string.IsNullOrEmpty(userID))
                {
                    UserObjectManager.Instance.AddObject(this);
                }
                if (string.IsNullOrEmpty(userID))
                {
                    AutoGenUid = true;
                }
                else
                {
                    AutoGenUid = false;
                }
            }
        }
        public string AutoUserID
        {
            get { return userID; }
            // Changes the ID like UserID but leaves AutoGenUid alone; this is how the line renames
            // auto-named points without marking them as explicit.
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
        //锚点初始化
        private void Awake()
        {
            // Default bundle for the point, set when the component wakes.
            bundleId = DefaultBundleId;
        }
        public override BaseObject Clone(string cloneId)
        {
            return Clone(cloneId, parentObject);
        }
        /// <summary>
        /// 克隆锚点
        /// </summary>
        /// <param name="cloneId"></param>
        /// <param name="cloneParent"></param>
        /// <returns></returns>
        public override BaseObject Clone(string cloneId, BaseObject cloneParent)
        {
            // The copy takes the name, the local position (through loadPos) and a separate copy of
            // the property dictionary. The user ID and AutoGenUid are not copied.
            ArrowDataLinePoint newPoint = manager.CreateObject<ArrowDataLinePoint>(cloneId, cloneParent);
            newPoint.name = name;
            newPoint.loadPos = transform.localPosition;
            newPoint.propertyDict = new Dictionary<string, string>(this.propertyDict);
            newPoint.isLoaded = false;
            return newPoint;
        }
        /// <summary>
        /// 锚点构建
        /// </summary>
        public override void Build()
        {
            // Applies a clone's pending position exactly once, before the base build.
            if (!isLoaded)
            {
                initPos = loadPos;
                isLoaded = true;
            }
            base.Build();
        }
        /// <summary>
        /// 创建备忘录
        /// </summary>
        /// <returns></returns>
        public override IMemento CreateMemento()
        {
            ArrowDataLinePointMemento memendo = new ArrowDataLinePointMemento(this);
            return memendo;
        }
        public override void RestoreMemento(IMemento mem)
        {
            ArrowDataLinePointMemento memento = mem as ArrowDataLinePointMemento;
            memento.Restore(this);
        }
        protected override void NotifyParentChanged()
        {
            // The cast result is used unchecked, so the parent must be an ArrowDataLine; the point
            // is parented to the line's transform.
            ArrowDataLine parent = ParentObject as ArrowDataLine;
            transform.parent = parent.transform;
            parentLine = parent;
        }
        /// <summary>
        /// Show是否显示
        /// </summary>
        /// <param name="bShow"></param>
        public override void Show(bool bShow)
        {
            // Returns early when the state already matches. Otherwise renderers and picking are
            // switched together.
            if (bShow == isShown)
            {
                return;
            }
            if (cachedRenderers != null)
            {
                int count = cachedRenderers.Length;
                for (int i = 0; i < count; i++)
                {
                    MatChanger.SetEnable(cachedRenderers[i], bShow);
                }
            }
            SetPickEnabled(bShow);
            isShown = bShow;
        }
        /// <summary>
        /// 保存箭头锚点
        /// </summary>
        /// <param name="jsonWriter"></param>
        public override void SaveJson(LitJson.JsonWriter jsonWriter)
        {
            // Generated names are left out, since the line regenerates them on Build.
            if (!string.IsNullOrEmpty(UserID) && AutoGenUid == false)
            {
                jsonWriter.WritePropertyName("uid");
                jsonWriter.Write(UserID);
            }
            jsonWriter.WritePropertyName("id");
            jsonWriter.Write(ID);
            if (propertyDict.Count != 0)
            {
                jsonWriter.WritePropertyName("prop");
                jsonWriter.WriteObjectStart();
                foreach (KeyValuePair<string, string> item in propertyDict)
                {
                    jsonWriter.WritePropertyName(item.Key);
                    jsonWriter.Write(item.Value);
                }
                jsonWriter.WriteObjectEnd();
            }
            jsonWriter.WritePropertyName("pos");
            jsonWriter.Write(StringConverter.ToString(transform.localPosition));
        }
        /// <summary>
        /// 加载箭头锚点
        /// </summary>
        /// <param name="jsonData"></param>
        public override void LoadJson(LitJson.JsonData jsonData)
        {
            // "pos" is read without a key check, so it must be present; "name", "uid" and "prop"
            // are optional.
            if (jsonData.Inst_Object.ContainsKey("name"))
            {
                name = jsonData["name"].ToString();
            }
            if (jsonData.Inst_Object.ContainsKey("uid"))
            {
                UserID = jsonData["uid"].ToString();
                // Forced to false even for an empty "uid", where the setter would have set it to
                // true.
                AutoGenUid = false;
            }
            propertyDict.Clear();
            if (jsonData.Inst_Object.ContainsKey("prop"))
            {
                LitJson.JsonData prop = jsonData["prop"];
                foreach (KeyValuePair<string, LitJson.JsonData> item in prop.Inst_Object)
                {
                    propertyDict.Add(item.Key, item.Value.ToString());
                }
            }
            // The position is applied at once, as both initPos and localPosition.
            initPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
            transform.localPosition = initPos;
        }

        /// <summary>
        /// Point snapshot that adds AutoGenUid to the curve-point snapshot.
        /// </summary>
        public class ArrowDataLinePointMemento : CurveLinePointMemento
        {
            private bool autoGenUid;
            public ArrowDataLinePointMemento()
            {

            }
            public ArrowDataLinePointMemento(ArrowDataLinePoint point) : base(point)
            {
                autoGenUid = point.AutoGenUid;
            }
            public override string MementoType()
            {
                return "ArrowDataLinePoint";
            }
            public new void Restore(ArrowDataLinePoint point)
            {
                base.Restore(point);
                // Written after base.Restore, so the saved flag replaces any value that
                // base.Restore left.
                point.AutoGenUid = autoGenUid;
            }
        }
    }
}
