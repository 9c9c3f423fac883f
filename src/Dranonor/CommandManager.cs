/*
 * Keeps undo and redo history as stacks of command groups, each holding one or more BaseCommand
 * objects. Commands reach history through Execute or Push: outside a Begin/Commit pair each
 * becomes its own group, and inside one they gather into the open group until Commit pushes it.
 * Undo and Redo move whole groups between the two stacks, set the dirty flag and raise
 * ExecuteOver. JSON command lists are turned into CommandTask objects, either run at once or
 * queued and advanced every frame from Update. Parallel debug string lists track the stacks for a
 * debug view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;


namespace Dranonor
{	
	public class CommandManager : MonoBehaviour
	{
		public delegate void ExecuteOverDelegate();
		public event ExecuteOverDelegate ExecuteOver;
		
		/// <summary>
		/// Set in Awake, so it refers to the most recently awoken component; other code reaches the
		/// manager only through this property.
		/// </summary>
		public static CommandManager	Instance{private set; get;}
		//撤销操作堆栈
		private Stack<CommandGroup>	_UndoCommands = new Stack<CommandGroup> ();
		public Stack<CommandGroup> UndoCommands{
			get{
				return _UndoCommands;
			}
		}
		
		//重做操作堆栈
		private Stack<CommandGroup>	_RedoCommands = new Stack<CommandGroup> ();
		public Stack<CommandGroup> RedoCommands{
			get{
				return _RedoCommands;
			}
		}
		
		//当前未完成的指令组
		private CommandGroup currentGroup;
		
		//指组组提交标记
		[SerializeField]
		private bool waitCommit = false;
		
		//指令注册列表，key是指令名称，value是指令
		Dictionary<string, BaseCommand> registeredCommands = new Dictionary<string, BaseCommand>();
		
		//指令类型映射表，key是指令类型名，value是指令类
		Dictionary<string, Type> commandTypeMap = new Dictionary<string, Type>();
		
		
		/// <summary>
		/// Queued tasks from the deferred RunJson overloads, advanced once per frame by UpdateTask.
		/// </summary>
		private List<CommandTask> tasks = new List<CommandTask>();
		
		/// <summary>
		/// 判断指令是否已提交
		/// </summary>
		/// <returns><c>true</c>, if committed was ised, <c>false</c> otherwise.</returns>
		public bool IsCommitted()
		{
			return !waitCommit;
		}
		
		private bool dirtyScene = false;
		public bool DirtyScene {
			get {
				return dirtyScene;
			}
			set {
				dirtyScene = value;
				// Every assignment, even one that repeats the current value, calls the hosting
				// page's uModel.SetDirtyScene function through Unity's Application.ExternalCall.
				Application.ExternalCall("uModel.SetDirtyScene", dirtyScene);
			}
		}
		
		void Awake(){
			Instance = this;
		}
		
		
		/// <summary>
		/// Redo this instance.
		/// </summary>
		public void Redo ()
		{
			// While a group is open, history must not move, because the open group's commands were
			// recorded against the current stack state.
			if (waitCommit) {
				Debug.LogWarning ("Can't Redo, Waiting Commit");
				return;
			}
			
			if (_RedoCommands.Count == 0) {
				return;
			}
			
			// Redo replays the group's commands in their original order, then returns the group to
			// the undo stack so it can be undone again.
			CommandGroup commandGroup = _RedoCommands.Pop ();
			commandGroup.Execute ();
			_UndoCommands.Push (commandGroup);         
			
			List<string> strlist = commandGroup.ToStringList ();
			foreach(string str in strlist){
				// One debug redo entry is moved to the debug undo list per command name, keeping
				// the debug lists as long as the stacks' command totals.
				debugRedoList.RemoveAt(debugRedoList.Count-1);
				debugUndoList.Add(str);
			}
			
			debugRedoGroupList.RemoveAt(debugRedoGroupList.Count - 1);
			debugUndoGroupList.Add(commandGroup.caption);
			
			// A group with no commands also counts as dirty, because HasDirtyCommand treats an
			// empty group that way.
			if(commandGroup.HasDirtyCommand()){
				DirtyScene = true;
			}
			
			if (ExecuteOver != null) {
				ExecuteOver ();
			}
			
			
		}
		
		/// <summary>
		/// Undo this instance.
		/// </summary>
		public void Undo ()
		{
			if (waitCommit) {
				Debug.LogWarning ("Can't Undo, Waiting Commit");
				return;
			}
			
			if (_UndoCommands.Count == 0) {
				return;
			}
			CommandGroup commandGroup = _UndoCommands.Pop ();
			// CommandGroup.UnExecute walks its commands last to first, so later changes are
			// reverted before the earlier ones they may depend on.
			commandGroup.UnExecute ();
			_RedoCommands.Push (commandGroup);
			
			List<string> strlist = commandGroup.ToStringList ();
			foreach(string str in strlist){
				debugUndoList.RemoveAt(debugUndoList.Count-1);
				debugRedoList.Add(str);
			}
			
			
			debugUndoGroupList.RemoveAt(debugUndoGroupList.Count - 1);
			debugRedoGroupList.Add(commandGroup.caption);
			
			if(commandGroup.HasDirtyCommand()){
				DirtyScene = true;
			}
			
			if (ExecuteOver != null) {
				ExecuteOver ();
			}
			
			
		}
		
		/// <summary>
		/// Clear this instance.
		/// </summary>
		public void Clear ()
		{
			// The waitCommit flag is not reset here, so an open Begin stays open after Clear.
			_UndoCommands.Clear ();
			_RedoCommands.Clear ();
			currentGroup = null;
			tasks.Clear ();
			
			//begin debug command gui
			debugUndoList.Clear ();
			debugRedoList.Clear ();
			debugRedoGroupList.Clear ();
			debugUndoGroupList.Clear ();
			//end
		}
		
		/// <summary>
		/// 执行命令同时push到命令队列
		/// </summary>
		/// <param name="cmd">Cmd.</param>
		public void Execute (BaseCommand cmd)
		{
			// The command runs before it is recorded, so its effect is already applied when it
			// enters history.
			cmd.Execute ();
			this.Push (cmd);
			
			if(cmd.DirtyScene){
				DirtyScene = true;
			}
		}
		
		
		/// <summary>
		/// 添加命令到命令队列
		/// </summary>
		/// <param name="cmd">Cmd.</param>
		public void Push (BaseCommand cmd)
		{
			// Inside Begin/Commit, currentGroup must be non-null; the command joins the open group
			// and the stacks are left alone until Commit.
			if (waitCommit) {
				currentGroup.AddCommand (cmd);
				
				if(currentGroup.HasDirtyCommand()){
					DirtyScene = true;
				}
				
			} else {
				// The group caption is the command's ToString with the "Dranonor.Cmd" prefix
				// removed, e.g. Dranonor.CmdMove gives "Move".
				string caption = cmd.ToString ().Replace ("Dranonor.Cmd", string.Empty);
				CommandGroup singleCommandGroup = new CommandGroup (caption);
				singleCommandGroup.AddCommand (cmd);
				this._UndoCommands.Push (singleCommandGroup);
				
				//push command clear redo
				_RedoCommands.Clear ();
				debugRedoList.Clear ();
				debugRedoGroupList.Clear ();
				
				debugUndoGroupList.Add (singleCommandGroup.caption);
				
				if(singleCommandGroup.HasDirtyCommand()){
					DirtyScene = true;
				}
			}				
			debugUndoList.Add (cmd.ToString ());
			// The push event fires in both branches, whether the command joined an open group or
			// formed its own.
			CommandEventManager.Instance.FirePushEvent(cmd);
		}
		
		/// <summary>
		/// Begin the specified commandCaption.
		/// </summary>
		/// <param name="commandCaption">Command caption.</param>
		public void Begin (string commandCaption)
		{
			// Calling Begin again before Commit replaces the open group, and the commands already
			// gathered in it are not recorded.
			waitCommit = true;
			currentGroup = new CommandGroup (commandCaption);
		}
		
		/// <summary>
		/// 命令提交，提交后的命令才会记录到Undo
		/// </summary>
		public void Commit ()
		{
			waitCommit = false;
			// An empty group is not pushed and the redo stack is kept; this method requires a
			// prior Begin, since currentGroup is dereferenced.
			if (currentGroup.CommandCount > 0) {
				this._UndoCommands.Push (currentGroup);
				
				//push command clear redo
				_RedoCommands.Clear ();
				debugRedoList.Clear ();
				debugRedoGroupList.Clear ();
				
				if(currentGroup.HasDirtyCommand()){
					DirtyScene = true;
				}
				
			}
			
			debugUndoGroupList.Add (currentGroup.caption);
			
			currentGroup = null;
		}
		
		/// <summary>
		/// 取消提交
		/// </summary>
		public void CancelCommit ()
		{
			// Discards the open group without calling UnExecute, so its commands' effects stay in
			// place but are not in undo history.
			waitCommit = false;
			currentGroup = null;
		}
		
		
		/// <summary>
		/// 执行指令Json串
		/// </summary>
		/// <param name="jsonString">Json string.</param>
		public void RunJson (string jsonString)
		{
			JsonData jsonData = LitJson.JsonMapper.ToObject (jsonString);
			this.RunJson (jsonData);
		}
		
		
		/// <summary>
		/// 执行指令Json串
		/// </summary>
		/// <param name="jsonString">Json string.</param>
		/// <param name="immediate">true 立即执行不分帧, false不立即执行分帧执行</param>
		public void RunJson (string jsonString, bool immediate)
		{
			JsonData jsonData = null;
			try{
				jsonData = LitJson.JsonMapper.ToObject (jsonString);
			}
			catch(Exception ex){
				Debug.LogError (ex);
				DebugUtil.LogError(" CommandManager RunJson Error, Json String: " + jsonString, LogErrorLevel.High);
				return;
			}
			
			this.RunJson (jsonData, immediate);
		}
		
		/// <summary>
		/// Runs the json.
		/// </summary>
		/// <param name="jsonData">Json data.</param>
		public void RunJson (JsonData jsonData)
		{
			CommandTask task = new CommandTask ();
			
			// An array yields one task entry per element and an object yields a single entry; any
			// other JSON value gives an empty task.
			if (jsonData.IsArray) {
				for ( int i = 0; i < jsonData.Count; i++) {
					JsonData item = jsonData [i];
					task.Add (item);
				}   
			} else if (jsonData.IsObject) {
				task.Add (jsonData);
			}
			
			tasks.Add (task);
		}
		
		/// <summary>
		/// Runs the json.
		/// </summary>
		/// <param name="jsonData">Json data.</param>
		/// <param name="immediate">If set to <c>true</c> immediate.</param>
		public void RunJson (JsonData jsonData, bool immediate)
		{
			// The immediate path builds the same task as the deferred overload but runs it at once
			// via RunImmediate instead of queuing it in tasks.
			if (immediate) {
				CommandTask task = new CommandTask ();
				
				if (jsonData.IsArray) {
					for ( int i = 0; i < jsonData.Count; i++) {
						JsonData item = jsonData [i];
						task.Add (item);
					}   
				} else if (jsonData.IsObject) {
					task.Add (jsonData);
				}
				
				task.RunImmediate ();
				
			} else {
				this.RunJson (jsonData);
			}
			
			
		}
		
		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update ()
		{
			UpdateTask ();
		}
		
		
		/// <summary>
		/// Updates the task.
		/// </summary>
		private void UpdateTask ()
		{
			if (tasks.Count == 0) {
				return;
			}
			
			// The loop runs backwards so RemoveAt does not shift unvisited entries; Ready and
			// Running tasks are advanced, Completed ones removed, and tasks in any other state are
			// left as they are.
			for (int i = tasks.Count - 1; i >= 0; i--) {
				CommandTask task = tasks [i];
				
				if (task.State == CommandTaskState.Ready || task.State == CommandTaskState.Running) {
					task.Run ();
				} else if (task.State == CommandTaskState.Completed) {
					tasks.RemoveAt (i);
				}
			}
			
			
		}
		
		/// <summary>
		/// Registers the command type.
		/// </summary>
		/// <param name="typeName">Type name.</param>
		/// <param name="type">Type.</param>
		public void RegisterCommandType (string typeName, Type type)
		{
			// The first type registered under a name wins; later registrations with the same name
			// are ignored.
			if(commandTypeMap.ContainsKey(typeName)){
				return;
			}
			
			commandTypeMap[typeName] = type;
		}
		
		
		/// <summary>
		/// Gets the rigester cmd type.
		/// </summary>
		/// <returns>The rigester cmd type.</returns>
		/// <param name="typeName">Type name.</param>
		public Type GetRigesterCmdType (string typeName)
		{
			// Unregistered names return null rather than throwing.
			if (!commandTypeMap.ContainsKey (typeName)) {
				return null;
			}
			
			return commandTypeMap [typeName];
		}
		
		
		#region 中文注释：命令调试窗口用到的方法
		public List<string> debugUndoList = new List<string> ();
		public List<string> debugRedoList = new List<string> ();
		public List<string> debugUndoGroupList = new List<string> ();
		public List<string> debugRedoGroupList = new List<string> ();
		
		/// <summary>
		/// Mirrors the guards at the start of Undo: false while a group is open or the undo stack
		/// is empty.
		/// </summary>
		public bool CanUndo ()
		{
			if (waitCommit)
				return false;
			if (_UndoCommands.Count == 0)
				return false;
			return true;
		}
		
		public bool CanRedo ()
		{
			if (waitCommit)
				return false;
			if (_RedoCommands.Count == 0)
				return false;
			return true;
		}
		
		#endregion
		
		
		public string GetSerializeJsonStr ()
		{
			string result = string.Empty;
			
			LitJson.JsonWriter writer = new LitJson.JsonWriter ();
			writer.WriteObjectStart ();
			writer.WritePropertyName ("cmds");
			writer.WriteArrayStart ();
			
			List<CommandGroup> cmdGroups = new List<CommandGroup> ();
			// Enumerating a Stack yields the newest group first, so the copy is walked in reverse
			// to write groups oldest first, e.g. pushes A then B are written as A, B.
			foreach (CommandGroup cmd in this._UndoCommands) {
				cmdGroups.Add (cmd);
			}
			
			for (int i = cmdGroups.Count - 1; i > -1; i--) {			
				cmdGroups [i].GetSerializeJsonStr (writer);			
			}
			writer.WriteArrayEnd ();
			writer.WritePropertyName ("baseObjIdx");
			// The output has the form {"cmds":[...],"baseObjIdx":n}, where n is read from
			// ObjectManager.Instance at call time.
			writer.Write (ObjectManager.Instance.BaseIdx);
			writer.WriteObjectEnd ();
			
			
			result = writer.ToString ();
			return result;
		}
		
		public void OnCommandComplete (object ht)
		{
			print (ht.ToString ());
		}
	}
}
