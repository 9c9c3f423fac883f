using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A plain line through world points: the connecting lines of edited curves and polygons, or a
    /// line of its own on a floor plan. Set Path and the colour, then Build.
    /// </summary>
    public class Line : BaseObject
    {
        public static Color DefaultColor = Color.green;

        private Perfab_Line body;
        private Vector3[] path = new Vector3[0];
        private Color color = DefaultColor;

        public Line() : base()
        {
        }

        public override string Cls
        {
            get { return "Line"; }
        }

        public override int ClsID
        {
            get { return (int)BaseTypeID.CLASS_LINE; }
        }

        public override string TagString
        {
            get { return "Line"; }
        }

        /// <summary>
        /// The points in world space. Takes effect on the next Build.
        /// </summary>
        public Vector3[] Path
        {
            get { return path; }
            set { path = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Color GetColor()
        {
            return color;
        }

        public void SetColor(Color c)
        {
            color = c;
            if (body != null)
            {
                body.SetColor(c);
            }
        }

        public override void Build()
        {
            if (body == null)
            {
                body = gameObject.GetComponent<Perfab_Line>();
                if (body == null)
                {
                    body = gameObject.AddComponent<Perfab_Line>();
                }
            }
            body.Path = path;
            body.SetColor(color);
            body.Build();
            if (body.BodyRenderer != null)
            {
                cachedRenderers = new RendererWrapper[1];
                cachedRenderers[0] = new RendererWrapper();
                cachedRenderers[0].Init(body.BodyRenderer);
                body.BodyRenderer.enabled = isShown;
            }
            BuildAfterCallback();
        }

        protected override void BeforeParentChanged()
        {
            FloorPlan fp = parentObject as FloorPlan;
            if (fp != null)
            {
                fp.lineList.Remove(this);
            }
        }

        protected override void NotifyParentChanged()
        {
            FloorPlan fp = parentObject as FloorPlan;
            if (fp != null)
            {
                fp.lineList.Add(this);
                transform.parent = fp.lineRoot;
            }
            else if (parentObject != null)
            {
                transform.parent = parentObject.transform;
            }
        }

        public override void Clear()
        {
            base.Clear();
            BeforeParentChanged();
            transform.parent = null;
        }

        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            Line clone = ObjectManager.Instance.CreateObject<Line>(cloneId, parentObj);
            clone.name = name;
            clone.transform.position = transform.position;
            clone.Path = path;
            clone.SetColor(color);
            clone.Build();
            return clone;
        }

        /// <summary>
        /// "path" holds the points in world space, "col" the colour.
        /// </summary>
        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("path");
            jsonWriter.WriteArrayStart();
            for (int i = 0; i < path.Length; i++)
            {
                jsonWriter.Write(StringConverter.ToString(path[i]));
            }
            jsonWriter.WriteArrayEnd();
            jsonWriter.WritePropertyName("col");
            jsonWriter.Write(StringConverter.ToString(color));
        }

        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            if (jsonData.ContainsKey("path") && jsonData["path"].IsArray)
            {
                JsonData p = jsonData["path"];
                Vector3[] pts = new Vector3[p.Count];
                for (int i = 0; i < pts.Length; i++)
                {
                    pts[i] = StringConverter.ParseVector3(p[i].ToString());
                }
                path = pts;
            }
            if (jsonData.ContainsKey("col"))
            {
                color = StringConverter.ParseColor(jsonData["col"].ToString());
            }
        }

        public override IMemento CreateMemento()
        {
            return new LineMemento(this);
        }

        public override void RestoreMemento(IMemento mem)
        {
            LineMemento m = mem as LineMemento;
            if (m != null)
            {
                m.Restore(this);
            }
        }

        /// <summary>
        /// Undo record of a line: ids, name, points and colour.
        /// </summary>
        public class LineMemento : IMemento
        {
            private string mID;
            private string mParentID;
            private string mName;
            private Vector3[] mPath = new Vector3[0];
            private Color mColor = DefaultColor;

            public LineMemento()
            {
            }

            public LineMemento(Line l)
            {
                mID = l.ID;
                mParentID = l.ParentObject != null ? l.ParentObject.ID : string.Empty;
                mName = l.name;
                mPath = (Vector3[])l.path.Clone();
                mColor = l.color;
            }

            public string GetID()
            {
                return mID;
            }

            public string GetParentID()
            {
                return mParentID;
            }

            public string MementoType()
            {
                return "Line";
            }

            public void SerializeToJson(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("type");
                jsonWriter.Write((int)BaseTypeID.CLASS_LINE);
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(mID);
                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(mParentID);
                jsonWriter.WritePropertyName("name");
                jsonWriter.Write(mName ?? string.Empty);
                jsonWriter.WritePropertyName("path");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < mPath.Length; i++)
                {
                    jsonWriter.Write(StringConverter.ToString(mPath[i]));
                }
                jsonWriter.WriteArrayEnd();
                jsonWriter.WritePropertyName("col");
                jsonWriter.Write(StringConverter.ToString(mColor));
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
                mID = jsonData["id"].ToString();
                mParentID = jsonData.ContainsKey("pID") ? jsonData["pID"].ToString() : string.Empty;
                mName = jsonData.ContainsKey("name") ? jsonData["name"].ToString() : null;
                List<Vector3> pts = new List<Vector3>();
                if (jsonData.ContainsKey("path"))
                {
                    JsonData p = jsonData["path"];
                    for (int i = 0; i < p.Count; i++)
                    {
                        pts.Add(StringConverter.ParseVector3(p[i].ToString()));
                    }
                }
                mPath = pts.ToArray();
                if (jsonData.ContainsKey("col"))
                {
                    mColor = StringConverter.ParseColor(jsonData["col"].ToString());
                }
            }

            public void Restore(Line l)
            {
                if (l.ParentObject == null && !string.IsNullOrEmpty(mParentID))
                {
                    l.ParentObject = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
                }
                if (!string.IsNullOrEmpty(mName))
                {
                    l.name = mName;
                }
                l.path = (Vector3[])mPath.Clone();
                l.color = mColor;
                l.Build();
            }
        }
    }
}
