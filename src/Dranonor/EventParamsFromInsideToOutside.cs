namespace Dranonor {
    /// <summary>
    /// Payload of EventType.FromInsideToOutside: the floor plan left for the outside view.
    /// </summary>
    public class EventParamsFromInsideToOutside : EventParams {
        public FloorPlan floorPlan;

        /// <summary>
        /// Stores the given object unchanged as this event's payload.
        /// </summary>
        public EventParamsFromInsideToOutside(FloorPlan obj) {
            this.floorPlan = obj;
        }
    }
}
