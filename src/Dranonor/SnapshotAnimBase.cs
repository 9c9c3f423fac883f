/*
 * Animation playback object whose members perform no work. Load, Play and the playback queries all
 * return false, and Update, Stop, PauseOp, ContinueOp and Reset have empty bodies. The
 * parameterless Play and Stop only forward to Play(0) and Stop(true).
 */
using UnityEngine;
using LitJson;

namespace Dranonor
{
    public class SnapshotAnimBase
    {
        public SnapshotAnimBase()
        {

        }
	
        public void Update()
        {
        }
        public bool Load(string url)
        {
                return false;
        }

        public bool Play()
        {
            return Play(0);
        }

        public bool Play(int startkey)
        {
            return false;
        }
        public void Stop()
        {
            Stop(true);
        }
        public void Stop(bool isFireEvent)
        {
        }

        public bool IsPlayOk()
        {
            return false;
        }
        public bool IsPlaying()
        {
            return false;
        }
        public void PauseOp()
        {
        }
        public void ContinueOp()
        {
        }
        public void Reset()
        {
        }
    }
}
