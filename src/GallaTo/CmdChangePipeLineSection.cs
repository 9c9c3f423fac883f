/*
 * Command that switches a PipeLine's section type and keeps the type the pipe had at construction
 * for undo. Both Execute and UnExecute set a type and then rebuild the pipe, and the pipe is found
 * again by ID each time. In JSON both types travel as enum names.
 */
using System;
using Dranonor;
using UnityEngine;
using Vectrosity;
using LitJson;

namespace GallaTo
{
  class  CmdChangePipeLineSection : BaseCommand
    {
        string id;
        LoftSection.SectionType oldSection;
        LoftSection.SectionType newSection;
        public CmdChangePipeLineSection(PipeLine pl, LoftSection.SectionType type)
        {
            id = pl.ID;
            // The old type is read now, so the command must be built before the pipe's section
            // changes.
            oldSection = pl.SectionType;
            newSection = type;
        }
        
        public static string CmdName = "ChangePipeLineSection";

        public override void Execute()
        {
            PipeLine pl = ObjectManager.Instance.FindObject<PipeLine>(id);
            pl.SectionType = newSection;
            pl.Build();
        }

        public override void UnExecute()
        {
            PipeLine pl = ObjectManager.Instance.FindObject<PipeLine>(id);
            pl.SectionType = oldSection;
            pl.Build();
        }


        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id");
            writer.Write(id);

            writer.WritePropertyName("oldSec");
            // Enum names are written as strings so that FromJson can turn them back with
            // Enum.Parse.
            writer.Write(oldSection.ToString());
            writer.WritePropertyName("newSec");
            writer.Write(newSection.ToString());
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            id = jsonData["id"].ToString();
            // Enum.Parse throws if the stored name is not a member of SectionType.
            oldSection = (LoftSection.SectionType)Enum.Parse(typeof(LoftSection.SectionType), jsonData["oldSec"].ToString());
            newSection = (LoftSection.SectionType)Enum.Parse(typeof(LoftSection.SectionType), jsonData["newSec"].ToString());
        }
    }
}
