/*
 * Collects distinct object IDs when constructed, then on Execute records each object's parent and
 * local transform, measures their combined collider bounds and creates the group there; UnExecute
 * uses those records to put everything back. Init fixes the group id and the target parent once,
 * so every redo builds under the same id and parent. The recorded parents and transforms live only
 * in memory: ToJson and FromJson carry the ids alone, and the next Execute fills the records
 * again.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Puts objects into a new placement group under the first object's parent. The group's
    /// origin is the bottom centre of the objects' bounds, so they keep their places in the world.
    /// Undo moves the objects back to their old parents and transforms and removes the group; the
    /// group id is fixed at construction, so a redo makes the group under the same id.
    /// </summary>
    public class CmdGroup : BaseCommand
    {
        public static string CmdName = "Group";

        /// <summary>
        /// Made in Init, then read back from the created group in Execute; it is serialized, so a
        /// replayed command creates the group under the same id.
        /// </summary>
        private string groupId;
        /// <summary>
        /// Taken from the first child only; every child is moved under this parent whatever its own
        /// parent was, and Execute does nothing when it cannot be found.
        /// </summary>
        private string parentId;
        /// <summary>
        /// Distinct ids in input order; both constructors drop null entries and repeats.
        /// </summary>
        private List<string> childIDs = new List<string>();
        /// <summary>
        /// These four lists are index-aligned with childIDs, filled by Execute and read by
        /// UnExecute; an empty string here stands for a child that had no parent.
        /// </summary>
        private List<string> oldParentIDs = new List<string>();
        private List<Vector3> oldPos = new List<Vector3>();
        private List<Quaternion> oldRot = new List<Quaternion>();
        private List<Vector3> oldScl = new List<Vector3>();

        /// <summary>
        /// The group made by the last Execute; null before that, after undo, or when Execute
        /// returned early.
        /// </summary>
        public PlacementGroup result;

        public CmdGroup()
        {
        }

        public CmdGroup(List<BaseObject> childs)
        {
            for (int i = 0; i < childs.Count; i++)
            {
                if (childs[i] != null && !childIDs.Contains(childs[i].ID))
                {
                    childIDs.Add(childs[i].ID);
                }
            }
            Init();
        }

        public CmdGroup(List<GameObject> childs)
        {
            for (int i = 0; i < childs.Count; i++)
            {
                BaseObject bo = childs[i] != null ? childs[i].GetComponent<BaseObject>() : null;
                if (bo != null && !childIDs.Contains(bo.ID))
                {
                    childIDs.Add(bo.ID);
                }
            }
            Init();
        }

        private void Init()
        {
            // Made only once, at construction, so undo and redo keep one id for the group.
            groupId = ObjectManager.Instance.GenObjectID();
            if (childIDs.Count > 0)
            {
                BaseObject first = ObjectManager.Instance.FindObject(childIDs[0]);
                if (first != null && first.ParentObject != null)
                {
                    parentId = first.ParentObject.ID;
                }
            }
        }

        public override void Execute()
        {
            // Cleared first so an Execute that returns early does not leave an earlier group in
            // result.
            result = null;
            BaseObject parent = ObjectManager.Instance.FindObject(parentId);
            if (parent == null || childIDs.Count == 0)
            {
                return;
            }

            // Emptied so a redo records the current state instead of appending to the state from
            // the previous run.
            oldParentIDs.Clear();
            oldPos.Clear();
            oldRot.Clear();
            oldScl.Clear();

            // Bounds starts from the first child's box rather than a default one at the origin,
            // which Encapsulate would stretch to include the point zero.
            bool hasBounds = false;
            Bounds bounds = new Bounds();
            for (int i = 0; i < childIDs.Count; i++)
            {
                BaseObject child = ObjectManager.Instance.FindObject(childIDs[i]);
                oldParentIDs.Add(child.ParentObject != null ? child.ParentObject.ID : string.Empty);
                oldPos.Add(child.transform.localPosition);
                oldRot.Add(child.transform.localRotation);
                oldScl.Add(child.transform.localScale);

                Bounds b = ObjectUtil.CalculateColliderBounds(child.transform);
                if (!hasBounds)
                {
                    bounds = b;
                    hasBounds = true;
                }
                else
                {
                    bounds.Encapsulate(b);
                }
            }

            PlacementGroup group = ObjectManager.Instance.CreateObject<PlacementGroup>(groupId, parent);
            groupId = group.ID;

            // Bottom centre of the union, e.g. centre (2, 1, 3) and min.y 0 give the origin (2, 0,
            // 3).
            Vector3 origin = bounds.center;
            origin.y = bounds.min.y;
            // BuildParam takes a position in the parent's space, so the point is converted with
            // the parent's InverseTransformPoint; with no parent it is used as is.
            Vector3 localPos = group.transform.parent != null ? group.transform.parent.InverseTransformPoint(origin) : origin;

            // Build moves each child under the group; the children keep their world transforms.
            group.BuildParam(childIDs, localPos, Quaternion.identity, Vector3.one);
            result = group;
        }

        public override void UnExecute()
        {
            PlacementGroup group = ObjectManager.Instance.FindObject<PlacementGroup>(groupId);
            // Bounded by oldParentIDs as well, so an undo with no Execute before it, for instance
            // right after FromJson, leaves the children alone.
            for (int i = 0; i < childIDs.Count && i < oldParentIDs.Count; i++)
            {
                BaseObject child = ObjectManager.Instance.FindObject(childIDs[i]);
                BaseObject oldParent = ObjectManager.Instance.FindObject(oldParentIDs[i]);
                if (child == null || oldParent == null)
                {
                    continue;
                }
                // The parent is set before the local values are written, so they are applied in
                // the old parent's space.
                child.ParentObject = oldParent;
                child.transform.localPosition = oldPos[i];
                child.transform.localRotation = oldRot[i];
                child.transform.localScale = oldScl[i];
            }
            if (group != null)
            {
                // The group destroys its children with it, so it lets go of them first.
                group.childIDs.Clear();
                ObjectManager.Instance.DestroyObject(group);
            }
            result = null;
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("id");
            writer.Write(groupId);
            writer.WritePropertyName("pID");
            writer.Write(parentId);
            writer.WritePropertyName("childs");
            writer.WriteArrayStart();
            for (int i = 0; i < childIDs.Count; i++)
            {
                writer.Write(childIDs[i]);
            }
            writer.WriteArrayEnd();
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Only ids are read back; the old parents and transforms are recorded by the next Execute.
        /// </summary>
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            groupId = jsonData["id"].ToString();
            parentId = jsonData["pID"].ToString();
            childIDs.Clear();
            JsonData childs = jsonData["childs"];
            for (int i = 0; i < childs.Count; i++)
            {
                childIDs.Add(childs[i].ToString());
            }
        }
    }
}
