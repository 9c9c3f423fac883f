/*
 * Builds a queue of commands from JSON records and runs them in order, either spread over repeated
 * Run calls or all at once. Add resolves the record's "cmd" name to a BaseCommand subtype, creates
 * it, fills it from the JSON and enqueues it. Run and RunImmediate drain that shared queue and set
 * State to Completed once it is empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    internal class CommandTask
    {
        private CommandTaskState state;
        private Queue<BaseCommand> cmdQueue = new Queue<BaseCommand>();

        public CommandTask()
        {
        }

        public CommandTaskState State => state;

        public void Add(LitJson.JsonData jsonData)
        {
            // Records without a "cmd" key are skipped silently and queue nothing.
            if (!jsonData.Inst_Object.ContainsKey("cmd"))
                return;
            string cmdName = jsonData.Inst_Object["cmd"].ToString();

            string typeName = null;
            System.Type cmdType = null;
            // For a record with cmd "Foo", the first name tried is "Dranonor.CmdFoo".
            typeName = "Dranonor.Cmd" + cmdName;
            // Lookup order is Dranonor, then GallaTo or QuameLor by mode, then the
            // registry. The first type found wins.
            cmdType = System.Type.GetType(typeName); if(cmdType == null) {
                if(BaseApp.Instance.IsEditing) {
                    typeName = "GallaTo.Cmd" + cmdName;
                }
                else {
                    typeName = "QuameLor.Cmd" + cmdName;
                }
                cmdType = System.Type.GetType(typeName);
            }
            if (cmdType == null) {
                // Last resort: the type registered under the bare command name.
                cmdType = CommandManager.Instance.GetRigesterCmdType(cmdName);
            }
            if (cmdType != null)
            {
                var obj = System.Activator.CreateInstance(cmdType);
                var cmd = obj as BaseCommand;
                // A found type that is not a BaseCommand is logged and dropped, so nothing is
                // queued for it.
                if (cmd == null) {
                    Debug.LogError("RunJson Error Activator.CreateInstance: " + typeName + " not found");
                }
                else
                {
                    cmd.FromJson(jsonData);
                    cmdQueue.Enqueue(cmd);
                }
            }
            else
            {
                Debug.LogError("RunJson Error type not found: " + typeName + " not found");
            }
        }

        /// <summary>
        /// One-shot commands run back to back within a single call, while a command that is not
        /// one-shot gets one Update per call and ends the loop.
        /// </summary>
        public void Run()
        {
            state = CommandTaskState.Running;

            while (cmdQueue.Count > 0) {
                BaseCommand cmd = cmdQueue.Peek();
                if (cmd.OneShot)
                {
                    try {
                        cmd.Execute();
                    }catch(System.Exception e) {
                        Debug.LogError(e);
                        // The failing command is removed, but the rest wait for the next Run, and
                        // State stays Running.
                        cmdQueue.Dequeue();
                        break;
                    }
                    cmdQueue.Dequeue();
                }
                else
                {
                    // An unfinished command keeps its place at the head of the queue, so the
                    // commands after it wait until it is done.
                    if (cmd.Update()) {
                        cmdQueue.Dequeue();
                    }
                    break;
                }
            }

            if (cmdQueue.Count == 0) {
                state = CommandTaskState.Completed;
            }
        }

        /// <summary>
        /// Every queued command gets Execute, even one that is not one-shot, with no Update and no
        /// catch, so an exception leaves the later commands queued.
        /// </summary>
        public void RunImmediate()
        {
            while (cmdQueue.Count > 0)
            {
                BaseCommand cmd = cmdQueue.Dequeue();
                cmd.Execute();
            }
            state = CommandTaskState.Completed;
        }
    }
}
