/*
 * Undoable command that creates an ArrowDataLine on a floor plan from vertices and decoration
 * parameters. The constructor copies the vertices and reserves an object ID. Execute creates the
 * line under the plan found by ID, applies the parameters, adds the points in order and builds it,
 * and UnExecute destroys the object with that ID.
 */
using UnityEngine;
using Dranonor;
using System.Collections.Generic;
using LitJson;

namespace GallaTo
{
    public class CmdCreateArrowDataLine : BaseCommand
    {
        private string planId;
        private CurveLine result;
        private string lineId;

        private CurveLineDecorateParam param;

        private List<Vector3> verticesList = new List<Vector3>();

        public CmdCreateArrowDataLine(List<Vector3> vertices, FloorPlan plan, ArrowLineDecorateParam p)
        {
            // Vertices are copied into a private list, so later changes to the caller's list do
            // not alter what a redo creates.
            verticesList.Clear();
            for (int i = 0; i < vertices.Count; i++)
            {
                verticesList.Add(vertices[i]);
            }
            // The ID is generated once, so each redo recreates the line under the same ID.
            lineId = ObjectManager.Instance.GenObjectID();
            planId = plan.ID;
            param = p;
        }

        public override void Execute()
        {
            var parent = ObjectManager.Instance.FindObject<FloorPlan>(planId);
            result = ObjectManager.Instance.CreateObject<ArrowDataLine>(lineId, parent);
            // The parameters are set before any point is added, so they are in place when Build
            // runs.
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
