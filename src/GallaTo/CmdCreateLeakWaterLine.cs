/*
 * Command that creates a LeakWaterLine under a given ID from a path, a color and an optional
 * texture and parent, builds it, and keeps it for GetResult; undo destroys it by that ID. The ID
 * is generated at construction, so a redo makes an object with the same ID. ToJson writes the ID,
 * parent ID, path points and color. The texture is not written, so a command read back with
 * FromJson passes a null texture to LeakWaterLine.Create.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    class CmdCreateLeakWaterLine : BaseCommand
    {
        public static string CmdName = "CreateLeakWaterLine";
        private LoftSection.SectionType mSectionType;
        private List<Vector3> plPath;
        Color plColor;
        private Texture2D tex;
        private string mID;
        private string mParentID;
        private LeakWaterLine mCreatedPipeLine;

        /// <summary>
        /// Creates the path list that FromJson fills; the other constructors take the caller's list
        /// instead.
        /// </summary>
        public CmdCreateLeakWaterLine()
        {
            plPath = new List<Vector3>();
        }
        public CmdCreateLeakWaterLine(LoftSection.SectionType sectionType, List<Vector3> path, Color color)
        {
            // This constructor leaves the parent ID null, so Execute passes no parent.
            mID = ObjectManager.Instance.GenObjectID();
            mSectionType = sectionType;
            this.plPath = path;
            this.plColor = color;
        }
        public CmdCreateLeakWaterLine(List<Vector3> path, Color color, Texture2D texture2D, BaseObject parent)
        {
            mID = ObjectManager.Instance.GenObjectID();
            this.plPath = path;
            this.plColor = color;
            mParentID = parent.ID;
            tex = texture2D;
        }
        /// <summary>
        /// Returns null until Execute runs, and null again after UnExecute.
        /// </summary>
        public LeakWaterLine GetResult()
        {
            return mCreatedPipeLine;
        }

        public override void Execute()
        {
            BaseObject parent = mParentID != null ? ObjectManager.Instance.FindObject(mParentID) : null;
            LeakWaterLine pl = LeakWaterLine.Create(mID, plPath, plColor, tex, parent);
            pl.Build();
            mCreatedPipeLine = pl;
        }

        public override void UnExecute()
        {
            ObjectManager.Instance.DestroyObject(mID);
            mCreatedPipeLine = null;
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
            for (int i = 0; i < plPath.Count; ++i)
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
            // Clearing first keeps points from an earlier read from piling up.
            plPath.Clear();
            base.FromJson(jsonData);
            mID = jsonData["id"].ToString();
            // A null pID becomes a null parent ID, which Execute turns into a null parent.
            mParentID = jsonData["pID"] != null ? jsonData["pID"].ToString() : null;
            JsonData pa = jsonData["path"];
            for (int i = 0; i < pa.Count; ++i)
            {
                plPath.Add(StringConverter.ParseVector3(pa[i].ToString()));
            }

            plColor = StringConverter.ParseColor(jsonData["color"].ToString());
        }
    }
}
