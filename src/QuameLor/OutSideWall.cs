using Dranonor;

namespace QuameLor
{
    /// <summary>
    /// A straight wall standing outside the buildings, such as a fence or an enclosure on the
    /// site. Besides what every straight wall has, its property form (WallProp) offers its height
    /// above the ground and the direction its top slopes to.
    /// </summary>
    public class OutSideWall : StraightManualWall
    {
    }
}
