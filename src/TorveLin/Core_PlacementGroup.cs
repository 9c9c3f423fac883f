/*
 * Groups placements and nested groups under one local transform. Build runs the base build, then
 * builds each placement and then each child group, so a tree of groups builds depth-first. The
 * BuildParam overloads set the transform, and optionally replace the child id list, before calling
 * Build.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TorveLin
{
    public class Core_PlacementGroup : Core_BaseObject
    {
        public string description;
        protected Vector3 pos = Vector3.zero;
        protected Quaternion rot = Quaternion.identity;
        protected Vector3 scl = Vector3.one;
        /// <summary>
        /// The four-argument BuildParam replaces this list as a whole.
        /// </summary>
        public List<string> childIDs = new List<string>();


        bool needBuildChild = false;

        public List<Core_PlacementGroup> GroupList = new List<Core_PlacementGroup>();
        public List<Core_Placement> PlacementList = new List<Core_Placement>();

        List<GameObject> combineGroupObjList = new List<GameObject>();

        public Core_PlacementGroup()
        {
        }

        public Vector3 LocalPosition
        {
            get
            {
                return pos;
            }
            set
            {
                pos = value;
            }
        }

        public Quaternion LocalRotation
        {
            get
            {
                return rot;
            }
            set
            {
                rot = value;
            }

        }

        public Vector3 LocalScale
        {
            get
            {
                return scl;
            }
            set
            {
                scl = value;
            }
        }


        public void BuildParam(Vector3 _pos, Quaternion _rot, Vector3 _scl)
        {
            this.pos = _pos;
            this.rot = _rot;
            scl = _scl;
            Build();

        }

        public void BuildParam(List<string> childs, Vector3 _pos, Quaternion _rot, Vector3 _scl)
        {
            // Clear followed by AddRange copies the ids, so later changes to the caller's list do
            // not affect the group.
            this.childIDs.Clear();
            this.childIDs.AddRange (childs);
            this.pos = _pos;
            this.rot = _rot;
            scl =  _scl;
            Build ();
        }

        /// <summary>
        /// Placements are built before nested groups. A group that appears in its own GroupList,
        /// directly or through descendants, would recurse without end.
        /// </summary>
        public override  void Build()
        {
            base.Build();

            for (int i = 0; i < PlacementList.Count; i++)
            {
                PlacementList[i].Build();
            }

            for (int i = 0; i < GroupList.Count; i++)
            {
                GroupList[i].Build();
            }
        }

       

        /// <summary>
        /// Only defers to the base implementation.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
        }
    }
}
