using Dranonor;

namespace QuameLor
{
    /// <summary>
    /// A property row for the texture of one face of a wall: which wall, which face (front or
    /// back) and the bundle ID of the texture it carries, for the menu to show and change.
    /// </summary>
    public class WallMaterialEdit
    {
        public Wall Wall { get; private set; }
        public string TexBundleID { get; private set; }
        public bool IsFront { get; private set; }

        public WallMaterialEdit(Wall wall, string texBundleID, bool isFront)
        {
            Wall = wall;
            TexBundleID = texBundleID;
            IsFront = isFront;
        }
    }
}
