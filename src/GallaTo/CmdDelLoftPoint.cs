/*
 * Deletes one point from a loft as an undoable command. It records the loft's ID, the point's ID,
 * the point's index among the loft's points and its position. Execute removes the point at that
 * index, and UnExecute adds a point back at the same index with the same ID and position. Both
 * then rebuild the loft.
 */
using Dranonor;
using UnityEngine;

namespace GallaTo
{
    class CmdDelLoftPoint : BaseCommand
    {
        Vector3 delPos;
        int index;
        string mRouteID;
        string mLoftPointID;

        public static string CmdName = "DelLoftPoint";

        public CmdDelLoftPoint()
        {
        }

        /// <summary>
        /// 建议使用重载1
        /// </summary>
        /// <param name="id">星球ID</param>
        /// <param name="pp">点位置</param>
        public CmdDelLoftPoint(string id, LoftPoint pp)
        {
            // Looks the loft up by the given ID and records the given point against it.
            Loft parent = ObjectManager.Instance.FindObject<Loft>(id);
            Init(parent, pp);
        }

        /// <summary>
        /// 建议使用重载2
        /// </summary>
        /// <param name="LoftPointID">星球点ID</param>
        public CmdDelLoftPoint(string LoftPointID)
        {
            // Takes the loft from the point's parent, so the point must belong to a Loft.
            LoftPoint pp = ObjectManager.Instance.FindObject<LoftPoint>(LoftPointID);
            Loft route = pp.ParentObject as Loft;

            Init(route, pp);
        }

        /// <summary>
        /// The index is found by identity in PipePoints. Execute and UnExecute rely on it, so they
        /// need the loft's point list unchanged by other edits in between.
        /// </summary>
        void Init(Loft route, LoftPoint LoftPoint)
        {
            mRouteID = route.ID;
            mLoftPointID = LoftPoint.ID;
            index = route.PipePoints.IndexOf(LoftPoint);
            delPos = LoftPoint.GetPosition();
        }

        public override void Execute()
        {
            Loft route = ObjectManager.Instance.FindObject<Loft>(mRouteID);
            if (route == null)
            {
                Debug.LogError("not find Route " + mRouteID);
            }
            route.delPoint(index);
            route.Build();
        }

        /// <summary>
        /// Re-inserts the point at the recorded index, which restores the order. For example, with
        /// points A, B, C and B deleted at index 1, undo adds B's ID and position back at index 1,
        /// giving A, B, C again.
        /// </summary>
        public override void UnExecute()
        {
            Loft route = ObjectManager.Instance.FindObject<Loft>(mRouteID);
            if (route == null)
            {
                Debug.LogError("not find Route " + mRouteID);
            }
            LoftPoint pp = route.AddPoint(delPos, index,mLoftPointID);
            route.Build();
        }

        public override string ToJson()
        {
            LitJson.JsonWriter w = new LitJson.JsonWriter();
            w.WriteObjectStart();
            w.WritePropertyName("id");
            w.Write(mRouteID);


            w.WritePropertyName("rpID");
            w.Write(mLoftPointID);

            // The index is written as a number and read back with int.Parse on its text.
            w.WritePropertyName("idx");
            w.Write(index);

            w.WritePropertyName("pos");
            w.Write(StringConverter.ToString(delPos));

            w.WritePropertyName("cmd");
            w.Write(CmdName);

            w.WriteObjectEnd();
            return w.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);

            mRouteID = jsonData["id"].ToString();
            mLoftPointID = jsonData["rpID"].ToString();
            index = int.Parse(jsonData["idx"].ToString());
            delPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
        }
    }
}
