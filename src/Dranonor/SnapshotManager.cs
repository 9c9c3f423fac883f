/*
 * Keeps the registry of snapshot modules grouped into ordered steps and restores their state.
 * Snapshot walks the steps in order and collects each module's JSON into one object per step.
 * Recover takes such an array, calls recoverClear on every registered module, then Update restores
 * one step per run: it calls recover once for the step and polls isRecoverOk until all of the
 * step's modules are done. recoverState ("waiting", "recovering", "ok") is what SnapshotAnim reads
 * to pace frames. Named snapshots are kept in snapshotLib and snapshotList, filled locally or from
 * the server.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LitJson;

namespace Dranonor
{
	public class SnapshotManager : MonoBehaviour {
		public static SnapshotManager Instance {
			get;
			private set;
		}
		/** SNS 快照模块事件类型枚举. */
		public static string telnerio_ObjectEventType_SNAPSHOTSTART = "SNAPSHOTSTART";
		public static string telnerio_ObjectEventType_SNAPSHOTOK = "SNAPSHOTOK";
		public static string telnerio_ObjectEventType_SNAPSHOT_LOADFROMSERVER_FINISHED = "SNAPSHOT_LOADFROMSERVER_FINISHED";

		//保存的快照数据库
		public Dictionary<string, JsonData> snapshotLib = new Dictionary<string, JsonData>();
        //当前播放的快照数组
        public JsonData snapshotList = new JsonData();
		//某一步所需保存的模块
		private Dictionary<string, SnapshotBase> mStepMap = new Dictionary<string, SnapshotBase>();
		/// <summary>
		/// Indexed by step number. Gaps left by padding hold null and are skipped everywhere.
		/// </summary>
		private List<List<SnapshotBase>> mStepList = new List<List<SnapshotBase>>();

		//当前一次回复的数据
		public JsonData curRunRecoverData;
		private int curRunIndex = 0;

        //正在回复的标志变量
        private bool boolRecover = false;

		/** 回复的过程. */
		private Dictionary<string,string> stateBuffer = new Dictionary<string,string>();
		/// <summary>
		/// Starts empty rather than "waiting"; Reset sets "waiting" and Recover sets "recovering".
		/// </summary>
		private string recoverState = string.Empty;
		private void Awake ()
		{
			Instance = this;
            snapshotList.SetJsonType(JsonType.Array);
		}

		/// <summary>
		/// -1 appends a new step after the last. Duplicate names throw. Example: with 2 steps and
		/// insertIndex 4, len is 3, so indices 2–4 are padded with null and a new list is created
		/// at index 4.
		/// </summary>
		public void RegSnapshotModule(string name , SnapshotBase module , int insertIndex)
		{
			if(insertIndex == -1)
			{
				insertIndex = mStepList.Count;
			}

			if(mStepMap.ContainsKey(name))
			{
				throw(new Exception("There has already been "+name+" in telnerio.SnapshotTools!"));
			}

			module.name = name;
			module.insertIndex = insertIndex;

			List<SnapshotBase> list =  null;

			if(mStepList.Count <= insertIndex  )
			{
				int len = insertIndex - mStepList.Count+1;
				for(int i = 0 ; i < len ; i++)
				{
					mStepList.Add(null);
				} 
			}
			else
			{
				list = mStepList[insertIndex];
			}

			if(list == null)
			{
				list = new List<SnapshotBase>();
				mStepList[insertIndex] = list;
			}
			list.Add(module);
			mStepMap[name] = module;
		}

		public void RegSnapshotModule(string name , SnapshotBase module)
		{
			RegSnapshotModule(name , module , -1);
		}

		public SnapshotBase GetSnapshotModule(string name)
		{
			if(mStepMap.ContainsKey(name))
			{
				return mStepMap[name];
			}
			return null; 
		}
		
		/// <summary>
		/// An unknown name throws at the dictionary lookup. Only the first module with that name is
		/// removed from its step; an emptied step list stays in place.
		/// </summary>
		public void UnregSnapshotModule(string name)
		{
			SnapshotBase module = mStepMap[name];
			if(module != null)
			{
				mStepMap.Remove(name);
				List<SnapshotBase> tmpList = mStepList[module.insertIndex];
				for(int i = 0 ; i < tmpList.Count ; i++)
				{
					if(tmpList[i].name == name)
					{
						tmpList.Remove(tmpList[i]);
						return;
					}
				} 
			}
		}

		/// <summary>
		/// Steps where no module returned data are left out, so the result's array index can differ
		/// from the step number. Each step object is keyed by module name.
		/// </summary>
		public JsonData Snapshot()
		{
			//触发视点开始事件.
			EventManager.Instance.FireEvent("_default_" , EventType.StartSnapshot);

			JsonData result = new JsonData();
			for(int i = 0 ; i < mStepList.Count ; i ++)
			{
				List<SnapshotBase> stepModules = mStepList[i];
				if(stepModules == null)
				{
					continue;
				}
				
				JsonData stepJsonContainer = new JsonData();
				bool hasData = false; 
				for(int j = 0 ; j < stepModules.Count ; j ++)
				{
					SnapshotBase module = stepModules[j];
					JsonData stepData   = module.snapshot();
					if(stepData != null)
					{
						stepJsonContainer[module.name] = stepData;
						hasData = true;
					}  
				}
				if(hasData)
				{
					result.Add(stepJsonContainer);
				}
			}

			//触发视点结束事件.
			EventManager.Instance.FireEvent("_default_" , EventType.EndSnapshot);
			return result;
		}

		//自定义视点：sname：视点名 isSaveTOServer：是否保存到服务器  isShowIn3D：是否在三维圈里显示该视点
		public void Snapshot(string sname , bool isSaveToServer , bool isShowIn3D)
		{
			var datas = Snapshot();
            
			//构造出正确的格式
			JsonData data = new JsonData();
            //object签名对应json对应格式title:XXX  data:各模块的数据
            data["name"] = sname;
			data["data"] = datas;

			snapshotLib[sname] =  data;
            snapshotList.Add(data);

            if (isSaveToServer)
            {
                ViewPointManager.Instance.CreateViewPoint(-1, sname, isShowIn3D);
            }
		}
		public string SnapshotStr()
		{
			return Snapshot().ToJson(); 
		}

		/// <summary>
		/// Wraps the snapshot JSON in a script-call string and logs a warning when the result is
		/// over 255 characters.
		/// </summary>
		public string GetSnapshotUrl()
		{
			string datas = Snapshot().ToJson();
			string res = "Javascript:void(parent.sst.recover(" + datas + ") )";
			if(res.Length > 255)
			{
				Debug.Log("此截屏的数据量大于指定数量,在ppt播放中可能有错误!");
			}
			return res;
		}

		/// <summary>
		/// A null module returns the whole current recovery array. Otherwise it returns the data
		/// under the first key, in step order, that maps to that module, or null if none does.
		/// </summary>
		public object GetCurRecoverData(SnapshotBase module)
		{
			if(module == null)
			{
				return curRunRecoverData;
			} 

			for(int i = 0 ; i < curRunRecoverData.Count ; i++)
			{
				JsonData stepData = curRunRecoverData[i];
				var keys          = stepData.Inst_Object;
				foreach( KeyValuePair<string,JsonData> key in keys)
				{
					if(mStepMap.ContainsKey(key.Key) && mStepMap[key.Key] == module)
					{
						return stepData[key.Key];
					}
				}

			} 
			return null; 
		}

		public string GetRecoverState()
		{
			return recoverState;
		}
		/// <summary>
		/// While recovering, it takes the current step and uses its last key as a marker in
		/// stateBuffer, so the step's recover calls are made only once. Each frame it then polls
		/// isRecoverOk for the keys that have a registered module, skipping unknown keys. When all
		/// report ok, it moves to the next step; after the last step it sets "ok", fires the end
		/// event and stops.
		/// </summary>
		private void Update()
		{
			if(boolRecover)
			{
				JsonData stepData = curRunRecoverData[curRunIndex];
				var keys          = stepData.Inst_Object;
				string lastkey = string.Empty;
				foreach( KeyValuePair<string,JsonData> key in keys)
				{
					lastkey = key.Key;
				}

				// An empty step object gives lastkey "" and no modules to poll, so it completes on
				// the first pass.
				if(!stateBuffer.ContainsKey(lastkey))
				{
					foreach( KeyValuePair<string,JsonData> key in keys)
					{	
						if(mStepMap.ContainsKey(key.Key))
						{
							mStepMap[key.Key].recover(stepData[key.Key]);
						}
						else
						{
							
							string log = "在SnapshotTools.update中没有找到{0}这个模块";
							Console.WriteLine(log , key.Key);
						} 
					} 
					stateBuffer[lastkey] = "recovering";
				}

				bool isOk = true ; 
				foreach( KeyValuePair<string,JsonData> key in keys)
				{
					if(mStepMap.ContainsKey(key.Key))
					{
						if(!mStepMap[key.Key].isRecoverOk())
						{
							isOk = false;
						}
					}
					else
					{
						continue;
					}
				} 
				if(isOk)
				{
					stateBuffer[lastkey] = "ok";
					curRunIndex ++;
					if(curRunIndex >= curRunRecoverData.Count)
					{
						recoverState = "ok";
                        //触发恢复结束事件.
                        EventManager.Instance.FireEvent("_default_", EventType.EndRecoverSnapshot);
						boolRecover  = false;
					} 
				} 
			}

		}

		public bool IsRecovering()
		{
			return recoverState == "recovering";
		}
		public bool IsRecoverOk()
		{
			return recoverState == "ok";
		}

		public void Recover(JsonData datas)
		{
			this.Recover(datas , true);
		}
		//data --数据 isUseInputStep---是否使用输入步骤
		public void Recover(JsonData datas , bool isUseInputStep)
		{
            if (datas.Count == 0)
            {
                return;
            }
            //触发恢复开始事件.
            EventManager.Instance.FireEvent("_default_", EventType.StartRecoverSnapshot);

			// Merges all steps into one object. When a key appears in several steps, the later
			// step's data wins.
			JsonData buffer = new JsonData();
			for(int i = 0 ; i < datas.Count ; i ++)
			{
				JsonData curStepData = datas[i];
				var keys             = curStepData.Inst_Object;
				foreach( KeyValuePair<string,JsonData> key in keys)
				{
					buffer[key.Key] = curStepData[key.Key];
				}
			}
			recoverState = "recovering";
			curRunIndex = 0;
		
			// Every registered module is cleared, including ones absent from the data, which
			// receive null.
			for(int i = 0 ; i < mStepList.Count ; i++)
			{
				List<SnapshotBase> stepModules = mStepList[i];
				if(stepModules == null)
				{
					continue;
				}
				for(int j = 0 ; j < stepModules.Count ; j ++)
				{
					SnapshotBase module = stepModules[j];
					if(buffer.ContainsKey(module.name))
					{
						module.recoverClear(buffer[module.name]);
					}
					else
					{
						module.recoverClear(null);
					}
				}
			}
		
			// Clears markers from an earlier run so its last keys do not stop this run's steps
			// from calling recover.
			stateBuffer.Clear();
			//如果使用输入进来的步骤数
			if(isUseInputStep)
			{
				JsonData tmpData = new JsonData();
				for(int j = 0 ; j < datas.Count ; j ++)
				{
					tmpData.Add(datas[j]);
				}
				curRunRecoverData = tmpData;
			}
			//不使用输入进来的步骤数，那么需要重新对步骤进行排序
			else
			{
				// Regroups the merged data by the registered step order. One object is added for
				// each non-null step, even when it is empty; Update then completes such a step at
				// once.
				JsonData tmp = new JsonData();
				for(int i = 0 ; i < datas.Count ; i ++)
				{
					JsonData curStepData = datas[i];
					var keys             = curStepData.Inst_Object;
					foreach( KeyValuePair<string,JsonData> key in keys)
					{
						tmp[key.Key] = curStepData[key.Key];
					}
				}
				curRunRecoverData = new JsonData();
				for(int i = 0 ; i < mStepList.Count ; i++)
				{
					List<SnapshotBase> stepModules = mStepList[i];
					if(stepModules == null)
					{
						continue;
					}
					JsonData jContainer =  new JsonData();
					for(int j = 0 ; j < stepModules.Count ; j ++)
					{
						SnapshotBase module = stepModules[j];
						if(tmp.ContainsKey(module.name))
						{
							jContainer[module.name] = tmp[module.name];
						}
					}

					
					curRunRecoverData.Add(jContainer);
				} 
			}

			boolRecover = true;
			
		}

		/// <summary>
		/// Only changes the state string. A recovery already in progress keeps running in Update.
		/// </summary>
		public void Reset()
		{
			recoverState = "waiting";
		}

		/// <summary>
		/// Uses a locally stored snapshot first. Otherwise it asks ViewPointManager to load the
		/// name and passes Recover as the callback.
		/// </summary>
		public void RecoverByName(string name)
		{           
            if (snapshotLib != null && snapshotLib.ContainsKey(name))
            {
			    JsonData data = snapshotLib[name];

			    Recover(data["data"]);//data是快照数据，name是快照名字
            }
            else
            {
                ViewPointManager.Instance.LoadViewPoint(name, Recover);
            }
            
		}

		/// <summary>
		/// Each entry needs a "name". Entries are added or overwritten in snapshotLib without
		/// removing old ones, and snapshotList is replaced by the parsed array.
		/// </summary>
		public void SetsnapshotList(string jsonStr)
		{
			JsonData jsonData = JsonMapper.ToObject(jsonStr );
			for(int i = 0 ; i < jsonData.Count ; i ++)
			{
				JsonData data = jsonData[i];
				snapshotLib[data["name"].ToString()] = data;
			}
			snapshotList = jsonData;
		}

        // 获取所有自定义的特殊视点的视点快照和快照名
        public IEnumerator LoadSnapshotLibFromServer()
        {
            string loadUrl = SnapshotLoadTools.GetURL("LoadSnapshotJson");

            WWW www = new WWW(loadUrl);
            yield return www;
            if (www.error != null)
            {
                InfoPushPanel.Instance.ShowInfo(www.error, 3.0f);
                Debug.Log("________视点系统：载入Json出错：________" + www.error);
            }
            else if (www.isDone)
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                bool successful = (bool)jd["state"];
                if (successful)
                {
                    Debug.Log("________视点系统：载入Json成功");
                    string iconsStr = jd["content"].ToString();
                    JsonData tmpIcons = JsonMapper.ToObject(iconsStr);
                    //读取出现状态（服务器返回状态、内容顺序是： state content ）
                    if (tmpIcons.IsArray)
                    {
                        for (int i = 0; i < tmpIcons.Count; i++)
                        {
                            var curIcon = tmpIcons[i];
                            snapshotLib[curIcon["name"].ToString()] = curIcon;
                        }
                        
                        snapshotList = tmpIcons;
                    }

                }
                else
                {
                    Debug.Log("________视点系统：载入Json失败_________" + jd["content"]);
                }
            }
         
        }

        /// <summary>
        /// Empties both stores, then refills snapshotLib by name from data. snapshotList becomes
        /// data itself.
        /// </summary>
        public void RefreshSnapshotLib(JsonData data)
        {
            if (snapshotLib != null)
            {
                snapshotLib.Clear();
                
            }
            if (snapshotList != null)
            {
                snapshotList.Clear();
            }
            for (int i = 0; i < data.Count; i++)
            {
                JsonData tmp = data[i];
                snapshotLib[tmp["name"].ToString()] = tmp;
            }
            snapshotList = data;   

        }

        //供别人调用获取视点信息
        public JsonData GetSnapshots()
        {
            return snapshotList;
        }
	}
	#region 视点数据相关类
    //恢复加保存工具
	public class SnapshotLoadTools
	{
		private static Dictionary<string , int> mz;
		/// <summary>
		/// Maps a flag to its endpoint for the current scene; an unknown flag gives an empty
		/// string. The LoadFileByName address ends with a slash so callers can append a file name.
		/// </summary>
		public static string GetURL(string flag)
		{
			string result = string.Empty;
			switch(flag)
			{
				case "LoadSnapshotJson":
					result = string.Format ("http://www.viewpoint-host.example/rest/web/application/string/get/{0}/{1}",UserInfo.sceneID ,"snapshot");
					break;
				case "Animlist":
					result = string.Format ("http://www.viewpoint-host.example/rest/web/application/string/get/{0}/{1}",UserInfo.sceneID ,"animlist");
					break;
				case "LoadFileByName":
					result = string.Format ("http://www.viewpoint-host.example/rest/web/application/string/get/{0}/",UserInfo.sceneID);
					break;
				case "DelImg":
					result = "http://www.viewpoint-host.example/rest/web/image/delete/snapshot/";
					break;
				case "LoadImg":
					result = "http://www.viewpoint-host.example/";
					break;
				default:
					break;

			}
			return result;
		}


	}
	#endregion
}
