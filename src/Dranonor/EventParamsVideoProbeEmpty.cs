/*
 * Event parameter that carries one BaseObject, stored exactly as passed to the constructor, for
 * whichever handler receives it.
 */
namespace Dranonor {
    /// <summary>
    /// 设置取证组件信息
    /// </summary>
    public class EventParamsVideoProbeEmpty : EventParams {
        // 取证组件
        public BaseObject baseObject;

        public EventParamsVideoProbeEmpty(BaseObject bo) {
            this.baseObject = bo;
        }
    }
}
