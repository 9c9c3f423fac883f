/*
 * Finds which of the targeted video probes have a given target inside their view frustum and saves
 * those probes into toBuffer. FromJson picks one of three targets by key precedence, recording the
 * choice in mode: a point ("pos"), an object looked up by user ID ("objUID"), or a list of points
 * ("posList"). Execute filters the found objects down to VideoProbe components and dispatches to
 * the matching CheckViewFrustum overload. UnExecute does nothing.
 */
using System.Collections.Generic;

using UnityEngine;

using LitJson;

namespace Dranonor
{
    public class CmdVideoProbeCollision : ObjectCommand
    {
        /// <summary>
        /// -1 means no usable target was parsed; 0 uses position, 1 uses objID and 2 uses posList.
        /// </summary>
        int mode = -1;
        Vector3 position = Vector3.zero;
        string objID = string.Empty;
        List<Vector3> posList = new List<Vector3>();

        public CmdVideoProbeCollision()
        {
            
        }

        public override void Execute()
        {
            // Nothing is checked or saved when FromJson found none of the keys or when "posList"
            // was not an array.
            if (mode == -1)
            {
                return;
            }

            List<BaseObject> objList = this.FindObjects();

            if (objList.Count == 0)
            {
                Debug.Log("CmdVideoProbeFlash : don't find  BaseObject");
                return;
            }

            List<VideoProbe> probes = new List<VideoProbe>();
            for (int i = 0; i < objList.Count; i++)
            {
                BaseObject obj = objList[i];
                // An object must both carry the video probe class ID and have a VideoProbe
                // component; failing either check logs a message and skips it.
                if (obj.ClsID != ObjectFactory.CLSID_VIDEOPROBE)
                {
                    Debug.Log("target isn't a VideoProbe");
                    continue;
                }

                VideoProbe probe = obj.GetComponent<VideoProbe>();
                if (probe == null)
                {
                    Debug.Log("VideoProbe is null");
                    continue;
                }
                probes.Add(probe);
            }

            
            // If no object passed the filter, the chosen overload still runs with an empty probe
            // list and saves an empty result.
            if (mode == 0)
            {
                CheckViewFrustum(probes, position);
            }
            else if (mode == 1)
            {
                // An empty ID, or an ID that UserObjectManager cannot resolve, ends Execute
                // without calling SaveToBuffer.
                if (!string.IsNullOrEmpty(objID))
                {
                    BaseObject bo = UserObjectManager.Instance.FindObject(objID);
                    if (bo == null)
                    {
                        Debug.Log("don't find the object by userID: " + objID);
                        return;
                    }
                    CheckViewFrustum(probes, bo);
                }
            }
            else if (mode == 2)
            {
                CheckViewFrustum(probes, posList);
            }
        }

        public override void UnExecute()
        {

        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);

            // position is not reset here, but it is read only in mode 0, and mode 0 is set only
            // after position is assigned.
            mode = -1;
            objID = string.Empty;
            posList.Clear();

            // The keys are checked in order and only one is used: when "pos" is present, "objUID"
            // and "posList" are ignored.
            if (jsonData.ContainsKey("pos"))
            {
                position = Util.JsonToVector3(jsonData["pos"]);
                mode = 0;
            }
            else if (jsonData.ContainsKey("objUID"))
            {
                objID = jsonData["objUID"].ToString();
                mode = 1;
            }
            else if (jsonData.ContainsKey("posList"))
            {
                JsonData posListData = jsonData["posList"];
                if (!posListData.IsArray)
                {
                    Debug.Log("posList isn't an array");
                    return;
                }

                for (int i = 0; i < posListData.Count; i++)
                {
                    posList.Add(Util.JsonToVector3(posListData[i]));
                }

                mode = 2;
            }
        }

        private void CheckViewFrustum(List<VideoProbe> probeList, Vector3 pos)
        {
            List<BaseObject> retList = new List<BaseObject>();
            for (int i = 0; i < probeList.Count; i++)
            {
                if (probeList[i].CheckViewFrustum(pos))
                {
                    retList.Add(probeList[i]);
                    Debug.Log("cam: " + probeList[i].UserID);
                }
            }

            SaveToBuffer(toBuffer, retList);
        }

        private void CheckViewFrustum(List<VideoProbe> probeList, BaseObject bo)
        {
            List<BaseObject> retList = new List<BaseObject>();
            for (int i = 0; i < probeList.Count; i++)
            {
                if (probeList[i].CheckViewFrustum(bo))
                {
                    retList.Add(probeList[i]);
                    Debug.Log("cam: " + probeList[i].UserID);
                }
            }

            SaveToBuffer(toBuffer, retList);
        }

        /// <summary>
        /// A probe is added at most once, because the inner loop stops at the first point inside
        /// its frustum. Example: with path p0, p1, p2, a probe that sees p1 is added after checking
        /// p0 and p1, and p2 is never tested for it.
        /// </summary>
        private void CheckViewFrustum(List<VideoProbe> probeList, List<Vector3> path)
        {
            List<BaseObject> retList = new List<BaseObject>();
            for (int i = 0; i < probeList.Count; i++)
            {
                for (int j = 0; j < path.Count; j++)
                {
                    if (probeList[i].CheckViewFrustum(path[j]))
                    {
                        retList.Add(probeList[i]);
                        Debug.Log("cam: " + probeList[i].UserID );
                        break;
                    }
                }
            }

            SaveToBuffer(toBuffer, retList);
        }
    }
}
