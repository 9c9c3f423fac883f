using UnityEngine;

namespace Dranonor
{
    public class PosEdge
    {
        public PosPoint startWP;
        public PosPoint endWP;

        public PosEdge(PosPoint wpStart, PosPoint wpEnd)
        {
            startWP = wpStart;
            endWP = wpEnd;
        }

        /// <summary>
        /// d is the squared distance from pos to the infinite line through start and end. Example:
        /// start (0,0,0), end (2,0,0), pos (1,0.2,0) give cross (0,0,0.4), so d = 0.16 / 4 = 0.04.
        /// </summary>
        public bool PointOnLine(Vector3 pos)
        {
            Vector3 plus = new Vector3(0.0f, 0.0f, 0.0f);
            Vector3 start = startWP.transform.position + plus;
            Vector3 end = endWP.transform.position + plus;

            // pick point : position / s : start / e : end
            // d : |(s-p) x (e-p)| / (e-s)  <- Vector Cross
            float d = Vector3.Cross(pos - start, pos - end).sqrMagnitude / (end - start).sqrMagnitude;      // Vector.sqrMagnitude is faster than Vector.magnitude
            // The threshold compares squared distance, so 0.1 allows about 0.32 units.
            const float threshold = 0.1f;       // threshold 0.1f
            // If start equals end, d is 0/0 = NaN, the test fails and false is returned.
            if (d < threshold)
			{
                // Pick Range
                float margin = Mathf.Sqrt(threshold);
                float minX = Mathf.Min(start.x, end.x);
                // Bounds are widened by the threshold distance, so an offset along an axis where
                // start and end match is still accepted.
                float maxX = Mathf.Max(start.x, end.x);
                if (pos.x < minX - margin || pos.x > maxX + margin)
                    return false;

                float minY = Mathf.Min(start.y, end.y);
                float maxY = Mathf.Max(start.y, end.y);
                if (pos.y < minY - margin || pos.y > maxY + margin)
                    return false;

                float minZ = Mathf.Min(start.z, end.z);
                float maxZ = Mathf.Max(start.z, end.z);
                if (pos.z < minZ - margin || pos.z > maxZ + margin)
                    return false;

                return true;
            }

            return false;
        }
    }

    public class MathEx
    {
        /// <summary>
        /// epsilon is compared with the squared distance, then each axis is bounded by the segment
        /// ends widened by the distance epsilon allows, as PosEdge.PointOnLine does.
        /// </summary>
        public static bool PointOnLine(Vector3 pt, Vector3 lineS, Vector3 lineE, float epsilon)
        {
			// d : |(p-lineS) x (p-lineE)| / (lineE-lineS)  <- Vector Cross
			float d = Vector3.Cross(pt - lineS, pt - lineE).sqrMagnitude / (lineE - lineS).sqrMagnitude;      // Vector.sqrMagnitude is faster than Vector.magnitude
			if (d < epsilon)
			{
                // Pick Range
				float margin = Mathf.Sqrt(epsilon);
				for (int i = 0; i < 3; i++)
				{
					float minVal = Mathf.Min(lineS[i], lineE[i]);
					float maxVal = Mathf.Max(lineS[i], lineE[i]);
					if (pt[i] < minVal - margin || pt[i] > maxVal + margin)
						return false;
				}

				return true;
			}

			return false;
		}
	}
}
