/*
 * Command that destroys all selected wall corners as one undoable step. At construction it builds
 * one CmdDestroyWallCorner for each tagged corner in the current selection. Execute clears the
 * selection and then runs each inner command. UnExecute undoes the inner commands in the same
 * order and then reselects each corner by ID.
 */
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
    class CmdDestroyWallCornerSelection : BaseCommand
    {
        public CmdDestroyWallCornerSelection()
        {
            for (int i = 0; i < Selector.Instance.SelectedList.Count; ++i)
            {
                BaseObject bo = Selector.Instance.SelectedList[i].GetComponent<BaseObject>();
                // Only objects tagged as wall corners are taken; any other object in the selection
                // is skipped.
                if (bo.CompareTag(Dranonor.WallCorner.TAG))
                {
                    WallCorner wallCorner = bo.GetComponent<WallCorner>();
                    destroyCmds.Add(new CmdDestroyWallCorner(wallCorner));
                    mIDList.Add(bo.ID);
                }
            }
        }

        public override void Execute()
        {
            Selector.Instance.ClearSelection();
            for (int i = 0; i < destroyCmds.Count; ++i)
            {
                destroyCmds[i].Execute();
            }
        }

        public override void UnExecute()
        {
            for (int i = 0; i < destroyCmds.Count; ++i)
            {
                destroyCmds[i].UnExecute();
            }

            for (int i = 0; i < mIDList.Count; ++i)
            {
                WallCorner res = ObjectManager.Instance.FindObject<WallCorner>(mIDList[i]);
                Selector.Instance.Select(res);
            }
        }

        /// <summary>
        /// Holds the inner commands and the IDs of their corners, filled in matching order.
        /// </summary>
        List<BaseCommand> destroyCmds = new List<BaseCommand>();
        List<string> mIDList = new List<string>();
    }
}
