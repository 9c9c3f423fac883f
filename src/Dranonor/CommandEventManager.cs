/*
 * Lazily created singleton that relays command events to subscribers. FireEvent picks the event by
 * type, invoking OnPlacementCreated for PLACEMENT_CREATED and OnPlacementDelegate for
 * PLACEMENT_DELETE. Other types do nothing, and so do events without subscribers.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace Dranonor
{
    /// <summary>
    /// 命令事件管理器
    /// 放置的一个事件,实现view和command的解耦
    /// </summary>
    public class CommandEventManager
    {

        private static CommandEventManager instance;

        public static CommandEventManager Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new CommandEventManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// 放置的代理事件
        /// </summary>
        public event PlacementCreatedDelegate OnPlacementCreated;

        /// <summary>
        /// Raised by FireEvent for PLACEMENT_DELETE.
        /// </summary>
        public event PlacementDeletedDelegate OnPlacementDelegate;

        #region 事件的委托
        /// <summary>
        /// 放置创建的事件
        /// </summary>
        /// <param name="obj"></param>
        public delegate void PlacementCreatedDelegate(object obj);

        public delegate void PlacementDeletedDelegate(object obj);
        #endregion

        public void FirePushEvent(BaseCommand cmd)
        {

        }

        /// <summary>
        /// 触发事件
        /// </summary>
        /// <param name="type">事件类型</param>
        /// <param name="param">参数</param>
        public void FireEvent(CommandEventType type,object param)
        {
            switch (type)
            {
                case CommandEventType.PLACEMENT_CREATED:
                    if(OnPlacementCreated != null)
                    {
                        OnPlacementCreated(param);
                    }
                    break;
                case CommandEventType.PLACEMENT_DELETE:
                    if(OnPlacementDelegate != null)
                    {
                        OnPlacementDelegate(param);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
