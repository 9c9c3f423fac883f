/*
 * Undoable creation of an ArrowLine inside a floor plan, handled as a CurveLine. The vertices are
 * copied into the command's own list, so later changes to the caller's list do not alter a redo.
 * The line ID is generated once in the constructor, so undo and redo destroy and recreate the same
 * ID. GetResult is null until the first Execute and afterwards returns the most recently created
 * line.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace QuameLor.Deploy
{
    public class CmdCreateArrowLine : BaseCommand
    {
        public CmdCreateArrowLine(List<Vector3> vertices, FloorPlan plan, ArrowLineDecorateParam p)
        {
            this.verticesList.Clear();
            for (int i = 0; i < vertices.Count; i++)
            {
                this.verticesList.Add(vertices[i]);
            }

            this.lineId = ObjectManager.Instance.GenObjectID();
            this.planId = plan.ID;
            this.param = p;
        }

        public override void Execute()
        {
            FloorPlan plan = ObjectManager.Instance.FindObject<FloorPlan>(this.planId);

            this.result = ObjectManager.Instance.CreateObject<ArrowLine>(this.lineId, plan) as CurveLine;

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
}
