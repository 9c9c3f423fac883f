namespace Dranonor {
    /// <summary>
    /// Payload of EventType.EnterRoomLevel: the room just entered.
    /// </summary>
    public class EventParamsEnterRoomLevel : EventParams {
        public Room room;

        /// <summary>
        /// Stores the given object unchanged as this event's payload.
        /// </summary>
        public EventParamsEnterRoomLevel(Room obj) {
            this.room = obj;
        }
    }
}
