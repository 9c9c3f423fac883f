/*
 * An undoable command that creates an ArrowDataLine in a floor plan from a vertex list and
 * decoration parameters. The constructor copies the vertices and reserves the new line's ID once,
 * so every Execute, including a redo after UnExecute, recreates the line under that same ID and
 * commands holding it still find it. Execute creates the object, sets the parameters, adds the
 * points in order and builds; UnExecute destroys it by ID.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace QuameLor.Deploy
{
    public class CmdCreateArrowDataLine : BaseCommand
    {
        public CmdCreateArrowDataLine(List<Vector3> vertices, FloorPlan plan, ArrowLineDecorateParam p)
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

            this.result = ObjectManager.Instance.CreateObject<ArrowDataLine>(this.lineId, plan) as CurveLine;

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
