namespace Dranonor {
    /// <summary>
    /// Payload of EventType.OnMouseEnterPlacemark: the placemark under the mouse.
    /// </summary>
    public class EventPlacemarkOnMouseEnter : EventParams {
        public Placemark placemark;

        /// <summary>
        /// Stores the given object unchanged as this event's payload.
        /// </summary>
        public EventPlacemarkOnMouseEnter(Placemark obj) {
            this.placemark = obj;
        }
    }
}
