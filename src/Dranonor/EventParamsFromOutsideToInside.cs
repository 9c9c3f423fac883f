namespace Dranonor {
    /// <summary>
    /// Payload of EventType.FromOutsideToInside: the floor plan entered from outside.
    /// </summary>
    public class EventParamsFromOutsideToInside : EventParams {
        public FloorPlan floorPlan;

        /// <summary>
        /// Stores the given object unchanged as this event's payload.
        /// </summary>
        public EventParamsFromOutsideToInside(FloorPlan obj) {
            this.floorPlan = obj;
        }
    }
}
