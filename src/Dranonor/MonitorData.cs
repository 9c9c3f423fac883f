/*
 * Holds the live monitoring values of one scene object and drives two floating panels above it: a
 * data board and an alarm board. Each panel is built from a language-specific prefab the first
 * time it is shown. It is then placed above the owner's collider bounds and parented under the GUI
 * root. setMonitorRespond turns a response config into exact-value tables or sorted numeric
 * thresholds. Update compares realTimeData against those tables and runs the configured command
 * JSON when a value changes. One buffer, shared by both tables, records the last value acted on
 * per name and is cleared whenever the config is replaced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

namespace Dranonor
{
    public class MonitorData
    {
        /// <summary>
        /// Latest value per data name, as strings. Update reads it with the same keys as the
        /// top-level names of the response config.
        /// </summary>
        private Dictionary<string, string> realTimeData = new Dictionary<string, string>();
        private string id;
        private MonitorManager manager;
        private BaseObject owner;
        /// <summary>
        /// Item names persisted by SaveJson and LoadJson. Null until assigned or loaded; while
        /// null, SaveJson writes nothing.
        /// </summary>
        private HashSet<string> items;

        private GameObject boardObj;
        private DataPointPanel boardPanel;

        private GameObject alarmObj;
        private AlarmPanel alarmPanel;

        /// <summary>
        /// Follows only ShowAlarmBoard's last request. ShowAlarmScaleBoard toggles the alarm object
        /// without touching this flag, so the flag can differ from the object's active state.
        /// </summary>
        public bool isAlarm = false;

        /// <summary>
        /// Threshold responses per data name: pairs of (upper bound, command JSON), sorted
        /// ascending by bound in setMonitorRespond.
        /// </summary>
        Dictionary<string, List<KeyValuePair<float, System.Object>>> monitorRespondList;
        /// <summary>
        /// Exact-match responses per data name: value string to command JSON, where the key
        /// "_default_" serves as the fallback.
        /// </summary>
        Dictionary<string, Dictionary<string, System.Object>> monitorRespondDic;

        /// <summary>
        /// Last value per name that Update has already reacted to. Entries stay until
        /// setMonitorRespond clears the buffer, so an unchanged value never re-runs its command.
        /// </summary>
        private Dictionary<string, string> _monitorRespondBuffer = new Dictionary<string, string>();

        public MonitorData(string i, MonitorManager mm)
        {
            id = i;
            manager = mm;
        }

        public string ID
        {
            get { return id; }
        }
        public BaseObject Owner
        {
            get { return owner; }
        }
        public HashSet<string> Items
        {
            get { return items; }
            set { items = value; }
        }
        public Dictionary<string, string> RealTimeData
        {
            get { return realTimeData; }
        }
        /// <summary>
        /// True when either panel exists and is active. Unity's bool conversion of a GameObject
        /// also reports a destroyed panel as false.
        /// </summary>
        public bool BoardSate
        {
            get
            {
                bool b = false;
                if (alarmObj && alarmObj.activeSelf)
                {
                    b = true;
                }
                if (boardObj && boardObj.activeSelf)
                {
                    b = true;
                }
                return b;
            }
        }
        public void SetOwner(BaseObject pm)
        {
            owner = pm;
        }

        /// <summary>
        /// Returns without creating anything when no owner has been set. The board's y is the
        /// owner's position plus the full collider height plus 1.72. For example, a 3-unit-tall
        /// collider on an owner at y=0 puts the board at y=4.72.
        /// </summary>
        private void CreateBoard()
        {
            if (owner == null)
            {
                return;
            }

            string language = "";
            if (Language.language.Equals("en"))
            {
                language = "_en";
            }

            // Under English the prefab name gets an "_en" suffix; every other language uses the
            // unsuffixed prefab.
            GameObject prefab = Resources.Load<GameObject>("UGUI/Prefabs/MonitorData" + language);

            boardObj = GameObject.Instantiate(prefab);
            Bounds bounds = owner.transform.CalculateColliderBounds();
            Vector3 pos = owner.transform.position;
            pos.y += bounds.size.y + 1.72f;
            boardObj.transform.position = pos;
            boardPanel = boardObj.GetComponent<DataPointPanel>();
            boardPanel.ParentSize = bounds.size;

            GameObject go = GUIManager.Instance.UIRoot;
            // Setting transform.parent keeps the world position, so the position computed above
            // survives the move under the UI root.
            boardObj.transform.parent = go.transform;

            // Only placement owners are linked back into the panel, through parentPlacement.
            if (owner.ClsID == ObjectFactory.CLSID_PLACEMENT)
            {
                boardPanel.parentPlacement = owner as Placement;
            }
        }
        /// <summary>
        /// A higher idx gives a lower sortingOrder. For example, idx 0 (order 0) draws above idx 3
        /// (order -3). Only panels that already exist are changed; panels created later keep their
        /// prefab order.
        /// </summary>
        public void SetSort(int idx)
        {
            if (boardPanel)
            {
                boardPanel.DataPointPanelCanvas.sortingOrder = -idx;
            }
            if (alarmPanel)
            {
                alarmPanel.AlarmPanelCanvas.sortingOrder = -idx;
            }
        }
        /// <summary>
        /// Applies a uniform scale to the Root of each panel that exists now. The scale is not
        /// stored, so a panel created afterwards starts at its prefab scale.
        /// </summary>
        public void SetScale(float scale)
        {
            if (boardPanel)
            {
                boardPanel.Root.transform.localScale = new Vector3(scale, scale, scale);
            }
            if (alarmPanel)
            {
                alarmPanel.Root.transform.localScale = new Vector3(scale, scale, scale);
            }
        }
        public void ShowBoard(bool b)
        {
            if (boardObj == null)
            {
                CreateBoard();
            }
            boardObj.SetActive(b);
        }

        /// <summary>
        /// Creates the board if needed, sets its visibility, then pushes icon, type, title and info
        /// into the panel. Non-empty data is also written to the log.
        /// </summary>
        public void ShowBoard(bool b, string icon, string title, string data, string t)
        {
            if (boardObj == null)
            {
                CreateBoard();
            }

            ShowBoard(b);

            if (!string.IsNullOrEmpty(data))
            {
                Debug.Log(data);
            }
            boardPanel.SetIcon(icon);
            boardPanel.SetType(t);
            boardPanel.SetTitle(title);
            boardPanel.SetInfo(data);
        }

        /// <summary>
        /// Uses the same placement rule as CreateBoard, with the AlarmData prefab. It also returns
        /// early without an owner.
        /// </summary>
        private void CreateAlarmBoard()
        {
            if (owner == null)
            {
                return;
            }

            string language = "";
            if (Language.language.Equals("en"))
            {
                language = "_en";
            }

            GameObject prefab = Resources.Load<GameObject>("UGUI/Prefabs/AlarmData" + language);
            alarmObj = GameObject.Instantiate(prefab);

            Bounds bounds = owner.transform.CalculateColliderBounds();
            Vector3 pos = owner.transform.position;
            pos.y += bounds.size.y + 1.72f;
            alarmObj.transform.position = pos;

            GameObject go = GUIManager.Instance.UIRoot;
            alarmObj.transform.parent = go.transform;
            alarmPanel = alarmObj.GetComponent<AlarmPanel>();
            alarmPanel.ParentSize = bounds.size;

            if (owner.ClsID == ObjectFactory.CLSID_PLACEMENT)
            {
                alarmPanel.parentPlacement = owner as Placement;
            }
        }
        /// <summary>
        /// Shows or hides the alarm panel and records the request in isAlarm.
        /// </summary>
        public void ShowAlarmBoard(bool b)
        {
            if (alarmObj == null)
            {
                CreateAlarmBoard();
            }
            alarmObj.SetActive(b);
            isAlarm = b;
        }
        /// <summary>
        /// Shows or hides the alarm panel without changing isAlarm.
        /// </summary>
        public void ShowAlarmScaleBoard(bool b)
        {
            if (alarmObj == null)
            {
                CreateAlarmBoard();
            }
            alarmObj.SetActive(b);
        }
        /// <summary>
        /// Title and text are set before the panel is shown, so it appears already filled in.
        /// </summary>
        public void ShowAlarmBoard(bool b, string title, string text)
        {
            if (alarmObj == null)
            {
                CreateAlarmBoard();
            }
            alarmPanel.SetTitle(title);
            alarmPanel.SetInfo(text);
            ShowAlarmBoard(b);
        }

        /// <summary>
        /// Destroys only the data board. The alarm board stays, and the next ShowBoard builds and
        /// assigns a fresh board and panel.
        /// </summary>
        public void Clear()
        {
            if (boardObj)
            {
                GameObject.Destroy(boardObj);
                boardObj = null;
            }
        }

        /// <summary>
        /// Writes an "items" array property into a JSON object the caller has already opened.
        /// Nothing is written when items is null.
        /// </summary>
        public void SaveJson(JsonWriter jsonWriter)
        {
            if (items != null)
            {
                jsonWriter.WritePropertyName("items");
                jsonWriter.WriteArrayStart();
                foreach (string item in items)
                {
                    jsonWriter.Write(item);
                }
                jsonWriter.WriteArrayEnd();
            }
        }

        /// <summary>
        /// Replaces items with a new set only when "items" is present; otherwise the current set is
        /// kept. Duplicates collapse, so ["a","b","a"] loads as {a,b}.
        /// </summary>
        public void LoadJson(JsonData jsonData)
        {
            if (jsonData.Inst_Object.ContainsKey("items"))
            {
                JsonData itemData = jsonData.Inst_Object["items"];
                items = new HashSet<string>();
                for (int i = 0; i < itemData.Count; i++)
                {
                    string item = itemData[i].ToString();
                    items.Add(item);
                }
            }
        }

        /// <summary>
        /// Each top-level key is a data name. Its object becomes a threshold list if every key
        /// parses as a float; otherwise it becomes an exact-match dictionary. For example,
        /// {"temp":{"30":A,"60":B}} gives the list [(30,A),(60,B)], and
        /// {"state":{"on":C,"_default_":D}} gives a dictionary. One non-numeric key sends the whole
        /// entry to the dictionary, and an empty object becomes an empty dictionary.
        /// </summary>
        public void setMonitorRespond(JsonData jd)
        {
            // Both tables are rebuilt from scratch, so names from an earlier config no longer
            // respond.
            monitorRespondList = new Dictionary<string, List<KeyValuePair<float, object>>>();
            monitorRespondDic = new Dictionary<string, Dictionary<string, object>>();
            foreach (KeyValuePair<string, JsonData> pair in jd.Inst_Object)
            {
                string name = pair.Key;
                JsonData cfgJd = pair.Value;
                List<KeyValuePair<float, object>> conditions = null;

                foreach (KeyValuePair<string, JsonData> cfg in cfgJd.Inst_Object)
                {
                    float parsedKey;
                    bool isf = float.TryParse(cfg.Key, out parsedKey);
                    if (isf == false)
                    {
                        conditions = null;
                        break;
                    }
                    if (conditions == null)
                    {
                        conditions = new List<KeyValuePair<float, object>>();
                    }
                    conditions.Add(new KeyValuePair<float, object>(parsedKey, cfg.Value));
                }
                if (conditions == null)
                {
                    Dictionary<string, System.Object> conds = new Dictionary<string, System.Object>();
                    foreach (KeyValuePair<string, JsonData> cond in cfgJd.Inst_Object)
                    {
                        conds[cond.Key] = cond.Value;
                    }
                    monitorRespondDic[name] = conds;
                }
                else
                {
                    // Sorts ascending by bound so that Update's first-match scan picks the
                    // smallest bound at or above the value.
                    conditions.Sort(
                        delegate (KeyValuePair<float, object> a, KeyValuePair<float, object> b)
                        {
                            if (a.Key > b.Key)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    );
                    monitorRespondList[name] = conditions;
                }
            }
            // 清除缓存
            _monitorRespondBuffer.Clear();
        }

        /// <summary>
        /// Each table is processed only when it is non-empty. Before running commands, Update
        /// stores Owner in slot 0 of the shared "lastMonitorRespondObj" list in ObjectManager's
        /// RunBuffer, so that slot holds this object while its commands run.
        /// </summary>
        public void Update()
        {
            if (monitorRespondDic != null && monitorRespondDic.Count > 0)
            {
                // 设置引用对象
                if (!ObjectManager.Instance.RunBuffer.ContainsKey("lastMonitorRespondObj"))
                {
                    ObjectManager.Instance.RunBuffer["lastMonitorRespondObj"] = new List<BaseObject>() { null };
                }
                (ObjectManager.Instance.RunBuffer["lastMonitorRespondObj"] as List<BaseObject>)[0] = Owner;

                foreach (KeyValuePair<string, Dictionary<string, object>> pair in monitorRespondDic)
                {
                    string name = pair.Key;
                    if (realTimeData.ContainsKey(name))
                    {
                        string value = realTimeData[name];
                        // Skips values that have not changed. On the first pass the buffer is
                        // empty, so any present value runs.
                        if (_monitorRespondBuffer.ContainsKey(name) && _monitorRespondBuffer[name] == value)
                        {
                            continue;
                        }
                        _monitorRespondBuffer[name] = value;

                        // An exact match wins, then "_default_"; otherwise nothing runs. The value
                        // is still buffered, so it is not retried until it changes.
                        if (pair.Value.ContainsKey(value))
                        {
                            CommandManager.Instance.RunJson((JsonData)pair.Value[value], true);
                        }
                        else if (pair.Value.ContainsKey("_default_"))
                        {
                            CommandManager.Instance.RunJson((JsonData)pair.Value["_default_"], true);
                        }
                    }
                }
            }

            if (monitorRespondList != null && monitorRespondList.Count > 0)
            {
                // 设置引用对象
                if (!ObjectManager.Instance.RunBuffer.ContainsKey("lastMonitorRespondObj"))
                {
                    ObjectManager.Instance.RunBuffer["lastMonitorRespondObj"] = new List<BaseObject>() { null };
                }
                (ObjectManager.Instance.RunBuffer["lastMonitorRespondObj"] as List<BaseObject>)[0] = Owner;

                foreach (KeyValuePair<string, List<KeyValuePair<float, object>>> pair in monitorRespondList)
                {
                    string name = pair.Key;
                    if (realTimeData.ContainsKey(name))
                    {
                        string value = realTimeData[name];
                        if (_monitorRespondBuffer.ContainsKey(name) && _monitorRespondBuffer[name] == value)
                        {
                            continue;
                        }
                        _monitorRespondBuffer[name] = value;

                        // Threshold tables need numeric live values; float.Parse throws on text
                        // that is not a number.
                        float v = float.Parse(value);
                        List<KeyValuePair<float, System.Object>> conditions = pair.Value;

                        // Takes the first bound that is at least v, falling back to the last
                        // entry. With bounds 30 and 60: value 10 runs 30's command, 45 runs 60's,
                        // and 75 exceeds every bound and also runs 60's.
                        int idx = conditions.Count - 1;
                        for (int i = 0; i < conditions.Count; i++)
                        {
                            if (v <= conditions[i].Key)
                            {
                                idx = i;
                                break;
                            }
                        }

                        CommandManager.Instance.RunJson((JsonData)conditions[idx].Value, true);
                    }
                }
            }
        }
    }
}
