namespace Dranonor
{
    /// <summary>
    /// How a world placemark turns toward the object it tracks (usually the main camera): not at
    /// all, facing the target's position, parallel to the target's view, about one axis toward the
    /// target, or about one axis parallel to the target's view.
    /// </summary>
    public enum TrackType
    {
        NONE = 0,
        ORIENTED_NOT = NONE,
        POINT = 1,
        POINT_PARALLEL = 2,
        AXIS = 3,
        AXIS_PARALLEL = 4,
    }
}
