/*
 * Gives each placement whose user ID is null or empty its own object ID as its user ID. Placements
 * that already have a user ID keep it. Nothing beyond the base fields is read from JSON, and
 * UnExecute does nothing.
 */
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

namespace Dranonor
{
    public class CmdGenUserIdForAllPlacements : ObjectCommand
    {
        public CmdGenUserIdForAllPlacements()
            : base()
        {
        }

        public override void Execute()
        {
            List<Placement> placements = ObjectManager.Instance.FindAllObjectByType<Placement>();
            for (int i = 0; i < placements.Count; ++i)
            {
                Placement placement = placements[i];
                if (string.IsNullOrEmpty(placement.UserID))
                {
                    placement.UserID = placement.ID;
                }
            }
        }

        public override void UnExecute()
        {

        }

        public override string ToJson()
        {
            LitJson.JsonWriter write = new LitJson.JsonWriter();
            return write.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
        }
    }
}
