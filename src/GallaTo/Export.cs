/*
 * Four parameterless commands, each of which hands its work to Export.ExportToDCV. Two of them
 * write the export to a local file. The other two keep the exported string in a private field,
 * which GetResult returns, so the string is only available after Execute has run. Because none of
 * them carries state, each ToJson records only the command name.
 */
using LitJson;
using Dranonor;
using UnityEngine;

namespace GallaTo
{
    public class CmdExportToDCVToLocalFile : ObjectCommand
    {
        public CmdExportToDCVToLocalFile()
        {
        }

        public static string CmdName = "ExportToDCVToLocalFile";

        public override void Execute()
        {
            // The whole export is done inside ExportToDCV, and this command keeps nothing
            // afterwards.
            Export.ExportToDCV.ExportToFile();
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd"); writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }
    }

    public class CmdExportToDCV : ObjectCommand
    {
        public CmdExportToDCV()
        {
        }

        public static string CmdName = "ExportToDCV";

        public override void Execute()
        {
            // The string is stored before logging, so GetResult returns it after Execute; before
            // Execute it returns null.
            result = Export.ExportToDCV.ExportToString();
            // The delimiter lines set the exported text apart in the Unity console.
            Debug.Log("---- Export to DCV -------------------------");
            Debug.Log(result);
            Debug.Log("--------------------------------------------");
        }

        public string GetResult()
        {
            return result;
        }

        public override string ToJson()
        {
            // The JSON is {"cmd":"ExportToDCV"}, so replaying the command simply runs the export
            // again.
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd"); writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        private string result;
    }

    public class CmdExportOnlyBuildingsToDCV : ObjectCommand
    {
        public CmdExportOnlyBuildingsToDCV()
        {
        }

        public static string CmdName = "ExportOnlyBuildings";

        public override void Execute()
        {
            // This stores the string in the same way as CmdExportToDCV but does not log it.
            result = Export.ExportToDCV.ExportOnlyBuildingsToString();
        }

        public string GetResult()
        {
            return result;
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd"); writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        private string result;
    }

    public class CmdExportOnlyBuildingsToDCVToLocalFile : ObjectCommand
    {
        public CmdExportOnlyBuildingsToDCVToLocalFile()
        {
        }

        public static string CmdName = "ExportOnlyBuildingsToFile";

        public override void Execute()
        {
            // This is the file-writing counterpart of CmdExportOnlyBuildingsToDCV and keeps no
            // result.
            Export.ExportToDCV.ExportOnlyBuildingsToFile();
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd"); writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }
    }
}
