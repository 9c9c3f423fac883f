namespace Dranonor
{
    /// <summary>
    /// What the drawing tools draw with, chosen in the catalog or set by the level entered: the
    /// wall material or wall prefab bundle, the route material bundle, the section of new pipe
    /// lines, and the height and thickness of new walls.
    /// </summary>
    public static class Brush
    {
        public static string WALL_MAT_BUNDLEID = string.Empty;
        public static string WALL_PREFAB_BUNDLEID = string.Empty;
        public static string ROUTE_MAT_BUNDLEID = string.Empty;

        public static LoftSection.SectionType LOFT_SECTIONTYPE = LoftSection.SectionType.Circle;

        public static float MANUALWALL_HEIGHT = Wall.DefaultHeight;
        public static float MANUALWALL_THICK = Wall.DefaultThick;

        /// <summary>
        /// Prefab walls are scaled by these ratios: the floor height over the default wall height,
        /// and the thickness likewise.
        /// </summary>
        public static float PREFABWALL_HEIGHTRATIO = 1f;
        public static float PREFABWALL_THICKRATIO = 1f;
    }
}
