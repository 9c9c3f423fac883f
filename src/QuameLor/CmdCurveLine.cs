/*
 * Turns JSON commands into curve and arrow lines in the scene and controls them afterwards. Each
 * class reads its options in FromJson, and Execute then looks objects up through the object
 * managers to create, show, destroy or animate them, so FromJson must run before Execute. A single
 * line is addressed through the inherited FindObject. A building line group is addressed by the
 * names userId_0, userId_1 and so on, which the group create, show and destroy commands each build
 * from the same userId. The last class applies a per-floor collider command to every floor of a
 * building and keeps those commands so they can be undone.
 */
using LitJson;
using UnityEngine;
using System.Collections.Generic;

namespace QuameLor
{
    /// <summary>
    /// Builds one CurveLine on a floor plan. Its points are the JSON vertices first, then the
    /// positions of the path objects that are found, in path order.
    /// </summary>
    public class CmdCreateCurveLine : ObjectCommand
    {
        /// <summary>
        /// Set in Execute from the first path object found, unless planUserId overrides it.
        /// </summary>
        string                         planId;
        /// <summary>
        /// User id of the floor plan, read from "planuserid"; it is resolved only in Execute.
        /// </summary>
        string                         planUserId;
        Dranonor.CurveLine              result;
        string                         lineId;
        string[]                       objectUidPath;   //路径节点对象数组
        Dranonor.CurveLineDecorateParam param;
        /// <summary>
        /// Filled in FromJson from "vertices" and extended in Execute with path object positions;
        /// the line is built from it in that order.
        /// </summary>
        List<Vector3>                  verticesList = new List<Vector3>();
        
        public CmdCreateCurveLine()
        {
            // The ID is fixed when the command is constructed, before Execute creates the line
            // with it.
            lineId = Dranonor.ObjectManager.Instance.GenObjectID();
        }
        
        public override void Execute()
        {
            Dranonor.BaseObject firstObj = null;
            // Uids that resolve to no object are skipped. The first object found sets the default
            // floor plan, which is its parent. For a path [X, A, B] where X is missing, the plan
            // is A's parent and the added points are A and B.
            for (var i = 0; i < objectUidPath.Length; i++)
            {
                var uid = objectUidPath[i];
                var locObj = Dranonor.UserObjectManager.Instance.FindObject(uid);
                if (locObj)
                {
                    if (firstObj == null)
                    {
                        firstObj = locObj;
                        planId   = firstObj.ParentObject.ID;
                    }
                    verticesList.Add(locObj.transform.position);
                }
            }
            // A non-empty planuserid overrides the plan taken from the path: the plan is looked up
            // by user id and its internal ID is used.
            if(!string.IsNullOrEmpty(planUserId))
                planId = Dranonor.UserObjectManager.Instance.FindObject(planUserId).ID;

            FloorPlan floorPlan = Dranonor.ObjectManager.Instance.FindObject<FloorPlan>(planId);
            // The line gets the ID generated in the constructor. The command's own userId becomes
            // its UserID, so later commands can find it by that name.
            result                   = Dranonor.ObjectManager.Instance.CreateObject<Dranonor.CurveLine>(lineId, floorPlan);
            result.SetDecorateParam(param);
            result.UserID = userId;

            // All points are added first, and Build is called once after them.
            for (var i = 0; i < verticesList.Count; i++)
            {
                result.AddPoint(verticesList[i]);
            }
            result.Build();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // Every option is optional, and a missing key leaves param's default. Width uses
            // float.Parse, so non-numeric text throws here, while the building variant uses
            // TryParse.
            param = new Dranonor.CurveLineDecorateParam();
            if (jsonData.ContainsKey("width"))
            {
                param.Width = float.Parse(jsonData["width"].ToString());
            }

            if (jsonData.ContainsKey("bundleid"))
            {
                param.TexBundleID = jsonData["bundleid"].ToString();
            }
            if (jsonData.ContainsKey("textiling"))
            {
                param.TextureTiling = Dranonor.StringConverter.ParseVector2(jsonData["textiling"].ToString());
            }
            if (jsonData.ContainsKey("texoffset"))
            {
                param.TextureOffset = Dranonor.StringConverter.ParseVector2(jsonData["texoffset"].ToString());
            }
            if (jsonData.ContainsKey("planuserid"))
            {
                planUserId          = jsonData["planuserid"].ToString();
            }
            if (jsonData.ContainsKey("enableanim"))
            {
                param.EnableAnim = bool.Parse(jsonData["enableanim"].ToString());
            }
            // Each vertex is a string of numbers separated by spaces. For example, "1 0.5 2"
            // becomes (1, 0.5, 2). An entry with fewer than three parts, such as "1 2", is
            // skipped, and any parts after the third are ignored.
            if (jsonData.ContainsKey("vertices")) {
                var vertices = jsonData["vertices"];
                for (var i = 0; i < vertices.Count; i++) {
                    var customVertice   = vertices[i].ToString();
                    var verticeAttr     = customVertice.Split(' ');
                    if (verticeAttr.Length < 3) continue;
                    var vertice = new Vector3(float.Parse(verticeAttr[0]),float.Parse(verticeAttr[1]),float.Parse(verticeAttr[2]));
                    verticesList.Add(vertice);
                }
            }
            // The objectPath entries are copied in order into objectUidPath, which Execute walks.
            if (jsonData.ContainsKey("objectPath"))
            {
                var objectPath = jsonData["objectPath"];
                objectUidPath = new string[objectPath.Count];
                for (var i = 0; i < objectPath.Count; i++)
                {
                    string uid = objectPath[i].ToString();
                    objectUidPath[i] = uid;
                }
            }
        }
    }
    /// <summary>
    /// 控制建筑曲线的显示<b>ObjUId: 对象唯一标识符<b/><b>show: 显示与隐藏<b/>
    /// <samp> {"cmd": "CmdShowCurveLine","ObjUId":"ObjectId", "show":"false"}</samp>
    /// </summary>
     public class CmdShowCurveLine : ObjectCommand
    {
        /// <summary>
        /// Defaults to true, so a command without "show" shows the line.
        /// </summary>
        bool show = true;

        public CmdShowCurveLine()
        {
        }

        public override void Execute()
        {
            var obj = FindObject();
            // A target that is not found is ignored without a log.
            if (obj != null)
                obj.Show(show);
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("show"))
            {
                show = bool.Parse(jsonData["show"].ToString());
            }
        }
    }

    /// <summary>
    /// 移除曲线命令<b>ObjUId: 对象唯一标识符<b/>{"cmd": "CmdDestoryCurveLine","ObjUId":"ObjectId"}
    /// <samp>{"cmd": "CmdDestoryCurveLine","ObjUId":"ObjectId"}</samp>
    /// </summary>
    public class CmdDestoryCurveLine : ObjectCommand
    {
        public CmdDestoryCurveLine()
        {
        }

        /// <summary>
        /// Takes the inherited id from an existing line, so the command can be built in code
        /// instead of from JSON.
        /// </summary>
        public CmdDestoryCurveLine(Dranonor.BaseObject line)
        {
            id = line.ID;
        }

        public override void Execute()
        {
            var obj = FindObject();
            if (obj != null)
            {
                Dranonor.ObjectManager.Instance.DestroyObject(obj);
            }
            else
            {
                // Only logs; nothing is destroyed when the lookup fails.
                Debug.Log(" The object is not found:" + userId);
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
        }
    }
    
    /// <summary>
    /// 创建一组建筑曲线,objectUidPath节点在不同建筑层会被拆成多个路线控件.objectUidPath不能跨电梯<br/>
    /// <b>userId: userId为自定义标识符,将根据userId生成线段控件的唯一标识符, userId可以通过命令控制目标<b/><br/>
    /// <b>objectUidPath：路径节点对象数组<b/>
    /// <samp> {"cmd":"CmdCreateCurveLineForBuilding","userId":"myid0","objectPath":["furniture11310001083","furniture11310001013","furniture11310001073"], "width":"0.5","bundleid":"102_5" }</samp>
    /// </summary>
    public class CmdCreateCurveLineForBuilding : ObjectCommand
    {
        /// <summary>
        /// Splits the path wherever consecutive objects have different parents, and draws one
        /// ArrowLine per segment of two or more objects. The lines get UserIDs userId_0, userId_1
        /// and so on, in order.
        /// </summary>
        string[]                                          objectUidPath; //路径节点对象数组
        Dranonor.ArrowLineDecorateParam                     param;
        /// <summary>
        /// Holds one list per segment. A new list opens whenever the next path object has a
        /// different parent, so the segments follow floor changes.
        /// </summary>
        List<List<Dranonor.BaseObject>>                    linesOjbectList = new List<List<Dranonor.BaseObject>>();
        
        public CmdCreateCurveLineForBuilding()
        {
            
        }
        
        public override void Execute()
        {
            // Without userId the lines could not be named or addressed later, so nothing is
            // created.
            if (string.IsNullOrEmpty(userId))
                return;
            // If userId_0 already exists, the group was created before. Returning here stops a
            // second set being made under the same names.
            if (Dranonor.UserObjectManager.Instance.FindObject(userId + "_" + 0))
            {
                Debug.Log("The existing objects:" + userId);
                return;
            }
            var lineIndex = 0;
            linesOjbectList.Add(new List<Dranonor.BaseObject>());
            // Each object found joins the current segment. When the next uid resolves to an object
            // with a different parent, a new segment opens. For A and B on one plan and C on
            // another, the result is [[A,B],[C]]. If the next uid is missing there is no split, so
            // the object after it joins the current segment whatever its parent.
            for (var i = 0; i < objectUidPath.Length; i++)
            {
                var uid = objectUidPath[i];
                var locObj = Dranonor.UserObjectManager.Instance.FindObject(uid);
                if (locObj)
                {
                    linesOjbectList[lineIndex].Add(locObj);
                    if (i + 1 < objectUidPath.Length)
                    {
                        var nexObj = Dranonor.UserObjectManager.Instance.FindObject(objectUidPath[i + 1]);
                        if (nexObj != null && (locObj.ParentObject.ID != nexObj.ParentObject.ID))
                        {
                            lineIndex++;
                            linesOjbectList.Add(new List<Dranonor.BaseObject>());
                        }
                    }
                }
            }
            // Numbers the lines made, so show and destroy, which stop at the first id not found,
            // reach them all.
            var lineCount = 0;
            for (var i = 0; i < linesOjbectList.Count; i++)
            {
                var data = linesOjbectList[i];
                LineRenderer conLine = null;
                // A segment with a single object gets no line and no connector, and uses up no
                // index. For example, [[A,B],[C],[D,E]] creates userId_0 and userId_1.
                if (data.Count > 1)
                {
                    // Each line is placed on the floor plan that is the parent of its segment's
                    // first object.
                    FloorPlan floorPlan = Dranonor.ObjectManager.Instance.FindObject<FloorPlan>(linesOjbectList[i][0].ParentObject.ID);
                    // The internal ID is freshly generated; only the UserID carries the userId_N
                    // name.
                    Dranonor.ArrowLine result = Dranonor.ObjectManager.Instance.CreateObject<Dranonor.ArrowLine>(Dranonor.ObjectManager.Instance.GenObjectID(), floorPlan);
                    result.SetDecorateParam(param);
                    result.UserID = userId + "_" + lineCount++;
                    for (var vIndex = 0; vIndex < data.Count; vIndex++)
                    {
                        result.AddPoint(data[vIndex].transform.position);
                    }
                    result.EnableCollider = false;
                    result.Build();
                    // Between consecutive segments, a two-point LineRenderer on this line's
                    // GameObject joins this segment's last object to the first object of the next
                    // segment. It uses the line width and param.Color. In [[A,B],[C]] it runs from
                    // B to C, even though [C] gets no line. A one-object segment draws no
                    // connector of its own, so in [[A],[B,C]] nothing joins A to B.
                    if (i + 1 < linesOjbectList.Count)
                    {
                        var aBaseObject = linesOjbectList[i][data.Count-1];
                        var aNexObject = linesOjbectList[i + 1][0];
                        conLine = result.gameObject.AddComponent<LineRenderer>();
                        conLine.SetVertexCount(2);
                        conLine.SetWidth(param.Width, param.Width);
                        conLine.SetPositions(new Vector3[] { aBaseObject.transform.position, aNexObject.transform.position });
                        conLine.material = new Material(Shader.Find("Unlit/Color"));
                        conLine.material.SetColor("_Color", param.Color);
                        conLine = null;
                    }
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // Fields read with TryParse become 0 or false when the text cannot be parsed, because
            // TryParse writes the default on failure. The color arrays still use float.Parse.
            param = new Dranonor.ArrowLineDecorateParam();
            if (jsonData.ContainsKey("width"))
            {
                float.TryParse(jsonData["width"].ToString(),out param.Width);
            }
            if (jsonData.ContainsKey("bundleid"))
            {
                param.TexBundleID = jsonData["bundleid"].ToString();
            }
            if (jsonData.ContainsKey("arrowBundleID"))
            {
                param.ArrowTexBundleID = jsonData["arrowBundleID"].ToString();
            }
            if (jsonData.ContainsKey("textiling"))
            {
                param.TextureTiling = Dranonor.StringConverter.ParseVector2(jsonData["textiling"].ToString());
            }
            if (jsonData.ContainsKey("texoffset"))
            {
                param.TextureOffset = Dranonor.StringConverter.ParseVector2(jsonData["texoffset"].ToString());
            }
            if (jsonData.ContainsKey("enableanim"))
            {
                bool.TryParse(jsonData["enableanim"].ToString(),out param.EnableAnim);
            }
            if (jsonData.ContainsKey("arrowHeight"))
            {
                float.TryParse(jsonData["arrowHeight"].ToString(), out param.ArrowHeight);
            }
            if (jsonData.ContainsKey("arrowWidth"))
            {
                float.TryParse(jsonData["arrowWidth"].ToString(), out param.ArrowWidth);
            }
            if (jsonData.ContainsKey("color"))
            {
                var color = jsonData["color"];
                // A four-element array is read as RGBA. Any other count takes the first three
                // elements as RGB with alpha 1, so [1,0,0] gives opaque red.
                if (color.Count == 4)
                {
                    param.Color = new Color(float.Parse(color[0].ToString()), float.Parse(color[1].ToString()), float.Parse(color[2].ToString()), float.Parse(color[3].ToString()));
                }
                else
                {
                    param.Color = new Color(float.Parse(color[0].ToString()), float.Parse(color[1].ToString()), float.Parse(color[2].ToString()),1);
                }
            }
            if (jsonData.ContainsKey("arrowColor"))
            {
                // Follows the same rule as "color".
                var color = jsonData["arrowColor"];
                if (color.Count == 4)
                {
                    param.ArrowColor = new Color(float.Parse(color[0].ToString()), float.Parse(color[1].ToString()), float.Parse(color[2].ToString()), float.Parse(color[3].ToString()));
                }
                else
                {
                    param.ArrowColor = new Color(float.Parse(color[0].ToString()), float.Parse(color[1].ToString()), float.Parse(color[2].ToString()), 1);
                }
            }
           
            if (jsonData.ContainsKey("objectPath"))
            {
                var objectPath   = jsonData["objectPath"];
                objectUidPath = new string[objectPath.Count];
                for (var i = 0; i < objectPath.Count; i++)
                {
                    // This local userId holds only the path entry. It hides the command's userId
                    // field inside the loop and leaves that field unchanged.
                    string userId = objectPath[i].ToString();
                    objectUidPath[i] = userId;
                }
            }
        }
    }
    /// <summary>
    /// 控制建筑曲线组的显示<br/>
    ///<b>userId: userId为自定义标识符,将根据userId生成创建曲线组的唯一标识符, userId可以通过命令控制目标<b/><br/>
    /// <b>show: 显示与隐藏<b/>
    /// <samp> {"cmd": "CmdShowCurveLineForBuilding","userId":"myid1005","show":"false"}</samp>
    /// </summary>
    public class CmdShowCurveLineForBuilding : ObjectCommand
    {

        /// <summary>
        /// Defaults to true, so a command without "show" shows the group.
        /// </summary>
        bool show = true;

        public CmdShowCurveLineForBuilding()
        {
        }

        public override void Execute()
        {
            if (string.IsNullOrEmpty(userId))
                return;
            // Probes userId_0, userId_1 and so on, and stops at the first name not found. For
            // "myid1005" with two lines, it visits myid1005_0 and myid1005_1 and stops at
            // myid1005_2.
            var i = 0;
            while (true)
            {
                Dranonor.BaseObject obj = Dranonor.UserObjectManager.Instance.FindObject(userId + "_" + i);
                if (obj != null)
                {
                    obj.Show(show);
                    i++;
                }
                else
                {
                    break;
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("show"))
            {
                show = bool.Parse(jsonData["show"].ToString());
            }
        }
    }

    /// <summary>
    /// 移除曲线组<br/>
    /// <b>userId: userId为自定义标识符,将根据userId生成创建曲线组的唯一标识符, userId可以通过命令控制目标<b/><br/>
    /// <samp>{"cmd": "CmdDestoryCurveLineForBuilding","userId":"myid1005"}</samp>
    /// </summary>
    public class CmdDestoryCurveLineForBuilding : ObjectCommand
    {
        public CmdDestoryCurveLineForBuilding()
        {
        }

        public override void Execute()
        {
            if (string.IsNullOrEmpty(userId))
                return;
            // Uses the same probing as the show command; each line found is destroyed before the
            // next index is tried.
            var i = 0;
            while (true)
            {
                Dranonor.BaseObject obj = Dranonor.UserObjectManager.Instance.FindObject(userId + "_" + i);
                if (obj != null)
                {
                    Dranonor.ObjectManager.Instance.DestroyObject(obj);
                    i++;
                }
                else
                {
                    break;
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
        }
    }
    
     /// <summary>
    /// 启动曲线动态延伸动画<b>ObjUId: 对象唯一标识符<b/><b>repeat: 是否循环<b/><b>speed: 动画速度<b/><b>objectUidPath:不允许动态递增的路径节点<b/>
    /// <samp> {"cmd": "CmdStartCurveLineDEAnim","ObjUId":"ObjectId", "repeat":"false","speed":"5", "objectUidPath":["customObject1","customObject2"]}</samp>
    /// </summary>
     public class CmdStartCurveLineDEAnim : ObjectCommand
    {
        /// <summary>
        /// Stays false unless "repeat" is given.
        /// </summary>
        bool isRepeat;
        /// <summary>
        /// Used when "speed" is absent; float.Parse throws on non-numeric text.
        /// </summary>
        float speed = 5f;

        public CmdStartCurveLineDEAnim()
        {
        }

        public override void Execute()
        {
            var obj = FindObject();
            if (obj != null)
            {
                // Only curve lines and arrow lines are changed; any other object is left alone.
                if (obj.ClsID == ObjectFactory.CLSID_CURVELINE || obj.ClsID == ObjectFactory.CLSID_ARROWLINE)
                {
                    var curveLine = obj as Dranonor.CurveLine;
                    // The flag, speed and repeat setting are assigned before
                    // StartDynamicExtensionAnim, so the start runs with them.
                    curveLine.EnableDynamicExtensionAnim  = true;
                    curveLine.DynamicExtensionAnimSpeed   = speed;
                    curveLine.IsRepeatDEAnim              = isRepeat;
                    curveLine.StartDynamicExtensionAnim();
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("repeat"))
            {
                isRepeat = bool.Parse(jsonData["repeat"].ToString());
            }
            if (jsonData.ContainsKey("speed"))
            {
                speed = float.Parse(jsonData["speed"].ToString());
            }
        }
    }
    /// <summary>
    /// 停止曲线动态延伸动画<b>ObjUId: 对象唯一标识符<b/>
    /// <samp> {"cmd": "CmdEndCurveLineDEAnim","ObjUId":"ObjectId"}</samp>
    /// </summary>
    public class CmdEndCurveLineDEAnim : ObjectCommand
    {
        public CmdEndCurveLineDEAnim()
        {
        }

        public override void Execute()
        {
            var obj = FindObject();
            if (obj != null)
            {
                if (obj.ClsID == ObjectFactory.CLSID_CURVELINE || obj.ClsID == ObjectFactory.CLSID_ARROWLINE)
                {
                    var curveLine = obj as Dranonor.CurveLine;
                    // Stops the animation first, then clears the flag that the start command sets.
                    curveLine.EndDynamicExtensionAnim();
                    curveLine.EnableDynamicExtensionAnim = false;
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
        }
    }
    /// <summary>
    /// 暂停曲线动态延伸动画<b>ObjUId: 对象唯一标识符<b/><b>pause: 暂停/继续<b/>
    /// <samp> {"cmd": "CmdPauseCurveLineDEAnim","ObjUId":"ObjectId", "pause":"false"}</samp>
    /// </summary>
    public class CmdPauseCurveLineDEAnim : ObjectCommand
    {
        /// <summary>
        /// Defaults to true, so omitting "pause" pauses the animation; "false" resumes it.
        /// </summary>
        bool pause = true;

        public CmdPauseCurveLineDEAnim()
        {
        }

        public override void Execute()
        {
            var obj = FindObject();
            if (obj != null)
            {
                if (obj.ClsID == ObjectFactory.CLSID_CURVELINE || obj.ClsID == ObjectFactory.CLSID_ARROWLINE)
                {
                    var curveLine = obj as Dranonor.CurveLine;
                    curveLine.IsPauseDynamicExtensionAnim = pause;
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("pause"))
            {
                pause = bool.Parse(jsonData["pause"].ToString());
            }
        }
    }

    /// <summary>
    /// 建筑物中出现打开的门窗处，设定碰撞体 
    /// <b>  ObjUId:建筑物编码-规定格式：buildingXXXXXX，XXXXXX代表6位数，不足6位前面补0  <b\><br/>
    /// <b>  enable:开启/关闭 <b\><br/>
    /// <samp>{"cmd": "CmdEnableOpenedDoorOrWinColliderInBuilding","ObjUId":"building010000001","enable":"false"}</samp>
    /// </summary>
    public class CmdEnableOpenedDoorOrWinColliderInBuilding : ObjectCommand
    {
        /// <summary>
        /// Defaults to true when "enable" is absent.
        /// </summary>
        public bool enable = true;
        List<Dranonor.BaseCommand> cmdList = new List<Dranonor.BaseCommand>();
        
        public CmdEnableOpenedDoorOrWinColliderInBuilding()
        {
            
        }
        
        public override void Execute()
        {
            // Cleared on every run, so UnExecute reverses only the floor commands from the latest
            // Execute. If the target is not a building, the list stays empty and UnExecute does
            // nothing.
            cmdList.Clear();
            var obj = FindObject();
            if (obj != null && obj.ClsID == ObjectFactory.CLSID_BUILDING)
            {
                var building = obj as Building;
                var planList = building.planList;
                for (int i = 0; i < planList.Count; i++)
                {
                    var floorPlan = planList[i] as FloorPlan;
                    // Creates one sub-command per floor, runs it at once and keeps it for undo.
                    var cmd = new CmdEnableOpenedDoorOrWinColliderInFloorPlan(floorPlan.ID, enable);
                    cmd.Execute();
                    cmdList.Add(cmd);
                }
            }
        }

        public override void UnExecute()
        {
            // Undoes the floors in the same order they were applied.
            for (int i = 0; i < cmdList.Count; i++)
            {
                cmdList[i].UnExecute();
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("enable"))
            {
                enable = bool.Parse(jsonData["enable"].ToString());
            }
        }
    }
}
