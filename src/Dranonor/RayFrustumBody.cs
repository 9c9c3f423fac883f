/*
 * Visualises a scanning sensor frustum by raycasting from an apex point toward sampled target
 * points and drawing where each ray is stopped. CreateBody must run first; it builds the child
 * objects and Vectrosity lines that UpdateBody, the colour, width and visibility setters, Hide,
 * Show and ClearBody later use. Each UpdateBody call may recompute a sweeping scan line of
 * rayCount+1 rays, rebuilding the x-ray fan mesh and at most one per-row mesh. It then redraws the
 * laser from the stored hits and re-raycasts the four frustum edges for the closed outline. The
 * show flags remember which parts are enabled so that Show restores only those.
 */
using System.Collections.Generic;
using UnityEngine;

using Vectrosity;

namespace Dranonor
{
    class RayFrustumBody : FrustumBody
    {
        //ray需要自己new vector3[] , 将射线的碰撞情况计算出来
        Vector3[] rayPoints;    //位置
        /// <summary>
        /// Fraction of each scan ray's length travelled before a hit, 1.0 on a miss;
        /// ModifyXRayPlane uses it as the v texture coordinate.
        /// </summary>
        float[]   rayRates;     //碰撞比例

        GameObject plane;       //x射线平面
        MeshFilter planeMF;
        VectorLine laser;       //laser射线

        bool showPlane = true;
        bool showLaser = true;

        GameObject rays;        //significant ray，用来表示显著射线
        /// <summary>
        /// Copied from the static rayCount when the instance is created, so a later change to
        /// rayCount resizes the point arrays but not the number of row objects.
        /// </summary>
        int rayRowCount = rayCount;     //显著射线行数
        /// <summary>
        /// Row whose mesh was built most recently; starts at 0, and a mesh is rebuilt only when the
        /// computed row differs from it.
        /// </summary>
        int curRow;
        GameObject[] scanRays;
        MeshRenderer[] scanRaysMRs;
        MeshFilter[] scanRaysMFs;

        //当前可视四棱锥扫描线轮廓，用来表示surveillance
        public static int rayCount = 100;                    //四棱锥轮廓射线数目
        /// <summary>
        /// Outline samples indexed by [edge 0..3, sample 0..rayCount].
        /// </summary>
        Vector3[,] outPoints;
        float[,] outRates;
        VectorLine outline;

        bool showOutline = true;

        public override void CreateBody(Transform parent)
        {
            base.CreateBody(parent);

            //! 创建矩形块 -> xray平面
            plane = new GameObject("plane");
            plane.tag = VideoProbe.FrustumTag;
            plane.transform.parent = body.transform;
            plane.transform.localPosition = Vector3.zero;
            plane.transform.localRotation = Quaternion.identity;

            planeMF = plane.AddComponent<MeshFilter>();
            MeshRenderer planeMR = plane.AddComponent<MeshRenderer>();
            planeMR.material = VideoProbe.planeMat;
            planeMR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            planeMR.receiveShadows = false;
            planeMR.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;


            List<Vector3> initList = new List<Vector3>();
            // One slot per scan ray: rayCount segments give rayCount+1 points. UpdateBody resizes
            // the line if rayCount changes.
            initList.AddRange(new Vector3[rayCount + 1]);
            laser = new VectorLine("laser", initList, VideoProbe.lineTex, 5.0f, LineType.Continuous, Joins.Weld);
            laser.maxWeldDistance = 5.0f;
            laser.drawTransform = body.transform;
            laser.material = VideoProbe.laserMat;

            //! 创建四棱柱 -> significant ray
            if (rayRowCount > 0)
            {
            rays = new GameObject("rays");
            rays.tag = VideoProbe.FrustumTag;
            rays.transform.parent = body.transform;
            rays.transform.localPosition = Vector3.zero;
            rays.transform.localRotation = Quaternion.identity;

            // Parallel arrays indexed by row, one child object with renderer and mesh per row.
            scanRays = new GameObject[rayRowCount];
            scanRaysMFs = new MeshFilter[rayRowCount];
            scanRaysMRs = new MeshRenderer[rayRowCount];
            for (int i = 0; i < rayRowCount; ++i)
            {
                scanRays[i] = new GameObject("plane" + i);
                scanRays[i].tag = VideoProbe.FrustumTag;
                scanRays[i].transform.parent = rays.transform;
                scanRays[i].transform.localPosition = Vector3.zero;
                scanRays[i].transform.localRotation = Quaternion.identity;

                MeshRenderer mr = scanRays[i].AddComponent<MeshRenderer>();
                mr.material = VideoProbe.bodyMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                scanRaysMRs[i] = mr;

                scanRaysMFs[i] = scanRays[i].AddComponent<MeshFilter>();
            }
            }

            List<Vector3> initList2 = new List<Vector3>();
            // rayCount points per edge for four edges, plus one point that repeats the first to
            // close the loop.
            initList2.AddRange(new Vector3[rayCount * 4 + 1]);
            outline = new VectorLine("outline", initList2, VideoProbe.lineTex, 5.0f, LineType.Continuous, Joins.Weld);
            outline.maxWeldDistance = 5.0f;
            outline.drawTransform = body.transform;
            outline.material = VideoProbe.outlineMat;
        }

        // 添加 bool 参数，用来表示，是否允许更新，如果通过 对象1 拿到了相交区域的点，就不允许其它对象更新，否则会被覆盖掉
        public override void UpdateBody(Vector3[] keyPoints, bool canUpdate)
        {
            if (body == null)
                return;

            base.UpdateBody(keyPoints, canUpdate);

            if (showBorder)
            {
                ModifyBorderLine(keyPoints);
            }

            if (canUpdate)
            {
            // Interpolates two opposite frustum edges at fraction curScan. With curScan 0.25, pt16
            // lies a quarter of the way from keyPoints[4] toward keyPoints[1], and pt76 a quarter
            // of the way from keyPoints[3] toward keyPoints[2].
            Vector3 pt16 = keyPoints[4] + (keyPoints[1] - keyPoints[4]) * curScan;
            Vector3 pt76 = keyPoints[3] + (keyPoints[2] - keyPoints[3]) * curScan;
            // Step along the scan line. i=0 lands on pt16 and i=rayCount lands exactly on pt76.
            Vector3 dist = (pt76 - pt16) / rayCount;

            // Reallocates the buffers and the laser only when rayCount has changed since the last
            // pass.
            if (rayPoints == null || rayPoints.Length != rayCount + 1)
            {
                rayPoints = new Vector3[rayCount + 1];
                rayRates = new float[rayCount + 1];
                laser.Resize(rayCount + 1);
            }

            // ray相交处理
            for (int i = 0; i < rayCount + 1; ++i)
            {
                Vector3 pt_a = pt16 + dist * i;
                Vector3 direction = pt_a - keyPoints[0];
                Ray ray = new Ray(keyPoints[0], direction);
                RaycastHit hit;
                float length = direction.magnitude;
                // Default raycast layers with the layer named "WallCorner" removed, so those
                // colliders never stop a ray.
                int layerMask = Physics.DefaultRaycastLayers & ~(1 << LayerMask.NameToLayer("WallCorner"));
                // The maximum distance is the full length to the target point, so a collider
                // beyond the target is ignored.
                if (Physics.Raycast(ray, out hit, length, layerMask))
                {
                    // Stored as an offset from the body's world position. A hit 6 units along a
                    // 10-unit ray gives rate 0.6.
                    rayPoints[i] = hit.point - body.transform.position;
                    rayRates[i] = hit.distance / length;
                }
                else
                {
                    rayPoints[i] = pt_a - body.transform.position;
                    rayRates[i] = 1.0f;
                }
            }

            if (showPlane)
            {
                ModifyXRayPlane(planeMF, keyPoints[0] - body.transform.position, rayPoints, true);
            }

            if (showBody)
            {
                // 显著射线算法
                float intervel = 1.0f / rayRowCount;
                // With rayRowCount 100 the interval is 0.01, so curScan 0.256 gives row 25.
                int row = (int)(curScan / intervel);
                if (curRow != row)
                {
                    curRow = row;
                    // curScan 1.0 would give row rayRowCount, one past the array, so it is clamped
                    // to the last row.
                    curRow = Mathf.Clamp(row, 0, scanRaysMFs.Length - 1);

                    // Only the current row's mesh is rewritten; meshes built for earlier rows keep
                    // their old geometry.
                    ModifyXRayPlane1(curRow, scanRaysMFs[curRow], keyPoints[0] - body.transform.position, rayPoints, true);
                }
            }
            }

            //! --- 即时更新
            // laser射线
            if (showLaser && rayPoints != null)
            {
                // Runs on every call, even when canUpdate is false, by redrawing the points from
                // the last update. It is skipped while rayPoints is still null.
                for (int i = 0; i < rayPoints.Length; i++)
                {
                    laser.points3[i] = rayPoints[i];
                }
                laser.Draw3D();
            }

            // 当前轮廓线
            if (showOutline)
            {
                UpdateOutline(keyPoints);
            }
        }

        // 清理 body 资源
        public override void ClearBody()
        {
            base.ClearBody();

            // The rays and plane objects are destroyed together with their children, which include
            // every per-row object.
            VectorLine.Destroy(ref laser);
            VectorLine.Destroy(ref outline);

            Object.Destroy(rays);
            Object.Destroy(plane);
        }

        #region show or hide functions
        public override void Hide()
        {
            base.Hide();

            // Hides every part regardless of the show flags, leaving the flags unchanged so Show
            // can restore the previous state.
            laser.active = false;
            outline.active = false;

            rays.SetActive(false);

            plane.SetActive(false);
        }

        public override void Show()
        {
            base.Show();

            // Re-enables only the parts whose flags are set.
            if (showLaser)
                laser.active = true;
            if (showOutline)
                outline.active = true;
            if (showBody)
                rays.SetActive(true);
            if (showPlane)
                plane.SetActive(true);
        }
        #endregion

        // 修剪边射线
        private void ModifyBorderLine(Vector3[] keyPoints)
        {
            Vector3[] points = new Vector3[5];
            Vector2[] uvs = new Vector2[5];
            //UV[y] --> 碰撞位置距离

            for (int i = 1; i < 5; ++i)
            {
                Vector3 direction = keyPoints[i] - keyPoints[0];

                // The origin is the body's position, while the direction is measured from
                // keyPoints[0]. The hit point is stored relative to the body.
                Ray ray = new Ray(body.transform.position, direction);
                RaycastHit hit;
                float length = direction.magnitude;
                int layerMask = Physics.DefaultRaycastLayers & ~(1 << LayerMask.NameToLayer("WallCorner"));
                if (Physics.Raycast(ray, out hit, length, layerMask))
                {
                    points[i] = hit.point - body.transform.position;
                    continue;
                }

                // On a miss the edge ends at the full corner offset from keyPoints[0].
                points[i] = keyPoints[i] - keyPoints[0];
            }

            for (int i = 0; i < 4; ++i)
            {
                // The border line is drawn as four separate segments, each pair running from the
                // local origin to one clipped corner (points[1..4]).
                border.points3[i * 2] = Vector3.zero;
                border.points3[i * 2 + 1] = points[i + 1];
            }

            border.Draw3D();
        }

        // bLine是否线段绘制，false为三角片绘制
        private void ModifyXRayPlane(MeshFilter mf, Vector3 pt, Vector3[] pts, bool bLine)
        {
            int nCount = pts.Length;
            // Vertex 0 is the apex and vertices 1..nCount are the scan points, giving a fan.
            Vector3[] pt_a = new Vector3[nCount + 1];
            pt_a[0] = pt;
            for (int i = 1; i < nCount + 1; i++)
            {
                pt_a[i] = pts[i - 1];
            }

            float passRate = 1.0f / nCount;
            Vector2[] uvs = new Vector2[nCount + 1];
            uvs[0] = new Vector2(0, 0);
            for (int i = 1; i < nCount+1; i++)
            {
                // u spreads evenly from 0 to (nCount-1)/nCount, and v is that ray's hit rate.
                // rayRates is read directly, so pts must be index-aligned with it.
                uvs[i] = new Vector2(passRate * (i-1), rayRates[i-1]);
            }


            if(bLine)
            {
                // First nCount pairs are spokes from the apex (0) to each point. The following
                // pairs join neighbouring scan points into the clipped far edge.
                int[] cnt = new int[(nCount+ nCount)*2];
                int nindex = 0;
                for (int i = 0; i < nCount; ++i)
                {
                    cnt[nindex++] = 0;
                    cnt[nindex++] = i + 1;
                }

                for (int i = 0; i < nCount-1; ++i)
                {
                    cnt[nindex++] = i+1;
                    cnt[nindex++] = i + 2;
                }


                mf.mesh.vertices = pt_a;
                mf.mesh.uv = uvs;
                mf.mesh.SetIndices(cnt, MeshTopology.Lines, 0);
            }
            else
            {
                // Each triangle is the apex plus two consecutive fan vertices.
                int[] cnt = new int[nCount * 3];
                int nindex = 0;
                for (int i = 0; i < nCount; ++i)
                {
                    cnt[nindex++] = 0;
                    cnt[nindex++] = i;
                    cnt[nindex++] = i + 1;
                }


                mf.mesh.vertices = pt_a;
                mf.mesh.uv = uvs;
                mf.mesh.SetIndices(cnt, MeshTopology.Triangles, 0);
                mf.mesh.RecalculateNormals();
            }
        }

        // bLine是否线段绘制，false为三角片绘制
        private void ModifyXRayPlane1(int curIdx, MeshFilter mf, Vector3 pt, Vector3[] pts, bool bLine)
        {
            int nCount = pts.Length;
            // The first nCount vertices are the scan points and the second nCount are all copies
            // of the apex, so point i pairs with vertex i+nCount.
            Vector3[] pt_a = new Vector3[nCount + nCount];
            for (int i = 0; i < nCount; i++)
                pt_a[i] = pts[i];
            for (int i = nCount; i < nCount + nCount; i++)
                pt_a[i] = pt;

            float passRate = 1.0f / nCount;
            Vector2[] uvs = new Vector2[nCount + nCount];
            for (int i = 0; i < nCount; i ++)
            {
                // Every vertex in the row gets the same v, curIdx/nCount. With 101 points and row
                // 25, v is 25/101.
                uvs[i] = new Vector2(passRate * i, passRate * curIdx);
                uvs[i + nCount] = new Vector2(passRate * i, passRate * curIdx);
            }

            if (bLine)
            {
                // Spokes join each scan point to its own apex copy, then neighbouring scan points
                // are linked along the far edge.
                int[] cnt = new int[(nCount + nCount) * 2];
                int nindex = 0;
                for (int i = 0; i < nCount; ++i)
                {
                    cnt[nindex++] = i;
                    cnt[nindex++] = i + nCount;
                }

                for (int i = 0; i < nCount-1; ++i)
                {
                    cnt[nindex++] = i;
                    cnt[nindex++] = i + 1;
                }

                mf.mesh.vertices = pt_a;
                mf.mesh.uv = uvs;
                mf.mesh.SetIndices(cnt, MeshTopology.Lines, 0);
            }
            else
            {
                int[] cnt = new int[nCount * 3];
                int nindex = 0;
                for (int i = 0; i < nCount; ++i)
                {
                    // Each triangle uses an apex copy together with two neighbouring scan-point
                    // vertices.
                    cnt[nindex++] = i + nCount;
                    cnt[nindex++] = i;
                    cnt[nindex++] = i + 1;
                }


                mf.mesh.vertices = pt_a;
                mf.mesh.uv = uvs;
                mf.mesh.SetIndices(cnt, MeshTopology.Triangles, 0);
                mf.mesh.RecalculateNormals();
            }
        }

        // 计算当前轮廓线
        private void UpdateOutline(Vector3[] keyPoints)
        {
            // Reallocates the sample grid and outline only when rayCount no longer matches the
            // stored dimensions.
            if (outPoints == null || outPoints.GetLongLength(0) != 4 || outPoints.GetLongLength(1) != rayCount + 1)
            {
                outPoints = new Vector3[4, rayCount + 1];
                outRates = new float[4, rayCount + 1];
                outline.Resize(rayCount * 4 + 1);
            }

            // The four far corners keyPoints[1..4] with the first repeated, so edge i runs from
            // corner i to corner i+1 and edge 3 wraps back to keyPoints[1].
            Vector3[] pts = new Vector3[5];
            for (int i = 0; i < 4; ++i)
            {
                pts[i] = keyPoints[i + 1];
            }
            pts[4] = keyPoints[1];

            for (int i = 0; i < 4; ++i)
            {
                Vector3 pt0 = pts[i];
                Vector3 pt1 = pts[i + 1];
                Vector3 dist = (pt1 - pt0) / rayCount;

                // rayCount+1 samples per edge, so both endpoints of each edge are included.
                for (int j = 0; j < rayCount + 1; ++j)
                {
                    Vector3 pt_a = pt0 + dist * j;
                    Vector3 direction = pt_a - keyPoints[0];
                    Ray ray = new Ray(body.transform.position, direction);
                    RaycastHit hit;
                    float length = direction.magnitude;
                    int layerMask = Physics.DefaultRaycastLayers & ~(1 << LayerMask.NameToLayer("WallCorner"));
                    if (Physics.Raycast(ray, out hit, length, layerMask))
                    {
                        outPoints[i, j] = hit.point - body.transform.position;
                        outRates[i, j] = hit.distance / length;
                        continue;
                    }

                    // On a miss the sample is stored relative to keyPoints[0], which differs from
                    // how a hit is stored (relative to the body).
                    outPoints[i, j] = pt_a - keyPoints[0];
                    outRates[i, j] = 1.0f;
                }
            }

            ModidfyOutline(outPoints);
        }


        // 完成绘制
        private void ModidfyOutline(Vector3[,] outPoints)
        {
        // Takes only samples 0..rayCount-1 of each edge, because sample rayCount equals the next
        // edge's sample 0. With rayCount 100 this gives 400 distinct points.
        int nCount = rayCount * 4;
        Vector3[] pts = new Vector3[nCount];
        int nindex = 0;
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < rayCount; j++)
            {
                pts[nindex++] = outPoints[i, j];
            }
        }
        for (int i = 0; i < nCount; ++i)
        {
            outline.points3[i] = pts[i];
        }
        // The extra final slot repeats the first point, closing the loop across all rayCount*4+1
        // line points.
        outline.points3[nCount] = pts[0];

        outline.Draw3D();
        }

        #region RelatedColor
        public override void SetBodyColor(Color clr)
        {
            base.SetBodyColor(clr);

            for (int i = 0; i < scanRaysMRs.Length; ++i)
            {
                // Keeps each row material's own RGB and takes only the alpha from clr, while the
                // emission colour takes clr in full. Reading .material gives each renderer its own
                // material instance.
                Color cClr = scanRaysMRs[i].material.color;
                cClr.a = clr.a;
                scanRaysMRs[i].material.color = cClr;
                scanRaysMRs[i].material.SetColor("_EmissionColor", clr);
            }
        }

        public virtual void SetLaserColor(Color clr)
        {
            laser.SetColor(clr);
        }

        public virtual void SetPlaneColor(Color clr)
        {
            MeshRenderer mr = plane.GetComponent<MeshRenderer>();
            if (mr != null)
            {
                Color cClr = mr.material.color;
                cClr.a = clr.a;
                mr.material.color = cClr;
                mr.material.SetColor("_EmissionColor", clr);
            }
        }

        public virtual void SetOutlineColor(Color clr)
        {
            outline.SetColor(clr);
        }
        #endregion

        #region RelatedShow
        //! plane (xray)
        public void ShowPlane(bool show)
        {
            // Returns early when the flag is unchanged, skipping redundant SetActive calls.
            if (showPlane == show)
                return;

            showPlane = show;
            plane.SetActive(show);
        }

        //! laser
        public void ShowLaser(bool show)
        {
            if (showLaser == show)
                return;

            showLaser = show;
            laser.active = show;
        }

        public void ShowOutline(bool show)
        {
            if (showOutline == show)
                return;

            showOutline = show;
            outline.active = show;
        }

        public override void ShowBody(bool show)
        {
            if (showBody == show)
                return;

            showBody = show;
            rays.SetActive(show);
        }
        #endregion

        #region RelatedWidth
        public virtual void SetLaserWidth(float width)
        {
            laser.SetWidth(width);
        }

        public virtual void SetOutlineWidth(float width)
        {
            outline.SetWidth(width);
        }
        #endregion
    }
}
