using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A line too long for one mesh: the path is built as for CurveLineRenderer, then cut into
    /// sublines of at most MaxPointsPerMesh points, each its own mesh. Consecutive sublines share
    /// their boundary point, and each subline's v starts again at 0, so the last v of a subline is
    /// its length. The owner puts each mesh on its own child object.
    /// </summary>
    public class LongCurveLineRenderer : CurveLineRenderer
    {
        public const int MaxPointsPerMesh = 16000;

        private List<List<Vector3>> splitInterpolationPathList = new List<List<Vector3>>();
        private List<Mesh> meshs = new List<Mesh>();

        public List<List<Vector3>> SplitInterpolationPathList
        {
            get { return splitInterpolationPathList; }
        }

        /// <summary>
        /// One mesh per subline, made anew by each Invalidate.
        /// </summary>
        public List<Mesh> Meshs
        {
            get { return meshs; }
        }

        public override void Invalidate()
        {
            BuildPath();
            splitInterpolationPathList.Clear();
            meshs.Clear();
            int start = 0;
            while (start < interpolationPath.Count - 1)
            {
                int end = Mathf.Min(start + MaxPointsPerMesh - 1, interpolationPath.Count - 1);
                List<Vector3> part = interpolationPath.GetRange(start, end - start + 1);
                splitInterpolationPathList.Add(part);
                Mesh subMesh = new Mesh();
                subMesh.name = "subCurveLine";
                FillMesh(subMesh, part);
                meshs.Add(subMesh);
                start = end;
            }
        }
    }
}
