/*
 * Undoable rotation of a building about Y by a stored angle; undo rotates by the negated angle,
 * and both steps silently do nothing when no building has the ID.
 */
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    public class CmdRotateBuilding : BaseCommand
    {
        string id;
        float angleY;

        public CmdRotateBuilding(string buildingId, float angle)
        {
            id = buildingId;
            angleY = angle;
        }

        public override void Execute()
        {
            Building b = ObjectManager.Instance.FindObject<Building>(id);
            if (b != null) b.RotateY(angleY);
        }

        public override void UnExecute()
        {
            Building b = ObjectManager.Instance.FindObject<Building>(id);
            if (b != null) b.RotateY(-angleY);
        }
    }
}
