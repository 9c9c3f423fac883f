/*
 * Command that creates a Route from a path and color, optionally under a parent, builds it, and
 * keeps it for GetResult; undo destroys it by ID. The ID is made once at construction, so a redo
 * reuses it. The texture always comes from DefaultResources.RouteDefaultTex. ToJson writes the ID,
 * parent ID, path and color, which FromJson reads back into a command made by the parameterless
 * constructor.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    class CmdCreateRoute : BaseCommand
    {
        public static string CmdName = "CreateRoute";
        private LoftSection.SectionType mSectionType;
        private List<Vector3> plPath;
        Color plColor;
        private string mID;
        private string mParentID;
        private Route mCreatedRoute;

        public CmdCreateRoute()
        {
            plPath = new List<Vector3>();
        }
        /// <summary>
        /// This constructor sets no parent, so the route is created with a null parent; the section
        /// type it stores is not passed to Route.Create.
        /// </summary>
        public CmdCreateRoute(LoftSection.SectionType sectionType, List<Vector3> path, Color color)
        {
            mID = ObjectManager.Instance.GenObjectID();
            mSectionType = sectionType;
            this.plPath = path;
            this.plColor = color;
        }

        public CmdCreateRoute(List<Vector3> path, Color color, BaseObject parent)
        {
            mID = ObjectManager.Instance.GenObjectID();
            this.plPath = path;
            this.plColor = color;
            // The parent must be non-null, because its ID is read here.
            mParentID = parent.ID;
        }

        public Route GetResult()
        {
            return mCreatedRoute;
        }

        public override void Execute()
        {
            // A null parent ID, from the first constructor or from a null pID, gives a null parent
            // instead of a lookup.
            BaseObject parent = mParentID == null ? null : ObjectManager.Instance.FindObject(mParentID);
            Route pl = Route.Create(mID, plPath, DefaultResources.RouteDefaultTex, plColor,parent);
            pl.Build();
            mCreatedRoute = pl;
        }

        public override void UnExecute()
        {
            ObjectManager.Instance.DestroyObject(mID);
            mCreatedRoute = null;
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id");
            writer.Write(mID);

            writer.WritePropertyName("pID");
            writer.Write(mParentID);

            writer.WritePropertyName("path");
            writer.WriteArrayStart();
            for(int i = 0; i < plPath.Count; ++ i)
            {
                writer.Write(StringConverter.ToString(plPath[i]));
            }
            writer.WriteArrayEnd();
            writer.WritePropertyName("color");
            writer.Write(StringConverter.ToString(plColor));
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            // Clearing first keeps repeated reads from adding to the same path.
            plPath.Clear();
            base.FromJson(jsonData);
            mID = jsonData["id"].ToString();
            JsonData pID = jsonData["pID"];
            // A null pID in the JSON keeps the parent ID null.
            mParentID = pID == null ? null : pID.ToString();
            JsonData pa = jsonData["path"];
            for(int i = 0; i < pa.Count; ++ i)
            {
                plPath.Add(StringConverter.ParseVector3(pa[i].ToString()));
            }

            plColor = StringConverter.ParseColor(jsonData["color"].ToString());
        }
    }
}
