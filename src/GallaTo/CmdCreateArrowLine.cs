/*
 * Undoable command that creates an ArrowLine on a floor plan. The vertices are copied and an ID is
 * reserved at construction. Execute creates the line under the plan, sets the decoration
 * parameters, adds the points in order and builds it, and UnExecute destroys it by ID.
 */
using UnityEngine;
using Dranonor;
using System.Collections.Generic;
using LitJson;

namespace GallaTo
{
    public class CmdCreateArrowLine : BaseCommand
    {
        private string planId;
        private CurveLine result;
        private string lineId;

        private CurveLineDecorateParam param;

        private List<Vector3> verticesList = new List<Vector3>();

        public CmdCreateArrowLine(List<Vector3> vertices, FloorPlan plan, ArrowLineDecorateParam p)
        {
            // Copies the caller's vertices, so a redo uses the points as they were when the
            // command was made.
            verticesList.Clear();
            for (int i = 0; i < vertices.Count; i++) 
            {
                verticesList.Add(vertices[i]);
            }
            // A fixed ID lets undo destroy this exact line and lets redo recreate it with the same
            // identity.
            lineId = ObjectManager.Instance.GenObjectID();
            planId = plan.ID;
            param = p;
        }

        public override void Execute()
        {
            var parent = ObjectManager.Instance.FindObject<FloorPlan>(planId);
            result = ObjectManager.Instance.CreateObject<ArrowLine>(lineId, parent);
            // The parameters are applied before the points and the single Build call.
            result.SetDecorateParam(param);

            for (int i = 0; i < verticesList.Count; i++)
            {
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
