/*
 * Runs BaseBuild to refresh path points and position, then runs the subclass layout in _Build.
 */
using UnityEngine;

namespace TorveLin
{
    public class Core_SubPrefabWall : Core_PrefabWall
    {
        public Core_SubPrefabWall()
        {
        }
        public override void Build()
        {
            BaseBuild();
            _Build();
        }
    }
}
