/*
 * Receives MQTT messages and turns them into commands, object data and monitor values. Connect
 * opens a client; when the connect event fires, it subscribes to Topics. Each published payload is
 * decoded as UTF-8 and queued under a lock, and so is any text passed to PushSimulateData. Update
 * empties the queue on Unity's main thread and passes each message to HandleMessage. HandleMessage
 * routes a message by its "type" key or treats its keys as object ids, and it also runs the
 * message as a command when it has a "cmd" key.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LitJson;
using Scorpio;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using UnityEngine;
using ScriptManager = Dranonor.ScriptManager;
using Dranonor;
using Security = UnityEngine.Security;

namespace QuameLor {
    public class WebServer : MonoBehaviour {

        /// <summary>
        /// Set in Awake, so it stays null until a WebServer has woken; a later instance replaces
        /// it.
        /// </summary>
        public static WebServer Instance { get; private set; }

        /// <summary>
        /// MQTT客户端
        /// </summary>
        private MqttClient           client;
        private bool                 simulated;
        private string[]             topics;
        [SerializeField] private string host = "192.168.1.51";
        [SerializeField] private int    port = 1883;

        /// <summary>
        /// guard protects messageQueue, which the client callback and PushSimulateData fill and
        /// Update empties.
        /// </summary>
        private object                   guard        = new object();
        private Queue<string>            messageQueue = new Queue<string>();

        /// <summary>
        /// MQTT服务器地址http://tools.m2m.io/mqtt/#
        /// </summary>
        public string Host {
            get { return host; }
            set { host = value; }
        }

        /// <summary>
        /// 端口
        /// </summary>
        public int Port {
            get { return port; }
            set { port = value; }
        }

        public bool Simulated {
            get { return simulated; }
            set { simulated = value; }
        }

        /// <summary>
        /// 订阅的内容
        /// </summary>
        public string[] Topics {
            get { return topics; }
            set { topics = value; }
        }

        void Awake() {
            Instance = this;
        }

        void Start() {
            
        }

        public void Connect() {
            Debug.Log("Ready to Connect MQTT Server: "+host);
            if (string.IsNullOrEmpty(host)) return;
            // Requests Unity's socket policy from the host on port 843 before the client is
            // created.
            Security.PrefetchSocketPolicy(host, 843);
            // IPAddress.Parse accepts only a numeric address, so host must be an IP address and
            // not a host name.
            client = new MqttClient(IPAddress.Parse(host), port, false, null);
            client.MyConnectReceived    += OnConnectedReceived;
            client.MqttMsgPublishReceived         += OnPublishReceived;

            // A new GUID gives each connection its own client id.
            string clientId = Guid.NewGuid().ToString();
            client.Connect(clientId, "<mqtt-user>", "<mqtt-password>");
        }

        public void Disconnect() {
            if (client != null) {
                client.Disconnect();
                client = null;
            }
        }

        private void OnConnectedReceived() {
            // Subscribes only if the client reports a connection. Every topic is requested with
            // QoS exactly once.
            if (!client.IsConnected) return;
            Debug.Log("MQTT Server Connected!");
            if (topics.Length > 0) {
                var qosLevels = new byte[topics.Length];
                for (int i = 0; i < qosLevels.Length; ++i) qosLevels[i] = MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE;
                client.Subscribe(topics, qosLevels);
            }
        }

        private void OnPublishReceived(object sender, MqttMsgPublishEventArgs e) {
            string message = Encoding.UTF8.GetString(e.Message);
            // Runs in the client's callback and only enqueues the message, leaving the handling to
            // Update.
            lock (guard) {
                messageQueue.Enqueue(message);
            }
        }

        /// <summary>
        /// Injects a message as if it had been received; it goes through the same queue and
        /// handling.
        /// </summary>
        public void PushSimulateData(string simMsg) {
            lock (guard) {
                messageQueue.Enqueue(simMsg);
            }
        }

        private void OnDisable() {
            Disconnect();
        }

        private ScriptTable CreateTableData(JsonData jsonData) {
            // Returns null for anything that is not a JSON object. Nested objects and arrays are
            // converted recursively. Ints and longs become doubles, so 3 becomes 3.0. Values of
            // any other kind, such as JSON null, are left out of the table.
            if (!jsonData.IsObject) return null;
            var script = ScriptManager.GetInstance().GetScript();
            var table  = script.CreateTable();
            foreach (var value in jsonData.Inst_Object) {
                var          key  = value.Key.ToString();
                ScriptObject data = null;
                if (value.Value.IsObject) {
                    data = CreateTableData(value.Value);
                }else if (value.Value.IsArray) {
                    data = CreateArrayData(value.Value);
                }
                else if (value.Value.IsString) {
                    string svalue = value.Value.ToString();
                    data = script.CreateString(svalue);
                }
                else if (value.Value.IsInt || value.Value.IsLong) {
                    double ivalue = value.Value.IsInt ? (int) value.Value : (long) value.Value;
                    data = script.CreateDouble(ivalue);
                }
                else if (value.Value.IsDouble) {
                    double db = (double) value.Value;
                    data = script.CreateDouble(db);
                }
                else if (value.Value.IsBoolean) {
                    bool b = (bool) value.Value;
                    data = script.CreateBool(b);
                }

                if (data != null) {
                    table.SetValue(key, data);
                }
            }

            return table;
        }

        private ScriptArray CreateArrayData(JsonData jsonData) {
            if (!jsonData.IsArray) return null;
            var script = ScriptManager.GetInstance().GetScript();
            var array = script.CreateArray();
            // Mirrors CreateTableData by index; an element of an unhandled kind is not set at its
            // index.
            for (int i = 0; i < jsonData.Count; ++i) {
                var value = jsonData[i];
                ScriptObject data = null;
                if (value.IsObject) {
                    data = CreateTableData(value);
                } else if (value.IsArray) {
                    data = CreateArrayData(value);
                }
                else if (value.IsString) {
                    string svalue = value.ToString();
                    data = script.CreateString(svalue);
                }
                else if (value.IsInt || value.IsLong) {
                    double ivalue = value.IsInt ? (int)value : (long)value;
                    data = script.CreateDouble(ivalue);
                }
                else if (value.IsDouble) {
                    double db = (double)value;
                    data = script.CreateDouble(db);
                }
                else if (value.IsBoolean) {
                    bool b = (bool)value;
                    data = script.CreateBool(b);
                }

                if (data != null) {
                    array.SetValue(i, data);
                }
            }

            return array;
        }

        void Update() {
            // The lock is held while every queued message is handled, so callbacks that enqueue
            // wait until the queue is empty. An exception from one message is logged, and the
            // remaining messages still run.
            lock (guard) {
                while (messageQueue.Count > 0) {
                    string message  = this.messageQueue.Dequeue();
                    try {
                        HandleMessage(message);
                    }
                    catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private void HandleMessage(string message) {
                    var    json     = LitJson.JsonMapper.ToObject(message);
                    // Messages with "type" carry their payload in "data". For the first type
                    // literal, the data is run as a command: as JSON text when it is a string, and
                    // as the JSON value otherwise.
                    if (json.ContainsKey("type")) {
                        var    key   = json["type"];
                        var    value = json["data"];
                        string skey   = key.ToString();
                        if (skey == "动作") {
                            if (value.IsString) {
                                Dranonor.CommandManager.Instance.RunJson(value.ToString());
                            }
                            else {
                                Dranonor.CommandManager.Instance.RunJson(value);
                            }
                        } 
                        else if (skey == "告警") {
                            string    objectid  = json["objectid"].ToString();
                            Dranonor.BaseObject userObject = Dranonor.UserObjectManager.Instance.FindObject(objectid);
                            if (userObject is Dranonor.Placement placement && placement) {
                                var monitorData = placement.GetOrCreateMonitorData();
                                monitorData.RealTimeData[skey] = value.ToString(); 
                            }
                        }
                        else {
                            string    objectid  = json["objectid"].ToString();
                            Dranonor.BaseObject userObject = Dranonor.UserObjectManager.Instance.FindObject(objectid);
                            if (userObject is Dranonor.Placement placement && placement) {
                                var monitorData = placement.GetOrCreateMonitorData();
                                monitorData.RealTimeData[skey] = value.ToString();
                            }
                        }
                    }
                    else {
                        // Without "type", each top-level key is taken as a user object id, and its
                        // value becomes that object's data. Keys with no matching object are
                        // skipped, and a value that is not a JSON object sets data to null.
                        foreach (var value in json.Inst_Object) {
                            var          key      = value.Key;
                            var userObject = Dranonor.UserObjectManager.Instance.FindObject(key);
                            if (userObject == null) continue;
                            userObject.data = CreateTableData(value.Value);
                        }
                    }
                    // Checked for every message after the routing above, so a message with "cmd"
                    // is also run as a whole command.
                    if (json.ContainsKey("cmd")) {
                        Dranonor.CommandManager.Instance.RunJson(json);
                    }
        }
    }
}
