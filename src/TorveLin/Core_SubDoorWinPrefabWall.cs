/*
 * Lays out a wall as a row of repeated prefab pieces, each made of a frame part and a stretched
 * body part. _Build first measures both parts from the bundle prefab. It then divides the wall
 * length into prefab-length pieces and fills parallel per-piece lists of world positions,
 * positions relative to the wall Position, scales and one rotation per piece in PrefabObjRotList.
 * When Suspend is positive the frame is stacked on the body; otherwise the body is stacked on the
 * frame. A fractional last piece is narrowed and pulled back so it ends at the wall end.
 */
using System.Collections.Generic;
using UnityEngine;
namespace TorveLin
{
    /// <summary>
    /// 门上的窗户的实时绘制墙
    /// </summary>
    public class Core_SubDoorWinPrefabWall : Core_SubPrefabWall
    {
        /// <summary>
        /// Part sizes measured by InitSplitObjSize with y and z swapped, so y holds the collider's
        /// local z extent. They keep their earlier values, zero at first, when the prefab does not
        /// have exactly two children.
        /// </summary>
        private Vector3 frameSize;
        private Vector3 bodySize;
        private GameObject frameObj;
        private GameObject bodyObj;

        /// <summary>
        /// Parallel lists rebuilt by _Build: entry i in each list, and in PrefabObjRotList,
        /// describes piece i. Each Local entry is kept equal to the world entry minus the wall
        /// Position.
        /// </summary>
        public List<Vector3> FrameObjPosList = new List<Vector3>();
        public List<Vector3> FrameObjLocalPosList = new List<Vector3>();
        public List<Vector3> FrameObjScaleList = new List<Vector3>();
        public List<Vector3> SplitBodyObjPosList = new List<Vector3>();
        public List<Vector3> SplitBodyObjLocalPosList = new List<Vector3>();
        public List<Vector3> SplitBodyObjScaleList = new List<Vector3>();

        public Core_SubDoorWinPrefabWall()
        {
        }

        public override float Height
        {
            get => height;
            set => height = value;
        }

        #region doorOrwin中绘制墙方法

        /// <summary>
        /// Reads each part's size by adding a BoxCollider, which Unity sizes to the object's mesh,
        /// copying its size and then destroying the collider. The expected paths are
        /// splitsection/Frame/Body and splitsection/Splitbody/Body.
        /// </summary>
        private void InitSplitObjSize()
        {
            if (BundlePrefab.transform.childCount == 2)
            {
                Transform childObj = BundlePrefab.transform.FindChild("splitsection");
                GameObject go1 = childObj.FindChild("Frame").gameObject;
                frameObj = go1.gameObject;
                GameObject go2 = frameObj.transform.FindChild("Body").gameObject;
                Component cp = go2.AddComponent<BoxCollider>();
                frameSize = ((BoxCollider) cp).size;
                frameSize = new Vector3(frameSize.x, frameSize.z, frameSize.y);
                Object.Destroy(cp);
                
                GameObject go3 = childObj.FindChild("Splitbody").gameObject;
                GameObject go4 = go3.transform.FindChild("Body").gameObject;
                cp = go4.AddComponent<BoxCollider>();
                bodySize = ((BoxCollider) cp).size;
                bodySize = new Vector3(bodySize.x, bodySize.z, bodySize.y);
                Object.Destroy(cp);
            }
        }
        
        /// <summary>
        /// 在真实墙上使用的时候会调用这个方法重新计算墙体预设的数量和位置方向等属性
        /// </summary>
        protected override void _Build()
        {
            if (BundlePrefab == null) return;
            FrameObjPosList.Clear();
            FrameObjLocalPosList.Clear();
            FrameObjScaleList.Clear();
            SplitBodyObjPosList.Clear();
            SplitBodyObjLocalPosList.Clear();
            SplitBodyObjScaleList.Clear();
            PrefabObjRotList.Clear();
            InitSplitObjSize();
            mPrefabLen = BundleSize.x;
            thick = BundleSize.z;
            var bundleHeight = BundleSize.y - frameSize.y;
            // -1 marks an unset height, which then becomes the prefab height minus the frame,
            // scaled by HeightRatio: BundleSize.y 2.8, frameSize.y 0.4 and HeightRatio 1 give 2.4.
            if (Height == -1f)
            {
                Height = bundleHeight * HeightRatio;
            }

            Vector3 dir = GetDirection();
            float remainLength = Length;
            // Example: Length 2.5 and mPrefabLen 1 give exactPieces 2.5, wholePieces 2 and pieceCount
            // 3, so three pieces are placed and the last one covers 0.5.
            float exactPieces = remainLength / mPrefabLen;
            int wholePieces = (int) (exactPieces);
            int pieceCount = Mathf.CeilToInt(exactPieces);
            PrefabNum = pieceCount;
            float coveredLength = pieceCount * mPrefabLen;
            // The end point covers whole pieces and may pass the wall end, 3 from the start in the
            // example above, so the lerp below steps exactly one mPrefabLen per piece.
            Vector3 endPosOfPrefabWall = StartCorner.Position + dir * coveredLength;
            Vector3 wallNormal = Vector3.Cross(dir, Vector3.up);
            wallNormal.Normalize();
            Quaternion rotation = Quaternion.identity;
            // A direction parallel to up, or a zero direction, leaves a zero normal, so the
            // rotation stays identity.
            if (!wallNormal.Equals(Vector3.zero))
            {
                rotation = Quaternion.LookRotation(wallNormal, Vector3.up);
            }

            float halfPrefabWallLength = mPrefabLen * 0.5f;
            // For a horizontal wall this rotation maps local x onto dir, so each piece's position
            // lies half a piece past its start point.
            Vector3 wallPosOffset = rotation * (new Vector3(halfPrefabWallLength, 0f, 0f));
            float heightRatio = HeightRatio;
            // The body is stretched over the height left after the scaled frame: Height 2.4,
            // frameSize.y 0.4, HeightRatio 1 and bodySize.y 1 give 2.0.
            float bodyScaleY = (Height - frameSize.y * heightRatio) / bodySize.y;
            float frameHeight = frameSize.y * heightRatio;
            Vector3 wallPosition = Position;
            for (int i = 0; i < PrefabNum; i++)
            {
                var lerp = (float) (i) / (PrefabNum);
                Vector3 point1 = Vector3.Lerp(StartCorner.Position, endPosOfPrefabWall, lerp);
                Vector3 wallNewInitProportPos = wallPosOffset + point1;
                wallNewInitProportPos.y += Suspend;
                PrefabObjRotList.Add(rotation);
                FrameObjPosList.Add(wallNewInitProportPos);
                FrameObjLocalPosList.Add(wallNewInitProportPos - wallPosition);
                SplitBodyObjPosList.Add(wallNewInitProportPos);
                SplitBodyObjLocalPosList.Add(wallNewInitProportPos - wallPosition);
                FrameObjScaleList.Add(new Vector3(1, heightRatio, 1));
                SplitBodyObjScaleList.Add(new Vector3(1, bodyScaleY, 1));
                // On every piece but a shortened last one, a raised wall puts the frame on top of
                // the body; otherwise the body is lifted above the frame.
                if (i != PrefabNum - 1 || wholePieces == pieceCount)
                {
                    if (Suspend > 0f)
                    {
                        // The frame sits on top of the stretched body; for example, bodySize.y 1
                        // times bodyScaleY 2 lifts it by 2. The Local entry is then recomputed to
                        // match.
                        FrameObjPosList[i] += new Vector3(0, bodySize.y * bodyScaleY, 0);
                        FrameObjLocalPosList[i] = FrameObjPosList[i] - wallPosition;
                    }
                    else
                    {
                        SplitBodyObjPosList[i] += new Vector3(0, frameHeight, 0);
                        SplitBodyObjLocalPosList[i] = SplitBodyObjPosList[i] - wallPosition;
                    }
                }
            }

            // Leftover length of the last piece. Example: exactPieces 2.5 and mPrefabLen 1 give 0.5.
            float remainSize = (exactPieces - wholePieces) * mPrefabLen;
            float lastWallUvPercent = remainSize / mPrefabLen;
            // Entered only when the last piece is fractional; the loop left that piece unstacked,
            // so it is shifted and stacked here.
            if (pieceCount > 0 && remainSize > 0)
            {
                var remainHalfLen = mPrefabLen * 0.5f;
                // Pulls the last piece back by half its missing width. With mPrefabLen 1 and
                // fraction 0.5 its position moves from 2.5 to 2.25 along the wall, so a part
                // centred there and scaled to 0.5 spans 2.0 to 2.5.
                Vector3 lastOffset = new Vector3(-remainHalfLen * (1 - lastWallUvPercent), 0f,
                    0f);
                FrameObjPosList[pieceCount - 1] += rotation * lastOffset;
                FrameObjLocalPosList[pieceCount - 1] = FrameObjPosList[pieceCount - 1] - wallPosition;
                SplitBodyObjPosList[pieceCount - 1] += rotation * lastOffset;
                SplitBodyObjLocalPosList[pieceCount - 1] = SplitBodyObjPosList[pieceCount - 1] - wallPosition;

                // Both parts of the last piece get an x scale equal to the fraction, which narrows
                // them to the leftover length.
                SplitBodyObjScaleList[pieceCount - 1] = new Vector3(lastWallUvPercent, bodyScaleY, 1);
                if (Suspend > 0f)
                {
                    FrameObjPosList[pieceCount - 1] += new Vector3(0, bodySize.y * bodyScaleY, 0);
                    FrameObjLocalPosList[pieceCount - 1] = FrameObjPosList[pieceCount - 1] - wallPosition;
                }
                else
                {
                    SplitBodyObjPosList[pieceCount - 1] += new Vector3(0, frameHeight, 0);
                    SplitBodyObjLocalPosList[pieceCount - 1] = SplitBodyObjPosList[pieceCount - 1] - wallPosition;
                }
                FrameObjScaleList[pieceCount - 1] = new Vector3(lastWallUvPercent, heightRatio, 1);
            }
        }
        #endregion
    }
}
