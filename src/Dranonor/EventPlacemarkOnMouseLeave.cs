namespace Dranonor {
    /// <summary>
    /// Payload of EventType.OnMouseLeavePlacemark: the placemark the mouse left.
    /// </summary>
    public class EventPlacemarkOnMouseLeave : EventParams {
        public Placemark placemark;

        /// <summary>
        /// Stores the given object unchanged as this event's payload.
        /// </summary>
        public EventPlacemarkOnMouseLeave(Placemark obj) {
            this.placemark = obj;
        }
    }
}
