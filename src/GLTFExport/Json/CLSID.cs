/*
 * Integer class ids for the saved scene's "clsId" field, kept as named constants so the export
 * code can tell a node's kind without bare numbers.
 */
namespace GLTFExport.Json
{
    /// <summary>
    /// Class ids of the saved scene's "clsId" field, the same numbers the scene objects report.
    /// </summary>
    public static class CLSID
    {
        /// <summary>
        /// The list skips numbers such as 8, 9 and 16 to 20; a value without a constant here has no
        /// name in this class.
        /// </summary>
        public const int WORLD = 0;
        public const int BUILDING = 1;
        public const int FLOOR_PLAN = 2;
        public const int PLACEMENT = 3;
        public const int PLACE_GROUP = 4;
        public const int CORNER = 5;
        public const int STRAIGHT_MANUAL_WALL = 6;
        public const int PREFAB_WALL = 7;
        public const int DOOR_OR_WINDOW = 10;
        public const int FLOOR = 11;
        public const int ROOF = 12;
        public const int CEILING = 13;
        public const int ROOM = 14;
        public const int ROUTE = 15;
        public const int PIPE_LINE = 21;
        public const int LEAK_WATER_LINE = 24;
        public const int VIDEO_PROBE = 25;
        public const int FACADE = 27;
        public const int CURVE_LINE = 28;
        public const int ARROW_LINE = 31;
        public const int ARROW_DATA_LINE = 32;
    }
}
