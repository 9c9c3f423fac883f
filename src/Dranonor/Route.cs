/*
 * A route is a Loft drawn as a flat plate section swept along its points. Create and Clone build
 * it through ObjectManager. Build always puts the default route texture on before the base build,
 * and Update can scroll that texture while animation is on. Saving adds the colour to the base
 * record, and RouteMemento wraps a LoftMemento under the type name Route.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    public class Route : Loft
    {

        public static Route Create(string id,BaseObject parent)
        {
            Route obj = ObjectManager.Instance.CreateObject<Route>(id, parent);
            obj.tag = "Loft";
            obj.name = "Route";
            return obj;
        }

        /// <summary>
        /// Fills a new route with its points, a PlatPlane section, colour and texture, a 0.5 by 0.5
        /// material scale and radius 0.5, which becomes the plate's half-width.
        /// </summary>
        public static Route Create(string id, List<Vector3> path, Texture2D mat, Color color, BaseObject parent)
        {
            Route obj = Create(id, parent);
            obj.SetPipePoints(path);
            obj.SectionType = LoftSection.SectionType.PlatPlane;
            obj.SetColor(color);
            obj.SetTexture(mat);
            obj.SetBodyMatScale(new Vector2(0.5f, 0.5f));
            obj.SectionRadius = 0.5f;
            return obj;
        }

        /// <summary>
        /// JIT接口
        /// 路线类型
        /// </summary>
        public override string Cls
        {
            get { return "Route"; }
        }

        /// <summary>
        ///  JIT接口
        ///  路线类型
        /// </summary>
        public override int ClsID
        {
            get { return ObjectFactory.CLSID_ROUTE; }
        }

        public override string TagString
        {
            get { return "Loft"; }
        }  


        /// <summary>
        /// The same section, radius and scale defaults that Create applies, plus the default route
        /// material.
        /// </summary>
        private void Awake()
        {
            mBodyMatScale = new Vector2(0.5f, 0.5f);

            mSectionType = LoftSection.SectionType.PlatPlane;
            mSectionRadius = 0.5f;
            bodyMat = DefaultResources.RouteDefaultMat;
        }
        /// <summary>
        /// JIT接口
        /// 路线clone接口
        /// </summary>
        /// <param name="cloneId"></param>
        /// <param name="parentObj"></param>
        /// <returns></returns>
        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            Route cloneObj = ObjectManager.Instance.CreateObject<Route>(cloneId, parentObj);
            cloneObj.name = "(clone)" + this.TagString;
            cloneObj.transform.localPosition = this.transform.localPosition;
            cloneObj.mColor = this.mColor;
            // Points are re-added as each PathPoints entry plus the clone's world position. For
            // example, an entry of (1, 0, 0) with the clone at (5, 0, 0) gives (6, 0, 0).
            for (int i = 0; i < PathPoints.Count; i++)
            {
                cloneObj.AddPoint(PathPoints[i] + cloneObj.transform.position);
            }
            cloneObj.SectionType = this.SectionType;
            cloneObj.mBodyMatScale = this.mBodyMatScale;
            cloneObj.SectionRadius = this.SectionRadius;

            return cloneObj;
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

        public override void Build()
        {
            // Sets the default route texture first, so any texture given through Create or
            // SetTexture is replaced on every build.
            SetTexture(DefaultResources.RouteDefaultTex);
            base.Build();
        }

        protected override void NotifyParentChanged()
        {
            // Assumes a FloorPlan parent: the route joins its routeList and moves under routeRoot.
            FloorPlan floorplan = (ParentObject as FloorPlan);

            floorplan.routeList.Add(this);

            transform.parent = floorplan.routeRoot;
        }

        public override void SaveJson(JsonWriter jsonWriter)
        {
            // Writes the base fields through the two-argument overload, then adds "col" as r, g, b
            // and a joined by spaces, e.g. "1 0.5 0 1".
            this.SaveJson(jsonWriter, false);

            jsonWriter.WritePropertyName("col");
            Color col = this.GetColor();
            jsonWriter.Write(col.r.ToString() + " " + col.g + " " + col.b + " " + col.a);
        }

        public override void Clear()
        {
            base.Clear();

            // Undoes the routeList registration made in NotifyParentChanged.
            FloorPlan floorPlan = (ParentObject as FloorPlan);
            floorPlan.routeList.Remove(this);
        }

        public class RouteMemento : IMemento
        {
            /// <summary>
            /// All state lives in this LoftMemento. The members forward to it, and MementoType tags
            /// the record "Route".
            /// </summary>
            private Loft.LoftMemento loftMem;
            public RouteMemento()
            {
                loftMem = new Loft.LoftMemento();
            }
            public RouteMemento(Route m)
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
                return "Route";
            }
            public void SerializeToJson(JsonWriter jsonWriter) {
                loftMem.SerializeToJson(jsonWriter);
            }
            public void DeseriallizeFromJson(JsonData jsonData) {
                loftMem.DeseriallizeFromJson(jsonData);
            }
            public void Restore(Route m) {
                loftMem.Restore(m);
            }
        }

    }

}
