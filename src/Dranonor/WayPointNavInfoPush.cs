/*
 * Keeps one WayPointNavAgent per pushed key in step with JSON status messages. PushNavInfo parses
 * a message into news. ProcessUpdate then compares news with infos, the last applied state. Keys
 * that disappeared lose their agent, keys whose waypoint name changed retarget their agent, and
 * new keys get an agent added to the object found for them. StartPush rebuilds the navigation
 * tables, and StopPush removes every agent.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    public class WayPointNavInfoPush : MonoBehaviour
    {
        public static WayPointNavInfoPush Instance { get; private set; }

        /// <summary>
        /// LitJson fills these fields by name; wp is a waypoint name, and bi appears only in an
        /// error message.
        /// </summary>
        private class NavInfo
        {
            public string title = string.Empty;
            public string wp = string.Empty;
            public string bi = string.Empty;
        }
        private Dictionary<string, NavInfo> infos = new Dictionary<string, NavInfo>();
        /// <summary>
        /// Refilled on each parse and then compared against infos.
        /// </summary>
        private Dictionary<string, NavInfo> news = new Dictionary<string, NavInfo>();
        /// <summary>
        /// Agents are components on other objects, keyed the same way as infos.
        /// </summary>
        private Dictionary<string, WayPointNavAgent> agents = new Dictionary<string, WayPointNavAgent>();
        
        void Awake()
        {
            Instance = this;
        }

        public void StartPush()
        {
            WayPointNav.regenNavInfo();
        }

        public void StopPush()
        {
            foreach (KeyValuePair<string, WayPointNavAgent> kvp in agents)
            {
                // Only the agent component is destroyed; its target object remains.
                DestroyObject(kvp.Value);
            }
            infos.Clear();
            agents.Clear();
        }

        public void PushNavInfo(string navInfo)
        {
            ParseNavInfo(navInfo);
        }

        void ParseNavInfo(string navInfo)
        {
            news.Clear();
            // Expects an object with a boolean "state" and a "content" object whose members are
            // arrays of NavInfo objects.
            JsonData jreturn = JsonMapper.ToObject(navInfo);

            bool bret = (bool)jreturn["state"];
            // news is already cleared, but ProcessUpdate is not reached, so existing agents stay
            // as they are.
            if (!bret)
            {
                //process fail
                return;
            }

            JsonData jdata = jreturn["content"];
            foreach (KeyValuePair<string, JsonData> kvpCtt in jdata.Inst_Object)
            {
                string key = kvpCtt.Key;
                JsonData temp = kvpCtt.Value;
                if (temp.IsArray)
                {
                    for (int i = 0; i < temp.Count; i++)
                    {
                        NavInfo info = JsonMapper.ToObject<NavInfo>(temp[i].ToJson());
                        news.Add(key, info);
                    }
                }
            }

            ProcessUpdate();
        }

        void ProcessUpdate()
        {
            List<string> temp = new List<string>();
            temp.Clear();
            // Phase one collects the keys that are no longer pushed; they are removed after the
            // loop so the dictionaries are not changed while being enumerated.
            foreach (KeyValuePair<string, NavInfo> kvp in infos)
            {
                if (!news.ContainsKey(kvp.Key))
                {
                    temp.Add(kvp.Key);
                }
            }

            for (int i = 0; i < temp.Count; ++i)
            {
                DestroyObject(agents[temp[i]]);
                infos.Remove(temp[i]);
                agents.Remove(temp[i]);
            }

            temp.Clear();
            foreach (KeyValuePair<string, NavInfo> kvp in news)
            {
                if (infos.ContainsKey(kvp.Key))
                {
                    NavInfo info = kvp.Value;
                    NavInfo lastInfo = infos[kvp.Key];

                    // Retargets only when the waypoint name changed and an agent exists. Other
                    // field changes are ignored, because infos keeps the old object.
                    if (info.wp != lastInfo.wp && agents.ContainsKey(kvp.Key))
                    {
                        WayPoint wp = WayPointNav.getWayPoint(info.wp);
                        if (wp)
                        {
                            agents[kvp.Key].setDestWayPoint(wp);
                            agents[kvp.Key].Run();
                            // Updated only after a successful lookup, so an unknown name is
                            // retried on the next push.
                            lastInfo.wp = info.wp;
                        }
                        else
                        {
                            Debug.LogWarning("The Dest WayPoint: " + info.wp + " is  invalid!");
                        }
                    }
                }
                else
                {
                    temp.Add(kvp.Key);
                }
            }

            for (int i = 0; i < temp.Count; ++i)
            {
                NavInfo info = news[temp[i]];
                // The key is looked up as a user object ID.
                GameObject target = FindTargetObj(null, temp[i]);
                if (null == target)
                {
                    Debug.LogError("Don't find the bundle by ID: " + info.bi);
                    // Stops handling the remaining new keys for this push. None of them enter
                    // infos, so they are tried again on the next push.
                    break;
                }
                infos.Add(temp[i], info);
                if (target)
                {
                    CreateAgent(target, temp[i], info.title, info.wp);
                }
            }
        }

        /// <summary>
        /// A non-empty id searches ObjectManager, otherwise userId searches UserObjectManager;
        /// returns null when nothing is found.
        /// </summary>
        GameObject FindTargetObj(string id, string userId)
        {
            BaseObject bObj = null;

            if (!string.IsNullOrEmpty(id))
            {
                bObj = ObjectManager.Instance.FindObject(id);
            }
            else
            {
                bObj = UserObjectManager.Instance.FindObject(userId);
                if (null != bObj)
                {
                    id = bObj.ID;
                }
            }

            return null != bObj ? bObj.gameObject : null;
        }

        void CreateAgent(GameObject target, string key, string title, string wpName)
        {
            if (target && !agents.ContainsKey(key))
            {
                WayPointNavAgent agent = target.AddComponent<WayPointNavAgent>();
                // Registered even when the waypoint name is unknown. That agent then has no start,
                // so a later setDestWayPoint places it directly on the new waypoint.
                agents.Add(key, agent);

                WayPoint anchor = WayPointNav.getWayPoint(wpName);
                if (anchor)
                {
                    // Equal start and end give the route [A, A]; the agent jumps there and raises
                    // ArriveDest on its first frame.
                    agent.setStartEndWayPoint(anchor, anchor);
                    agent.Run();
                }
                else
                {
                    Debug.LogWarning("The Dest WayPoint: " + wpName + " is  invalid!");
                }
            }
        }
    }
}
