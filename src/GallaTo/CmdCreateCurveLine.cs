/*
 * Undoable command that creates a plain CurveLine on a floor plan from copied vertices and
 * decoration parameters. Execute creates it under the plan found by ID, adds each point in order,
 * and builds once at the end; UnExecute destroys the object with the reserved ID.
 */
using UnityEngine;
using Dranonor;
using System.Collections.Generic;
using LitJson;

namespace GallaTo
{
    public class CmdCreateCurveLine : BaseCommand
    {
        private string planId;
        private CurveLine result;
        private string lineId;

        private CurveLineDecorateParam param;

        private List<Vector3> verticesList = new List<Vector3>();

        public CmdCreateCurveLine(List<Vector3> vertices, FloorPlan plan, CurveLineDecorateParam p) 
        {
            // The copy keeps the command independent of later edits to the caller's list.
            verticesList.Clear();
            for (int i = 0; i < vertices.Count; i++) 
            {
                verticesList.Add(vertices[i]);
            }
            // Generated once here, so every Execute creates the line under the same ID that
            // UnExecute destroys.
            lineId = ObjectManager.Instance.GenObjectID();
            planId = plan.ID;
            param = p;
        }

        public override void Execute()
        {
            var parent = ObjectManager.Instance.FindObject<FloorPlan>(planId);
            result = ObjectManager.Instance.CreateObject<CurveLine>(lineId, parent);
            result.SetDecorateParam(param);

            for (int i = 0; i < verticesList.Count; i++) 
            {
                // Points are appended in list order, so the first vertex becomes point 0.
                result.AddPoint(verticesList[i]);
            }

            result.Build();
        }

        public override void UnExecute()
        {
            ObjectManager.Instance.DestroyObject(lineId);
        }

        public CurveLine GetResult() { return result; }
    }
}
