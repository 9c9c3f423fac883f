/*
 * Takes a named snapshot through SnapshotManager. When the JSON gave a buffer target, it also
 * stores that snapshot's JSON in the command buffer. FromJson reads the name and the optional
 * flags. Execute then snapshots and looks up snapshotLib[name], so FromJson has to run first.
 */
using LitJson;
using System.Collections.Generic;

namespace Dranonor
{
    public class CmdSnapshot : ObjectCommand
    {
        public static string CmdName = "Snapshot";
        private string name;
        private bool isSaveToServer;
        private bool isShowIn3D;

        /// <summary>
        /// An empty Key means no buffer target. FromJson replaces it only when "jsonToBuffer" is
        /// present.
        /// </summary>
        protected KeyValuePair<string, string> jsonBuffer =
            new KeyValuePair<string, string>(string.Empty, string.Empty);

        public CmdSnapshot()
        {
        }

        public override void Execute()
        {
            Dranonor.SnapshotManager.Instance.Snapshot(name, isSaveToServer, isShowIn3D);
            // The lookup into snapshotLib by name happens only when a buffer target exists.
            if (!string.IsNullOrEmpty(jsonBuffer.Key))
            {
                SaveToBuffer(jsonBuffer, Dranonor.SnapshotManager.Instance.snapshotLib[name].ToJson());
            }
        }

        public override void UnExecute()
        {
        }

        /// <summary>
        /// Serializes to an empty string, so no arguments are written back.
        /// </summary>
        public override string ToJson()
        {
            return string.Empty;
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // The name is read without a ContainsKey check. The two flags below stay false when
            // their keys are absent.
            name = jsonData["name"].ToString();

            if (jsonData.ContainsKey("isSaveToServer"))
                isSaveToServer = (bool)jsonData["isSaveToServer"];

            if (jsonData.ContainsKey("isShowIn3D"))
                isShowIn3D = (bool)jsonData["isShowIn3D"];

            if (jsonData.ContainsKey("jsonToBuffer"))
                jsonBuffer = ParseBufferFromJson(jsonData["jsonToBuffer"]);
        }
    }
}
