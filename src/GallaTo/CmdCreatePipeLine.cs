/*
 * Command that creates a PipeLine of a given section type under a parent, builds it, and keeps it
 * for GetResult; undo destroys it by its ID. The ID is generated once at construction, so each
 * redo recreates the pipe under the same ID. ToJson writes the ID, parent ID, section type name,
 * path points and color. FromJson reads them back into an instance made by the parameterless
 * constructor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    class CmdCreatePipeLine : BaseCommand
    {
        public static string CmdName = "CreatePipeLine";
        private LoftSection.SectionType mSectionType;
        private List<Vector3> plPath;
        Color plColor;
        private string mID;
        private string mParentID;
        private PipeLine mCreatedPipeLine;

        /// <summary>
        /// Only this constructor creates the path list that FromJson clears and fills.
        /// </summary>
        public CmdCreatePipeLine()
        {
            plPath = new List<Vector3>();
        }
        public CmdCreatePipeLine(LoftSection.SectionType sectionType, List<Vector3> path, Color color, BaseObject parent)
        {
            mID = ObjectManager.Instance.GenObjectID();
            mSectionType = sectionType;
            this.plPath = path;
            this.plColor = color;
            // The parent must not be null here, since its ID is read at once.
            mParentID = parent.ID;
        }

        public PipeLine GetResult()
        {
            return mCreatedPipeLine;
        }

        public override void Execute()
        {
            // Both ways of filling the command set a parent ID, so it is looked up without a null
            // check.
            BaseObject parent = ObjectManager.Instance.FindObject(mParentID);
            PipeLine pl = PipeLine.Create(mID, plPath, plColor, mSectionType,parent);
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

            writer.WritePropertyName("secTp");
            writer.Write(mSectionType.ToString());

            writer.WritePropertyName("path");
            writer.WriteArrayStart();
            // Each point is stored as one string in the path array, in path order.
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
            plPath.Clear();
            base.FromJson(jsonData);
            mID = jsonData["id"].ToString();
            mParentID = jsonData["pID"].ToString();

            // The section type comes back from its enum name; an unknown name makes Enum.Parse
            // throw.
            mSectionType = (LoftSection.SectionType)Enum.Parse(typeof(LoftSection.SectionType), jsonData["secTp"].ToString());

            JsonData pa = jsonData["path"];
            for(int i = 0; i < pa.Count; ++ i)
            {
                plPath.Add(StringConverter.ParseVector3(pa[i].ToString()));
            }

            plColor = StringConverter.ParseColor(jsonData["color"].ToString());
        }
    }

}
