/*
 * Resets the editing scene to an empty world. It clears the command history, destroys all objects
 * and placemarks, creates the empty world and people again, and stops the camera's flight and
 * pause.
 */
using UnityEngine;
using Dranonor;
using System.Collections.Generic;

namespace GallaTo
{
    class CmdResetDebugScene : BaseCommand
    {
        public CmdResetDebugScene()
        {
        }

        public override void Execute()
        {
            // History is cleared first, so nothing done before the reset can be undone after it.
            CommandManager.Instance.Clear();
            ObjectManager.Instance.DestroyAllObjects();

            if (PlacemarkManager.Instance.PlacemarkDict.Count != 0)
            {
                // Keys are copied to a list first, so placemarks are destroyed without enumerating
                // the dictionary at the same time.
                List<string> delplacemarkIdList = new List<string>();
                foreach (var key in PlacemarkManager.Instance.PlacemarkDict.Keys)
                {
                    delplacemarkIdList.Add(key);
                }
                for (int i = 0; i < delplacemarkIdList.Count; i++)
                {
                    PlacemarkManager.Instance.DestroyPlacemark(delplacemarkIdList[i]);
                }
            }

            // The running app must be an EditApp, or the cast throws.
            EditApp editApp = (EditApp)BaseApp.Instance;
            editApp.CreateEmptyWorld();
            editApp.CreatePeople();

            OrbitCamera.Instance.StopFlying();
            if (OrbitCamera.Instance.Pause)
            {
                OrbitCamera.Instance.Pause = false;
            }

        }

        /// <summary>
        /// There is no earlier state to return to, because the history and all objects are already
        /// gone.
        /// </summary>
        public override void UnExecute()
        {
            //not really undo
        }
    }
}
