/*
 * Command that destroys, as one undoable step, each selected object that has a Wall component,
 * using one CmdDestroyWall per wall found in the selection at construction. Execute clears the
 * selection before running the inner commands. UnExecute undoes them in the same order and then
 * reselects the walls by ID.
 */
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
    class CmdDestroyWallSelection : BaseCommand
    {
        public CmdDestroyWallSelection()
        {
            for (int i = 0; i < Selector.Instance.SelectedList.Count; ++i)
            {
                BaseObject bo = Selector.Instance.SelectedList[i].GetComponent<BaseObject>();
                Wall wall = bo.GetComponent<Wall>();
                // Selected objects without a Wall component are left out.
                if (wall != null)
                {
                    destroyCmds.Add(new CmdDestroyWall(wall));
                    idList.Add(wall.ID);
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

            for (int i = 0; i < idList.Count; ++i)
            {
                // Each wall is found again by its ID after the inner commands have been undone.
                Wall wall = ObjectManager.Instance.FindObject<Wall>(idList[i]);
                Selector.Instance.Select(wall);
            }
        }

        private List<string> idList = new List<string>();
        private List<BaseCommand> destroyCmds = new List<BaseCommand>();
    }
}
