/*
 * A pipe line is a Loft swept along a chain of PipeLinePoint handles, with a section shape, a
 * radius, a colour and an optional texture. Create and Clone set it up through ObjectManager,
 * AddPoint inserts handles, and Build rebuilds it and, while editing is allowed and the line is
 * selected, shows the handles. Colour and texture reach the first cached renderer once built and
 * are otherwise only stored. Section type and radius are added to the base JSON record. Under a
 * floor plan the line registers in its pipeLineList.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using LitJson;
using Jurassic.Library;

namespace Dranonor
{
    public class PipeLine : Loft
    {
        /// <summary>
        /// Global switch shared by every pipe line. When it is false, selecting a line shows no
        /// point handles, and Show hides them.
        /// </summary>
        public static bool ShouldEdit = true;

        public static PipeLine Create(string id, BaseObject parent)
        {
            PipeLine obj = ObjectManager.Instance.CreateObject<PipeLine>(id, parent);
            obj.tag = "Loft";
            obj.name = "PipeLine";
            return obj;
        }

        /// <summary>
        /// Fills a new line with its points, section and colour, passes a null texture, and fixes
        /// the body material scale at 0.5 by 0.5 and the radius at 0.2.
        /// </summary>
        public static PipeLine Create(string id, List<Vector3> path, Color color, LoftSection.SectionType secType, BaseObject parent)
        {
            PipeLine obj = Create(id, parent);
            obj.SetPipePoints(path);
            obj.SectionType = secType;
            obj.SetColor(color);
            obj.SetTexture((Texture2D)null);
            obj.SetBodyMatScale(new Vector2(0.5f, 0.5f));
            obj.SectionRadius = 0.2f;
            return obj;
        }

        /// <summary>
        /// JIT接口
        /// 常量，管线类型，实体类型id
        /// </summary>
        public override string Cls
        {
            get { return "PipeLine"; }
        }

        /// <summary>
        ///  JIT接口
        /// 常量，管线类型
        /// 管线id
        /// </summary>
        public override int ClsID
        {
            get { return ObjectFactory.CLSID_PIPELINE; }
        }

        /// <summary>
        /// JIT接口
        /// 常量，路线类型
        /// 管线名称
        /// </summary>
        public override string TagString
        {
            get { return "Loft"; }
        }


        /// <summary>
        /// JIT接口
        /// JIT.Clone接口
        /// </summary>
        /// <param name="cloneId"></param>
        /// <param name="parentObj"></param>
        /// <returns></returns>
        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            PipeLine cloneObj = ObjectManager.Instance.CreateObject<PipeLine>(cloneId, parentObj);
            cloneObj.name = "(clone)" + this.TagString;
            cloneObj.transform.localPosition = this.transform.localPosition;
            cloneObj.mColor = this.mColor;
            // Each source point is added as PathPoints[i] plus the clone's world position. With an
            // entry of (1, 0, 0) and the clone at (5, 0, 0), the clone gets a point at (6, 0, 0).
            for (int i = 0; i < PathPoints.Count; i++)
            {
                cloneObj.AddPoint(PathPoints[i] + cloneObj.transform.position);
            }
            cloneObj.SectionType = this.SectionType;
            cloneObj.mBodyMatScale = this.mBodyMatScale;
            cloneObj.SectionRadius = this.SectionRadius;
            // The clone takes a material config filled from this line's cached renderers and is
            // flagged as not yet having loaded it.
            cloneObj.mIsLoadedMatConfigByClone = false;
            cloneObj.matCfgInfo = MatManager.FillMaterialConfig(cachedRenderers);
            return cloneObj;
        }



        private Jurassic.Library.ArrayInstance pointArrayJurIns;

        /// <summary>
        /// Defaults applied when the component wakes: circle section, radius 20, a 0.5 by 0.5
        /// material scale and the default pipe line material. The full Create replaces the radius
        /// with 0.2.
        /// </summary>
        private void Awake()
        {
            mBodyMatScale = new Vector2(0.5f, 0.5f);

            mSectionType = LoftSection.SectionType.Circle;
            mSectionRadius = 20;
            bodyMat = DefaultResources.PipeLineDefaultMat;
        }

        public override void OnSelect()
        {
            base.OnSelect();

            if (!ShouldEdit)
                return;

            // Handles are shown only while ShouldEdit is true; OnDeselect hides them whatever the
            // switch is.
            for (int i = 0; i < PipePoints.Count; i++)
                PipePoints[i].Show(true);
        }

        public override void OnDeselect()
        {
            base.OnDeselect();

            for (int i = 0; i < PipePoints.Count; i++)
                PipePoints[i].Show(false);
        }

        public override void Build()
        {
            base.Build();
            // A build of a selected line runs OnSelect again so the selection state and handles
            // are applied after the build. BuildAfterCallback always runs last.
            if (ShouldEdit && IsSelected)
            {
                this.OnSelect();
                for (int i = 0; i < PipePoints.Count; i++)
                    PipePoints[i].Show(true);
            }
            this.BuildAfterCallback();
        }

        public override void SetTexture(Texture2D image)
        {
            // Before the first build only mTex is set. Once built, the texture is registered with
            // MatManager under TextureBundleID and put on the first cached renderer.
            if (mBuildedFlag)
            {
                TextureWrapper wrapper = MatManager.Instance.AddTexture(image, TextureBundleID);
                MatChanger.SetMainTexture(cachedRenderers[0], wrapper);
            }
            mTex = image;
        }

        public override void SetColor(Color color)
        {
            // Same pattern as SetTexture: the colour goes to the first cached renderer only after
            // a build, and mColor is kept either way.
            if (mBuildedFlag)
            {
                MatChanger.SetColor(cachedRenderers[0], color);
            }
            mColor = color;
        }

        /// <summary>
        /// JIT接口
        /// 管线的显示性
        /// </summary>
        /// <param name="flag"></param>
        public override void Show(bool bShow)
        {
            // This runs before the unchanged-value early return, so handles are hidden on every
            // call while editing is off.
            if (!ShouldEdit)
            {
                for (int i = 0; i < PipePoints.Count; i++)
                    PipePoints[i].Show(false);
            }

            // Renderers are touched only when the visibility actually changes; isShown holds the
            // last value applied.
            if (bShow == isShown)
                return;

            if (cachedRenderers != null)
            {
                int len = cachedRenderers.Length;
                for (int i = 0; i < len; ++i)
                {
                    MatChanger.SetEnable(cachedRenderers[i], bShow);
                }
            }
            isShown = bShow;
        }

        /// <summary>
        /// JIT接口
        /// 添加管线接口
        /// </summary>
        /// <param name="point"></param>
        /// <param name="index"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public override LoftPoint AddPoint(Vector3 point, int index, string id)
        {
            // Makes a PipeLinePoint child and inserts it at index, so it can go anywhere in the
            // chain, then builds and places it. UpdatePointDir runs only after the point is in
            // mPipePoints and positioned, and the new handle starts hidden.
            LoftPoint pt = ObjectManager.Instance.CreateObject<PipeLinePoint>(id, this);
            pt.AnchorPrefab = mAnchorPrefab;
            mPipePoints.Insert(index, pt);
            pt.Build();
            pt.SetPosition(point);

            UpdatePointDir();
            pt.Show(false);
            return pt;
        }

        private void Update()
        {
            // While built and animated, the main texture offset is set to -Time.time on U each
            // frame, so the texture keeps scrolling.
            if (mBuildedFlag && mEnableAnim)
            {
                Material[] materials = mMeshRender.materials;
                mMeshRender.materials[0].SetTextureOffset("_MainTex", new Vector2(-Time.time, 0));
            }
        }

        protected override void NotifyParentChanged()
        {
            // Assumes the parent is a FloorPlan: the line joins its pipeLineList and is reparented
            // under pipeLineRoot.
            FloorPlan floorplan = (ParentObject as FloorPlan);

            floorplan.pipeLineList.Add(this);
            transform.parent = floorplan.pipeLineRoot;
        }

        public override void Clear()
        {
            base.Clear();
            // Undoes the floor plan registration made in NotifyParentChanged.
            FloorPlan floorplan = (ParentObject as FloorPlan);
            floorplan.pipeLineList.Remove(this);
        }

        /// <summary>
        /// 序列化的管线属性部分
        /// </summary>
        /// <param name="jsonWriter"></param>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);

            // The section is written by its enum name and the radius as invariant-culture text, so
            // LoadJson reads the same characters back. For example, 0.2 is always written as "0.2"
            // with a dot.
            jsonWriter.WritePropertyName("secTp");
            jsonWriter.Write(mSectionType.ToString());

            jsonWriter.WritePropertyName("rds");
            jsonWriter.Write(mSectionRadius.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// 反序列化的管线属性部分
        /// </summary>
        /// <param name="jsonData"></param>
        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            // Both keys are optional, and a missing one leaves the current value. Enum.Parse
            // throws for a name that isn't a SectionType member, and float.Parse throws for text
            // that isn't a number.
            if (jsonData.ContainsKey("secTp"))
            {
                mSectionType = (LoftSection.SectionType)Enum.Parse(typeof(LoftSection.SectionType),jsonData["secTp"].ToString());
            }

            if (jsonData.ContainsKey("rds"))
            {
                mSectionRadius = float.Parse(jsonData["rds"].ToString(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// JIT接口
        /// 获取管线的点列
        /// </summary>
        public ArrayInstance linePoints
        {
            get 
            { 
                // A new array is built only when the point count differs. With an equal count the
                // cached array is reused and its entries are refilled.
                if (pointArrayJurIns == null || pointArrayJurIns.Length != PipePoints.Count)
                    pointArrayJurIns = JSManager.Instance.engine.Array.Construct();
                
                for (uint i = 0; i < PipePoints.Count; i++)
                {
                    pointArrayJurIns.SetPropertyValue(i, new ClrInstanceWrapper(JSManager.Instance.engine, PipePoints[(int)i]), false);
                }
                return pointArrayJurIns;
            }
        }

        public void build()
        {
            Build();
        }


        public float sectionRadius
        {
            set { SectionRadius = value; }
            get { return SectionRadius; }
        }

        public LoftSection.SectionType sectionType
        {
            set { SectionType = value; }
            get { return SectionType; }
        }

        public bool enableAnim
        {
            set { EnableAnim = value; }
            get { return EnableAnim; }
        }

        public string textureBundleID
        {
            set { TextureBundleID = value; }
            get { return TextureBundleID; }
        }

        public List<Vector3> pathVertices
        {
            get
            {
                // Each read builds a new list of the handle positions in chain order, so changing
                // that list does not move the handles.
                List<Vector3> pathPos = new List<Vector3>();
                for (int i = 0; i < mPipePoints.Count; i++)
                {
                    pathPos.Add(mPipePoints[i].GetPosition());
                }
                return pathPos;
            }
        }

        public Color getColor()
        {
            return GetColor();
        }

        public void setColor(Color col)
        {
            SetColor(col);
        }


        public void addPoint(Vector3 pos)
        {
            AddPoint(pos);
        }

        public void removePoint(int idx)
        {
            delPoint(idx);
        }

        public void removeLastPoint()
        {
            // Keeps at least two points. With three points, index 2 is removed and two remain;
            // with two or fewer, nothing happens.
            if (mPipePoints.Count <= 2)
                return;
            int index = mPipePoints.Count - 1;
            removePoint(index);
        }

        public void movePoint(int idx, Vector3 pos)
        {
            MovePoint(idx, pos);
        }

        public void moveLastPointPos(Vector3 pos)
        {
            MoveLastPointPos(pos);
        }

        public void setPickEnabled(bool enable)
        {
            SetPickEnabled(enable);
        }

        public void destroy()
        {
            // Removes the line through ObjectManager, then drops it from ScriptManager's list of
            // script-created objects.
            ObjectManager.Instance.DestroyObject(this);
            ScriptManager.GetInstance().RemoveObjectBornInScript(this);

        }

        /// <summary>
        /// 管线的序列化部分
        /// </summary>
        public class PipeLineMemento : IMemento
        {
            /// <summary>
            /// Holds all the state. Every member below forwards to this LoftMemento, and
            /// MementoType names the record "PipeLine".
            /// </summary>
            private Loft.LoftMemento loftMem;
            public PipeLineMemento()
            {
                loftMem = new Loft.LoftMemento();
            }

            public PipeLineMemento(PipeLine m)
            {
                loftMem = new Loft.LoftMemento(m);
            }

            public string GetID()
            {
                return loftMem.GetID();
            }

            public string GetParentID()
            {
                return loftMem.GetParentID();
            }
            public string MementoType()
            {
                return "PipeLine";
            }
            public void SerializeToJson(JsonWriter jsonWriter)
            {
                loftMem.SerializeToJson(jsonWriter);

            }
            public void DeseriallizeFromJson(JsonData jsonData)
            {
                loftMem.DeseriallizeFromJson(jsonData);
            }

            public void Restore(PipeLine m)
            {
                loftMem.Restore(m);
            }
        }
    }
}
