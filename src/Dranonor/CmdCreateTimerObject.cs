using LitJson;

namespace Dranonor
{
    /// <summary>
    /// 命令类：创建限时物体
    /// Creates a placement exactly as CreatePlacement does and destroys it again once "time"
    /// seconds have passed (a TimerFuncManager one-shot named after the object). A time of 0 or
    /// less keeps the object. Undo destroys it at once and drops the timer.
    /// </summary>
    public class CmdCreateTimerObject : CmdCreatePlacement
    {
        protected float time = 0;

        public CmdCreateTimerObject()
        {
        }

        private string TimerName
        {
            get { return "TimerObject_" + id; }
        }

        public override void Execute()
        {
            base.Execute();
            Placement pm = GetResult();
            if (pm == null || time <= 0)
            {
                return;
            }
            string objId = pm.ID;
            TimerFuncManager.Instance.RegTimerFunc(TimerName, time, () =>
            {
                if (ObjectManager.Instance.FindObject(objId) != null)
                {
                    ObjectManager.Instance.DestroyObject(objId);
                }
            }, false);
        }

        public override void UnExecute()
        {
            TimerFuncManager.Instance.UnregTimerFunc(TimerName);
            if (ObjectManager.Instance.FindObject(id) != null)
            {
                base.UnExecute();
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            time = 0;
            CommandJson.Read(jsonData, "time", ref time);
        }
    }
}
