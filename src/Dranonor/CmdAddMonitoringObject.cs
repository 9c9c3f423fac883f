/*
 * Finds a placement and replaces its monitor's item set with the comma-separated names the command
 * carries. FromJson has to run before Execute, because it fills id, userId and monitoringItems
 * from the "id", "uid" and "monitoringItems" keys. UnExecute does nothing, so the change is never
 * undone.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The placement found by id, or by user id when id is empty, takes the comma-separated
    /// monitoringItems as its monitor's items.
    /// </summary>
    class CmdAddMonitoringObject : BaseCommand
    {
        protected string id;
        protected string userId;
        protected string monitoringItems;

        public CmdAddMonitoringObject() { }
        public override void Execute()
        {
            // A non-empty id searches ObjectManager, and userId is then ignored; only when id is
            // null or empty does the search fall back to UserObjectManager.
            BaseObject bo = !string.IsNullOrEmpty(id) ? ObjectManager.Instance.FindObject(id) : UserObjectManager.Instance.FindObject(userId);
            Placement placement = bo as Placement;
            // Objects that are missing or aren't a Placement end here with a warning that names
            // whichever key was searched.
            if (placement == null)
            {
                Debug.LogWarning("AddMonitoringObject: placement [" + (string.IsNullOrEmpty(id) ? userId : id) + "] not found");
                return;
            }
            // The old set is replaced, not merged, and duplicates collapse, so "a,b,a" gives the
            // set {a, b}.
            placement.GetOrCreateMonitorData().Items = new HashSet<string>(monitoringItems.Split(','));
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
            if (jsonData.ContainsKey("uid"))
            {
                userId = jsonData["uid"].ToString();
            }
            if (jsonData.ContainsKey("monitoringItems"))
            {
                monitoringItems = jsonData["monitoringItems"].ToString();
            }
        }
    }
}
