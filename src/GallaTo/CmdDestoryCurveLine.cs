/*
 * Undoable deletion of a curve line that holds only a memento taken at construction: Execute
 * destroys the object with the memento's ID, and UnExecute recreates it under the recorded parent,
 * restores it and builds it.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace GallaTo
{
    public class CmdDestoryCurveLine:BaseCommand
    {
        private IMemento lineMem;

        public CmdDestoryCurveLine(CurveLine line) 
        {
            lineMem = line.CreateMemento();
        }

        public CmdDestoryCurveLine(string id) 
        {
            CurveLine line = ObjectManager.Instance.FindObject<CurveLine>(id);
            lineMem = line.CreateMemento();
        }

        public override void Execute()
        {
            ObjectManager.Instance.DestroyObject(lineMem.GetID());
        }

        public override void UnExecute()
        {
            string type = lineMem.MementoType();

            BaseObject parent = ObjectManager.Instance.FindObject(lineMem.GetParentID());
            // Creating by the memento's type string recreates the same concrete class that was
            // saved, with the same ID.
            var line = ObjectManager.Instance.CreateObject(lineMem.GetID(), parent, type);

            line.RestoreMemento(lineMem);
            line.Build();
        }
    }
}
