using UnityEngine;

namespace Dranonor
{
    public abstract partial class Wall
    {
        /// <summary>
        /// The plain values that place one wall: its two ends, height and thickness.
        /// </summary>
        public struct WallInfoStruct
        {
            public Vector3 StartPos;
            public Vector3 EndPos;
            public float Height;
            public float Thick;

            public WallInfoStruct(Wall wall)
            {
                StartPos = wall.StartCorner != null ? wall.StartCorner.Position : Vector3.zero;
                EndPos = wall.EndCorner != null ? wall.EndCorner.Position : Vector3.zero;
                Height = wall.Height;
                Thick = wall.Thick;
            }
        }
    }
}
