/*
 * Undoable swap of a curve line's decoration parameters, mirroring the arrow-line command: the
 * line is found by ID on each run, given the new or the old set, and rebuilt.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo
{
    public class CmdChangeCurveLineDecorateParam : BaseCommand
    { 
        private string lineId;
        private CurveLineDecorateParam oldParam;
        private CurveLineDecorateParam newParam;

        public CmdChangeCurveLineDecorateParam(CurveLine line, CurveLineDecorateParam param) 
        {
            lineId = line.ID;
            // Captures the parameters the line holds right now as the undo state, so the command
            // must be built before the line is changed.
            oldParam = line.GetDecorateParam();
            newParam = param;
        }

        /// <summary>
        /// The caller supplies both states, and the line's current parameters are ignored.
        /// </summary>
        public CmdChangeCurveLineDecorateParam(CurveLine line, CurveLineDecorateParam oParam, CurveLineDecorateParam nParam)
        {
            lineId = line.ID;
            oldParam = oParam;
            newParam = nParam;
        }

        public override void Execute()
        {
            CurveLine line =  ObjectManager.Instance.FindObject<CurveLine>(lineId);
            line.SetDecorateParam(newParam);
            line.Build();
        }

        public override void UnExecute()
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(lineId);
            line.SetDecorateParam(oldParam);
            line.Build();
        }
    }
}
