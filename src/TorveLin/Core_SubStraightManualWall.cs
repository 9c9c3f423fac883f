/*
 * Builds a straight wall whose top can be shifted separately at each end and whose bottom can be
 * shifted as a whole. Build refreshes path data and stops for a zero-length wall; otherwise it
 * computes base points, fills the mesh and sets up materials. CalInclinePoints moves the top and
 * bottom base points by the offsets. FillUV fills the texture UVs, shifting the top row to follow
 * those offsets, and fills the lightmap UVs, whose top shifts are scaled against ParentWall when
 * this wall is lower.
 */
using UnityEngine;

namespace TorveLin
{
    public class Core_SubStraightManualWall : Core_StraightManualWall
    {
        /// <summary>
        /// FillUV reads its Height unconditionally, so it must be set before UVs are filled.
        /// </summary>
        public Core_StraightManualWall ParentWall;
        /// <summary>
        /// U amounts subtracted from the top lightmap UVs at the start and end. When FillUV scales
        /// them it multiplies these fields themselves, so each call under that condition scales
        /// them again.
        /// </summary>
        public float TopLightUVStartMoveOffSet;

        public float TopLightUVEndMoveOffSet;
        /// <summary>
        /// U amount subtracted from the bottom-row lightmap UVs.
        /// </summary>
        public float SuspendUMoveOffSet = 0.0f;
        private Vector3 startTopOffSet = Vector3.zero;
        private Vector3 endTopOffSet = Vector3.zero;

        public Core_SubStraightManualWall()
        {
        }
        #region 实时设置topoffset

        public Vector3 StartTopOffSet
        {
            get => startTopOffSet;
            // Offsets of magnitude 0.01 or less are stored as exactly zero, so the != Vector3.zero
            // checks in CalInclinePoints and FillUV treat them as no offset.
            set
            {
                if (value.magnitude > 0.01f)
                {
                    startTopOffSet = value;
                }
                else
                {
                    startTopOffSet = Vector3.zero;
                }
            }
        }

        public Vector3 EndTopOffSet
        {
            get => endTopOffSet;
            // Uses the same 0.01 threshold as StartTopOffSet.
            set
            {
                if (value.magnitude > 0.01f)
                {
                    endTopOffSet = value;
                }
                else
                {
                    endTopOffSet = Vector3.zero;
                }
            }
        }
        #endregion

        public override void Build()
        {
            BaseBuild();
            CalPosInfo();
            // A wall whose corners coincide stops here, with no base points, mesh or material
            // computed.
            if (Length == 0) return;
            CalBasePoints();
            FillMesh();
            InitMaterial();
        }

        #region 实时绘制墙添加的topoffset
        
        protected override void CalInclinePoints()
        {
            // Base points 0, 1 and 8 take the start top offset, and 2, 3 and 9 take the end top
            // offset. Points 4 to 7 always take BottomOffSet, so mBasePoints needs at least ten
            // entries in that layout.
            if (StartTopOffSet != Vector3.zero)
            {
                mBasePoints[0] += StartTopOffSet;
                mBasePoints[1] += StartTopOffSet;
                mBasePoints[8] += StartTopOffSet;
            }

            if (EndTopOffSet != Vector3.zero)
            {
                mBasePoints[2] += EndTopOffSet;
                mBasePoints[3] += EndTopOffSet;
                mBasePoints[9] += EndTopOffSet;
            }
            mBasePoints[4] += BottomOffSet;
            mBasePoints[5] += BottomOffSet;
            mBasePoints[6] += BottomOffSet;
            mBasePoints[7] += BottomOffSet;
        }
        
        protected override void FillUV()
        {
            // Each top offset's component along the wall, as a fraction of FloorPlanHeight, is the
            // U shift for that end: with FloorPlanHeight 3, a shift of 0.6 along the wall gives
            // 0.2.
            float proportionX = Vector3.Project(StartTopOffSet, GetDirection()).magnitude / FloorPlanHeight;
            float proportionY = Vector3.Project(EndTopOffSet, GetDirection()).magnitude / FloorPlanHeight;
            int uvIndex = 0;
            UnityEngine.Vector2[] uvs = mMeshUV;
            float u;
            float v2;
            float u2;
            float v;
            // The first face uses the raw percents when its texture is the default bundle and
            // scales them by the repeat counts otherwise. v, the row that gets the top shifts,
            // comes from EndUVPercent[1], and v2 comes from StartUVPercent[1].
            if (DefaultWallBundleID.Equals(mRightTextureBundleID))
            {
                u = StartUVPercent[0];
                v2 = StartUVPercent[1];
                u2 = EndUVPercent[0];
                v = EndUVPercent[1];
            }
            else
            {
                u = StartUVPercent[0] * mRepeatUV[0];
                v2 = StartUVPercent[1] * mRepeatUV[1];
                u2 = EndUVPercent[0] * mRepeatUV[0];
                v = EndUVPercent[1] * mRepeatUV[1];
            }

            // Top-row U values are shifted only when TopOffSet is non-zero, each by its own end's
            // proportion. The six entries form two triangles that share the top-start and
            // bottom-end corners.
            if (TopOffSet != Vector3.zero)
            {
                if (StartTopOffSet != Vector3.zero)
                {
                    SetVector2Value(u + proportionX, v, ref uvs[uvIndex++]);
                }
                else
                {
                    SetVector2Value(u, v, ref uvs[uvIndex++]);
                }

                if (EndTopOffSet != Vector3.zero)
                {
                    SetVector2Value(u2 + proportionY, v, ref uvs[uvIndex++]);
                }
                else
                {
                    SetVector2Value(u2, v, ref uvs[uvIndex++]);
                }
                SetVector2Value(u2, v2, ref uvs[uvIndex++]);

                if (StartTopOffSet != Vector3.zero)
                {
                    SetVector2Value(u + proportionX, v, ref uvs[uvIndex++]);
                }
                else
                {
                    SetVector2Value(u, v, ref uvs[uvIndex++]);
                }
                SetVector2Value(u2, v2, ref uvs[uvIndex++]);

                SetVector2Value(u, v2, ref uvs[uvIndex++]);
            }
            else
            {
                SetVector2Value(u, v, ref uvs[uvIndex++]);
                SetVector2Value(u2, v, ref uvs[uvIndex++]);
                SetVector2Value(u2, v2, ref uvs[uvIndex++]);
                SetVector2Value(u, v, ref uvs[uvIndex++]);
                SetVector2Value(u2, v2, ref uvs[uvIndex++]);
                SetVector2Value(u, v2, ref uvs[uvIndex++]);
            }

            // The second face repeats this with percent and repeat indices 2 and 3; its triangles
            // start from the end, so the u2 vertices come first.
            if (DefaultWallBundleID.Equals(mLeftTextureBundleID))
            {
                u = StartUVPercent[2];
                v2 = StartUVPercent[3];
                u2 = EndUVPercent[2];
                v = EndUVPercent[3];
            }
            else
            {
                u = StartUVPercent[2] * mRepeatUV[2];
                v2 = StartUVPercent[3] * mRepeatUV[3];
                u2 = EndUVPercent[2] * mRepeatUV[2];
                v = EndUVPercent[3] * mRepeatUV[3];
            }

            if (TopOffSet != Vector3.zero)
            {
                if (EndTopOffSet != Vector3.zero)
                {
                    SetVector2Value(u2 + proportionY, v, ref uvs[uvIndex++]);
                }
                else
                {
                    SetVector2Value(u2, v, ref uvs[uvIndex++]);
                }

                if (StartTopOffSet != Vector3.zero)
                {
                    SetVector2Value(u + proportionX, v, ref uvs[uvIndex++]);
                }
                else
                {
                    SetVector2Value(u, v, ref uvs[uvIndex++]);
                }
                SetVector2Value(u, v2, ref uvs[uvIndex++]);

                if (EndTopOffSet != Vector3.zero)
                {
                    SetVector2Value(u2 + proportionY, v, ref uvs[uvIndex++]);
                }
                else
                {
                    SetVector2Value(u2, v, ref uvs[uvIndex++]);
                }

                SetVector2Value(u, v2, ref uvs[uvIndex++]);
                SetVector2Value(u2, v2, ref uvs[uvIndex++]);
            }
            else
            {
                SetVector2Value(u2, v, ref uvs[uvIndex++]);
                SetVector2Value(u, v, ref uvs[uvIndex++]);
                SetVector2Value(u, v2, ref uvs[uvIndex++]);
                SetVector2Value(u2, v, ref uvs[uvIndex++]);
                SetVector2Value(u, v2, ref uvs[uvIndex++]);
                SetVector2Value(u2, v2, ref uvs[uvIndex++]);
            }
            // The remaining faces get fixed 0 to 1 corner UVs: six, then six more only when
            // Suspend is non-zero, then eighteen. mMeshUV therefore needs 36 entries, or 42 when
            // the wall is suspended.
            SetVector2Value(0f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(0f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(1f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(0f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(1f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(1f, 0f, ref uvs[uvIndex++]);
            if (!Suspend.Equals(0f))
            {
                SetVector2Value(0f, 1f, ref uvs[uvIndex++]);
                SetVector2Value(1f, 1f, ref uvs[uvIndex++]);
                SetVector2Value(0f, 1f, ref uvs[uvIndex++]);
                SetVector2Value(0f, 1f, ref uvs[uvIndex++]);
                SetVector2Value(1f, 0f, ref uvs[uvIndex++]);
                SetVector2Value(1f, 1f, ref uvs[uvIndex++]);
            }
            SetVector2Value(0f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(1f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(1f, 0f, ref uvs[uvIndex++]);
            SetVector2Value(0f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(1f, 0f, ref uvs[uvIndex++]);
            SetVector2Value(0f, 0f, ref uvs[uvIndex++]);
            SetVector2Value(0f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(1f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(0f, 0f, ref uvs[uvIndex++]);
            SetVector2Value(1f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(1f, 0f, ref uvs[uvIndex++]);
            SetVector2Value(0f, 0f, ref uvs[uvIndex++]);
            SetVector2Value(0f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(1f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(0f, 0f, ref uvs[uvIndex++]);
            SetVector2Value(0f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(1f, 1f, ref uvs[uvIndex++]);
            SetVector2Value(0f, 0f, ref uvs[uvIndex++]);
            // The index restarts for the separate lightmap array mMeshLightUV, which takes twelve
            // entries.
            uvIndex = 0;
            
            float x, y, x2, y2;
            // Lightmap UVs come from mLightUV when it is set; otherwise they come from the first
            // face's start and end percents without repeat scaling.
            if (mLightUV != null)
            {
                x = mLightUV[0];
                y = mLightUV[1];
                x2 = mLightUV[2];
                y2 = mLightUV[3];
            }
            else
            {
                x = StartUVPercent[0];
                y = StartUVPercent[1];
                x2 = EndUVPercent[0];
                y2 = EndUVPercent[1];
            }

            float suspendMovePosX = SuspendUMoveOffSet;
            // A floor-standing wall that is lower than its parent shrinks its top shifts by the
            // height ratio: Height 1.5 under a parent of 3 halves them.
            if (Height < ParentWall.Height && Suspend == 0f)
            {
                float wallScaleRate = Height/ParentWall.Height;
                TopLightUVStartMoveOffSet *= wallScaleRate;
                TopLightUVEndMoveOffSet *= wallScaleRate;
            }
            
            // Top-row entries at y2 subtract the start or end top shift, and bottom-row entries at
            // y subtract SuspendUMoveOffSet. The twelve entries form four triangles.
            SetVector2Value(x - TopLightUVStartMoveOffSet, y2, ref mMeshLightUV[uvIndex++]);
            SetVector2Value(x2 - TopLightUVEndMoveOffSet, y2, ref mMeshLightUV[uvIndex++]);
            SetVector2Value(x2 - suspendMovePosX, y, ref mMeshLightUV[uvIndex++]);
            SetVector2Value(x - TopLightUVStartMoveOffSet, y2, ref mMeshLightUV[uvIndex++]);
            SetVector2Value(x2 - suspendMovePosX, y, ref mMeshLightUV[uvIndex++]);
            SetVector2Value(x - suspendMovePosX, y, ref mMeshLightUV[uvIndex++]);
            SetVector2Value(x2 - TopLightUVEndMoveOffSet, y2, ref mMeshLightUV[uvIndex++]);
            SetVector2Value(x - TopLightUVStartMoveOffSet, y2, ref mMeshLightUV[uvIndex++]);
            SetVector2Value(x - suspendMovePosX, y, ref mMeshLightUV[uvIndex++]);
            SetVector2Value(x2 - TopLightUVEndMoveOffSet, y2, ref mMeshLightUV[uvIndex++]);
            SetVector2Value(x - suspendMovePosX, y, ref mMeshLightUV[uvIndex++]);
            SetVector2Value(x2 - suspendMovePosX, y, ref mMeshLightUV[uvIndex++]);
        }
        #endregion
    }
}
