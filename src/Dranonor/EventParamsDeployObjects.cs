using System.Collections.Generic;

namespace Dranonor {
    /// <summary>
    /// Payload of EventType.DeployObjects, fired when objects have been placed or moved by hand.
    /// getParams hands out the list itself, as the DeployObjects handlers cast it to
    /// List&lt;BaseObject&gt;.
    /// </summary>
    public class EventParamsDeployObjects : EventParams {
        public List<BaseObject> objects;

        public EventParamsDeployObjects(List<BaseObject> objs) {
            this.objects = objs;
        }

        public override object getParams() {
            return objects;
        }
    }
}
