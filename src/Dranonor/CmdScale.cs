/*
 * Holds object ids, an anchor and a per-axis factor; Execute and UnExecute both go through Apply,
 * first with the factor and then with its per-axis reciprocal, so a redo and undo pair multiplies
 * by f and then by 1/f. The constructor adds one id; FromJson loads whatever list was saved.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Scales objects by a factor per axis. With a non-zero anchor (a world point) the objects'
    /// positions are scaled about it as well; a zero anchor scales each object in place. Undo
    /// divides by the same factor.
    /// </summary>
    public class CmdScale : BaseCommand
    {
        public static string CmdName = "Scale";

        /// <summary>
        /// Looked up again on every Apply; an id with no object is skipped.
        /// </summary>
        private List<string> objIDs = new List<string>();
        private Vector3 anchor;
        private Vector3 scale = Vector3.one;

        public CmdScale()
        {
        }

        public CmdScale(BaseObject obj, Vector3 anchor, Vector3 scale)
        {
            objIDs.Add(obj.ID);
            this.anchor = anchor;
            this.scale = scale;
        }

        private void Apply(Vector3 factor)
        {
            for (int i = 0; i < objIDs.Count; i++)
            {
                BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objIDs[i]);
                if (obj == null)
                {
                    continue;
                }
                // Local scale is multiplied per axis, while the anchor maths below works on the
                // world position.
                obj.transform.localScale = Vector3.Scale(obj.transform.localScale, factor);
                if (anchor != Vector3.zero)
                {
                    // E.g. anchor (1, 0, 0), factor 2 and position (3, 0, 0): the offset (2, 0, 0)
                    // becomes (4, 0, 0), giving (5, 0, 0); undo with 0.5 brings it back to (3, 0,
                    // 0).
                    obj.transform.position = anchor + Vector3.Scale(obj.transform.position - anchor, factor);
                }
            }
        }

        public override void Execute()
        {
            Apply(scale);
        }

        public override void UnExecute()
        {
            // Each axis gets its reciprocal, e.g. 2 becomes 0.5; a zero axis is given 1 rather
            // than dividing by zero.
            Apply(new Vector3(
                scale.x != 0 ? 1f / scale.x : 1f,
                scale.y != 0 ? 1f / scale.y : 1f,
                scale.z != 0 ? 1f / scale.z : 1f));
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("anchor");
            writer.Write(StringConverter.ToString(anchor));
            writer.WritePropertyName("scale");
            writer.Write(StringConverter.ToString(scale));
            writer.WritePropertyName("objIDs");
            writer.WriteArrayStart();
            for (int i = 0; i < objIDs.Count; i++)
            {
                writer.Write(objIDs[i]);
            }
            writer.WriteArrayEnd();
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            objIDs.Clear();
            anchor = StringConverter.ParseVector3(jsonData["anchor"].ToString());
            scale = StringConverter.ParseVector3(jsonData["scale"].ToString());
            JsonData ids = jsonData["objIDs"];
            for (int i = 0; i < ids.Count; i++)
            {
                objIDs.Add(ids[i].ToString());
            }
        }
    }
}
