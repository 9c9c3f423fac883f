/*
 * Undoable swap of an arrow line's decoration parameters: Execute applies the new set and
 * UnExecute the old one, each time looking the line up by ID and rebuilding it so the change
 * appears.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo
{
    public class CmdChangeArrowLineDecorateParam : BaseCommand
    {
        private string lineId;
        private ArrowLineDecorateParam oldParam;
        private ArrowLineDecorateParam newParam;

        public CmdChangeArrowLineDecorateParam(ArrowLine line, ArrowLineDecorateParam param) 
        {
            lineId = line.ID;
            // The old state is read from the line at construction, so build the command before
            // changing the line; the as-cast gives null when the line's parameters are of another
            // type.
            oldParam = line.GetDecorateParam() as ArrowLineDecorateParam;
            newParam = param;
        }

        /// <summary>
        /// Takes the old state from the caller, so the line's current parameters are not read.
        /// </summary>
        public CmdChangeArrowLineDecorateParam(ArrowLine line, ArrowLineDecorateParam oParam, ArrowLineDecorateParam nParam)
        {
            lineId = line.ID;
            oldParam = oParam;
            newParam = nParam;
        }

        public override void Execute()
        {
            ArrowLine line = ObjectManager.Instance.FindObject<ArrowLine>(lineId);
            line.SetDecorateParam(newParam);
            line.Build();
        }

        public override void UnExecute()
        {
            ArrowLine line = ObjectManager.Instance.FindObject<ArrowLine>(lineId);
            line.SetDecorateParam(oldParam);
            line.Build();
        }
    }
}
