/*
 * Turns five world-space key points, an apex at index 0 and four corners, into a closed pyramid
 * mesh and four apex-to-corner border lines. Any array that is not exactly five long leaves the
 * shape unchanged.
 */
using UnityEngine;
using Vectrosity;

namespace Dranonor
{
    class SolidFrustumBody : FrustumBody
    {
        public SolidFrustumBody()
        {
        }

        public override void UpdateBody(Vector3[] keyPoints, bool canUpdate)
        {
            if (keyPoints.Length != 5)
                return;
            Vector3[] localPoints = new Vector3[keyPoints.Length];
            for (int i = 0; i < localPoints.Length; i++)
            {
                // Only the body's position is subtracted; its rotation and scale are not removed.
                localPoints[i] = keyPoints[i] - body.transform.position;
            }

            // Four side triangles fan out from the apex, then corners 1-2-3 and 3-4-1 close the
            // base, giving 18 unshared vertices.
            Vector3[] points = new Vector3[]
            {
                localPoints[0], localPoints[2], localPoints[1],
                localPoints[0], localPoints[3], localPoints[2],
                localPoints[0], localPoints[4], localPoints[3],
                localPoints[0], localPoints[1], localPoints[4],
                localPoints[1], localPoints[2], localPoints[3],
                localPoints[3], localPoints[4], localPoints[1]
            };
            // Each vertex is used once, in order.
            int[] indices = new int[]
            {
                0,1,2,3,4,5,6,7,8,9,10,
                11,12,13,14,15,16,17
            };
            MeshFilter mf = body.GetComponent<MeshFilter>();
            if(mf == null)
                mf = body.AddComponent<MeshFilter>();
            // Vertices are set before indices so that every index falls within the vertex count.
            mf.mesh.vertices = points;
            mf.mesh.SetIndices(indices, MeshTopology.Triangles, 0);

            for (int i = 0; i < 4; i++)
            {
                // For i = 3, points3[6] becomes the apex and points3[7] becomes the fourth corner.
                border.points3[i * 2] = localPoints[0];
                border.points3[i * 2 + 1] = localPoints[i + 1];
            }
            border.Draw3D();
        }
    }
}
