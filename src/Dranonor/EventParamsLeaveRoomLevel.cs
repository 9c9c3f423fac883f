namespace Dranonor {
    /// <summary>
    /// Payload of EventType.LeaveRoomLevel: the room just left.
    /// </summary>
    public class EventParamsLeaveRoomLevel : EventParams {
        public Room room;

        /// <summary>
        /// Stores the given object unchanged as this event's payload.
        /// </summary>
        public EventParamsLeaveRoomLevel(Room obj) {
            this.room = obj;
        }
    }
}
