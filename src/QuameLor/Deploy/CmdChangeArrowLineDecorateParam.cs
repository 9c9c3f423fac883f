/*
 * An undoable command that swaps an arrow line's decoration parameters. It keeps the line's ID
 * along with the old and new parameter sets. Execute or UnExecute finds the line again by ID,
 * applies one of the sets and rebuilds the line.
 */
using UnityEngine;
using Dranonor;

namespace QuameLor.Deploy
{
    public class CmdChangeArrowLineDecorateParam : BaseCommand
    {
        public CmdChangeArrowLineDecorateParam(ArrowLine line, ArrowLineDecorateParam param)
        {
            this.lineId = line.ID;
            // The as cast yields null when the line's current parameters are not an
            // ArrowLineDecorateParam, and UnExecute would then set null.
            this.oldParam = line.GetDecorateParam() as ArrowLineDecorateParam;
            this.newParam = param;
        }

        public CmdChangeArrowLineDecorateParam(ArrowLine line, ArrowLineDecorateParam oParam, ArrowLineDecorateParam nParam)
        {
            this.lineId = line.ID;
            this.oldParam = oParam;
            this.newParam = nParam;
        }


        public override void Execute()
        {
            ArrowLine line = ObjectManager.Instance.FindObject<ArrowLine>(this.lineId);
            line.SetDecorateParam(this.newParam);

            line.Build();
        }

        public override void UnExecute()
        {
            ArrowLine line = ObjectManager.Instance.FindObject<ArrowLine>(this.lineId);
            line.SetDecorateParam(this.oldParam);

            line.Build();
        }

        private string lineId = null;
        private ArrowLineDecorateParam oldParam = null;
        private ArrowLineDecorateParam newParam = null;
    }
}
