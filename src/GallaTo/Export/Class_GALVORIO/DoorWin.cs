/*
 * Specializes the placement export for a door or window: it replaces the base angle with one taken
 * from the stored rotation, lifts the position by the suspend height and relabels the item by
 * kind.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo.Export.Class_GALVORIO
{
    public class DoorWin : Placement
    {
        DoorOrWindow uDoorWin;
        public DoorWin(Dranonor.BaseObject obj, BaseClass_3 parent) : base(obj, parent)
        {
            uDoorWin = obj as DoorOrWindow;
            // This overrides the base angle with the Y Euler angle of the stored rotation; for
            // example, a rotation of 90 degrees exports as -270.
            rotAngle = -(uDoorWin.Rot.eulerAngles.y + 180);
            pos.y += uDoorWin.Suspend;
            if (uDoorWin.IsWindow)
            {
                name = Language.get("窗户");
                clsId = Language.get("窗户").ToLower();
            }
            else
            {
                clsId = Language.get("门").ToLower();
                name = Language.get("门");
            }

            // The offset is recomputed after the lift on pos.y so that it includes the suspend
            // height. Unlike the base, it always measures from the direct parent, even inside a
            // group.
            offset = Position - parent.Position;
            offset.z = -offset.z;
        }
    }
}
