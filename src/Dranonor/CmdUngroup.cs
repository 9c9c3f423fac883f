using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Dissolves a placement group: its children move to the group's parent, keeping their places
    /// in the world, and the group is removed. Undo makes the group again under its id with its
    /// name, description and transform, and takes the children back.
    /// </summary>
    public class CmdUngroup : BaseCommand
    {
        public static string CmdName = "Ungroup";

        private string groupId;
        private string parentId;
        private string groupName;
        private string description;
        private Vector3 pos;
        private Quaternion rot = Quaternion.identity;
        private Vector3 scl = Vector3.one;
        private List<string> childIDs = new List<string>();

        /// <summary>
        /// The former children after Execute, for the caller to select.
        /// </summary>
        public List<BaseObject> selObjs = new List<BaseObject>();

        public CmdUngroup()
        {
        }

        public CmdUngroup(PlacementGroup group)
        {
            groupId = group.ID;
        }

        public override void Execute()
        {
            selObjs.Clear();
            PlacementGroup group = ObjectManager.Instance.FindObject<PlacementGroup>(groupId);
            if (group == null)
            {
                return;
            }
            BaseObject parent = group.ParentObject;
            parentId = parent != null ? parent.ID : string.Empty;
            groupName = group.name;
            description = group.description;
            pos = group.transform.localPosition;
            rot = group.transform.localRotation;
            scl = group.LocalScale;
            childIDs = new List<string>(group.childIDs);

            for (int i = 0; i < childIDs.Count; i++)
            {
                BaseObject child = ObjectManager.Instance.FindObject(childIDs[i]);
                if (child == null)
                {
                    continue;
                }
                if (parent != null)
                {
                    child.ParentObject = parent;
                }
                selObjs.Add(child);
            }

            // The group destroys its children with it, so it lets go of them first.
            group.childIDs.Clear();
            ObjectManager.Instance.DestroyObject(group);
        }

        public override void UnExecute()
        {
            BaseObject parent = ObjectManager.Instance.FindObject(parentId);
            if (parent == null)
            {
                return;
            }
            PlacementGroup group = ObjectManager.Instance.CreateObject<PlacementGroup>(groupId, parent);
            group.name = groupName;
            group.description = description;

            List<string> existing = new List<string>();
            for (int i = 0; i < childIDs.Count; i++)
            {
                if (ObjectManager.Instance.FindObject(childIDs[i]) != null)
                {
                    existing.Add(childIDs[i]);
                }
            }
            // Build takes the children under the group; they keep their world transforms.
            group.BuildParam(existing, pos, rot, scl);
            selObjs.Clear();
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("id");
            writer.Write(groupId);
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            groupId = jsonData["id"].ToString();
        }
    }
}
