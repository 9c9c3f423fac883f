/*
 * Changes the user IDs of one or more objects and can undo the change. Three parallel lists are
 * indexed together: object ID, old user ID and new user ID. Each constructor records the old user
 * IDs when the command is built. Execute and UnExecute look every object up again by its ID on
 * each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    public class CmdChangeUserID : BaseCommand
    {
        private List<string> ids = new List<string>();
        private List<string> oldUIDs = new List<string>();
        private List<string> newUIDs = new List<string>();

        public CmdChangeUserID(BaseObject bo, string newUID)
            : base()
        {
            if (bo == null)
                return;
            ids.Add(bo.ID);
            newUIDs.Add(newUID);
            oldUIDs.Add(bo.UserID);
        }

        public CmdChangeUserID(List<BaseObject> bos, List<string> newUids)
            : base()
        {
            // When the two lists differ in length nothing is recorded, so Execute and UnExecute
            // have nothing to do.
            if (bos.Count != newUids.Count)
                return;
            for (int i = 0; i < bos.Count; ++i)
            {
                if (bos[i] == null) continue;
                ids.Add(bos[i].ID);
                newUIDs.Add(newUids[i]);
                oldUIDs.Add(bos[i].UserID);
            }
        }

        public CmdChangeUserID(Dictionary<string, BaseObject> objDict)
            : base()
        {
            // Here the dictionary key is the new user ID, and the value is the object that
            // receives it.
            foreach (var pair in objDict)
            {
                ids.Add(pair.Value.ID);
                newUIDs.Add(pair.Key);
                oldUIDs.Add(pair.Value.UserID);
            }
        }

        public override void Execute()
        {
            for (int i = 0; i < ids.Count; ++i)
            {
                BaseObject bo = ObjectManager.Instance.FindObject(ids[i]);
                bo.UserID = newUIDs[i];
            }
        }

        public override void UnExecute()
        {
            for (int i = 0; i < ids.Count; ++i)
            {
                BaseObject bo = ObjectManager.Instance.FindObject(ids[i]);
                bo.UserID = oldUIDs[i];
            }
        }
    }
}
