/*
 * Narrows the base corner's wall checks to Core_SubStraightManualWall. A first wall of any other
 * type, or a null one, is marked not to calculate, while a null second wall is not.
 */
namespace TorveLin
{
    public class Core_SubWallCorner:Core_WallCorner
    {
        public Core_SubWallCorner(string id):base(id)
        {
        }
        
        protected override bool IsFirstWallShouldNotCal(Core_Wall wall)
        {
            return !(wall is Core_SubStraightManualWall);
        }

        protected override bool IsSecondWallShouldNotCal(Core_Wall wall)
        {
            return wall!=null &&!(wall is Core_SubStraightManualWall);
        }
    }
}
