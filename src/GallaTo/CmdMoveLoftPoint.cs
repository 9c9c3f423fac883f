/*
 * Moves one point of a loft by an offset as an undoable command. It stores the loft ID, the
 * point's index and the offset rather than positions. Execute adds the offset to the point's
 * current position and UnExecute subtracts it, and each then rebuilds the loft.
 */
using Dranonor;
using UnityEngine;


namespace GallaTo
{
    class CmdMoveLoftPoint : BaseCommand
    {
        public static string CmdName = "MoveLoftPoint";

        /// <summary>
        /// The offset is relative, so undo only returns the point to its start if nothing else
        /// moved the point in between.
        /// </summary>
        Vector3 moveOffSet;
        int index;
        string mID;

        public CmdMoveLoftPoint()
        {
        }

        public CmdMoveLoftPoint(LoftPoint pp, Vector3 offSet)
        {
            moveOffSet = offSet;

            // The loft is taken from the point's Parent, and the point is later found again by
            // this index.
            mID = pp.Parent.ID;
            index = pp.Parent.PipePoints.IndexOf(pp);

        }

        public override void Execute()
        {
            Loft route = ObjectManager.Instance.FindObject<Loft>(mID);
            LoftPoint LoftPoint = route.PipePoints[index];

            // For example, a point at (1, 0, 0) with offset (0, 2, 0) moves to (1, 2, 0), and
            // UnExecute brings it back to (1, 0, 0).
            Vector3 move = LoftPoint.GetPosition();
            move += moveOffSet;
            LoftPoint.SetPosition(move);

            route.Build();
        }

        public override void UnExecute()
        {
            Loft route = ObjectManager.Instance.FindObject<Loft>(mID);
            LoftPoint LoftPoint = route.PipePoints[index];
            Vector3 move = LoftPoint.GetPosition();
            move -= moveOffSet;
            LoftPoint.SetPosition(move);

            route.Build();
        }

        public override string ToJson()
        {
            LitJson.JsonWriter w = new LitJson.JsonWriter();
            w.WriteObjectStart();
            w.WritePropertyName("id");
            w.Write(mID);
            w.WritePropertyName("idx");
            w.Write(index);
            w.WritePropertyName("offset");
            w.Write(StringConverter.ToString(moveOffSet));
            w.WritePropertyName("cmd");
            w.Write(CmdName);
            w.WriteObjectEnd();
            return w.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);

            mID = jsonData["id"].ToString();
            index = int.Parse(jsonData["idx"].ToString());
            moveOffSet = StringConverter.ParseVector3(jsonData["offset"].ToString());
        }
    }
}
