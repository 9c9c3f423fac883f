/*
 * Defines the module contract that SnapshotManager drives. snapshot captures a module's state as
 * JSON, recover starts restoring it, isRecoverOk is polled until it returns true, recoverClear
 * runs before every recovery with the module's data or null, and snapshotAnimStopFunc runs when a
 * snapshot animation stops. Two adapters implement it, one through delegates and one by calling
 * public methods by name through reflection.
 */
using UnityEngine;
using System;
using LitJson;
using Jurassic;
using Jurassic.Library;

namespace Dranonor
{
    /// <summary>
    /// Base defaults: a null snapshot result leaves the module out of the step, and isRecoverOk
    /// returning false keeps a step that holds this module's key from completing.
    /// </summary>
    public class SnapshotBase
    {
        /// <summary>
        /// Set by RegSnapshotModule. name is the JSON key for the module's data, and insertIndex is
        /// the step list used by UnregSnapshotModule.
        /// </summary>
        public string name;
        public int insertIndex;

        public SnapshotBase() { }

        public delegate void SnapshotAnimStopFuncDelegate(JsonData data);

        /// <summary>
        /// Stored for the subclasses' snapshotAnimStopFunc overrides, which call it when it is not
        /// null.
        /// </summary>
        public SnapshotAnimStopFuncDelegate SnapshotAnimStopFunc;

        
        public virtual JsonData snapshot()
        {
            return null;
        }

        public virtual void recover(JsonData data)
        {

        }

        public virtual bool isRecoverOk()
        {
            return false;
        }

        public virtual void recoverClear(JsonData data)
        {

        }

        public virtual void snapshotAnimStopFunc(JsonData data)
        {

        }
    }



    /// <summary>
    /// Adapter over delegates. recoverClear and the stop handler accept null delegates; the other
    /// three are called directly and must be set.
    /// </summary>
    public class SnapshotDelegateInput : SnapshotBase
    {
        public delegate JsonData SnapshotDelegate();
        public delegate void RecoverDelegate(JsonData data);
        public delegate bool IsRecoverOkDelegate();
        public delegate void RecoverClearDelegate(JsonData data);

        public SnapshotDelegate SnapshotMethod;
        public RecoverDelegate RecoverMethod;
        public IsRecoverOkDelegate IsRecoverOkMethod;
        public RecoverClearDelegate RecoverClearMethod;

        public SnapshotDelegateInput(SnapshotDelegate snapshotMethod, RecoverDelegate recoverMethod,
            IsRecoverOkDelegate isRecoverOkMethod, RecoverClearDelegate recoverClearMethod, SnapshotAnimStopFuncDelegate snapshotAnimStopFunc)
        {
            this.SnapshotMethod = snapshotMethod;
            this.RecoverMethod = recoverMethod;
            this.IsRecoverOkMethod = isRecoverOkMethod;
            this.RecoverClearMethod = recoverClearMethod;

            this.SnapshotAnimStopFunc = snapshotAnimStopFunc;
        }

        public override JsonData snapshot()
        {
            return SnapshotMethod();
        }

        public override void recover(JsonData data)
        {
            RecoverMethod(data);
        }

        public override bool isRecoverOk()
        {
            return IsRecoverOkMethod();
        }

        public override void recoverClear(JsonData data)
        {
            if (RecoverClearMethod != null)
            {
                RecoverClearMethod(data);
            }
        }
        public override void snapshotAnimStopFunc(JsonData data)
        {
            if (SnapshotAnimStopFunc != null)
            {
                SnapshotAnimStopFunc(data);
            }
        }
    }

    /// <summary>
    /// Adapter that looks up the named public method on the module's runtime type on every call and
    /// invokes it. An empty recoverClearMethod means recoverClear does nothing.
    /// </summary>
    public class SnapshotModuleInput : SnapshotBase
    {
        public object module = null;
        public Type type = null;
        public string snapshotMethod = string.Empty;
        public string recoverMethod = string.Empty;
        public string isRecoverOkMethod = string.Empty;
        public string recoverClearMethod = string.Empty;

        public SnapshotModuleInput(object module, string snapshotMethod, string recoverMethod,
            string isRecoverOkMethod, string recoverClearMethod,  SnapshotAnimStopFuncDelegate snapshotAnimStopFunc)
        {
            this.snapshotMethod = snapshotMethod;
            this.recoverMethod = recoverMethod;
            this.isRecoverOkMethod = isRecoverOkMethod;
            this.recoverClearMethod = recoverClearMethod;

            this.SnapshotAnimStopFunc = snapshotAnimStopFunc;
            this.module = module;
            // module must not be null, because its runtime type is read here.
            this.type = module.GetType();
        }

        public override JsonData snapshot()
        {
            var objFunc = type.GetMethod(snapshotMethod);
            return (JsonData)objFunc.Invoke(module, null);
        }

        public override void recover(JsonData data)
        {
            var objFunc = type.GetMethod(recoverMethod);
            objFunc.Invoke(module, new object[] { data });
        }

        public override bool isRecoverOk()
        {
            var objFunc = type.GetMethod(isRecoverOkMethod);
            return (bool)objFunc.Invoke(module, null);
        }

        public override void recoverClear(JsonData data)
        {
            if (recoverClearMethod != string.Empty)
            {
                var objFunc = type.GetMethod(recoverClearMethod);
                objFunc.Invoke(module, new object[] { data });
            }
        }

        public override void snapshotAnimStopFunc(JsonData data)
        {
            if (SnapshotAnimStopFunc != null)
            {
                SnapshotAnimStopFunc(data);
            }
        }
    }
}
