/*
 * Builds the export node for a door or window by running the Placement constructor and then
 * replacing its angle, height, label, class ID and offset.
 */
using System;
using UnityEngine;
using LitJson;
namespace GallaTo.Export.Class_4
{
    public class DoorWin : Placement
    {
        private Dranonor.DoorOrWindow uDoorWin;
        public DoorWin(Dranonor.BaseObject obj, BaseClass_4 parent)
            : base(obj, parent)
        {
            uDoorWin = obj as Dranonor.DoorOrWindow;
            rotAngle = -(uDoorWin.Rot.eulerAngles.y + 180f);
            // Suspend is added to pos.y before the offset below is taken.
            pos.y += uDoorWin.Suspend;
            if (uDoorWin.IsWindow)
            {
                name=Language.get("窗户");
                clsId = Language.get("窗户").ToLower();
            }
            else
            {
                clsId = Language.get("门").ToLower();
                name=Language.get("门");
            }
            // Unlike Placement, this is always measured from the direct parent, even inside a
            // group; e.g. Position (3,1,2) and parent (1,0,0) give (2,1,2) and then (2,1,-2) after
            // the Z flip.
            offset = Position - parent.Position;
            offset.z = -offset.z;
        }
    }
}
