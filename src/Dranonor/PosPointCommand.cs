/*
 * Undoable commands that create, move, clone, delete and rename points. Each stores an object ID
 * rather than a reference and looks the point up again through ObjectManager in every Execute and
 * UnExecute. IDs for new objects are generated once in the constructor, so redoing a create or
 * clone rebuilds the object under the same ID. After changing a point, most commands call its
 * updateFunc with a change code and an index so the owning path can keep in step.
 */
using UnityEngine;
using LitJson;

namespace Dranonor
{
    public class CmdCreatePosPoint : BaseCommand
    {
        private string id;
        private string name;
        private Vector3 pos;
        private Vector3 scl;
        private PosPoint posPoint;
        private FloorPlan floor;
        private int idx = -1;

        public CmdCreatePosPoint(int idx, string name, Vector3 p, Vector3 s, FloorPlan floor)
        {
            id = ObjectManager.Instance.GenObjectID();
            this.idx = idx;
            this.name = name;
            pos = p;
            scl = s;
            this.floor = floor;
        }

        public PosPoint GetResult()
        {
            return posPoint;
        }

        public override void Execute()
        {
            posPoint = ObjectManager.Instance.CreateObject<PosPoint>(id, floor);
            posPoint.BuildByParam(name, pos, scl);

            // Reports code 0 with the insertion index given to the constructor, not the point's
            // own index field.
            if (posPoint.updateFunc != null)
                posPoint.updateFunc(0, idx, posPoint);
        }

        public override void UnExecute()
        {
            // Reports removal with code 1 before destroying, while the point still exists for the
            // callback.
            posPoint = ObjectManager.Instance.FindObject<PosPoint>(id);
            if (posPoint.updateFunc != null)
                posPoint.updateFunc(1, posPoint.index, posPoint);

            ObjectManager.Instance.DestroyObject(id);
        }
    }

    public class CmdMovePosPoint : BaseCommand
    {
        private string id;
        private Vector3 oldPos;
        private Vector3 newPos;

        public CmdMovePosPoint(PosPoint pp, Vector3 oldPos, Vector3 newPos)
        {
            id = pp.ID;
            this.oldPos = oldPos;
            this.newPos = newPos;
        }

        /// <summary>
        /// For a point that has already been moved: its current world position becomes newPos and
        /// oldPos is worked back. For example, a point now at (5,0,3) moved by (2,0,0) gives oldPos
        /// (3,0,3).
        /// </summary>
        public CmdMovePosPoint(PosPoint pp, Vector3 offset)
        {
            id = pp.ID;
            newPos = pp.transform.position;
            oldPos = newPos - offset;
        }

        public override void Execute()
        {
            PosPoint pp = ObjectManager.Instance.FindObject<PosPoint>(id);
            // Positions here are world-space, unlike the local positions the point saves to JSON.
            pp.transform.position = newPos;

            if (pp.updateFunc != null)
                pp.updateFunc(2, pp.index, pp);
        }

        public override void UnExecute()
        {
            PosPoint pp = ObjectManager.Instance.FindObject<PosPoint>(id);
            pp.transform.position = oldPos;

            if (pp.updateFunc != null)
                pp.updateFunc(2, pp.index, pp);
        }
    }

    public class CmdClonePosPoint : BaseCommand
    {
        private string sourceID;
        private string cloneID;
        private BaseObject resultObj;
        private Vector3 pos = Vector3.zero;
        private Quaternion rot = Quaternion.identity;
        private Vector3 scl = Vector3.one;

        public CmdClonePosPoint(PosPoint pp)
        {
            sourceID = pp.ID;
            cloneID = ObjectManager.Instance.GenObjectID();
        }

        public override void Execute()
        {
            PosPoint source = ObjectManager.Instance.FindObject<PosPoint>(sourceID);
            // The clone goes under the source's own parent, and Clone leaves it unbuilt, hence the
            // Build call.
            PosPoint clone = source.Clone(cloneID, source.ParentObject) as PosPoint;
            clone.Build();
            resultObj = clone;
        }

        public override void UnExecute()
        {
            // undo cloned object
            ObjectManager.Instance.DestroyObject(cloneID);
        }
    }

    public class CmdDeletePosPoint : BaseCommand
    {
        private string id;
        private IMemento mem;
        private bool inFloor;
        private string floorId;
        private int idx = -1;

        // from editor : add posPoint to posPointRoot directly
        public CmdDeletePosPoint(PosPoint pp)
        {
            id = pp.ID;
            // The memento is taken when the command is built, before deletion, so undo restores
            // that state, including updateFunc and index.
            mem = pp.CreateMemento();
            idx = pp.index;
            // Without a floor, undo recreates the point under whatever FloorPlan.current is at
            // that time.
            inFloor = false;
        }

        public CmdDeletePosPoint(PosPoint pp, FloorPlan floor)
        {
            id = pp.ID;
            mem = pp.CreateMemento();
            if (floor)
            {
                floorId = floor.ID;
                inFloor = true;
            }
            else
            {
                inFloor = false;
            }
        }

        public override void Execute()
        {
            PosPoint pp = ObjectManager.Instance.FindObject<PosPoint>(id);
            if (pp.updateFunc != null)
                pp.updateFunc(1, pp.index, pp);

            ObjectManager.Instance.DestroyObject(id);
        }

        public override void UnExecute()
        {
            FloorPlan parent = inFloor ? ObjectManager.Instance.FindObject<FloorPlan>(floorId) : FloorPlan.current;
            // Recreates the point under its original ID from the memento's type name. Restoring
            // and building put the saved pos and scl on the transform before the callback reports
            // code 0.
            BaseObject obj = ObjectManager.Instance.CreateObject(id, parent, mem.MementoType());
            obj.RestoreMemento(mem);
            obj.Build();
            PosPoint pp = obj as PosPoint;
            if (pp.updateFunc != null)
                pp.updateFunc(0, pp.index, pp);
        }
    }

    public class CmdRenamePosPoint : BaseCommand
    {
        string id;
        string oldName;
        string newName;

        public CmdRenamePosPoint(PosPoint wp, string newName)
        {
            id = wp.ID;
            // The old name is read at construction, so undo returns to the name the point had when
            // the command was created.
            oldName = wp.name;
            this.newName = newName;
        }

        public override void Execute()
        {
            PosPoint pp = ObjectManager.Instance.FindObject<PosPoint>(id);
            pp.SetName(newName);

            if (pp.updateFunc != null)
                pp.updateFunc(3, pp.index, pp);
        }

        public override void UnExecute()
        {
            PosPoint pp = ObjectManager.Instance.FindObject<PosPoint>(id);
            pp.SetName(oldName);

            if (pp.updateFunc != null)
                pp.updateFunc(3, pp.index, pp);
        }
    }
}
