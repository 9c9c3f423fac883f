/*
 * Undoable commands that edit CurveLine objects: creating a line, appending, inserting or deleting
 * a point, moving the whole line or one point, changing decoration parameters, and destroying a
 * line. Each command keeps IDs, indices and offsets rather than object references, and finds its
 * line through ObjectManager on every Execute and UnExecute, so a line destroyed and recreated
 * under the same ID is still reached. Point indices and relative offsets are only right if
 * commands are undone in reverse order of execution. Changes to a line's points or parameters are
 * followed by Build; moving the whole line is not.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace QuameLor.Deploy
{
    /// <summary>
    /// Same steps as the arrow creation commands, but the object is created as a plain CurveLine
    /// with no cast.
    /// </summary>
    public class CmdCreateCurveLine : BaseCommand
    {
        public CmdCreateCurveLine(List<Vector3> vertices, FloorPlan plan, CurveLineDecorateParam p)
        {
            this.verticesList.Clear();
            for (int i = 0; i < vertices.Count; i++)
            {
                this.verticesList.Add(vertices[i]);
            }

            // Reserved once here so that a redo after undo rebuilds the line under this ID, which
            // the point and parameter commands below have stored.
            this.lineId = ObjectManager.Instance.GenObjectID();
            this.planId = plan.ID;
            this.param = p;
        }

        public override void Execute()
        {
            FloorPlan plan = ObjectManager.Instance.FindObject<FloorPlan>(this.planId);

            this.result = ObjectManager.Instance.CreateObject<CurveLine>(this.lineId, plan);

            this.result.SetDecorateParam(this.param);

            for (int i = 0; i < this.verticesList.Count; i++)
            {
                this.result.AddPoint(this.verticesList[i]);
            }

            this.result.Build();
        }

        public override void UnExecute()
        {
            ObjectManager.Instance.DestroyObject(this.lineId);
        }

        public CurveLine GetResult()
        {
            return this.result;
        }

        private string planId = null;
        private CurveLine result = null;
        private string lineId = null;

        private CurveLineDecorateParam param = null;
        private List<Vector3> verticesList = new List<Vector3>();
    }

    public class CmdAddVerticeToCurveLine : BaseCommand
    {
        public CmdAddVerticeToCurveLine(Vector3 v, CurveLine line)
        {
            this.vertice = v;
            this.lineId = line.ID;
        }

        public override void Execute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);

            line.AddPoint(this.vertice);

            line.Build();

            // The new point's index is read after the append: a line with 3 points gets index 3,
            // and UnExecute removes index 3; that only undoes this append if no later point change
            // is still in effect.
            this.pointIdx = line.Points.Count - 1;
            this.result = line.Points[this.pointIdx];
        }

        public override void UnExecute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);

            line.RemovePoint(this.pointIdx);

            line.Build();
        }

        private Vector3 vertice;
        private CurveLinePoint result = null;

        private string lineId = null;
        private int pointIdx = 0;
    }

    public class CmdInsertVerticeToCurveLine : BaseCommand
    {
        public CmdInsertVerticeToCurveLine(Vector3 v, CurveLine line, int idx)
        {
            this.vertice = v;
            this.lineId = line.ID;
            this.insertIdx = idx;
        }

        public override void Execute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);

            line.InsertPoint(this.vertice, this.insertIdx);

            line.Build();

            this.result = line.Points[this.insertIdx];
        }

        public override void UnExecute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);

            // Undo removes at the same index it inserted at: inserting V at 1 into [A, B, C] gives
            // [A, V, B, C], and removing index 1 restores [A, B, C].
            line.RemovePoint(this.insertIdx);

            line.Build();
        }

        private Vector3 vertice;
        private CurveLinePoint result = null;

        private string lineId = null;
        private int insertIdx = 0;
    }

    public class CmdDelCurveLinePoint : BaseCommand
    {
        public CmdDelCurveLinePoint(CurveLine line, int idx)
        {
            // Index and position are captured when the command is built, so it must run while that
            // point still sits at this index; undo re-inserts a point from the saved position
            // only.
            this.pointIdx = idx;
            this.pointPos = line.Points[idx].GetPosition();
            this.lineId = line.ID;
        }

        public CmdDelCurveLinePoint(string id)
        {
            // Resolves the point from its ID and takes the line from the point's parent.
            CurveLinePoint point = ObjectManager.Instance.FindObject<CurveLinePoint>(id);
            CurveLine line = point.ParentObject as CurveLine;

            this.pointIdx = line.Points.IndexOf(point);
            this.pointPos = point.GetPosition();
            this.lineId = line.ID;
        }

        public CmdDelCurveLinePoint(CurveLinePoint point)
        {
            CurveLine line = point.ParentObject as CurveLine;

            this.pointIdx = line.Points.IndexOf(point);
            this.pointPos = point.GetPosition();
            this.lineId = line.ID;
        }

        public override void Execute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);

            line.RemovePoint(this.pointIdx);

            line.Build();
        }

        public override void UnExecute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);

            line.InsertPoint(this.pointPos, this.pointIdx);

            line.Build();
        }

        private Vector3 pointPos;
        private string lineId = null;
        private int pointIdx = 0;
    }

    public class CmdMoveCurveLine : BaseCommand
    {
        public CmdMoveCurveLine(CurveLine line, Vector3 oldPos, Vector3 newPos)
        {
            this.lineId = line.ID;
            // Only the difference is kept: moving from (1, 0, 2) to (4, 0, 2) stores (3, 0, 0),
            // which Execute adds to the transform and UnExecute subtracts.
            this.offset = newPos - oldPos;
        }

        public CmdMoveCurveLine(CurveLine line, Vector3 ofs)
        {
            this.lineId = line.ID;
            this.offset = ofs;
        }

        public override void Execute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);

            // Only the transform moves; the points and decoration are untouched and Build is not
            // called.
            line.transform.position = line.transform.position + this.offset;
        }

        public override void UnExecute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);
            line.transform.position = line.transform.position - this.offset;
        }

        private Vector3 offset = new Vector3(0, 0, 0);
        private string lineId = null;
    }

    public class CmdMoveCurveLinePoint : BaseCommand
    {
        public CmdMoveCurveLinePoint(CurveLinePoint linePoint, Vector3 os)
        {
            CurveLine line = linePoint.ParentObject as CurveLine;

            this.lineId = linePoint.ParentObject.ID;
            this.offset = os;
            // The point is remembered by its index in the parent line, not by reference, so
            // Execute works on whatever point holds that index at the time.
            this.pointIdx = line.Points.IndexOf(linePoint);
        }

        public CmdMoveCurveLinePoint(int idx, CurveLine line, Vector3 oldPos, Vector3 newPos)
        {
            this.oldPosition = oldPos;
            this.newPosition = newPos;
            this.offset = newPos - oldPos;
            this.lineId = line.ID;
            this.pointIdx = idx;
        }

        public override void Execute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);
            CurveLinePoint point = line.Points[this.pointIdx];
            // The offset is applied to the point's current position, so a point at (2, 0, 0) with
            // offset (0, 0, 1) goes to (2, 0, 1), and UnExecute brings it back to (2, 0, 0).
            point.SetPosition(point.GetPosition() + this.offset);
            // The line is refreshed from its points after the move and before Build; the append,
            // insert and delete commands do not make this call.
            line.RefreshVeticesByPoints();

            line.Build();
        }

        public override void UnExecute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);
            CurveLinePoint point = line.Points[this.pointIdx];
            point.SetPosition(point.GetPosition() - this.offset);
            line.RefreshVeticesByPoints();

            line.Build();
        }

        private CurveLinePoint movePoint = null;

        private Vector3 oldPosition;
        private Vector3 newPosition;
        private Vector3 offset;

        private string lineId = null;
        private int pointIdx = 0;
    }

    public class CmdChangeCurveLineDecorateParam : BaseCommand
    {
        public CmdChangeCurveLineDecorateParam(CurveLine line, CurveLineDecorateParam param)
        {
            this.lineId = line.ID;
            // This constructor takes the line's current parameters as the undo state, while the
            // three-argument form lets a caller supply both sets.
            this.oldParam = line.GetDecorateParam();
            this.newParam = param;
        }

        public CmdChangeCurveLineDecorateParam(CurveLine line, CurveLineDecorateParam oParam, CurveLineDecorateParam nParam)
        {
            this.lineId = line.ID;
            this.oldParam = oParam;
            this.newParam = nParam;
        }


        public override void Execute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);
            // Both directions set one parameter set and rebuild, so Execute and UnExecute can be
            // run in turn any number of times.
            line.SetDecorateParam(this.newParam);

            line.Build();
        }

        public override void UnExecute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(this.lineId);
            line.SetDecorateParam(this.oldParam);

            line.Build();
        }

        private string lineId = null;
        private CurveLineDecorateParam oldParam = null;
        private CurveLineDecorateParam newParam = null;
    }

    public class CmdDestoryCurveLine : BaseCommand
    {
        public CmdDestoryCurveLine(CurveLine line)
        {
            // The memento is taken at construction, so undo restores the line as it was then, not
            // as it is when Execute runs.
            this.lineMem = line.CreateMemento();
        }

        public CmdDestoryCurveLine(string id)
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(id);
            this.lineMem = line.CreateMemento();
        }

        public override void Execute()
        {
            ObjectManager.Instance.DestroyObject(this.lineMem.GetID());
        }

        public override void UnExecute()
        {
            // The object is recreated from the memento's type string under its old ID and parent,
            // so commands that stored this ID find it again; the parent must still exist at undo
            // time.
            string type = this.lineMem.MementoType();
            BaseObject parent = ObjectManager.Instance.FindObject(this.lineMem.GetParentID());
            BaseObject obj = ObjectManager.Instance.CreateObject(this.lineMem.GetID(), parent, type);
            obj.RestoreMemento(this.lineMem);

            obj.Build();
        }

        private IMemento lineMem = null;
    }
}
