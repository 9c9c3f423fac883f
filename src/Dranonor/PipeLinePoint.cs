/*
 * Selecting or deselecting one handle shows or hides every loft point of its parent, which is cast
 * to PipeLine and must be one.
 */
using UnityEngine;

namespace Dranonor
{
    public class PipeLinePoint : LoftPoint
    {
        public override void OnSelect()
        {
            base.OnSelect();
            PipeLine pipeLine = parentObject as PipeLine;
            pipeLine.ShowLoftPoints(true);
        }

        public override void OnDeselect()
        {
            base.OnDeselect();
            PipeLine pipeLine = parentObject as PipeLine;
            pipeLine.ShowLoftPoints(false);
        }
    }

}
