/*
 * Command that inserts a point into a Loft, found by ID, at a stored index and then rebuilds the
 * loft. On undo it deletes the point at that same index and rebuilds again. The new point's ID is
 * generated once at construction, so every Execute after an undo reuses the same ID. ToJson and
 * FromJson carry the loft ID, point ID, index and position, so the command can be replayed from
 * its record.
 */
using Dranonor;
using LitJson;
using UnityEngine;

namespace GallaTo
{
    class CmdAddPipePoint : BaseCommand
    {
        public static string CmdName = "AddPipePointRoute";

        private Vector3 addPos;
        private string mID;
        private string mLoftPointID;
        private int index = -1;

        public CmdAddPipePoint()
        {

        }

        public CmdAddPipePoint(string id, Vector3 pos)
        {
            Loft pl = ObjectManager.Instance.FindObject<Loft>(id);
            mID = id;
            this.addPos = pos;
            // The index is the loft's last existing point: with 4 PipePoints it is 3. The loft
            // must already exist here, because its PipePoints are read at construction.
            index = pl.PipePoints.Count - 1;
            mLoftPointID = ObjectManager.Instance.GenObjectID();
        }

        public CmdAddPipePoint(string id, Vector3 pos, int ppIndex)
        {
            mID = id;
            this.addPos = pos;
            // Takes the caller's index as given, without looking up the loft.
            index = ppIndex;
            mLoftPointID = ObjectManager.Instance.GenObjectID();
        }

        public override void Execute()
        {
            Loft loft = ObjectManager.Instance.FindObject<Loft>(mID);
            if(loft == null)
            {
                Debug.LogError("not find Route " + mID);
            }
            LoftPoint pp = loft.AddPoint(addPos, index, mLoftPointID);
            loft.Build();
        }

        public override void UnExecute()
        {
            Loft loft = ObjectManager.Instance.FindObject<Loft>(mID);
            if (loft == null)
            {
                Debug.LogError("not find Route " + mID);
            }
            loft.delPoint(index);
            loft.Build();
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("id");
            writer.Write(mID);
            writer.WritePropertyName("rpID");
            writer.Write(mLoftPointID);

            writer.WritePropertyName("idx");
            writer.Write(index);
            writer.WritePropertyName("pos");
            writer.Write(StringConverter.ToString(addPos));
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            mID = jsonData["id"].ToString();
            mLoftPointID = jsonData["rpID"].ToString();

            // The index was written as a number and is read back through its string form.
            index = int.Parse(jsonData["idx"].ToString());
            addPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
        }
    }
}
