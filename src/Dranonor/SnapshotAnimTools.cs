/*
 * Plays snapshot animations: a JSON keyframe list becomes frames that hold snapshot data, fly
 * time, idle time, caption and template. Each Update hands the current frame to SnapshotManager to
 * recover, waits for the manager to report ok, idles for the frame's idle time, then moves to the
 * next frame. SnapshotAnim keeps one animation and writes its progress flags into the frame JSON
 * itself. SnapshotAnimSequences steps through sub-animations with optional delays, and
 * SnapshotAnimTools is the scene singleton that chooses, starts, loops, pauses and stops the
 * current SnapshotAnim. Frames must be loaded before Play, because Play is the step that binds
 * them for Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using LitJson;
using Jurassic;
using Jurassic.Library;

namespace Dranonor
{
    /// <summary>
    /// One animation: loading fills originAnimData, Play points animData at it, and Update, called
    /// each frame by the owner, moves curPlayFrameIndex forward while recovery and idle time
    /// complete.
    /// </summary>
    public class SnapshotAnim
    {
        //json类型
        public static string telnerio_AnimType_SNAPSHOT = "SNAPSHOT";
        public static string telnerio_AnimType_SNAPSHOT_ANIM_SEQUENCES = "SNAPSHOT_ANIM_SEQUENCES";
        private JsonData telnerio_AnimType = new JsonData();     
        private List<JsonData> animData = new List<JsonData>();             //保存播放动画的具体数据，这个可能是由原始animData进行增减而来
        private List<JsonData> originAnimData = new List<JsonData>();       //本身代表文件中的有效数据
        /// <summary>
        /// Takes "playing" (after Play), "waiting" (after Reset) or "ok" (set after Stop once the
        /// last frame has finished). IsPlaying and IsPlayOk compare against these literals.
        /// </summary>
        private string playState = "playing";

        /// <summary>
        /// Times the idle hold of the current frame. Only PauseOp and ContinueOp freeze and resume
        /// it.
        /// </summary>
        CTimer timer;
        private string animName;
        private int curPlayFrameIndex;
        private object captionBackground;


        //动画事件
        public static string telnerio_ObjectEventType_SNAPSHOTANIM_START = "SNAPSHOTANIM_START";
        public static string telnerio_ObjectEventType_SNAPSHOTANIM_STOP = "SNAPSHOTANIM_STOP";
        public static string telnerio_ObjectEventType_SNAPSHOTANIM_PAUSE = "SNAPSHOTANIM_PAUSE";
        public static string telnerio_ObjectEventType_SNAPSHOTANIM_CONTINUE = "SNAPSHOTANIM_CONTINUE";

        /// <summary>
        /// Coroutine. It requests the endpoint base plus dirName and expects an envelope {state,
        /// content}, where content is a string of JSON text that holds the keyframe array. Each
        /// keyframe is renamed: data→snapshotData, time→camFlyTime, keep→idleTime, and
        /// subtitle→caption, with template copied when present. func(true) is called only on
        /// success. Every failure throws, which ends the coroutine without a callback.
        /// </summary>
        public IEnumerator LoadfromServer(string dirName,Func<bool,bool> func)
        {

            JsonData animObj = new JsonData();

            string loadUrl = SnapshotLoadTools.GetURL("LoadFileByName") + dirName;
            WWW www = new WWW(loadUrl);
            yield return www;

            if (www.error != null)
            {
                throw new Exception("SnapshotAnim Error : load json error in LoadfromServer, " + www.error);
            }

            if (www.isDone)
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                // The cast needs "state" to be a JSON boolean.
                bool successful = (bool)jd["state"];
                if (successful)
                {
                    // content holds JSON as text, so it is parsed a second time.
                    string str = jd["content"].ToString();

                    animObj = JsonMapper.ToObject(str);

                    //解析出关键帧数据
                    if (animObj != null)
                    {
                        List<JsonData> data = new List<JsonData>();
                        for (int i = 0; i < animObj.Count;i++ )
                        {
                            JsonData keyframe = animObj[i];
                            JsonData newKeyframe = new JsonData();
                            newKeyframe["snapshotData"] = keyframe["data"];
                            newKeyframe["camFlyTime"] = keyframe["time"];
                            newKeyframe["idleTime"] = keyframe["keep"];

                            if (keyframe.ContainsKey("subtitle"))
                            {
                                newKeyframe["caption"] = keyframe["subtitle"];
                            }
                            if (keyframe.ContainsKey("template"))
                            {
                                newKeyframe["template"] = keyframe["template"];
                            }

                            data.Add(newKeyframe);
                        }

                        // An empty list leaves the previously loaded frames in place and throws,
                        // so func is not called.
                        if (data.Count != 0)
                        {
                            originAnimData = data;
                        }
                        else
                        {
                            throw new Exception("SnapshotAnim Error : cann't find animation \" " + animName + "\"");
                        }
                    }
                    if (func != null)
                    {
                        func(true);
                    }
                }
                else
                {
                    throw new Exception("SnapshotAnim Error : load json error, \" " + (string)jd["content"] + "\"");
                }
            }

        }

        /// <summary>
        /// Although named for a server, it makes no request: dirName itself must be the keyframe
        /// JSON array. For example [{"data":[...],"time":2,"keep":3}] gives one frame with
        /// camFlyTime 2 and idleTime 3. It maps fields the same way LoadfromServer does and calls
        /// func(true) only when at least one frame was produced. An empty array throws and leaves
        /// originAnimData unchanged.
        /// </summary>
        public void PlayfromServer(string dirName, Func<bool, bool> func)
        {
            JsonData animObj = new JsonData();

            JsonData jd = JsonMapper.ToObject(dirName);

            animObj = jd;

            //解析出关键帧数据
            if (animObj != null)
            {
                List<JsonData> data = new List<JsonData>();
                for (int i = 0; i < animObj.Count; i++)
                {
                    JsonData keyframe = animObj[i];
                    JsonData newKeyframe = new JsonData();
                    newKeyframe["snapshotData"] = keyframe["data"];
                    newKeyframe["camFlyTime"] = keyframe["time"];
                    newKeyframe["idleTime"] = keyframe["keep"];

                    if (keyframe.ContainsKey("subtitle"))
                    {
                        newKeyframe["caption"] = keyframe["subtitle"];
                    }
                    if (keyframe.ContainsKey("template"))
                    {
                        newKeyframe["template"] = keyframe["template"];
                    }

                    data.Add(newKeyframe);
                }

                if (data.Count != 0)
                {
                    originAnimData = data;

                    if (func != null)
                    {
                        func(true);
                    }
                }
                else
                {
                    throw new Exception("SnapshotAnim Error : cann't find animation \" " + animName + "\"");
                }

            }
        }

        /// <summary>
        /// animData starts null, so Update does nothing until Play binds the loaded frames.
        /// </summary>
        public SnapshotAnim(string name)
        {
            this.animName = name;
            this.animData = null;
            this.timer = new CTimer();
        }

        /// <summary>
        /// Per-frame state machine for the current frame. On the first pass (no isCovering flag) it
        /// prepares the caption placemark, appends the fly time to the camera entries, starts
        /// SnapshotManager.Recover and sets isCovering. Later passes return while the manager is
        /// still recovering. Once recovery is ok, the first of them starts the idle timer. When
        /// idleTime seconds have elapsed, the flags are removed and the index advances.
        /// </summary>
        public void Update()
        {
            // The manager's state is "waiting" right after Play, because Play calls
            // SnapshotManager.Reset, so the first frame gets through. After Recover it is
            // "recovering", which blocks until it turns "ok".
            if (SnapshotManager.Instance.GetRecoverState() != "waiting")//如果在恢复中
            {
                if (!SnapshotManager.Instance.IsRecoverOk())//且恢复没结束
                {
                    return;//不继续播放
                }
            }

            if (animData == null || animData.Count == 0)
            {
                return;
            }

            // A start key passed to Play must be a valid index into animData, or this indexer
            // throws.
            var player = animData[curPlayFrameIndex];

            if (!player.ContainsKey("isCovering"))//如果没有在恢复中
            {
                //每次遍历的时候需要判断
                //上次遍历提前创建的这次需要的，否则这次创建
                //最后需要保持最新一次清除的逻辑，用于回收  
                string placemarkCaptionBackground = "telnerio.SnapshotAnim.caption_background";
                // The caption placemark is created once under a fixed id and reused for later
                // frames. Reset destroys it, so the next played frame recreates it with that
                // frame's template.
                if (!PlacemarkManager.Instance.PlacemarkDict.ContainsKey(placemarkCaptionBackground))
                {
                    // The frame's template is used only when it is a non-empty string.
                    string template = "template_subtitle";
                    if (player.ContainsKey("template"))
                    {
                        if (player["template"].ToString() != String.Empty)
                        {
                            template = player["template"].ToString();
                        }
                    }

                    JsonData placemarkCaptionBackgroundVarJson = new JsonData();
                    placemarkCaptionBackgroundVarJson["cmd"] = "CreatePlacemark";
                    placemarkCaptionBackgroundVarJson["placemarkId"] = placemarkCaptionBackground;
                    placemarkCaptionBackgroundVarJson["templateName"] = template;
                    JsonData temp = new JsonData();
                    temp.SetJsonType(JsonType.Array);
                    temp.Add(0.5);
                    temp.Add(0.9);
                    placemarkCaptionBackgroundVarJson["presetPos"] = temp;
                    placemarkCaptionBackgroundVarJson["type"] = "Screen";

                    CommandManager.Instance.RunJson(placemarkCaptionBackgroundVarJson, true);
                }
                // Needs the placemark to be registered under this id once the create command has
                // run.
                Placemark captionBackgroundPalcemarkVar = PlacemarkManager.Instance.PlacemarkDict[placemarkCaptionBackground];

                // A non-empty caption shows the placemark and sets the text of its "subtitle"
                // widget. Any other value hides it.
                if (player.ContainsKey("caption") && player["caption"].ToString() != String.Empty)
                {
                    captionBackgroundPalcemarkVar.Show(true);
                    //caption更新
                    var caption = player["caption"].ToString();
                    JsonData varJson = new JsonData();
                    varJson["cmd"] = "SetPlacemarkProperty";
                    varJson["placemarkId"] = placemarkCaptionBackground;
                    varJson["widgetName"] = "subtitle";
                    varJson["property"] = "text";
                    varJson["value"] = caption;
                    CommandManager.Instance.RunJson(varJson);

                }
                else//必须有，否则在未结束的状态下重新播放时新的动画将播放不了
                {
                    captionBackgroundPalcemarkVar.Show(false);
                }
                //最终tween结束回调函数里将播放下一组镜头数据，并标识状态为非恢复中

                //新增：sound

                if (player.ContainsKey("sound"))
                {
                    if (player["sound"].Count > 0)
                    {
                        for (int i = 0; i < player["sound"].Count; i++)
                        {
                        }
                    }
                }

                //新增：飞行时间
                for (int i = 0; i < player["snapshotData"].Count; i++)
                {
                    JsonData obj = player["snapshotData"][i];
                    // isFlyTimeAdded stays on the frame after it plays, so looping or replaying
                    // does not append the fly time twice. Example: OrbitCamera "1,2,3" with
                    // camFlyTime 2 becomes "1,2,3,2" on the first play and is left that way
                    // afterwards.
                    if (obj.ContainsKey("OrbitCamera") && !player.ContainsKey("isFlyTimeAdded"))
                    {
                        obj["OrbitCamera"] = obj["OrbitCamera"] + "," + player["camFlyTime"];
                    }


                }   
                // Set after the loop, so every camera entry in this frame gets the fly time
                // appended.
                player["isFlyTimeAdded"] = true;
                // Uses the frame's own step order (isUseInputStep true). An empty snapshotData
                // returns without changing the manager state, so the next Update goes straight to
                // the idle hold.
                SnapshotManager.Instance.Recover(player["snapshotData"]);
                player["isCovering"] = true;//表示已经覆盖状态
            }
            else
            {
                // The first pass after recovery only starts the timer. The elapsed check begins on
                // the next Update.
                if (!player.ContainsKey("isIdleTime"))
                {
                    timer.reset();
                    timer.start();
                    player["isIdleTime"] = true;//idle状态
                }
                else if (timer.jumpTime(float.Parse(player["idleTime"].ToString())))
                {
                    //如果到时间，将doom上带的只作为本动画运行过程中使用的标识去掉
                    player.Remove("isCovering");
                    player.Remove("isIdleTime");

                    //播放下一组数据
                    curPlayFrameIndex++;
                    // Example with 3 frames: the index becomes 3 and Stop runs while the state is
                    // still "playing". Stop clamps to frame 2, runs the modules' stop handlers,
                    // fires the end event and resets to "waiting". Only then is "ok" written, so
                    // the owner sees IsPlayOk.
                    if (curPlayFrameIndex == animData.Count)//如果播放完毕
                    {
                        Stop();
                        playState = "ok";//播放完毕状态
                    }
                }
            }
        }

        /// <summary>
        /// -1 means start from frame 0.
        /// </summary>
        public bool Play()
        {
            return Play(-1);
        }

        public bool Play(int startkey)
        {
            curPlayFrameIndex = 0;
            if (startkey != -1)
            {
                curPlayFrameIndex = startkey;
            }
            // animData is the same list object as originAnimData, so flags written onto the frames
            // by Update stay on the loaded data between plays.
            animData = originAnimData;//这个意义在于只有播放时动画才bind关键数据
            // Puts the manager into "waiting" so the gate at the top of Update lets the first
            // frame start.
            SnapshotManager.Instance.Reset();

            playState = "playing";//表示播放状态

            EventManager.Instance.FireEvent(animName, EventType.StartSnapshotAnim, null);
            return true;
        }

        public bool IsPlaying()
        {
            return playState == "playing";
        }

        public bool IsPlayOk()
        {
            return playState == "ok";
        }

        /// <summary>
        /// The placemark destroy command always runs, even when no placemark was created.
        /// </summary>
        public void Reset()
        {
            playState = "waiting";//重置状态

            JsonData varJson = new JsonData();
            varJson["cmd"] = "DestroyPlacemark";
            varJson["placemarkId"] = "telnerio.SnapshotAnim.caption_background";
            CommandManager.Instance.RunJson(varJson);
        }

        public void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// Does nothing unless playing. It takes the current frame, or the last frame when the
        /// index has run past the end. For every step in that frame's snapshotData, it passes each
        /// key's data to the registered module of that name through snapshotAnimStopFunc, then
        /// fires EndSnapshotAnim and resets.
        /// </summary>
        public void Stop(bool isFireEvent)
        {
            if (!IsPlaying())
            {
                return;
            }

            if (originAnimData == null)
            {
                Reset();
                return;
            }

            JsonData curAnim = new JsonData();
            if (curPlayFrameIndex >= originAnimData.Count)
            {
                curAnim = originAnimData[originAnimData.Count - 1];
            }
            else
            {
                curAnim = originAnimData[curPlayFrameIndex];
            }
            
            JsonData snapshotAnimData = curAnim["snapshotData"];

            
            //调用所有应当进行播放动画结束后处理的模块
            for (int i = 0; i < snapshotAnimData.Count;i++)
            {
                // Inst_Object is the key/value map of a LitJson object, so every step must be a
                // JSON object.
                var obj=snapshotAnimData[i].Inst_Object;
                foreach (var temp in obj)
                {
                    if (temp.Key == "recoverState") continue;//跳过这个标识位实际并不是模块名的key

                    SnapshotBase snapshotObj = SnapshotManager.Instance.GetSnapshotModule(temp.Key);
                    if (snapshotObj != null)
                    {
                        snapshotObj.snapshotAnimStopFunc(snapshotAnimData[i][temp.Key]);
                    }
                }
            }

            EventManager.Instance.FireEvent(animName, EventType.EndSnapshotAnim,null);

            Reset();
        }

        /// <summary>
        /// Freezes only the idle timer. A recovery already running in SnapshotManager keeps going.
        /// </summary>
        public void PauseOp()
        {
            timer.pause(true);
        }

        public void ContinueOp()
        {
            timer.pause(false);
        }

        
    }


    /// <summary>
    /// Plays a list of entries, each with name, url and time. time is a delay in seconds before
    /// that entry's sub-animation starts. Update drives the current sub-animation and moves on when
    /// it reports ok.
    /// </summary>
    public class SnapshotAnimSequences : MonoBehaviour
    {
        private JsonData animDatas = new JsonData();

        private SnapshotAnim animObj = null;

        private string animName;
        private int curPlayFrameIndex;
        private string path;

        private string playState;
        private CTimer timer;

        private JsonData originAnimData = new JsonData();


        public SnapshotAnimSequences(string name)
        {
            this.animName = name;
            this.animDatas = null;
            this.animObj = null;
            this.timer = new CTimer();
        }

        /// <summary>
        /// Blocks until the request finishes. It expects the same {state, content} envelope, and
        /// content must parse to a non-empty JSON value. Returns true on success; failures throw.
        /// </summary>
        public bool Load(string url)
        {
            int slashIndex = url.LastIndexOf("/");
            int dotIndex = url.LastIndexOf(".");
            // path keeps everything before the last slash: "anims/seq/intro.json" gives path
            // "anims/seq". The url needs a slash with a dot after it, or Substring throws.
            string fileName = url.Substring(slashIndex + 1, dotIndex - slashIndex - 1);
            path = url.Substring(0, slashIndex);

            // The request address combines the current scene id with the url as given.
            var webServiceURL = string.Format("http://203.0.113.51:8080/app/rest/web/application/string/get/{0}/{1}", UserInfo.sceneID, url);

            string jsonTxt = string.Empty;
            WWW www = new WWW(webServiceURL);
            // Load cannot yield, so it waits here for the request to finish.
            while (!www.isDone) { }

            if (www.error != null)
            {
                throw new Exception("SnapshotAnimSequences Error : load json error in Load  " + url + ", " + www.error);
            }

            if (www.isDone)
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                bool successful = (bool)jd["state"];
                if (successful)
                {
                    jsonTxt = jd["content"].ToString();
                }
                else
                {
                    throw new Exception("SnapshotAnimSequences Error : load json error in Load  " + url + ", " + (string)jd["content"]);
                }

            }


            string textObj = jsonTxt;
            if (textObj == null) return false;

            originAnimData = JsonMapper.ToObject(textObj);

            if (originAnimData == null || originAnimData.Count == 0)
            {
                throw new Exception("SnapshotAnimSequences Error : play SnapshotAnimSequences error, name is " + animName
                    + ", cann't read data in url " + url);
            }
            return true;
        }


        /// <summary>
        /// With no sub-animation running: a non-zero time starts the delay timer on the first pass,
        /// and _Play is called once time is 0 or the timer has elapsed. With one running: it is
        /// updated, and when it reports ok it is stopped without its own event and dropped, and the
        /// index advances. After the last entry, Stop is called and "ok" is written.
        /// </summary>
        public void Update()
        {
            var player = animDatas[curPlayFrameIndex];

            if (animObj == null)
            {
                if (player.ContainsKey("isIdleTime")==false && (int)player["time"] != 0)//如果没有标识位且time不为0则不继续向下播放
                {
                    timer.reset();
                    timer.start();
                    player["isIdleTime"] = true;
                }
                else
                {
                    if ((long)player["time"] == 0 || timer.jumpTime((float)(long)player["time"])) //second
                    {
                        _Play(curPlayFrameIndex);
                    }
                }
            }
            else
            {
                animObj.Update();
                if (animObj.IsPlayOk())
                {
                    animObj.Stop(false);
                    animObj = null;

                    curPlayFrameIndex++;
                    if (curPlayFrameIndex == animDatas.Count)//如果播放完毕
                    {
                        Stop();
                        playState = "ok";//播放完后的标识
                        return;
                    }
                }
            }

            
        }

        /// <summary>
        /// Creates the sub-animation for entry startkey, named by its "name", and builds its file
        /// path as path + url + "/" + url + ".json". No separator is added between path and url, so
        /// for path "anims/seq" and url "x" the result is "anims/seqx/x.json".
        /// </summary>
        public bool _Play(int startkey)
        {
            if (animDatas[startkey] == null)
            {
                throw new Exception("SnapshotAnimSequences Error : cann't find subAnim indexed \"" + startkey
                    + "\"in play snapshotAnimSequences named \"" + animName + "\"");
            }

            animObj = new SnapshotAnim(animDatas[startkey]["name"].ToString());

            string animURL = path + animDatas[startkey]["url"] + "/" + animDatas[startkey]["url"] + ".json";

            Func<bool, bool> func = (bool isOk) =>
                {
                    animObj.Play();
                    if (isOk)
                    {
                        animObj.Play();
                        return isOk;
                    }
                    else
                    {
                        Stop(isOk);
                        return isOk;
                    }
                };

            return true;
        }

        public bool Play()
        {
            return Play(-1);
        }

        /// <summary>
        /// Binds the loaded list for Update. It does not reset entries marked in an earlier run;
        /// Reset does that.
        /// </summary>
        public bool Play(int startkey)
        {
            curPlayFrameIndex = 0;
            if (startkey != -1)
            {
                curPlayFrameIndex = startkey;
            }
            animDatas = originAnimData;
            playState = "playing";//表示播放状态

            EventManager.Instance.FireEvent(animName, EventType.StartSnapshotAnim, null);

            return true;
        }

        public bool IsPlaying()
        {
            return playState == "playing";
        }

        public bool IsPlayOk()
        {
            
            return playState == "ok";
        }

        /// <summary>
        /// Resets the running sub-animation (destroying its caption), drops it, and assigns null to
        /// every entry's isIdleTime. This needs animDatas to be bound by Play first.
        /// </summary>
        public void Reset()
        {
            playState = "waiting";

            if (animObj != null)
            {
                animObj.Reset();
            }

            animObj = null;

            for (int i = 0; i < animDatas.Count;i++)
            {
                animDatas[i]["isIdleTime"] = null;
            }

        }

        public void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// Only acts while playing. The running sub-animation's Stop fires its own end event and
        /// its modules' stop handlers before this sequence's end event.
        /// </summary>
        public void Stop(bool isFireEvent)
        {
            if (!IsPlaying())
            {
                return;
            }

            //还原当前播放数据（该步骤在subAnim的stop中将执行，subAnim保证了还原至此subAnim最后一帧中的所有数据
            if(animObj != null)
            {
                animObj.Stop();
            }

            EventManager.Instance.FireEvent(animName, EventType.EndSnapshotAnim, null);

            Reset();
        }

        /// <summary>
        /// Pauses both the delay timer and the current sub-animation's idle timer.
        /// </summary>
        public void PauseOp()
        {
            timer.pause(true);
            if (animObj != null)
            {
                animObj.PauseOp();
            }
            
        }

        public void ContinueOp()
        {
            timer.pause(false);
            if (animObj != null)
            {
                animObj.ContinueOp();
            }
        }
    }


    /// <summary>
    /// Scene singleton that owns the current SnapshotAnim. It runs that animation from Unity's
    /// Update unless paused, replays or stops it when it finishes, and keeps the animation config
    /// list loaded from the server.
    /// </summary>
    public class SnapshotAnimTools : MonoBehaviour
    {
        public static string telnerio_ObjectEventType_SNAPSHOTANIMTOOLS_LOADFROMSERVER_FINISHED = "SNAPSHOTANIMTOOLS_LOADFROMSERVER_FINISHED";
        public static string telnerio_ObjectEventType_SNAPSHOTANIMTOOLS_START = "SNAPSHOTANIMTOOLS_START";
        public static string telnerio_ObjectEventType_SNAPSHOTANIMTOOLS_PAUSE = "SNAPSHOTANIMTOOLS_PAUSE";
        public static string telnerio_ObjectEventType_SNAPSHOTANIMTOOLS_CONTINUE = "SNAPSHOTANIMTOOLS_CONTINUE";
        /// <summary>
        /// Set in Awake. Callbacks created by Load and LoadByData write the current animation
        /// through it.
        /// </summary>
        public static SnapshotAnimTools Instance { get; private set; }

        private SnapshotAnim animObj = null;

        private JsonData animList = new JsonData();


        private bool _isLoop;
        private string curPlayName;
        CTimer timer;
        private bool _isPause = false;//对外开放的暂停按钮
        private bool _isSysPause = false;//跟系统相关的暂停按钮，比如场景正在切换时暂停快照播放

        /// <summary>
        /// Looping is on by default until a Play overload sets it.
        /// </summary>
        void Awake()
        {
            Instance = this;
            animObj = null;
            _isLoop = true;
            timer = new CTimer();
         
        }
     
        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// Replaces the config list. Load expects an array of objects with name, dir and an
        /// optional type.
        /// </summary>
        public void SetAnimsList(string jsonStr)
        {
            animList = JsonMapper.ToObject(jsonStr);
        }

        public object GetAnimObj()
        {
            return animObj;
        }

        /// <summary>
        /// Coroutine that fetches the animation list in the {state, content} envelope and replaces
        /// animList with the parsed content. The local named animObj is the parsed list, not the
        /// field. Errors throw and end the coroutine.
        /// </summary>
        public IEnumerator LoadAnimConfigsFromServer()
        {
            string loadurl = SnapshotLoadTools.GetURL("Animlist");

            WWW www = new WWW(loadurl);
            yield return www;

            if (www.error != null)
            {
                throw new Exception("SnapshotAnimTools Error : load json error in Load  " + loadurl + ", " + www.error);
            }

            if (www.isDone)
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                bool successful = (bool)jd["state"];
                if (successful)
                {
                    string str = jd["content"].ToString();

                    JsonData animObj = JsonMapper.ToObject(str);

                    animList = animObj; 
                }
                else
                {
                    throw new Exception("SnapshotAnimSequences Error : load json error in Load  " + loadurl + ", " + (string)jd["content"]);
                }

            }
        }

        public JsonData GetAnimConfigs()
        {
            return animList;
         }

        /// <summary>
        /// Looks up a config entry by name in an array animList. It returns false when nothing
        /// matches, the list is not an array, or the matching dir is empty. It returns true at the
        /// first matching entry that has a dir.
        /// </summary>
        public bool Load(string name)
        {
            SnapshotAnim animObj = null;

            if (animList != null)
            {
                if (animList.IsArray)
                {
                    for (int i = 0; i < animList.Count; i++)
                    {
                        var tempAnimList = animList[i];

                        if (tempAnimList["name"].ToString() == name)
                        {
                            //不加载dsource文件
                            if (tempAnimList["dir"].ToString() == string.Empty)
                            {
                                return false;
                            }

                            //确定json类型
                            if (!tempAnimList.ContainsKey("type"))
                            {
                                // A missing type is written back into the shared animList entry as
                                // SNAPSHOT, so later lookups see it too.
                                tempAnimList["type"]= SnapshotAnim.telnerio_AnimType_SNAPSHOT;
                            }

                            string filepath = tempAnimList["dir"].ToString();
                            if (tempAnimList["type"].ToString() == SnapshotAnim.telnerio_AnimType_SNAPSHOT)
                            {
                                animObj = new SnapshotAnim(name);
                            }
                            else if (tempAnimList["type"].ToString() == SnapshotAnim.telnerio_AnimType_SNAPSHOT_ANIM_SEQUENCES)
                            {
                            }

                            Func<bool, bool> func = (isOk) =>
                                {
                                    if (isOk)
                                    {
                                        Instance.animObj = animObj;
                                        Instance.animObj.Play();
                                    }
                                    return isOk;
                                };

                            return true;

                        }

                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Nothing advances while either the user pause or the system pause is set. When the
        /// current animation reports ok, looping replays it from frame 0; otherwise Stop drops it
        /// and fires the end event.
        /// </summary>
        public void Update()
        {
            if (IsPause() || IsSysPause())//暂停时，不进行后续更新
            {
                return;
            }
            if (animObj == null)
            {
                return;
            }
            animObj.Update();

            if (animObj.IsPlayOk())
            {
                if (_isLoop)
                {
                    // Play resets the frame index and the manager state. Frames keep
                    // isFlyTimeAdded, so camera fly times are not appended again.
                    animObj.Play();
                }
                else
                {
                    
                    Stop();
                }
                
            }

        }

        /// <summary>
        /// Stops any running animation without events, clears the user pause, then parses name as
        /// JSON. A JSON string such as "\"intro\"" goes to Load by name. Anything else, such as a
        /// keyframe array, goes to LoadByData. name must be valid JSON for the parse to succeed.
        /// The start event fires whichever branch ran.
        /// </summary>
        public bool Play(string name, bool isLoop)
        {
            if (animObj != null)//如果有动画在播放，则先强制结束
            {
                // Clears a user pause so the next animation is not frozen. ContinueOp then runs
                // only if no system pause is set.
                Pause(false);
                HidePlayIcon();
                animObj.Stop(false);
                animObj = null;
            }

            _isLoop = isLoop;

            JsonData playjson = JsonMapper.ToObject(name);

            Debug.Log("snapshotTest/////////////////////////");
            Debug.Log(playjson.ToJson());

            if (playjson.IsString)
            {
                curPlayName = (string)playjson;
                Load((string)playjson);
            }
            else
            {
                LoadByData(name);
            }

            EventManager.Instance.FireEvent("_default_", EventType.SnapshotAnimToolsStartAnim, null);
            return true;
        }

        /// <summary>
        /// _isLoop and curPlayName are set before the request, because the LoadByName callback
        /// reads _isLoop when it calls Play.
        /// </summary>
        public bool PlayByName(string name, bool isLoop)
        {
            _isLoop = isLoop;
            curPlayName = name;

            ViewPointAnimManager.Instance.LoadAnim(name, LoadByName);

            EventManager.Instance.FireEvent("_default_", EventType.SnapshotAnimToolsStartAnim, null);
            return true;
        }

        /// <summary>
        /// Only an array is played. It is serialized back to text and passed to Play, whose parse
        /// sees a non-string and takes the LoadByData path.
        /// </summary>
        public void LoadByName(JsonData jsonStr)
        {
            if (jsonStr.IsArray)
            {
                Play(jsonStr.ToJson(), _isLoop);
            }
            else
            {
                Debug.Log("无效的动画无法播放");
            }
        }

        public bool Play(string jsonStr)
        {
            return Play(jsonStr, true);
        }

        public bool PlayByName(string name)
        {
            return PlayByName(name, true);
        }


        /// <summary>
        /// Builds a fresh SnapshotAnim with a default name and parses strJson synchronously through
        /// PlayfromServer. On success the callback installs it as the current animation and starts
        /// it. An empty array throws, and the current field is not changed.
        /// </summary>
        public void LoadByData(String strJson)
        {
            SnapshotAnim animObj = null;
            string defaultName = "动画";

            if (animObj == null)
            {
                animObj = new SnapshotAnim(defaultName);
            }

            Func<bool, bool> func =(isOk) =>
                {
                    if (isOk)
                    {
                        Instance.animObj = animObj;
                        Instance.animObj.Play();
                    }
                    return isOk;
                };

            animObj.PlayfromServer(strJson, func);
        }

        public bool IsPlaying()
        {
            if (animObj == null)
            {
                return false;
            }

            return animObj.IsPlaying();
        }

        /// <summary>
        /// With no animation, reports finished.
        /// </summary>
        public bool IsPlayOk()
        {
            if (animObj == null)
            {
                return true;
            }

            return animObj.IsPlayOk();
        }

        /// <summary>
        /// Also pauses the orbit camera, so a camera flight in progress stops together with the
        /// idle timer.
        /// </summary>
        public void PauseOp()
        {
            OrbitCamera.Instance.Pause = true;
            if (animObj != null)
            {
                animObj.PauseOp();
            }
        }

        public void ContinueOp()
        {
            OrbitCamera.Instance.Pause = false;
            if (animObj != null)
            {
                animObj.ContinueOp();
            }
        }

        public void ShowPlayIcon()
        {
        }


        public void HidePlayIcon()
        {
        }


        /// <summary>
        /// Resets the current animation (destroying its caption) and clears the user pause, but
        /// keeps the animObj reference.
        /// </summary>
        public void Reset()
        {
            if (animObj != null)
            {
                animObj.Reset();
            }

            HidePlayIcon();
            Pause(false);
        }

        public void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// Stops the animation, passing the flag through, and drops it before Reset. The
        /// tools-level end event fires only when isFireEvent is true. With no animation it only
        /// resets.
        /// </summary>
        public void Stop(bool isFireEvent)
        {
            if (animObj == null)
            {
                Reset();
                return;
            }

            animObj.Stop(isFireEvent);
            animObj = null;

            Reset();

            if (isFireEvent)
            {
                EventManager.Instance.FireEvent("_default_", EventType.SnapshotAnimToolsEndAnim, null);
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        /// <summary>
        /// Does nothing if the flag is already at that value. The pause or continue is applied only
        /// while no system pause is set. Example: a user pause, then a system pause: the second
        /// call changes only the flag. Releasing the system pause while the user pause holds does
        /// not resume.
        /// </summary>
        public void Pause(bool opBool)
        {
            if (_isPause == opBool)
            {
                return;
            }

            _isPause = opBool;
            if (!_isSysPause)
            {
                if (_isPause)
                {
                    PauseOp();
                }
                else
                {
                    ContinueOp();
                }
            }
        }

        public void SysPause()
        {
            SysPause(true);
        }

        /// <summary>
        /// Mirrors Pause for the system flag: a change takes effect only while the user pause is
        /// clear, so playback resumes only after both flags are false.
        /// </summary>
        public void SysPause(bool opBool)
        {
            if (_isSysPause == opBool)
            {
                return;
            }

            _isSysPause = opBool;
            if (!_isPause)
            {
                if (_isSysPause)
                {
                    PauseOp();
                }
                else
                {
                    ContinueOp();
                }
            }
        }

        public bool IsPause()
        {
            return _isPause;
        }

        public bool IsSysPause()
        {
            return _isSysPause;
        }
    }




    
}
