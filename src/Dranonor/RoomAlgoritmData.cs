using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Outline data of one room. mSurroundPoints is the outline walk relative to the room's
    /// position (the floor plan's, for generated rooms), clockwise seen from above, with y kept;
    /// a point appears twice where the walk goes out to an inner island of walls or along a wall
    /// that ends inside the room and back. mSurroundCorners holds the ids of the wall corners the
    /// walk passes, in walk order. A room that should not build is an outside boundary, kept only
    /// for bookkeeping.
    /// </summary>
    [Serializable]
    public class RoomAlgoritmData
    {
        public List<DVector3> mSurroundPoints = new List<DVector3>();
        public List<string> mSurroundCorners = new List<string>();
        public bool mShouldBuild = true;

        /// <summary>
        /// Positions in mSurroundPoints of the outer loop, and of each inner loop, when the room
        /// has islands; null otherwise.
        /// </summary>
        public List<int> outside_poly_index;
        public List<List<int>> inside_poly_list_index;

        /// <summary>
        /// The outline without repeated neighbours and without corners on a straight run, filled
        /// by BuildSimplyPolyData, for comparing the shapes of two rooms.
        /// </summary>
        public List<DVector3> simplyPolyData = new List<DVector3>();

        /// <summary>
        /// The outline as engine vectors, a fresh list on each read.
        /// </summary>
        public List<Vector3> SurroundPointsV3
        {
            get
            {
                List<Vector3> list = new List<Vector3>(mSurroundPoints.Count);
                for (int i = 0; i < mSurroundPoints.Count; i++)
                {
                    list.Add(mSurroundPoints[i].ToVector3());
                }
                return list;
            }
        }

        /// <summary>
        /// Writes the outline as the "data" object that CmdCreateRoom and the room's memento
        /// carry: "build" ("1" or "0"), "pts" (each point a StringConverter string) and "corners".
        /// </summary>
        public void WriteJson(LitJson.JsonWriter jsonWriter)
        {
            jsonWriter.WritePropertyName("data");
            jsonWriter.WriteObjectStart();

            jsonWriter.WritePropertyName("build");
            jsonWriter.Write(mShouldBuild ? "1" : "0");

            jsonWriter.WritePropertyName("pts");
            jsonWriter.WriteArrayStart();
            List<Vector3> pts = SurroundPointsV3;
            for (int i = 0; i < pts.Count; ++i)
            {
                jsonWriter.Write(StringConverter.ToString(pts[i]));
            }
            jsonWriter.WriteArrayEnd();

            jsonWriter.WritePropertyName("corners");
            jsonWriter.WriteArrayStart();
            for (int i = 0; i < mSurroundCorners.Count; ++i)
            {
                jsonWriter.Write(mSurroundCorners[i]);
            }
            jsonWriter.WriteArrayEnd();

            jsonWriter.WriteObjectEnd();
        }

        /// <summary>
        /// Reads the "data" object that WriteJson writes, in place of the outline held before.
        /// </summary>
        public void ReadJson(LitJson.JsonData dataDesc)
        {
            // "1" means build; any other text reads as false.
            mShouldBuild = dataDesc["build"].ToString() == "1" ? true : false;

            mSurroundPoints.Clear();
            LitJson.JsonData pts = dataDesc["pts"];
            for (int i = 0; i < pts.Count;++i )
            {
                // Each point is a string parsed by StringConverter, kept in the order written.
                mSurroundPoints.Add(StringConverter.ParseDVector3(pts[i].ToString()));
            }

            mSurroundCorners.Clear();
            LitJson.JsonData corners = dataDesc["corners"];
            for (int i = 0; i < corners.Count; ++i)
            {
                mSurroundCorners.Add(corners[i].ToString());
            }
        }

        /// <summary>
        /// Ids of the plan's wall corners that sit on the outline points, in outline order. A point
        /// with no corner within a centimetre is skipped. The points are compared on x and z with
        /// the corners' positions relative to the plan.
        /// </summary>
        public List<string> GetRoomCorners(FloorPlan floorPlan)
        {
            List<string> ids = new List<string>();
            if (floorPlan == null)
            {
                return mSurroundCorners != null ? new List<string>(mSurroundCorners) : ids;
            }
            Vector3 planPos = floorPlan.transform.position;
            for (int i = 0; i < mSurroundPoints.Count; i++)
            {
                DVector3 p = mSurroundPoints[i];
                WallCorner found = null;
                double best = 0.01;
                for (int j = 0; j < floorPlan.cornerList.Count; j++)
                {
                    WallCorner corner = floorPlan.cornerList[j];
                    if (corner == null)
                    {
                        continue;
                    }
                    Vector3 c = corner.Position - planPos;
                    double dx = c.x - p.x;
                    double dz = c.z - p.z;
                    double d = Math.Sqrt(dx * dx + dz * dz);
                    if (d < best)
                    {
                        best = d;
                        found = corner;
                    }
                }
                if (found != null)
                {
                    ids.Add(found.ID);
                }
            }
            return ids;
        }

        /// <summary>
        /// Turns the outline about the room's origin, for example after the building was rotated.
        /// </summary>
        public void ApplyRot(Quaternion rot)
        {
            for (int i = 0; i < mSurroundPoints.Count; i++)
            {
                Vector3 p = rot * mSurroundPoints[i].ToVector3();
                mSurroundPoints[i] = new DVector3(p);
            }
            BuildSimplyPolyData();
        }

        /// <summary>
        /// Fills simplyPolyData from mSurroundPoints: repeated neighbours are merged and corners
        /// where the outline runs straight on (or turns straight back) are dropped.
        /// </summary>
        public void BuildSimplyPolyData()
        {
            List<DVector3> pts = new List<DVector3>();
            for (int i = 0; i < mSurroundPoints.Count; i++)
            {
                DVector3 p = mSurroundPoints[i];
                if (pts.Count > 0 && Near(pts[pts.Count - 1], p))
                {
                    continue;
                }
                pts.Add(p);
            }
            if (pts.Count > 1 && Near(pts[0], pts[pts.Count - 1]))
            {
                pts.RemoveAt(pts.Count - 1);
            }

            bool changed = true;
            while (changed && pts.Count > 3)
            {
                changed = false;
                for (int i = 0; i < pts.Count && pts.Count > 3; i++)
                {
                    DVector3 a = pts[(i - 1 + pts.Count) % pts.Count];
                    DVector3 b = pts[i];
                    DVector3 c = pts[(i + 1) % pts.Count];
                    double cross = (b.z - a.z) * (c.x - b.x) - (b.x - a.x) * (c.z - b.z);
                    double scale = Math.Max(1e-12, DVector3.Distance(a, b) * DVector3.Distance(b, c));
                    if (Math.Abs(cross) / scale < 1e-6 || Near(a, c))
                    {
                        pts.RemoveAt(i);
                        changed = true;
                        i--;
                    }
                }
            }
            simplyPolyData = pts;
        }

        private static bool Near(DVector3 a, DVector3 b)
        {
            return Math.Abs(a.x - b.x) < 1e-4 && Math.Abs(a.z - b.z) < 1e-4;
        }

        /// <summary>
        /// A deep copy: the lists are new, so changing the copy leaves this one as it is.
        /// </summary>
        public RoomAlgoritmData Clone()
        {
            RoomAlgoritmData data = new RoomAlgoritmData();
            data.mSurroundPoints = new List<DVector3>(mSurroundPoints);
            data.mSurroundCorners = new List<string>(mSurroundCorners);
            data.mShouldBuild = mShouldBuild;
            data.simplyPolyData = new List<DVector3>(simplyPolyData);
            if (outside_poly_index != null)
            {
                data.outside_poly_index = new List<int>(outside_poly_index);
            }
            if (inside_poly_list_index != null)
            {
                data.inside_poly_list_index = new List<List<int>>();
                for (int i = 0; i < inside_poly_list_index.Count; i++)
                {
                    data.inside_poly_list_index.Add(new List<int>(inside_poly_list_index[i]));
                }
            }
            return data;
        }
    }
}
