/*
 * Builds the data for a straight wall of set thickness and height between two corners: footprint
 * points, a 36- or 42-vertex mesh split into three sub-meshes, UVs, normals and material lookups.
 * Build runs the steps in order: path points relative to Position, side lengths, texture repeats,
 * base points shifted by the top and bottom offsets, then mesh and materials. A non-zero TopOffSet
 * slants the top, and LocalTopOffSet converts it to and from wall-relative axes.
 * InitSimpleCornersAndWalls cuts the wall around doors and windows into sub-walls. It gives each
 * piece corners, offsets and UV and light-UV fractions of the parent, so textures run on across
 * the pieces.
 */
using System;
using System.Collections.Generic;
using Dranonor;
using UnityEngine;

namespace TorveLin
{
	/// <summary>
	/// Core manual wall.
	/// 核心直墙数据
	/// </summary>
	public class Core_StraightManualWall : Core_Wall
	{
		#region Single Wall And Multi Wall
		/// <summary>
		/// Index lists for the three sub-meshes, built once by CreateWallMesh: [0] the right face,
		/// [1] the left face, [2] every remaining vertex slot (top, optional bottom, end caps and
		/// the two top triangles). The order matches MeshMaterials (right, left, edge).
		/// </summary>
		public int[][] Triangles;
		/// <summary>
		/// Footprint and top points relative to Position, filled by CalBasePoints: 4 start-right, 5
		/// start-left, 6 end-left, 7 end-right at floor level, 0 to 3 the same points raised by
		/// Height, 8 and 9 the path start and end at Height.
		/// </summary>
		protected Vector3[] mBasePoints;
		/// <summary>
		/// Mesh arrays get 42 slots on the first FillMesh and are reused on later builds; slot k of
		/// each array belongs to the same vertex.
		/// </summary>
		protected Vector3[] mMeshVertices;
		protected Vector3[] mMeshNormals;
		protected Vector2[] mMeshUV;
		protected Vector2[] mMeshLightUV;
		/// <summary>
		/// Lightmap rectangle as [u start, v start, u end, v end]. When null, FillUV falls back to
		/// the right-face UV fractions and CalLightUV leaves pieces unchanged.
		/// </summary>
		protected float[] mLightUV;
		protected int mVertexCount = 36;
		/// <summary>
		/// Start and end path points relative to Position with y cleared, set by CalPosInfo;
		/// CalEachSideLen and CalBasePoints read them, so CalPosInfo must run first.
		/// </summary>
		protected Vector3[] mSelfPathPoints;
		public Quaternion Rotation = Quaternion.identity;
		/// <summary>
		/// Four mitered footprint corners relative to Position, in the order of base points 4 to 7
		/// (start-right, start-left, end-left, end-right). An entry equal to Vector3.zero counts as
		/// unset, and the point is then derived from the path plus half the thickness.
		/// </summary>
		protected Vector3[] mCornersVertices;
		/// <summary>
		/// Reused buffer that BoundSize fills and returns by value.
		/// </summary>
		private Vector3 boundSize = Vector3.one;
		/// <summary>
		/// Every wall starts at the base class's default height and thickness.
		/// </summary>
		public Core_StraightManualWall ()
		{
			Height = Core_Wall.DefaultHeight;
			Thick = Core_Wall.DefaultThick;
		}
		#endregion

		#region 新增的接口
		/// <summary>
		/// Bundle used when no left or right texture ID is set; FillUV also compares each face's ID
		/// with it to choose between stretching and tiling.
		/// </summary>
		public static string DefaultWallBundleID = "81FDB96B43D441C5B3C650BFA2B76CD4";
		/// <summary>
		/// Bundle used when no edge texture ID is set.
		/// </summary>
		public static string DefaultWallEdgeBundleID = "EB9ECFA1101C4A0ABB770ED3A9865441";
		public static float[] DefaultUVMultiple = new float[]{ 1, 1 };
		protected Material[] mMeshMaterials;
		/// <summary>
		/// Texture repeat counts as [right u, right v, left u, left v]. CalRepeatUV computes them
		/// from side lengths and Height, and sub-walls are handed their parent's array.
		/// </summary>
		protected float[] mRepeatUV;
		protected string mRightTextureBundleID;
		protected string mLeftTextureBundleID;
		protected string mEdgeTextureBundleID;
		private Material mLeftMat;
		private Material mRightMat;
		private Material mEdgeMat;
		/// <summary>
		/// 墙两边的UV左下角百分比值
		/// </summary>
		private float[] mStartUVPercent;
		/// <summary>
		/// 墙两边的UV右上角的百分比值
		/// </summary>
		private float[] mEndUVPercent;
		/// <summary>
		/// Scale on the repeat counts: [0] along the wall, [1] up the wall. CalRepeatUV multiplies
		/// side lengths and Height by these.
		/// </summary>
		private float[] mUVMultiple;
		/// <summary>
		/// Lengths of the right and left faces from CalEachSideLen. They differ when mitered
		/// corners are set, and pieces divide their distances by them to get UV fractions.
		/// </summary>
		private float rightSideLen;
		private float leftSideLen;
		/// <summary>
		/// World-space shift added to the four top points and to points 8 and 9, which slants the
		/// wall top.
		/// </summary>
		private Vector3 topOffSet;
		/// <summary>
		/// Shift added to the four floor-level points by CalInclinePoints.
		/// </summary>
		private Vector3 bottomOffSet;
		/// <summary>
		/// Wall-relative top offset (x along the wall, z across it), kept until StartCorner exists
		/// and the world TopOffSet can be derived.
		/// </summary>
		private Vector3 localTopOffSet;

		/// <summary>
		/// Reading an unset ID assigns the default through the setter, so even a getter call can
		/// load a material from BundleLibrary. Setting an ID always replaces LeftMaterial with the
		/// library's wall material for it.
		/// </summary>
		public string LeftTextureBundleID {
			get {
				if (this.mLeftTextureBundleID == null) {
					this.LeftTextureBundleID = DefaultWallBundleID;
				}
				return this.mLeftTextureBundleID;
			}
			set {
				this.mLeftTextureBundleID = value;
				this.LeftMaterial = BundleLibrary.Instance.GetBundleWallMat (this.mLeftTextureBundleID);
			}
		}

		/// <summary>
		/// Same lazy default and material reload as LeftTextureBundleID, for the right face.
		/// </summary>
		public string RightTextureBundleID {
			get {
				if (this.mRightTextureBundleID == null) {
					this.RightTextureBundleID = DefaultWallBundleID;
				}
				return this.mRightTextureBundleID;
			}
			set {
				this.mRightTextureBundleID = value;
				this.RightMaterial = BundleLibrary.Instance.GetBundleWallMat (this.mRightTextureBundleID);
			}
		}

		/// <summary>
		/// Lazy default as for the faces, but the edge material comes from GetBundleMat instead of
		/// GetBundleWallMat.
		/// </summary>
		public string EdgeTextureBundleID {
			get {
				if (this.mEdgeTextureBundleID == null) {
					this.EdgeTextureBundleID = DefaultWallEdgeBundleID;
				}
				return this.mEdgeTextureBundleID;
			}
			set {
				this.mEdgeTextureBundleID = value;
				this.EdgeMaterial = BundleLibrary.Instance.GetBundleMat (this.mEdgeTextureBundleID);
			}
		}

		/// <summary>
		/// Defaults to no extra scaling on first read.
		/// </summary>
		public float[] UVMultiple {
			get {
				if (this.mUVMultiple == null) {
					this.mUVMultiple = new float[]{ 1, 1 };
				}
				return this.mUVMultiple;
			}
			set{ this.mUVMultiple = value; }
		}

		/// <summary>
		/// UV start fractions as [right u, right v, left u, left v]. Unset means every fraction
		/// starts at 0, the lower-left of the parent's texture range.
		/// </summary>
		public float[] StartUVPercent {
			get {
				if (this.mStartUVPercent == null) {
					mStartUVPercent = new float[4];
				}
				return this.mStartUVPercent;
			}
			set{ this.mStartUVPercent = value; }
		}

		/// <summary>
		/// UV end fractions in the same layout. Unset means 1, so a whole wall maps its full
		/// texture range.
		/// </summary>
		public float[] EndUVPercent {
			get {
				if (this.mEndUVPercent == null) {
					mEndUVPercent = new float[]{ 1, 1, 1, 1 };
				}
				return this.mEndUVPercent;
			}
			set{ this.mEndUVPercent = value; }
		}

		public float[] RepeatUV {
			get {
				if (this.mRepeatUV == null) {
					this.mRepeatUV = new float[]{ 1, 1, 1, 1 };
				}
				return this.mRepeatUV;
			}
			set {
				this.mRepeatUV = value;
			}
		}

		/// <summary>
		/// Created empty on first read so callers can assign single entries, as SetCornerVertices
		/// does; zero entries still mean unset.
		/// </summary>
		public Vector3[] CornersVertices {
			get {
				if (this.mCornersVertices == null) {
					this.mCornersVertices = new Vector3[4];
				}
				return this.mCornersVertices;
			}
			set{ this.mCornersVertices = value; }
		}

		/// <summary>
		/// Only valid after CalEachSideLen has run.
		/// </summary>
		public float RightSideLen {
			get {
				return this.rightSideLen;
			}
		}

		public float[] LightUV {
			get {
				return this.mLightUV;
			}
			set {
				this.mLightUV = value;
			}
		}
		#region property
		public Material LeftMaterial {
			get {
				return this.mLeftMat;
			}
			set {
				this.mLeftMat = value;
			}
		}

		public Material RightMaterial {
			get {
				return this.mRightMat;
			}
			set {
				this.mRightMat = value;
			}
		}

		public Material EdgeMaterial {
			get {
				return this.mEdgeMat;
			}
			set {
				this.mEdgeMat = value;
			}
		}

		public Vector3[] MeshVertices {
			get {
				return this.mMeshVertices;
			}
		}

		public Vector3[] MeshNormals {
			get {
				return this.mMeshNormals;
			}
		}

		public Vector2[] MeshUV {
			get {
				return this.mMeshUV;
			}
		}

		public Vector2[] MeshLightUV {
			get {
				return this.mMeshLightUV;
			}
		}

		/// <summary>
		/// Refilled from the current three materials on every read and returned as the same array
		/// instance; the order right, left, edge matches the sub-mesh order in Triangles.
		/// </summary>
		public Material[] MeshMaterials {
			get {
				if (this.mMeshMaterials == null) {
					this.mMeshMaterials = new Material[3];
				}
				this.mMeshMaterials [0] = this.RightMaterial;
				this.mMeshMaterials [1] = this.LeftMaterial;
				this.mMeshMaterials [2] = this.EdgeMaterial;
				return this.mMeshMaterials;
			}

		}



		public Vector3 TopOffSet {
			get {
				return topOffSet;
			}
			set {
				topOffSet = value;
			}
		}

		/// <summary>
		/// Before a world offset exists, the stored local value is returned as it is. Otherwise
		/// TopOffSet is projected onto the wall direction (x) and onto Cross(up, direction) (z).
		/// Each part is made negative when its projection points against its axis, values under
		/// 0.001 are snapped to 0, and y stays 0. Example: direction (1,0,0) gives the z axis
		/// (0,0,-1), so TopOffSet (0.5,0,0.2) yields (0.5,0,-0.2).
		/// </summary>
		public Vector3 LocalTopOffSet {
			get {
				if (TopOffSet == Vector3.zero && localTopOffSet != Vector3.zero) {
					return localTopOffSet;
				}
				var dir = Vector3.Cross (Vector3.up, GetDirection ());
				dir.Normalize ();
				var result = Vector3.zero;
				var proXDistance = Vector3.Project (TopOffSet, GetDirection ());
				var proZDistance = Vector3.Project (TopOffSet, dir);
				result.x = proXDistance.magnitude;
				result.z = proZDistance.magnitude;
				var xAngle = Vector3.Angle (proXDistance, GetDirection ());
				var zAngle = Vector3.Angle (proZDistance, dir);
				if (xAngle > 90f) {
					result.x = -result.x;
				}
				if (zAngle > 90f) {
					result.z = -result.z;
				}
				if (Mathf.Abs (result.x) < 0.001f) {
					result.x = 0;
				}
				if (result.y < 0.001f) {
					result.y = 0;
				}
				if (Mathf.Abs (result.z) < 0.001f) {
					result.z = 0;
				}
				return result;
			}
			// Stores the local value and, once StartCorner is known, converts it back to world
			// space along the same two axes; the example above maps (0.5,0,-0.2) back to
			// (0.5,0,0.2). Without a start corner TopOffSet is left unchanged, and Build reapplies
			// the stored value later.
			set {
				localTopOffSet = value;
				if (StartCorner == null) {
					return;
				}
				var yDir = Vector3.Cross (Vector3.up, GetDirection ());
				yDir.Normalize ();
				var result = Vector3.zero;
				result = GetDirection () * localTopOffSet.x + yDir * localTopOffSet.z;
				TopOffSet = result;
			}
		}

		public Vector3 BottomOffSet {
			get {
				return bottomOffSet;
			}
			set {
				bottomOffSet = value;
			}
		}

		/// <summary>
		/// Extends length and thickness by the unsigned along-wall and across-wall parts of
		/// TopOffSet. Example: Length 4, Thick 0.2 and TopOffSet (0.5,0,0.2) on a wall along x give
		/// (4.5, Height, 0.4).
		/// </summary>
		public Vector3 BoundSize {
			get {
				var dir = GetDirection ();
				var proDistance = Vector3.Project (TopOffSet, dir).magnitude;
				var zDir = Vector3.Cross (Vector3.up, -dir);
				zDir.Normalize ();
				var zDistance = Vector3.Project (TopOffSet, zDir).magnitude;
				boundSize.x = Length + proDistance;
				boundSize.y = Height;
				boundSize.z = Thick + zDistance;
				return boundSize;
			}
		}
		#endregion

		/// <summary>
		/// Vector from the start corner to the slanted top above it, that is (0, Height, 0) plus
		/// TopOffSet; needs StartCorner.
		/// </summary>
		public Vector3 GetInclineOffSet ()
		{
			var pos = StartCorner.Position;
			pos.y += Height;
			pos += TopOffSet;
			return pos - StartCorner.Position;
		}


		/// <summary>
		/// Adds up to two pieces across a door or window span between startCorner and endCorner.
		/// headWall runs from the floor to Height × SuspendPercent, and footWall from winSize.y +
		/// Height × SuspendPercent to the top. Example: Height 3, SuspendPercent 0.3 and opening
		/// height 1.2 give a 0.9 high headWall with v 0 to 0.3, and a footWall suspended at 2.1 and
		/// 0.9 high, with v from 0.7 to 1.
		/// </summary>
		public void BuildHeadAndFootWall (Core_DoorOrWindow doorOrWindow, 
		                                  Core_WallCorner startCorner, Core_WallCorner endCorner)
		{
			var wallPosition = Position;
            // Get Min Point Distance And Max Corner Position
            var winRects = GetDoorOrWinRectPoints(doorOrWindow);
            // u offsets of the span on each face, in world space: from the wall's start-right
            // corner to the opening's start-right point, and from the start-left corner to the
            // opening's start-left point.
            var minDistance = Vector3.Distance(mCornersVertices[0] + wallPosition, winRects[0]);
            var maxDistance = Vector3.Distance(mCornersVertices[1] + wallPosition, winRects[1]);
			var suspendPercent = doorOrWindow.SuspendPercent;
			var bound = BoundSize;
			var highestStartPoint = StartCorner.Position;
			highestStartPoint.y += Height;
			highestStartPoint += TopOffSet;
			// Sideways axis; proToXdistance below keeps only the across-wall part of TopOffSet, so
			// these pieces lean only sideways.
			var yDir = Vector3.Cross (GetDirection (), Vector3.up);
			var topOffSetVect = highestStartPoint - StartCorner.Position;
			var subWallZSize = BoundSize.z;
			var winSize = doorOrWindow.Size;
			// tempP1 is the part of the slanted top vector perpendicular to the wall direction;
			// yDis is its length, the slanted height the pieces are measured along. With no
			// TopOffSet it points straight up and yDis equals Height.
			var tempP = Vector3.Cross (GetDirection (), topOffSetVect);
			var tempP1 = Vector3.Cross (tempP, GetDirection ());
			var yDir1 = tempP1;
			yDir1.Normalize ();
			var yDisVect = Vector3.Project (topOffSetVect, yDir1);
			var yDis = yDisVect.magnitude;
			yDisVect.Normalize ();
			var proToXdistance = Vector3.Project (TopOffSet, yDir);
			// suspend is the opening height plus Height × SuspendPercent, the level where footWall
			// starts. headHeight is that level measured along the slant, with only the
			// SuspendPercent part scaled to yDis.
			var suspend = winSize.y + Height * suspendPercent;
			var headHeight = winSize.y + Height * suspendPercent * yDis / Height;
			// A zero SuspendPercent leaves nothing below the opening, so no headWall is made.
			if (!doorOrWindow.SuspendPercent.Equals (0)) {
				//构建窗体刚好的大小的墙
				Core_SubStraightManualWall headWall = new Core_SubStraightManualWall ();
				subWallList.Add (headWall);
				headWall.StartCorner = startCorner;
				headWall.EndCorner = endCorner;
				headWall.SetWallDecorateParam (GetDecorateParam ());
				headWall.Height = Height * suspendPercent;
				if (TopOffSet != Vector3.zero) {
					// On a slanted wall the height is the vertical part of SuspendPercent × yDis
					// taken along the slant direction.
					headWall.Height = Vector3.Project (yDisVect * Height * suspendPercent * yDis / Height, Vector3.up).y;
				}
                
                // u starts at the span's distance on each face over that face's length and ends
                // Length further on; v runs from 0 to this piece's share of the full Height.
                headWall.StartUVPercent = new float[] { minDistance / rightSideLen, 0, maxDistance / leftSideLen, 0 };
				headWall.EndUVPercent [0] = (minDistance + headWall.Length) / rightSideLen;
				headWall.EndUVPercent [1] = headWall.Height / Height;
				headWall.EndUVPercent [2] = (maxDistance + headWall.Length) / leftSideLen;
				headWall.EndUVPercent [3] = headWall.Height / Height;
				// Light-UV u shift for the slanted top, as a fraction of the wall length.
				headWall.TopLightUVStartMoveOffSet = LocalTopOffSet.x / Length;
				headWall.TopLightUVEndMoveOffSet = LocalTopOffSet.x / Length;
				headWall.UVMultiple = UVMultiple;
				headWall.RepeatUV = RepeatUV;
				// Start and end lean by the SuspendPercent share of the across-wall offset.
				headWall.StartTopOffSet = proToXdistance * doorOrWindow.SuspendPercent;
				headWall.EndTopOffSet = proToXdistance * doorOrWindow.SuspendPercent;
				headWall.TopOffSet = proToXdistance * doorOrWindow.SuspendPercent * yDis / Height;
				CalLightUV (headWall);
				headWall.ParentWall = this;
			}
			// footWall is made while that level stays below the top on either the upright or the
			// slanted measure.
			if (suspend < Height || headHeight < yDis) {
				var footWall = new Core_SubStraightManualWall ();
				subWallList.Add (footWall);
				footWall.StartCorner = startCorner;
				footWall.EndCorner = endCorner;
				footWall.SetWallDecorateParam (GetDecorateParam ());
				footWall.Suspend = suspend;
				footWall.Height = Height - suspend;
				footWall.StartUVPercent = new float[]{ minDistance / rightSideLen, suspend / Height, maxDistance / leftSideLen, suspend / Height };
				// On a slanted wall the suspension and height are the vertical parts of headHeight
				// and of the remaining yDis − headHeight along the slant, and v starts at
				// headHeight / yDis.
				if (TopOffSet != Vector3.zero) {
					footWall.Suspend = Vector3.Project (yDisVect * headHeight, Vector3.up).y;
					footWall.Height = Vector3.Project (yDisVect * (yDis - headHeight), Vector3.up).y;
					footWall.StartUVPercent = new float[]{ minDistance / rightSideLen, headHeight / yDis, maxDistance / leftSideLen, headHeight / yDis };
					// u shift at the piece's bottom, in proportion to how far up the slant it
					// starts.
					footWall.SuspendUMoveOffSet = LocalTopOffSet.x * headHeight / yDis / Length;
				}
				// Only the u ends are set; the v ends keep their default of 1, the wall top.
				footWall.EndUVPercent [0] = (minDistance + footWall.Length) / rightSideLen;
                footWall.EndUVPercent [2] = (maxDistance + footWall.Length) / leftSideLen;
				if (TopOffSet != Vector3.zero) {
					footWall.TopLightUVStartMoveOffSet = LocalTopOffSet.x / Length;
					footWall.TopLightUVEndMoveOffSet = LocalTopOffSet.x / Length;
				}
				footWall.UVMultiple = UVMultiple;
				footWall.RepeatUV = RepeatUV;
				if (TopOffSet != Vector3.zero) {
					footWall.StartTopOffSet = proToXdistance;
					footWall.EndTopOffSet = proToXdistance;
					// The bottom leans by the headHeight / yDis share of the sideways offset and
					// the top by all of it, continuing the slanted wall above the opening.
					footWall.BottomOffSet = proToXdistance * headHeight / yDis;
					footWall.TopOffSet = proToXdistance;
				}
				footWall.ParentWall = this;
				CalLightUV (footWall);
			}
		}

		/// <summary>
		/// Footprint of an opening: its centre moved half its width back and forward along the
		/// wall, then half the wall thickness to each side. Order: 0 start-right, 1 start-left, 2
		/// end-left, 3 end-right, matching the corner order used for u distances.
		/// </summary>
		protected Vector3[] GetDoorOrWinRectPoints (Core_DoorOrWindow doorOrWin)
		{
			var distance = Thick / 2;
			var right1 = Vector3.Cross (Vector3.up, mDir);
			right1.Normalize ();
			var left1 = -right1;
			var winSize = doorOrWin.Size;
			var oneDir = GetDirection ();
			var pos = doorOrWin.Position;
			var leftPos = pos - oneDir * winSize.x / 2;
			var rightPos = pos + oneDir * winSize.x / 2;
			var winRects = new Vector3[]{ leftPos + distance * right1,
				leftPos + distance * left1,
				rightPos + distance * left1,
				rightPos + distance * right1 };
			return winRects;
		}

		List<Core_WallCorner> GetAllWallCorners ()
		{
			return this.subCornerList;
		}

		/// <summary>
		/// Returns the sub-corner closest to pos among those within 0.01, or null if none is that
		/// close; on equal distances the earlier corner wins.
		/// </summary>
		Core_WallCorner GetWallCornerByPos (Vector3 pos)
		{
			Core_WallCorner result = null;
			var tempOffSet = -1.0f;
			var corners = GetAllWallCorners ();
			for (int i = 0; i < corners.Count; i++) {
				var dis = Vector3.Distance (pos, corners [i].Position);
				if (dis < 0.01f) {
					if (result == null) {
						result = corners [i];
						tempOffSet = dis;
					} else {
						if (dis < tempOffSet) {
							tempOffSet = dis;
							result = corners [i];
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// A corner already in the list is skipped, so adding the same corner twice keeps one
		/// entry.
		/// </summary>
		void AddSubWallCorner (Core_WallCorner corner)
		{
			if (!subCornerList.Contains (corner)) {
				subCornerList.Add (corner);
			}
		}

		/// <summary>
		/// With fromStart true this copies start corners 0 and 1; with false it copies end corners 2 and
		/// 3. Both are re-expressed relative to the piece's Position.
		/// </summary>
		void SetCornerVertices (Core_StraightManualWall wall, bool fromStart)
        {
			// Only the outer ends of the first and last pieces take the parent's mitered vertices.
			// Ends at openings stay zero, which CalEachSideLen and CalBasePoints read as unset and
			// replace with path offsets.
			if (fromStart) {
				wall.CornersVertices [0] = this.CornersVertices [0] + this.Position - wall.Position;
				wall.CornersVertices [1] = this.CornersVertices [1] + this.Position - wall.Position;
            } else {
				wall.CornersVertices [2] = this.CornersVertices [2] + this.Position - wall.Position;
				wall.CornersVertices [3] = this.CornersVertices [3] + this.Position - wall.Position;
			}
		}

		/// <summary>
		/// Inits the simple corners and walls.
		/// 建造简易带窗户的墙，墙体将会平滑的通过门窗的范围
		/// </summary>
		#region 建造简易带窗户的墙，墙体将会平滑的通过门窗的范围
		public override void InitSimpleCornersAndWalls ()
		{
			// Rebuilds every piece from scratch: old pieces are cleared and both lists emptied.
			// Walking the sorted openings and skipping zero-size ones, each opening gets two
			// sub-corners named from ID and its index. It also gets a filler piece before it, from
			// the wall start for the first opening and from the previous opening's end corner
			// otherwise, then head and foot pieces across it. A closing filler runs from the last
			// sized opening to the wall end. With no sized opening no piece is created.
			var pos = Position;
			for (int i = 0; i < subWallList.Count; i++) {
				var subWall = subWallList [i];
				subWall.Clear ();
			}
			subWallList.Clear ();
			subCornerList.Clear ();
			var yDir = Vector3.Cross (GetDirection (), Vector3.up);
			// Sideways part of TopOffSet. Inner piece ends lean only by this, so the along-wall
			// slant appears only at the wall's own start and end.
			var yDisVect = Vector3.Project (TopOffSet, yDir);
			// Light-UV u shift of the slanted top as a fraction of wall length; for example
			// LocalTopOffSet.x 0.5 on a wall 5 long gives 0.1.
			var uMoveOffSet = LocalTopOffSet.x / Length;
			var orderedDoorDount = SortDoorOrWins ();
			var wallDecorateParam = GetDecorateParam ();
			var prevIndex = -1;
			// Index of the last opening with a size, so the closing piece is added after it even
			// when zero-size openings follow.
			var lastIndex = orderedDoorDount.FindLastIndex (d => d.Size != Vector3.zero);
			for (int i = 0; i < orderedDoorDount.Count; i++) {
				var doorOrWin = orderedDoorDount [i];
				if (doorOrWin.Size == Vector3.zero) {
					continue;
				}
				var dotStart_Ends = GetDoorOrWinStartAndEndPos (doorOrWin);
				var winRects = GetDoorOrWinRectPoints (doorOrWin);
				// The start corner is built from entries 0 and 2 of the opening's start/end data,
				// the end corner from entries 1 and 3.
				var cornerStart = Core_WallCorner.CreateSubWallCorner (ID + "_" + i + "_1", dotStart_Ends [0], dotStart_Ends [2], this);
				var cornerEnd = Core_WallCorner.CreateSubWallCorner (ID + "_" + i + "_2", dotStart_Ends [1], dotStart_Ends [3], this);
				AddSubWallCorner (cornerStart);
				AddSubWallCorner (cornerEnd);
				if (prevIndex < 0) {
					var wall1 = new Core_SubStraightManualWall ();
					subWallList.Add (wall1);
					wall1.StartCorner = this.mStartCorner;
					wall1.EndCorner = cornerStart;
					wall1.SetWallDecorateParam (wallDecorateParam);
					// Corners are built before CalPosInfo and CalEachSideLen read their positions
					// for this piece.
					wall1.StartCorner.Build ();
					wall1.StartTopOffSet = TopOffSet;
					wall1.EndTopOffSet = yDisVect;
					wall1.EndCorner.Build ();
					SetCornerVertices (wall1, true);
					wall1.CalPosInfo ();
					wall1.CalEachSideLen ();
					// u ends at this piece's share of the parent face, for example a right side
					// 1.5 long on a parent face 6 long gives 0.25; u starts at the default 0.
					wall1.EndUVPercent [0] = wall1.rightSideLen / rightSideLen;
					wall1.EndUVPercent [2] = wall1.leftSideLen / leftSideLen;
					if (TopOffSet != Vector3.zero) {
						wall1.TopLightUVEndMoveOffSet = uMoveOffSet;
					}
					wall1.RepeatUV = RepeatUV;
					wall1.ParentWall = this;
					CalLightUV (wall1);
				} else {
					var doorSubOrWin = orderedDoorDount [prevIndex];
					var dotSubStart_Ends = GetDoorOrWinStartAndEndPos (doorSubOrWin);
					var winSubRects = GetDoorOrWinRectPoints (doorSubOrWin);
					// The previous opening's end corner is found again by position within 0.01
					// rather than kept as a reference.
					var cornerSubEnd = GetWallCornerByPos (dotSubStart_Ends [1]);
					var wall2 = new Core_SubStraightManualWall ();
					subWallList.Add (wall2);
					wall2.StartCorner = cornerSubEnd;
					wall2.EndCorner = cornerStart;
					wall2.SetWallDecorateParam (wallDecorateParam);
					wall2.StartTopOffSet = yDisVect;
					wall2.EndTopOffSet = yDisVect;
					wall2.TopOffSet = yDisVect;
					wall2.StartCorner.Build ();
					wall2.EndCorner.Build ();
					wall2.CalPosInfo ();
					wall2.CalEachSideLen ();
					// u of this gap starts where the previous opening ends on each face: its
					// end-right point 3 on the right face and its end-left point 2 on the left
					// face.
					var rsDistance1 = Vector3.Distance (mCornersVertices [0] + pos, winSubRects [3]);
					var lsDistance1 = Vector3.Distance (mCornersVertices [1] + pos, winSubRects [2]);
					if (TopOffSet != Vector3.zero) {
						wall2.TopLightUVEndMoveOffSet = uMoveOffSet;
						wall2.TopLightUVStartMoveOffSet = uMoveOffSet;
					}
					wall2.StartUVPercent [0] = rsDistance1 / rightSideLen;
					wall2.StartUVPercent [2] = lsDistance1 / leftSideLen;
					wall2.EndUVPercent [0] = (rsDistance1 + wall2.Length) / rightSideLen;
					wall2.EndUVPercent [2] = (lsDistance1 + wall2.Length) / leftSideLen;
					wall2.RepeatUV = RepeatUV;
					wall2.ParentWall = this;
					CalLightUV (wall2);
				}
				if (i == lastIndex) {
					var wall3 = new Core_SubStraightManualWall ();
					subWallList.Add (wall3);
					wall3.StartCorner = cornerEnd;
					wall3.EndCorner = this.EndCorner;
					wall3.SetWallDecorateParam (wallDecorateParam);
					wall3.StartCorner.Build ();
					SetCornerVertices (wall3, false);
					wall3.StartTopOffSet = yDisVect;
					wall3.EndTopOffSet = TopOffSet;
					wall3.CalPosInfo ();
					wall3.CalEachSideLen ();
					// The closing piece starts at this opening's end points; its u end keeps the
					// default 1, the far end of the parent face.
					var rsDistance1 = Vector3.Distance (mCornersVertices [0] + pos, winRects [3]);
					var lsDistance1 = Vector3.Distance (mCornersVertices [1] + pos, winRects [2]);
					if (TopOffSet != Vector3.zero) {
						wall3.TopLightUVStartMoveOffSet = uMoveOffSet;
					}
					wall3.StartUVPercent [0] = rsDistance1 / rightSideLen;
					wall3.StartUVPercent [2] = lsDistance1 / leftSideLen;
					wall3.RepeatUV = RepeatUV;
					wall3.ParentWall = this;
					CalLightUV (wall3);
				}
				// Head and foot pieces are added after the fillers, so for each opening
				// subWallList holds the filler before it, then the closing filler if it is the
				// last, then its head and foot.
				BuildHeadAndFootWall (doorOrWin, cornerStart, cornerEnd);
				prevIndex = i;
			}
		}


		/// <summary>
		/// Maps the piece's right-face UV fractions into this wall's lightmap rectangle by linear
		/// interpolation, so call it after the piece's fractions are final. Example: parent
		/// mLightUV {0.2, 0.1, 0.6, 0.5} and piece u 0.25 to 0.75, v 0 to 1 give {0.3, 0.1, 0.5,
		/// 0.5}. Without a parent light UV the piece keeps its own.
		/// </summary>
		void CalLightUV (Core_StraightManualWall wall)
		{
			if (this.mLightUV != null) {
				var offX = this.mLightUV [0];
				var offY = this.mLightUV [1];
				var dirU1 = mLightUV [2] - offX;
				var dirU2 = mLightUV [3] - offY;
				var uvs = new float[]{ this.mLightUV [0] + wall.StartUVPercent [0] * dirU1, 
					this.mLightUV [1] + wall.StartUVPercent [1] * dirU2, this.mLightUV [0] + wall.EndUVPercent [0] * dirU1,
					this.mLightUV [1] + wall.EndUVPercent [1] * dirU2 };
				wall.mLightUV = uvs;
			}
		}
		#endregion
		/// <summary>
		/// Returns the first path point farther than 0.001 from point, provided IsCorner accepts
		/// point; otherwise it throws.
		/// </summary>
		protected Vector3 GetOtherPoint (Vector3 point)
		{
			var phs = this.PathPoints;
			for (int i = 0; i < phs.Length; i++) {
				if (IsCorner (point)) {
					if (Vector3.Distance (phs [i], point) > 0.001f) {
						return phs [i];
					}
				}
			}
			throw new Exception ("没有找到另一个点");
		}


		/// <summary>
		/// Reloads all three materials from the current IDs; reading them through the properties
		/// fills in defaults first.
		/// </summary>
		protected void InitMaterial ()
		{
			this.LeftMaterial = BundleLibrary.Instance.GetBundleWallMat (this.LeftTextureBundleID);
			this.RightMaterial = BundleLibrary.Instance.GetBundleWallMat (this.RightTextureBundleID);
			this.EdgeMaterial = BundleLibrary.Instance.GetBundleMat (this.EdgeTextureBundleID);
		}

		/// <summary>
		/// XZ rectangle around all base points, shifted by Position into world coordinates; the
		/// Rect's y and height hold the z extent. Requires CalBasePoints to have run.
		/// </summary>
		public Rect GetLocalBound ()
		{
			var minPoint = this.mBasePoints [0];
			var maxPoint = this.mBasePoints [0];
			for (int i = 0; i < this.mBasePoints.Length; i++) {
				var point = this.mBasePoints [i];
				if (point.x < minPoint.x) {
					minPoint.x = point.x;
				} else if (point.x > maxPoint.x) {
					maxPoint.x = point.x;
				}
				if (point.z < minPoint.z) {
					minPoint.z = point.z;
				} else if (point.z > maxPoint.z) {
					maxPoint.z = point.z;
				}
			}
			var width = maxPoint.x - minPoint.x;
			var height = maxPoint.z - minPoint.z;
			return new Rect (minPoint.x + Position.x, minPoint.z + Position.z, width, height);
		}
		#endregion


		#region Inherit
		/// <summary>
		/// Snapshot of the decoration settings; UVMultiple is passed as the same array, so later
		/// changes to its entries show in both.
		/// </summary>
		public override WallDecorateParam GetDecorateParam ()
		{
			return new StraightWallDecorateParam () {
				Thick = this.Thick,
				Height = this.Height,
				LeftBundleID = this.LeftTextureBundleID,
				RightBundleID = this.RightTextureBundleID,
				EdgeBundleID = this.EdgeTextureBundleID,
				UVMultiple = this.UVMultiple,
				ShowStatus = this.IsShowStatus,
				TopOffSet = TopOffSet
			};
		}

		/// <summary>
		/// Expects a StraightWallDecorateParam. Assigning the three IDs reloads the materials
		/// through the property setters.
		/// </summary>
		public override void SetWallDecorateParam (WallDecorateParam param)
		{
			var data = param as StraightWallDecorateParam;
			base.SetWallDecorateParam (data);
			LeftTextureBundleID = data.LeftBundleID;
			RightTextureBundleID = data.RightBundleID;
			EdgeTextureBundleID = data.EdgeBundleID;
			UVMultiple = data.UVMultiple;
			TopOffSet = data.TopOffSet;
		}

		/// <summary>
		/// Path ends relative to Position, flattened to y 0; CalBasePoints adds height and offsets
		/// later.
		/// </summary>
		protected void CalPosInfo ()
		{
			if (this.mSelfPathPoints == null) {
				this.mSelfPathPoints = new Vector3[2];
			}
			this.mSelfPathPoints [0] = this.StartCorner.Position - this.Position;
			this.mSelfPathPoints [1] = this.EndCorner.Position - this.Position;
			this.mSelfPathPoints [0].y = 0;
			this.mSelfPathPoints [1].y = 0;
		}

		/// <summary>
		/// Repeats per face are UVMultiple × length / FloorPlanHeight; a right face twice
		/// FloorPlanHeight long with UVMultiple {1, 1} repeats 2 times along u. Both v entries use
		/// Height, so the faces tile alike vertically. Needs CalEachSideLen first.
		/// </summary>
		protected void CalRepeatUV ()
		{
			if (this.mRepeatUV == null) {
				this.mRepeatUV = new float[4];
			}
			this.mRepeatUV [0] = this.UVMultiple [0] * this.rightSideLen / Core_Wall.FloorPlanHeight;
			this.mRepeatUV [1] = this.UVMultiple [1] * this.Height / Core_Wall.FloorPlanHeight;
			this.mRepeatUV [2] = this.UVMultiple [0] * this.leftSideLen / Core_Wall.FloorPlanHeight;
			this.mRepeatUV [3] = this.UVMultiple [1] * this.Height / Core_Wall.FloorPlanHeight;
		}

		/// <summary>
		/// Order matters: path points before side lengths, side lengths before repeats, base points
		/// before the mesh. A wall of zero Length stops after CalPosInfo with no mesh or materials.
		/// </summary>
		public override void Build ()
		{
			if (this.RightTextureBundleID == null) {
				this.RightTextureBundleID = DefaultWallBundleID;
			}
			if (this.LeftTextureBundleID == null) {
				this.LeftTextureBundleID = DefaultWallBundleID;
			}
			if (this.EdgeTextureBundleID == null) {
				this.EdgeTextureBundleID = DefaultWallEdgeBundleID;
			}
			// Reapplies a stored local offset now that the corners may exist, turning it into
			// TopOffSet before the base points use it.
			if (TopOffSet == Vector3.zero && LocalTopOffSet != Vector3.zero) {
				LocalTopOffSet = localTopOffSet;
			}
			this.BaseBuild ();
			this.CalPosInfo ();
			// didnot built
			if (this.Length == 0) {
				return;
			}
			this.CalEachSideLen ();
			this.CalRepeatUV ();
			this.CalBasePoints ();
			this.FillMesh ();
			this.InitMaterial ();
		}

		protected Vector3[] GetOneSideMeshVertices (Vector3 point, Vector3 dir)
		{
			return this.GetOneSideMeshVertices (point, dir, true);
		}

		/// <summary>
		/// Returns two points half the thickness to the right (index 0, along Cross(up, dir)) and
		/// to the left (index 1) of point.
		/// </summary>
		protected Vector3[] GetOneSideMeshVertices (Vector3 point, Vector3 dir, bool relative)
		{
			dir.Normalize ();
			var distance = Thick * 0.5f;
			var right = Vector3.Cross (Vector3.up, dir);
			right.Normalize ();
			var left = -right;
			var mSelfPosition = Vector3.zero;
			var result = new Vector3[2];
			result.SetValue (point + distance * right - mSelfPosition, 0);
			result.SetValue (point + distance * left - mSelfPosition, 1);
			return result;
		}

		/// <summary>
		/// The right face runs from corner 0 to corner 3 and the left face from corner 1 to corner
		/// 2. Each corner comes from mCornersVertices when set, otherwise from the path end plus
		/// half the thickness sideways. Example: a path 4 long with no corners gives 4 on both
		/// sides, and moving corner 0 back 0.1 along the wall makes the right side 4.1.
		/// </summary>
		protected void CalEachSideLen ()
		{
			var dir = mEndCorner.Position - mStartCorner.Position;
			dir.Normalize ();
			var distance = Thick * 0.5f;
			var up = Vector3.Cross (Vector3.up, dir);
			up.Normalize ();
			var down = -up;
			var delta1 = distance * up;
			var delta2 = distance * down;
			Vector3 rightUp;
			if (this.mCornersVertices == null || (this.mCornersVertices != null && this.mCornersVertices [0].IsVector3ApproximatelyEqual (Vector3.zero))) {
				rightUp = this.mSelfPathPoints [0] + delta1;
			} else {
				rightUp = this.mCornersVertices [0];
			}
			Vector3 rightDown;
			if (this.mCornersVertices == null || (this.mCornersVertices != null && this.mCornersVertices [3].IsVector3ApproximatelyEqual (Vector3.zero))) {
				rightDown = this.mSelfPathPoints [1] + delta1;
			} else {
				rightDown = this.mCornersVertices [3];
			}
			Vector3 leftUp;
			if (this.mCornersVertices == null || (this.mCornersVertices != null && this.mCornersVertices [1].IsVector3ApproximatelyEqual (Vector3.zero))) {
				leftUp = this.mSelfPathPoints [0] + delta2;
			} else {
				leftUp = this.mCornersVertices [1];
			}
			Vector3 leftDown;
			if (this.mCornersVertices == null || (this.mCornersVertices != null && this.mCornersVertices [2].IsVector3ApproximatelyEqual (Vector3.zero))) {
				leftDown = this.mSelfPathPoints [1] + delta2;
			} else {
				leftDown = this.mCornersVertices [2];
			}
			this.rightSideLen = (rightUp - rightDown).magnitude;
			this.leftSideLen = (leftUp - leftDown).magnitude;
		}
		#endregion

		#region body


		/// <summary>
		/// Index lists are built only once; later calls return early. Vertices are not shared, so
		/// each list is a run of consecutive indices: 0–5, 6–11 and 12–41.
		/// </summary>
		protected void CreateWallMesh ()
		{
			if (Triangles != null) {
				return;
			}
			this.Triangles = new int[3][];
			var wallTriCount = 30;
			int i = 0;
			var first = new int[6]; 
			for (i = 0; i < 6; i++) {
				first [i] = i;
			}
			Triangles [0] = first;
			var second = new int[6]; 
			for (i = 0; i < 6; i++) {
				second [i] = 6 + i;
			}
			Triangles [1] = second;
			var ts = new int[wallTriCount]; 
			for (i = 0; i < wallTriCount; i++) {
				ts [i] = i + 12;
			}
			Triangles [2] = ts;
		}

		/// <summary>
		/// Takes the floor points from set mitered corners or else from the path, copies them up by
		/// Height, adds the path ends at Height, then lets CalInclinePoints apply the offsets.
		/// </summary>
		protected void CalBasePoints ()
		{
			if (mBasePoints == null) {
				mBasePoints = new Vector3[12];
			}
			if (mCornersVertices == null) {
				mCornersVertices = new Vector3[4];
			}
			var distance = Thick * 0.5f;
			var right1 = Vector3.Cross (Vector3.up, mDir);
			right1.Normalize ();
			var left1 = -right1;
			var delta1 = distance * right1;
			if (mCornersVertices [0].IsVector3ApproximatelyEqual (Vector3.zero)) {
				mBasePoints [4].x = mSelfPathPoints [0].x + delta1.x;
				mBasePoints [4].y = 0;
				mBasePoints [4].z = mSelfPathPoints [0].z + delta1.z;
			} else {
				mBasePoints [4].x = mCornersVertices [0].x;
				mBasePoints [4].y = 0;
				mBasePoints [4].z = mCornersVertices [0].z;
			}
			if (mCornersVertices [1].IsVector3ApproximatelyEqual (Vector3.zero)) {
				delta1 = distance * left1;
				mBasePoints [5].x = mSelfPathPoints [0].x + delta1.x;
				mBasePoints [5].y = 0;
				mBasePoints [5].z = mSelfPathPoints [0].z + delta1.z;
			} else {
				mBasePoints [5].x = mCornersVertices [1].x;
				mBasePoints [5].y = 0;
				mBasePoints [5].z = mCornersVertices [1].z;
			}

			// Reversed direction: right1 now points to the left of mDir, so point 6 lands on the
			// left face and point 7 on the right face.
			right1 = Vector3.Cross (Vector3.up, -mDir);
			right1.Normalize ();
			left1 = -right1;
			if (mCornersVertices [2].IsVector3ApproximatelyEqual (Vector3.zero)) {
				delta1 = distance * right1;
				mBasePoints [6].x = mSelfPathPoints [1].x + delta1.x;
				mBasePoints [6].y = 0;
				mBasePoints [6].z = mSelfPathPoints [1].z + delta1.z;
			} else {
				mBasePoints [6].x = mCornersVertices [2].x;
				mBasePoints [6].y = 0;
				mBasePoints [6].z = mCornersVertices [2].z;
			}
			if (mCornersVertices [3].IsVector3ApproximatelyEqual (Vector3.zero)) {
				delta1 = distance * left1;
				mBasePoints [7].x = mSelfPathPoints [1].x + delta1.x;
				mBasePoints [7].y = 0;
				mBasePoints [7].z = mSelfPathPoints [1].z + delta1.z;
			} else {
				mBasePoints [7].x = mCornersVertices [3].x;
				mBasePoints [7].y = 0;
				mBasePoints [7].z = mCornersVertices [3].z;
			}
			mBasePoints [0].x = mBasePoints [4].x;
			mBasePoints [0].y = mBasePoints [4].y + this.Height;
			mBasePoints [0].z = mBasePoints [4].z;
			mBasePoints [1].x = mBasePoints [5].x;
			mBasePoints [1].y = mBasePoints [5].y + this.Height; 
			mBasePoints [1].z = mBasePoints [5].z;
			mBasePoints [2].x = mBasePoints [6].x;
			mBasePoints [2].y = mBasePoints [6].y + this.Height;
			mBasePoints [2].z = mBasePoints [6].z;
			mBasePoints [3].x = mBasePoints [7].x;
			mBasePoints [3].y = mBasePoints [7].y + this.Height; 
			mBasePoints [3].z = mBasePoints [7].z;
			// for window top area
			mBasePoints [8].x = mSelfPathPoints [0].x;
			mBasePoints [8].y = mSelfPathPoints [0].y + this.Height; 
			mBasePoints [8].z = mSelfPathPoints [0].z;
			mBasePoints [9].x = mSelfPathPoints [1].x;
			mBasePoints [9].y = mSelfPathPoints [1].y + this.Height; 
			mBasePoints [9].z = mSelfPathPoints [1].z;
            CalInclinePoints ();
		}

		/// <summary>
		/// Top points (0–3, 8, 9) move by TopOffSet and floor points by BottomOffSet; subclasses
		/// may override it.
		/// </summary>
		protected virtual void CalInclinePoints ()
		{
			mBasePoints [0] = mBasePoints [0] + TopOffSet;
			mBasePoints [1] = mBasePoints [1] + TopOffSet;
			mBasePoints [2] = mBasePoints [2] + TopOffSet;
			mBasePoints [3] = mBasePoints [3] + TopOffSet;
			mBasePoints [4] = mBasePoints [4] + BottomOffSet;
			mBasePoints [5] = mBasePoints [5] + BottomOffSet;
			mBasePoints [6] = mBasePoints [6] + BottomOffSet;
			mBasePoints [7] = mBasePoints [7] + BottomOffSet;
			mBasePoints [8] = mBasePoints [8] + TopOffSet;
			mBasePoints [9] = mBasePoints [9] + TopOffSet;
		}

		protected void SetVector2Value (float x, float y, ref Vector2 posA)
		{
			posA.x = x;
			posA.y = y;
		}

		/// <summary>
		/// Writes UVs in the order FillMesh writes vertices. Faces whose ID equals the default
		/// bundle map the raw fractions once, and other IDs multiply them by RepeatUV to tile. With
		/// a slanted top, u of the top vertices shifts by the along-wall length of TopOffSet over
		/// FloorPlanHeight. The top, optional bottom, end caps and top triangles get fixed 0–1 UVs.
		/// </summary>
		protected virtual void FillUV ()
		{
			var moveOffSet = Vector3.Project (TopOffSet, GetDirection ()).magnitude;
			moveOffSet = moveOffSet / FloorPlanHeight;
			int index = 0;
			var uvs = this.mMeshUV;
			float x1, y1, x2, y2;
			if (Core_StraightManualWall.DefaultWallBundleID.Equals (mRightTextureBundleID)) {
				x1 = this.StartUVPercent [0];
				y1 = this.StartUVPercent [1];
				x2 = this.EndUVPercent [0];
				y2 = this.EndUVPercent [1];
			} else {
				x1 = this.StartUVPercent [0] * this.mRepeatUV [0];
				y1 = this.StartUVPercent [1] * this.mRepeatUV [1];
				x2 = this.EndUVPercent [0] * this.mRepeatUV [0];
				y2 = this.EndUVPercent [1] * this.mRepeatUV [1];
			}
			if (TopOffSet != Vector3.zero) {
				this.SetVector2Value (x1 + moveOffSet, y2, ref uvs [index++]);
				this.SetVector2Value (x2 + moveOffSet, y2, ref uvs [index++]);
				this.SetVector2Value (x2, y1, ref uvs [index++]);
				this.SetVector2Value (x1 + moveOffSet, y2, ref uvs [index++]);
				this.SetVector2Value (x2, y1, ref uvs [index++]);
				this.SetVector2Value (x1, y1, ref uvs [index++]);
			} else {
				this.SetVector2Value (x1, y2, ref uvs [index++]);
				this.SetVector2Value (x2, y2, ref uvs [index++]);
				this.SetVector2Value (x2, y1, ref uvs [index++]);
				this.SetVector2Value (x1, y2, ref uvs [index++]);
				this.SetVector2Value (x2, y1, ref uvs [index++]);
				this.SetVector2Value (x1, y1, ref uvs [index++]);
			}

			// Left-face vertices start at the top end, but u still grows from the wall start (x1)
			// to the end (x2), as on the right face.
			if (Core_StraightManualWall.DefaultWallBundleID.Equals (mLeftTextureBundleID)) {
				x1 = this.StartUVPercent [2];
				y1 = this.StartUVPercent [3];
				x2 = this.EndUVPercent [2];
				y2 = this.EndUVPercent [3];
			} else {
				x1 = this.StartUVPercent [2] * this.mRepeatUV [2];
				y1 = this.StartUVPercent [3] * this.mRepeatUV [3];
				x2 = this.EndUVPercent [2] * this.mRepeatUV [2];
				y2 = this.EndUVPercent [3] * this.mRepeatUV [3];
			}
			if (TopOffSet != Vector3.zero) {
				this.SetVector2Value (x2 + moveOffSet, y2, ref uvs [index++]);
				this.SetVector2Value (x1 + moveOffSet, y2, ref uvs [index++]);
				this.SetVector2Value (x1, y1, ref uvs [index++]);
				this.SetVector2Value (x2 + moveOffSet, y2, ref uvs [index++]);
				this.SetVector2Value (x1, y1, ref uvs [index++]);
				this.SetVector2Value (x2, y1, ref uvs [index++]);
			} else {
				this.SetVector2Value (x2, y2, ref uvs [index++]);
				this.SetVector2Value (x1, y2, ref uvs [index++]);
				this.SetVector2Value (x1, y1, ref uvs [index++]);
				this.SetVector2Value (x2, y2, ref uvs [index++]);
				this.SetVector2Value (x1, y1, ref uvs [index++]);
				this.SetVector2Value (x2, y1, ref uvs [index++]);
			}

			this.SetVector2Value (0f, 1f, ref uvs [index++]);
			this.SetVector2Value (1f, 0f, ref uvs [index++]);
			this.SetVector2Value (0f, 0f, ref uvs [index++]);
			this.SetVector2Value (0f, 1f, ref uvs [index++]);
			this.SetVector2Value (1f, 1f, ref uvs [index++]);
			this.SetVector2Value (1f, 0f, ref uvs [index++]);
			// Bottom UVs exist only for suspended pieces, mirroring the optional bottom face in
			// FillMesh.
			if (!Suspend.Equals (0)) {
				this.SetVector2Value (0f, 1f, ref uvs [index++]);
				this.SetVector2Value (1f, 1f, ref uvs [index++]);
				this.SetVector2Value (0f, 1f, ref uvs [index++]);
				this.SetVector2Value (0f, 1f, ref uvs [index++]);
				this.SetVector2Value (1f, 0f, ref uvs [index++]);
				this.SetVector2Value (1f, 1f, ref uvs [index++]);
			}
			this.SetVector2Value (0f, 1f, ref uvs [index++]);
			this.SetVector2Value (1f, 1f, ref uvs [index++]);
			this.SetVector2Value (1f, 0f, ref uvs [index++]);
			this.SetVector2Value (0f, 1f, ref uvs [index++]);
			this.SetVector2Value (1f, 0f, ref uvs [index++]);
			this.SetVector2Value (0f, 0f, ref uvs [index++]);
			this.SetVector2Value (0f, 1f, ref uvs [index++]);
			this.SetVector2Value (1f, 1f, ref uvs [index++]);
			this.SetVector2Value (0f, 0f, ref uvs [index++]);
			this.SetVector2Value (1f, 1f, ref uvs [index++]);
			this.SetVector2Value (1f, 0f, ref uvs [index++]);
			this.SetVector2Value (0f, 0f, ref uvs [index++]);
			this.SetVector2Value (0f, 1f, ref uvs [index++]);
			this.SetVector2Value (1f, 1f, ref uvs [index++]);
			this.SetVector2Value (0f, 0f, ref uvs [index++]);
			this.SetVector2Value (0f, 1f, ref uvs [index++]);
			this.SetVector2Value (1f, 1f, ref uvs [index++]);
			this.SetVector2Value (0f, 0f, ref uvs [index]);

			// Light UVs cover only the two faces (12 entries). Both faces share one rectangle,
			// taken from mLightUV or else from the right-face fractions.
			index = 0;
			if (mLightUV != null) {
				x1 = this.mLightUV [0];
				y1 = this.mLightUV [1];
				x2 = this.mLightUV [2];
				y2 = this.mLightUV [3];
			} else {
				x1 = this.StartUVPercent [0];
				y1 = this.StartUVPercent [1];
				x2 = this.EndUVPercent [0];
				y2 = this.EndUVPercent [1];
			}
			this.SetVector2Value (x1, y2, ref this.mMeshLightUV [index++]);
			this.SetVector2Value (x2, y2, ref this.mMeshLightUV [index++]);
			this.SetVector2Value (x2, y1, ref this.mMeshLightUV [index++]);
			this.SetVector2Value (x1, y2, ref this.mMeshLightUV [index++]);
			this.SetVector2Value (x2, y1, ref this.mMeshLightUV [index++]);
			this.SetVector2Value (x1, y1, ref this.mMeshLightUV [index++]);


			this.SetVector2Value (x2, y2, ref this.mMeshLightUV [index++]);
			this.SetVector2Value (x1, y2, ref this.mMeshLightUV [index++]);
			this.SetVector2Value (x1, y1, ref this.mMeshLightUV [index++]);
			this.SetVector2Value (x2, y2, ref this.mMeshLightUV [index++]);
			this.SetVector2Value (x1, y1, ref this.mMeshLightUV [index++]);
			this.SetVector2Value (x2, y1, ref this.mMeshLightUV [index]);
		}
		/// <summary>
		/// Fills 36 vertices, or 42 when Suspend is non-zero, as unshared triangles: right face,
		/// left face, top, optional bottom, start cap, end cap, and two triangles joining the top
		/// edges to path points 8 and 9. UVs and normals follow the same order.
		/// </summary>
		protected virtual void FillMesh ()
		{
			if (this.mMeshVertices == null) {
				this.mMeshVertices = new Vector3[42];
			}
			if (this.mMeshUV == null) {
				this.mMeshUV = new Vector2[42];
			}
			if (this.mMeshNormals == null) {
				this.mMeshNormals = new Vector3[42];
			}
			if (this.mMeshLightUV == null) {
				this.mMeshLightUV = new Vector2[42];
			}
			this.CreateWallMesh ();
			int index = 0;
			var tmp_mBasePoints = mBasePoints;
			// right1 faces out of the right face and forward1, its opposite, out of the left face;
			// forward and back1 face against and along the wall direction for the start and end
			// caps.
			var right1 = Vector3.Cross (Vector3.up, this.mDir);
			right1.Normalize ();
			var forward1 = Vector3.Cross (this.mDir, Vector3.up);
			forward1.Normalize ();
			var back1 = this.mDir;
			var forward = -back1;
			index = 0;
			var mvs = mMeshVertices;
			mvs [index++] = tmp_mBasePoints [0];
			mvs [index++] = tmp_mBasePoints [3];
			mvs [index++] = tmp_mBasePoints [7];
			mvs [index++] = tmp_mBasePoints [0];
			mvs [index++] = tmp_mBasePoints [7];
			mvs [index++] = tmp_mBasePoints [4];


			mvs [index++] = tmp_mBasePoints [2];
			mvs [index++] = tmp_mBasePoints [1];
			mvs [index++] = tmp_mBasePoints [5];
			mvs [index++] = tmp_mBasePoints [2];
			mvs [index++] = tmp_mBasePoints [5];
			mvs [index++] = tmp_mBasePoints [6];
			mvs [index++] = tmp_mBasePoints [0];
			mvs [index++] = tmp_mBasePoints [1];
			mvs [index++] = tmp_mBasePoints [2];
			mvs [index++] = tmp_mBasePoints [0];
			mvs [index++] = tmp_mBasePoints [2];
			mvs [index++] = tmp_mBasePoints [3];
			if (!Suspend.Equals (0)) {
				mvs [index++] = tmp_mBasePoints [4];
				mvs [index++] = tmp_mBasePoints [6];
				mvs [index++] = tmp_mBasePoints [5];
				mvs [index++] = tmp_mBasePoints [4];
				mvs [index++] = tmp_mBasePoints [7];
				mvs [index++] = tmp_mBasePoints [6];
			}
			mvs [index++] = tmp_mBasePoints [1];
			mvs [index++] = tmp_mBasePoints [0];
			mvs [index++] = tmp_mBasePoints [4];
			mvs [index++] = tmp_mBasePoints [1];
			mvs [index++] = tmp_mBasePoints [4];
			mvs [index++] = tmp_mBasePoints [5];
			mvs [index++] = tmp_mBasePoints [3];
			mvs [index++] = tmp_mBasePoints [2];
			mvs [index++] = tmp_mBasePoints [7];
			mvs [index++] = tmp_mBasePoints [2];
			mvs [index++] = tmp_mBasePoints [6];
			mvs [index++] = tmp_mBasePoints [7];
			mvs [index++] = tmp_mBasePoints [1];
			mvs [index++] = tmp_mBasePoints [0];
			mvs [index++] = tmp_mBasePoints [8];
			mvs [index++] = tmp_mBasePoints [3];
			mvs [index++] = tmp_mBasePoints [2];
			mvs [index] = tmp_mBasePoints [9];
			this.FillUV ();
			index = 0;
			var mns = this.mMeshNormals;
			mns [index++] = right1;
			mns [index++] = right1;
			mns [index++] = right1;
			mns [index++] = right1;
			mns [index++] = right1;
			mns [index++] = right1;
			mns [index++] = forward1;
			mns [index++] = forward1;
			mns [index++] = forward1;
			mns [index++] = forward1;
			mns [index++] = forward1;
			mns [index++] = forward1;
			mns [index++] = Vector3.up;
			mns [index++] = Vector3.up;
			mns [index++] = Vector3.up;
			mns [index++] = Vector3.up;
			mns [index++] = Vector3.up;
			mns [index++] = Vector3.up;
			if (!Suspend.Equals (0)) {
				mns [index++] = Vector3.down;
				mns [index++] = Vector3.down;
				mns [index++] = Vector3.down;
				mns [index++] = Vector3.down;
				mns [index++] = Vector3.down;
				mns [index++] = Vector3.down;
			}
			mns [index++] = forward;
			mns [index++] = forward;
			mns [index++] = forward;
			mns [index++] = forward;
			mns [index++] = forward;
			mns [index++] = forward;
			mns [index++] = back1;
			mns [index++] = back1;
			mns [index++] = back1;
			mns [index++] = back1;
			mns [index++] = back1;
			mns [index++] = back1;
			mns [index++] = Vector3.up;
			mns [index++] = Vector3.up;
			mns [index++] = Vector3.up;
			mns [index++] = Vector3.up;
			mns [index++] = Vector3.up;
			mns [index++] = Vector3.up;
			// Every vertex slot moves up by Suspend, so a suspended piece floats at its height
			// above the floor.
			if (Suspend != 0) {
				for (int i = 0; i < this.mMeshVertices.Length; i++) {
					mMeshVertices [i].y += Suspend;
				}
			}
		}


		#endregion
	}
}
