using System;
using System.Collections.Generic;

namespace Dranonor
{
	/// <summary>
	/// Command group.指令组用于组合多个指令成一个组整体来进行撤销或重做
	/// </summary>
	public class CommandGroup
	{
		public string caption;
		private List<BaseCommand> commands = new List<BaseCommand>();

		public CommandGroup (string caption)
		{
			this.caption = caption;
		}

		/// <summary>
		/// True when any command is dirty; the loop stops at the first dirty one. An empty
		/// group counts as dirty.
		/// </summary>
		public bool HasDirtyCommand ()
		{
			bool dirty = commands.Count == 0;//添加这样的判断只是为了优化场景保存性能

			foreach(BaseCommand cmd in commands){
				dirty = cmd.DirtyScene;
				if(cmd.DirtyScene == true){
					break;
				}
			}

			return dirty;

		}

		/// <summary>
		/// Gets the commands.
		/// </summary>
		/// <value>The commands.</value>
		public List<BaseCommand> Commands {
			get {
				return commands;
			}
		}

		/// <summary>
		/// Gets the command count.
		/// </summary>
		/// <value>The command count.</value>
		public int CommandCount {
			get {
				return commands.Count;
			}
		}

		/// <summary>
		/// Adds the command.
		/// </summary>
		/// <param name="cmd">Cmd.</param>
		public void AddCommand (BaseCommand cmd)
		{
			commands.Add (cmd);
		}

		/// <summary>
		/// Execute this instance.
		/// </summary>
		public void Execute ()
		{
			for (int i = 0; i < commands.Count; i++) {
				commands[i].Execute ();
			}
		}

		/// <summary>
		/// Uns the execute.
		/// </summary>
		public void UnExecute ()
		{
			// Runs in reverse so later commands are undone before the earlier ones whose state
			// they built on.
			for (int i = commands.Count - 1; i >= 0; i--) {
				commands[i].UnExecute ();
			}
		}
		/// <summary>
		/// Tos the string list.
		/// </summary>
		/// <returns>The string list.</returns>
		public List<string> ToStringList ()
		{
			List<string> list = new List<string> ();
			for (int i = 0; i < commands.Count; i++) {
				BaseCommand cmd = commands[i];
				// With the default ToString, a type Dranonor.CmdMove gives the caption "Move".
				list.Add (cmd.ToString ().Replace ("Dranonor.Cmd", string.Empty));
			}
			return list;
		}
		
		/// <summary>
		/// Serialize this instance.
		/// </summary>
		public void GetSerializeJsonStr(LitJson.JsonWriter jsonWriter)
		{
			// Each command's ToJson is written as a string element, so the caller must already
			// have opened an array.
			for (int i = 0; i < commands.Count; i++) {
				jsonWriter.Write (commands[i].ToJson());
			}
		}
	}
}
