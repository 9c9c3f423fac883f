using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Result of a pick under the mouse, filled by StateUtil.UpdatePickPos and the states' own
    /// pick tests. A value type, so a state's field holds a usable empty result (nothing picked,
    /// zero positions) before its first pick.
    /// </summary>
    public struct PickedInfo
    {
        /// <summary>
        /// Picked point, as the state uses it (snapped to the plane or floor it works on).
        /// </summary>
        public Vector3 PickedPos;

        /// <summary>
        /// The point where the ray met the plane or object, before any snapping.
        /// </summary>
        public Vector3 PickedOrgPos;

        /// <summary>
        /// Surface normal at the hit point.
        /// </summary>
        public Vector3 PickedNormal;

        /// <summary>
        /// Scene object under the mouse, or null.
        /// </summary>
        public BaseObject PickedObj;

        /// <summary>
        /// Game object that stands for the picked thing (the object's own, or a handle's).
        /// </summary>
        public GameObject PickedGameObj;

        /// <summary>
        /// Game object whose collider the ray actually hit, which may be a child of PickedGameObj.
        /// </summary>
        public GameObject HitedGameObj;
    }
}
