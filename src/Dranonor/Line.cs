/*
 * Keeps its own copy of the world points and a colour, and draws them through a Perfab_Line
 * component on the same game object. Path and SetColor only store values (SetColor also recolours
 * an existing body); Build pushes both into the body, caches its renderer and runs the build
 * callback. LineMemento copies points and colour for undo and JSON, writing them as "path" and
 * "col", and restoring redraws through Build.
 */
using System.Collections;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A plain line through world points: the connecting lines of edited curves and polygons, or a
    /// line of its own on a floor plan. Set Path and the colour, then Build.
    /// </summary>
    public class Line : FloorPlanMember
    {
        private Perfab_Line body;
        /// <summary>
        /// Never null: the setter turns null into an empty array and stores a copy, so later edits
        /// to the caller's array do not reach the line.
        /// </summary>
        private Vector3[] path = new Vector3[0];
        private Color color = Color.green;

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
        /// The plan's line list and line root are the ones used for this member type.
        /// </summary>
        protected override IList ListIn(FloorPlan fp)
        {
            return fp.lineList;
        }

        protected override Transform RootIn(FloorPlan fp)
        {
            return fp.lineRoot;
        }

        /// <summary>
        /// The points in world space. Takes effect on the next Build.
        /// </summary>
        public Vector3[] Path
        {
            get { return path; }
            set { path = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        /// <summary>
        /// Stored as well, so the next Build applies it even when no body exists yet.
        /// </summary>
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
            // The body is found or added only on the first Build; later Builds reuse the same
            // component.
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
                CacheRenderer(body.BodyRenderer);
            }
            BuildAfterCallback();
        }

        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            Line clone = ObjectManager.Instance.CreateObject<Line>(cloneId, parentObj);
            clone.name = name;
            clone.transform.position = transform.position;
            // The setter copies the points, so the clone and this line never share one array.
            clone.Path = path;
            clone.SetColor(color);
            clone.Build();
            return clone;
        }

        public override IMemento CreateMemento()
        {
            return new LineMemento(this);
        }

        public override void RestoreMemento(IMemento mem)
        {
            // SetFields writes path and color straight into the fields, bypassing SetColor, so the
            // body only shows the restored state after this Build.
            base.RestoreMemento(mem);
            Build();
        }

        /// <summary>
        /// Points ("path", world space) and colour ("col").
        /// </summary>
        public class LineMemento : MemberMemento
        {
            private Vector3[] mPath;
            private Color mColor;

            public LineMemento(Line l) : base(l)
            {
                // Copied so later edits to the line do not change the snapshot.
                mPath = (Vector3[])l.path.Clone();
                mColor = l.color;
            }

            public override void WriteFields(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("path");
                StringConverter.ToJsonArray(jsonWriter, mPath);
                jsonWriter.WritePropertyName("col");
                jsonWriter.Write(StringConverter.ToString(mColor));
            }

            public override void ReadFields(JsonData jsonData)
            {
                if (jsonData.ContainsKey("path") && jsonData["path"].IsArray)
                {
                    // A missing or non-array "path", or a missing "col", keeps the value taken
                    // from the line.
                    mPath = StringConverter.ParseVector3List(jsonData["path"]).ToArray();
                }
                if (jsonData.ContainsKey("col"))
                {
                    mColor = StringConverter.ParseColor(jsonData["col"].ToString());
                }
            }

            public override void SetFields(FloorPlanMember o)
            {
                Line l = (Line)o;
                // Copied again so restoring one memento twice gives lines with separate arrays.
                l.path = (Vector3[])mPath.Clone();
                l.color = mColor;
            }
        }
    }
}
