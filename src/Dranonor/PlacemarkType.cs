namespace Dranonor
{
    /// <summary>
    /// How a placemark is shown: as an icon on the screen overlay, or as a billboard placed in the
    /// 3D world. The page names it by text ("screen", "world" or "plane"; case does not matter).
    /// </summary>
    public enum PlacemarkType
    {
        Screen = 0,
        World = 1,
        Plane = World,
    }
}
