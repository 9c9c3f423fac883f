using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Execute does nothing; the parsed fields are stored but never used.
    /// </summary>
    class CmdAddMonitoringObject : BaseCommand
    {
        protected string id;
        protected string userId;
        protected string monitoringItems;

        public CmdAddMonitoringObject() { }
        public override void Execute()
        {

        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("id"))
            {
                id = jsonData["id"].ToString();
            }
            // The user id arrives under the short key "uid".
            if (jsonData.ContainsKey("uid"))
            {
                userId = jsonData["uid"].ToString();
            }
            if (jsonData.ContainsKey("monitoringItems"))
            {
                // The value is kept as its string form, so an object or array is not kept as
                // structured data.
                monitoringItems = jsonData["monitoringItems"].ToString();
            }
        }
    }
}
