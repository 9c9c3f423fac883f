using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Keeps the monitor data of every monitored object by id, lets each one react to its latest
    /// values once a frame, and lists the data item names in use (settingList) for the menus.
    /// </summary>
    public class MonitorManager : MonoBehaviour
    {
        public static MonitorManager Instance { get; private set; }

        /// <summary>
        /// Item names offered as data point types, in the order first met by BuildItemData.
        /// </summary>
        public List<string> settingList = new List<string>();

        private Dictionary<string, MonitorData> dataDict = new Dictionary<string, MonitorData>();
        private List<MonitorData> dataList = new List<MonitorData>();

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Returns the data already kept for id, or a new one whose owner is the object with that
        /// id. An owner not yet registered is looked up again on later frames.
        /// </summary>
        public MonitorData CreateData(string id)
        {
            MonitorData data;
            if (dataDict.TryGetValue(id, out data))
            {
                return data;
            }
            data = new MonitorData(id, this);
            ResolveOwner(data);
            dataDict[id] = data;
            dataList.Add(data);
            return data;
        }

        public void DestroyData(MonitorData data)
        {
            if (data == null)
            {
                return;
            }
            data.Clear();
            dataList.Remove(data);
            MonitorData kept;
            if (dataDict.TryGetValue(data.ID, out kept) && kept == data)
            {
                dataDict.Remove(data.ID);
            }
        }

        /// <summary>
        /// Rebuilds settingList from the items every monitored object declares.
        /// </summary>
        public void BuildItemData()
        {
            settingList.Clear();
            for (int i = 0; i < dataList.Count; i++)
            {
                HashSet<string> items = dataList[i].Items;
                if (items == null)
                {
                    continue;
                }
                foreach (string item in items)
                {
                    if (!settingList.Contains(item))
                    {
                        settingList.Add(item);
                    }
                }
            }
        }

        private void ResolveOwner(MonitorData data)
        {
            if (data.Owner != null || ObjectManager.Instance == null || string.IsNullOrEmpty(data.ID))
            {
                return;
            }
            BaseObject owner = ObjectManager.Instance.FindObject(data.ID);
            if (owner != null)
            {
                data.SetOwner(owner);
            }
        }

        void Update()
        {
            // A copy, since a response command may destroy objects and with them their data.
            List<MonitorData> list = new List<MonitorData>(dataList);
            for (int i = 0; i < list.Count; i++)
            {
                ResolveOwner(list[i]);
                list[i].Update();
            }
        }
    }
}
