/*
 * Builds a loft along an ordered path of child LoftPoint objects. The cross-section comes from
 * LoftSection using the section type and radius. AddPoint creates each point through
 * ObjectManager, inserts it and reorients the anchors. Moving a point through
 * LoftPoint.SetPosition calls RefreshPoints, which stores the path as positions relative to the
 * loft's transform. LoadJson and LoftMemento.Restore only stage data (position, relative path,
 * material settings) and clear mIsLoaded. The next Build turns that data into points, section,
 * texture and materials, so Build must follow either one. The texture comes from a bundle id and
 * shows a loading texture until TextureBundleCallback reports the download.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using LitJson;
namespace Dranonor
{
	public class Loft : BaseLoft
	{
		/// <summary>
		/// Assigned from the GameObject's MeshRenderer in Build.
		/// </summary>
		protected MeshRenderer mMeshRender;
		/// <summary>
		/// Bundle that supplies the current texture; TextureBundleCallback reads its texture when
		/// the download finishes.
		/// </summary>
		protected BundleObj mTextureBundleObj = null;
		protected string mTextureBundleID = null;
		/// <summary>
		/// Set once TextureBundleCallback has been registered on a library bundle that was not
		/// ready yet.
		/// </summary>
		protected bool mRegBundleCallback = false;
		/// <summary>
		/// World position staged by LoadJson or a memento; Build copies it to the transform only
		/// while mIsLoaded is false.
		/// </summary>
		protected Vector3 mLoadedPos;
		protected bool mIsEdit = false;
		protected LoftSection.SectionType mSectionType = LoftSection.SectionType.PlatPlane;
		/// <summary>
		/// Handed to each new LoftPoint before its Build, which instantiates this prefab as the
		/// point's anchor.
		/// </summary>
		protected GameObject mAnchorPrefab = DefaultResources.ArrowPrefab;
		/// <summary>
		/// The SectionRadius setter keeps this at 0.001 or above, and points are scaled by radius /
		/// 0.2.
		/// </summary>
		protected float mSectionRadius = 0.5f;
		protected bool mEnableAnim = true;
		protected Color mSelectedColor = new Color(0.25f, 0.8f, 0.2f, 0.8f);
		/// <summary>
		/// False means staged position and path points are waiting for Build to turn them into
		/// LoftPoints.
		/// </summary>
		protected bool mIsLoaded = true;
		/// <summary>
		/// False means matCfgInfo was read from JSON and Build must apply it with
		/// ReadyLoadMaterial.
		/// </summary>
		protected bool mIsLoadedMatConfig = true;
		/// <summary>
		/// False means matCfgInfo came from Clone or Restore and Build must apply it with
		/// ReadyCloneMaterial.
		/// </summary>
		protected bool mIsLoadedMatConfigByClone = true;
		/// <summary>
		/// Staged path positions relative to mLoadedPos; Build consumes them and then clears the
		/// list.
		/// </summary>
		protected List<Vector3> mLoadedPathPoints = new List<Vector3>();
		/// <summary>
		/// Path vertices in order; index order is the order of the path and of its segments.
		/// </summary>
		protected List<LoftPoint> mPipePoints = new List<LoftPoint>();
		/// <summary>
		/// Material settings keyed by string, filled from JSON, a clone source or a memento, and
		/// applied once in Build.
		/// </summary>
		protected Dictionary<string, MatManager.MatConfig> matCfgInfo = new Dictionary<string, MatManager.MatConfig>();
		
        public Loft()
		{
		}
        public override string Cls { get { return "Route"; } }
        public override int ClsID { get { return 15; } }
        public override string TagString { get { return "Loft"; } }
		/// <summary>
		/// Setting 0 or a negative value stores 0.001; any set regenerates the section points and
		/// rescales every point.
		/// </summary>
		public float SectionRadius
		{
			get { return mSectionRadius; }
			set 
			{
				if (value < 0.001f)
				{
					mSectionRadius = 0.001f;
				}
				else
				{
					mSectionRadius = value;
				}
				SetSectionRadius(mSectionRadius);
			}
		}
		/// <summary>
		/// Changing the type regenerates the section at the current radius.
		/// </summary>
		public LoftSection.SectionType SectionType
		{
			get { return mSectionType; }
			set
			{
				mSectionType = value;
				SetSectionRadius(SectionRadius);
			}
		}
		public override List<Vector2> SectionPoints 
		{
			get { return mSectionPoints; }
			set { mSectionPoints = value; }
		}
		public GameObject AnchorPrefab 
		{
            get { return mAnchorPrefab; }
            set { mAnchorPrefab = value; }
        }
		public bool EnableAnim
		{
			get { return mEnableAnim; }
			set { mEnableAnim = value; }
		}
		
		/// <summary>
		/// An empty or null value clears both the texture and the id. A new non-empty id is
		/// resolved through GetBundleObj and must be a Texture or Custom bundle, or an exception is
		/// thrown. The texture shown is the bundle's own if it is ready, and the loading texture
		/// otherwise.
		/// </summary>
		public string TextureBundleID
		{
			get { return mTextureBundleID; }
			set
			{
				string texId = null;
				if (!string.IsNullOrEmpty(value))
				{
					texId = value;
				}
				if (string.IsNullOrEmpty(texId))
				{
					SetTexture(null);
					mTextureBundleID = null;
				}
				else
				{
					// Re-assigning the same id is skipped, so the bundle is not requested and the
					// callback is not registered again.
					if (mTextureBundleID != texId)
					{
						mTextureBundleID = texId;
						mTextureBundleObj = GetBundleObj(mTextureBundleID);
						if (mTextureBundleObj.type != BundleType.Texture && mTextureBundleObj.type != BundleType.Custom)
						{
							throw new Exception("bundle type not right!");
						}
						if (mTextureBundleObj.ready)
						{
							SetTexture(mTextureBundleObj.texture);
						}
						else
						{
							SetTexture(DefaultResources.WallLoadingTexture);
						}
					}
				}
			}
		}
		public List<LoftPoint> PipePoints
		{
			get { return mPipePoints; }
			set { mPipePoints = value; }
		}
		public bool IsEdit
		{
			get { return mIsEdit; }
		}
		/// <summary>
		/// Returns the world point halfway along the polyline. For example, points (0,0,0),
		/// (3,0,0), (3,4,0) give lengths 3 and 4 and a total of 7, so mid is 3.5. The first segment
		/// ends at 3, and the second reaches 7 &gt; 3.5, giving (3,0,0) + (0,1,0)·0.5 = (3,0.5,0).
		/// With fewer than two points, or a total length of zero, no segment exceeds mid and
		/// Vector3.zero is returned.
		/// </summary>
		public Vector3 Center
		{
			get
			{
				List<float> listLength = new List<float>();
				float totalLength = 0.0f;
				for (int i = 1; i < PipePoints.Count; i++)
				{
					float length = (PipePoints[i].GetPosition() - PipePoints[i - 1].GetPosition()).magnitude;
					totalLength += length;
					listLength.Add(length);
				}
				float mid = totalLength / 2.0f;
				float sumLength = 0.0f;
				for (int i = 0; i < listLength.Count; i++)
				{
					float newLength = sumLength + listLength[i];
					if (newLength > mid)
					{
						Vector3 dir = PipePoints[i + 1].GetPosition() - PipePoints[i].GetPosition();
						dir.Normalize();
						Vector3 pos = PipePoints[i].GetPosition() + dir * (mid - sumLength);
						return pos;
					}
					else
					{
						sumLength = newLength;
					}
				}
				return Vector3.zero;
			}
		}
		/// <summary>
		/// Resets section defaults when Unity creates the component and sets the body material
		/// scale to 0.5 on both axes.
		/// </summary>
		private void Awake()
		{
            this.mBodyMatScale = new Vector2(0.5f, 0.5f);
            mSectionType = LoftSection.SectionType.PlatPlane;
            mSectionRadius = 0.5f;
		}
		/// <summary>
		/// Expects at least two points, since it indexes the last two entries of mPipePoints.
		/// </summary>
		public override void Draw()
		{
            base.Draw();
            int pointsCount = mPipePoints.Count;
            Vector3 SecondLastPoint = mPipePoints[pointsCount - 1].GetPosition() - mPipePoints[pointsCount - 2].GetPosition();
            SecondLastPoint.Normalize();
		}
        public override IMemento CreateMemento()
        {
            LoftMemento mom = new LoftMemento(this);
            return mom;
        }
        public override void RestoreMemento(IMemento mem)
        {
            LoftMemento mom = mem as LoftMemento;
            mom.Restore(this);
        }
        /// <summary>
        /// The first cached renderer is tinted only once the loft has been built; the stored color
        /// and every point's color are updated in either case.
        /// </summary>
        public override void SetColor(Color color)
        {
            if (mBuildedFlag)
            {
                MatChanger.SetColor(cachedRenderers[0], color);
            }
            mColor = color;
            SetLoftPointColor(color);
        }
        public void SetLoftPointColor(Color color)
        {
            for (int i = 0; i < mPipePoints.Count; i++)
            {
                mPipePoints[i].SetColor(color);
            }
        }
        public override void OnSelect()
		{
			base.OnSelect();
		}
        public override void OnDeselect()
		{
			base.OnDeselect();
		}
		/// <summary>
		/// The built-in "Ignore Raycast" layer is applied to the whole hierarchy, so physics
		/// raycasts skip the loft and its points while picking is off.
		/// </summary>
		public override void SetPickEnabled(bool bEnable)
		{
			base.SetPickEnabled(bEnable);
			if (isPickEnabled)
			{
				ObjectUtil.SetLayerRecursively(gameObject, "Default");
			}
			else
			{
				ObjectUtil.SetLayerRecursively(gameObject, "Ignore Raycast");
			}
		}
		/// <summary>
		/// Of the states handled here, only Downloaded changes what is shown: the bundle's texture
		/// replaces the loading texture.
		/// </summary>
		protected void TextureBundleCallback(BundleState state, float prog, string msg)
		{
			if (state == BundleState.Progress)
			{
				Color col = mTextureBundleObj.color;
				col.a = 0.15f + prog * 0.75f;
			}

			if (state == BundleState.Downloaded)
			{
				SetTexture(mTextureBundleObj.texture);
			}

			if (state == BundleState.Error)
			{
				Color col = Color.red;
				col.a = 0.15f + prog * 0.75f;
			}
		}
		
		/// <summary>
		/// Ids that contain a slash or backslash are treated as custom texture paths.
		/// DownloadCustomTexture's result code then decides what happens: 0 returns the object as
		/// is, 1 returns null, and 2 registers the callback on TextureChangeList. Other ids are
		/// looked up or created as Texture bundles. If such a bundle is not ready, a request is
		/// queued unless one already exists, and the callback is registered.
		/// </summary>
		protected BundleObj GetBundleObj(string bundleID)
		{
			if (bundleID.IndexOf("\\") != -1 || bundleID.IndexOf("/") != -1)
			{
				BundleObj obj;
				int result = BundleLibrary.Instance.DownloadCustomTexture(bundleID, out obj);
				if (result == 0)
				{
					return obj;
				}
				else if (result == 1)
				{
					return null;
				}
				else if (result == 2)
				{
					obj.TextureChangeList.Add(TextureBundleCallback);
				}
				return obj;
			}
			else
			{
				BundleObj obj = BundleLibrary.Instance.FindOrCreateBundleObj(bundleID, BundleType.Texture);
				if (!obj.ready)
				{
					if (!obj.request)
					{
						BundleLibrary.Instance.AddBundleRequest(bundleID);
					}
					obj.AddCallback(TextureBundleCallback);
					mRegBundleCallback = true;
				}
				return obj;
			}
		}
		/// <summary>
		/// The anchor prefab is assigned before pp.Build because Build instantiates it. SetPosition
		/// then refreshes this loft's PathPoints. A radius of 0.5 scales the point by 0.5 / 0.2 =
		/// 2.5. The index may run from 0 to Count; Insert rejects anything outside that range.
		/// </summary>
		public virtual LoftPoint AddPoint(Vector3 point, int index, string id)
		{
			LoftPoint pp = ObjectManager.Instance.CreateObject<LoftPoint>(id, this);
            pp.AnchorPrefab = this.mAnchorPrefab;
			mPipePoints.Insert(index, pp);
			pp.Build();
			pp.SetPosition(point);
			pp.SetColor(GetColor());
			pp.transform.localScale = new Vector3(1f, 1f, 1f) * (float)(mSectionRadius / 0.2);
            UpdatePointDir();
			return pp;
		}
		public LoftPoint AddPoint(Vector3 point, int index)
		{
			return AddPoint(point, index, ObjectManager.Instance.GenObjectID());
		}
		public LoftPoint AddPoint(Vector3 point)
		{
			return AddPoint(point, mPipePoints.Count);
		}
		/// <summary>
		/// Needs at least one existing point; the new point goes 0.1 along +z from the last one.
		/// </summary>
		public LoftPoint AddPoint()
		{
			LoftPoint lastPoint = mPipePoints[mPipePoints.Count - 1];
			Vector3 pos = lastPoint.GetPosition() + new Vector3(0, 0, 0.1f);
			return AddPoint(pos);
		}
		public void ShowLoftPoints(bool flag)
		{
			for (int i = 0; i < PipePoints.Count; i++)
			{
				PipePoints[i].Show(flag);
			}
		}
        /// <summary>
        /// Each segment turns both of its end anchors to face along it. A later segment overwrites
        /// the shared point, so an interior anchor ends up facing its outgoing segment. Coincident
        /// points give a zero direction and are skipped. A direction of exactly +z gives the
        /// identity rotation, which is also skipped, so those anchors keep their previous rotation.
        /// </summary>
        public virtual void UpdatePointDir()
        {
            if (mPipePoints.Count > 1)
            {
                for (int i = 1; i < mPipePoints.Count; i++)
                {
                    Vector3 dir = mPipePoints[i].GetPosition() - mPipePoints[i - 1].GetPosition();
                    dir.Normalize();
                    if (!dir.Equals(Vector3.zero))
                    {
                        Quaternion rot = Quaternion.LookRotation(dir);
                        if (!rot.Equals(Quaternion.identity))
                        {
                            mPipePoints[i - 1].Anchor.transform.rotation = rot;
                            mPipePoints[i].Anchor.transform.rotation = rot;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Indexes outside 0..Count-1 are ignored.
        /// </summary>
        public void delPoint(int index)
        {
            if (mPipePoints.Count > index && index > -1)
            {
                delPoint(mPipePoints[index]);
            }
        }
		/// <summary>
		/// Stores the radius without the 0.001 clamp that the SectionRadius setter applies, and
		/// rebuilds the section profile for the current type.
		/// </summary>
		public void SetSectionRadius(float radius)
		{
            SectionPoints = LoftSection.GetSection(radius, mSectionType);
            for (int i = 0; i < PipePoints.Count; i++)
            {
                PipePoints[i].transform.localScale = new Vector3(1f, 1f, 1f) * (float)(radius / 0.2);
            }
            mSectionRadius = radius;
		}
		/// <summary>
		/// Destroys the point and its anchor, removes it from the list, and then rebuilds
		/// PathPoints and anchor directions.
		/// </summary>
		public virtual void delPoint(LoftPoint pp)
		{
			pp.SeleDestroy();
			mPipePoints.Remove(pp);
            RefreshPoints();
		}
        /// <summary>
        /// Goes through SetPosition so that PathPoints is refreshed too.
        /// </summary>
        public void MovePoint(int index, Vector3 pos)
        {
            mPipePoints[index].SetPosition(pos);
        }
        /// <summary>
        /// Does nothing when pos lies within 0.01 of any stored PathPoints entry. Otherwise it
        /// moves the point at index PathPoints.Count - 1, which relies on PathPoints having the
        /// same length as mPipePoints.
        /// </summary>
        public void MoveLastPointPos(Vector3 pos)
        {
            for (int i = 0; i < this.PathPoints.Count; i++)
            {
                Vector3 p = this.PathPoints[i];
                if (Vector3.Distance(pos, p) < 0.01)
                {
                    return;
                }
            }
            mPipePoints[PathPoints.Count - 1].SetPosition(pos);
        }
        /// <summary>
        /// Adds transform.position back to the relative path to get world endpoints. pos counts as
        /// on a segment when its distances to both ends add up to within 0.2 of the segment length.
        /// For segment (0,0,0)-(4,0,0), pos (2,0.3,0) gives 2·2.0224 = 4.045, a difference of
        /// 0.045, so it matches. Pos (2,1,0) gives 4.472, a difference of 0.472, so it does not.
        /// The first matching index is returned, or -1 if none matches.
        /// </summary>
        public int GetPosOnWhichSegment(Vector3 pos)
        {
            for (int i = 1; i < this.PathPoints.Count; i++)
            {
                Vector3 p1 = PathPoints[i - 1] + transform.position;
                Vector3 p2 = PathPoints[i] + transform.position;
                float d1 = (p2 - p1).magnitude;
                float d2 = (pos - p2).magnitude + (pos - p1).magnitude;
                if (Mathf.Abs(d1 - d2) < 0.2f)
                {
                    return i - 1;
                }
            }
            return -1;
        }
		public override void Build()
		{
			// The transform is placed at mLoadedPos first, because the staged points are relative
			// and AddPoint expects world positions.
			if (mIsLoaded == false)
			{
				transform.position = mLoadedPos;
				for (int i = 0; i < mLoadedPathPoints.Count; i++)
				{
					AddPoint(mLoadedPathPoints[i] + transform.position);
				}
                mLoadedPathPoints.Clear();
				mIsLoaded = true;
                for (int i = 0; i < PipePoints.Count; i++)
                {
                    PipePoints[i].Build();
                }
                RefreshPoints();
			}
			// Section points are generated before base.Build when a load or memento has left them
			// empty.
			if (SectionPoints.Count == 0)
			{
				SetSectionRadius(mSectionRadius);
			}
			base.Build();
			if (mTex != null)
			{
				SetTexture(mTex);
			}
			mMeshRender = GetComponent<MeshRenderer>();
			// Each staged material configuration is applied to cachedRenderers after base.Build,
			// and its flag is reset so that a later Build does not apply it again.
			if (mIsLoadedMatConfig == false)
			{
				MatManager.Instance.ReadyLoadMaterial(cachedRenderers, matCfgInfo);
				mIsLoadedMatConfig = true;
			}
			if (mIsLoadedMatConfigByClone == false)
			{
				MatManager.Instance.ReadyCloneMaterial(cachedRenderers, matCfgInfo);
				mIsLoadedMatConfigByClone = true;
			}
			BuildAfterCallback();
		}
		/// <summary>
		/// Each key is the raw material index followed by the sibling index of each untagged
		/// transform, walking up to the first tagged one. For example, raw index 1 on a renderer at
		/// sibling 2, under an untagged parent at sibling 0 whose own parent is tagged, gives
		/// "120". Dictionary.Add throws if two materials produce the same key.
		/// </summary>
		protected Dictionary<string, MatManager.MatConfig> GetMatConfigInfo()
		{
			Dictionary<string, MatManager.MatConfig> result = new Dictionary<string, MatManager.MatConfig>();
			if (cachedRenderers != null && cachedRenderers.Length > 0)
			{
				for (int i = 0; i < cachedRenderers.Length; i++)
				{
					for (int matIdx = 0; matIdx < cachedRenderers[i].mats.Count; matIdx++)
					{
						string matHash = cachedRenderers[i].mats[matIdx].hash;
						int castShadow = cachedRenderers[i].castShadows ? 1 : 0;
						int receiveShadow = cachedRenderers[i].receiveShadows ? 1 : 0;
						int reflectionProbes = cachedRenderers[i].reflection;
						Transform t = cachedRenderers[i].Render.transform;
						string key = cachedRenderers[i].GetMatRawIndex(matIdx).ToString();
						while (t.tag == "Untagged")
						{
							key += t.GetSiblingIndex().ToString();
							t = t.parent;
						}
						result.Add(key, new MatManager.MatConfig(matHash, castShadow, receiveShadow, reflectionProbes));
					}
				}
			}
			return result;
		}
		/// <summary>
		/// The clone is created under parentObj at the same local position. Its points are rebuilt
		/// from this loft's relative path around the clone's own world position. Material settings
		/// are captured from the current renderers and flagged for ReadyCloneMaterial, which runs
		/// on the clone's first Build.
		/// </summary>
		public override BaseObject Clone(string cloneId, BaseObject parentObj)
		{
			Loft clone = ObjectManager.Instance.CreateObject<Loft>(cloneId, parentObj);
			clone.name = "(clone)" + TagString;
			clone.transform.localPosition = transform.localPosition;
			clone.mColor = mColor;
			for (int i = 0; i < PathPoints.Count; i++)
			{
				clone.AddPoint(PathPoints[i] + clone.transform.position);
			}
			clone.SectionType = SectionType;
			clone.mBodyMatScale = mBodyMatScale;
			clone.SectionRadius = SectionRadius;
			clone.matCfgInfo = MatManager.FillMaterialConfig(cachedRenderers);
			clone.mIsLoadedMatConfigByClone = false;
			return clone;
		}
		public override void Show(bool bShow)
		{
			base.Show(bShow);
			for (int i = 0; i < PipePoints.Count; i++)
			{
				PipePoints[i].Show(bShow);
			}
		}
		public virtual LoftDecorateParam GetDecorateParam()
		{
			return new LoftDecorateParam()
			{
				Color = GetColor(),
				TexBundleID = TextureBundleID,
				SectionRadius = SectionRadius
			};
		}
		/// <summary>
		/// Only the texture id and the radius are applied from the param.
		/// </summary>
		public virtual void SetDecorateParam(LoftDecorateParam param)
		{
			TextureBundleID = param.TexBundleID;
			SectionRadius = param.SectionRadius;
		}
		/// <summary>
		/// Only empties the lists; the LoftPoint objects themselves are not destroyed here.
		/// </summary>
		public void ClearData()
		{
			mPathPoints.Clear();
			mSectionPoints.Clear();
			mPipePoints.Clear();
		}
		/// <summary>
		/// Inclusive test of whether pos lies inside the axis-aligned box spanned by the two
		/// positions. For example, (1,0,1) is inside the box from (0,0,0) to (2,0,2), but (1,0.1,1)
		/// is not, because the box is flat in y.
		/// </summary>
		protected bool checkInRange(Vector3 pos, Vector3 startPos, Vector3 endPos)
		{
			float tmp;
			float minx = Mathf.Min(startPos.x, endPos.x);
			float maxx = Mathf.Max(startPos.x, endPos.x);
			float miny = Mathf.Min(startPos.y, endPos.y);
			float maxy = Mathf.Max(startPos.y, endPos.y);
			float minz = Mathf.Min(startPos.z, endPos.z);
			float maxz = Mathf.Max(startPos.z, endPos.z);
			tmp = 0;
			if ((pos.x - minx) >= tmp && (maxx - pos.x) >= tmp &&
				(pos.y - miny) >= tmp && (maxy - pos.y) >= tmp &&
				(pos.z - minz) >= tmp && (maxz - pos.z) >= tmp)
			{
				return true;
			}
			return false;
		}
        /// <summary>
        /// Rebuilds PathPoints as each point's world position minus the loft's position.
        /// LoftPoint.SetPosition calls this, so every point move keeps the relative path and anchor
        /// directions current.
        /// </summary>
        public void RefreshPoints()
        {
            PathPoints.Clear();
            for (int i = 0; i < mPipePoints.Count; i++)
            {
                PathPoints.Add(mPipePoints[i].GetPosition() - transform.position);
            }
            UpdatePointDir();
        }

        /// <summary>
        /// Appends the given world positions after any existing points.
        /// </summary>
        public void SetPipePoints(List<Vector3> path)
        {
            for (int i = 0; i < path.Count; i++)
            {
                AddPoint(path[i]);
            }
        }

		public LoftPoint GetLastPoint()
		{
			if (mPipePoints.Count > 0)
			{
                return mPipePoints[mPipePoints.Count - 1];
			}
			return null;
		}
		/// <summary>
		/// Destroys each point through ObjectManager by id, last to first, and then detaches the
		/// loft from its parent transform.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			for (int i = PipePoints.Count - 1; i > -1; i--)
			{
				ObjectManager.Instance.DestroyObject(PipePoints[i].ID);
			}
			transform.parent = null;
		}
		public override void SaveJson(JsonWriter jsonWriter)
		{
			SaveJson(jsonWriter, false);
		}
		/// <summary>
		/// "pos" holds the world position and "path" holds relative points as space-separated
		/// invariant-culture text, e.g. "1.5 0 -2". With deploy set, the raw texture bundle id is
		/// written; otherwise the scene's used-bundle index is written. Material data is written
		/// only when cachedRenderers is non-empty.
		/// </summary>
		public void SaveJson(JsonWriter jsonWriter, bool deploy)
		{
			base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("pos");
            jsonWriter.Write(StringConverter.ToString(transform.position));
			jsonWriter.WritePropertyName("path");
			jsonWriter.WriteArrayStart();
            for (int i = 0; i < PathPoints.Count; i++)
			{
                Vector3 pos = PathPoints[i];
				jsonWriter.Write(pos.x.ToString(CultureInfo.InvariantCulture) + " " + pos.y.ToString(CultureInfo.InvariantCulture) + " " + pos.z.ToString(CultureInfo.InvariantCulture));
			}
			jsonWriter.WriteArrayEnd();
			if (mTextureBundleID != null)
			{
				jsonWriter.WritePropertyName("texBIdx");
				if (deploy)
				{
					jsonWriter.Write(mTextureBundleID);
				}
				else
				{
					jsonWriter.Write(SceneLoader.Instance.GetUsedIndexByBundleId(mTextureBundleID).ToString());
				}
			}

			if (cachedRenderers.Length > 0) {
                MatManager.SaveJsonForRendererWrapper(cachedRenderers, jsonWriter);
			}
		}
		public override void LoadJson(JsonData jsonData)
		{
			LoadJson(jsonData, false);
		}
		/// <summary>
		/// Only stages data: mIsLoaded becomes false, and the position and path wait in mLoadedPos
		/// and mLoadedPathPoints for Build. Material settings read here are flagged for
		/// ReadyLoadMaterial.
		/// </summary>
		public void LoadJson(JsonData jsonData, bool deploy)
		{
			mIsLoaded = false;
            this.SectionPoints.Clear();
            this.PathPoints.Clear();
			base.LoadJson(jsonData);
			MatManager.MatSetting matsetting;
			MatManager.ReadJsonForRendererWrapper(jsonData, matCfgInfo, out matsetting);
			if (matCfgInfo.Count > 0)
			{
				mIsLoadedMatConfig = false;
			}
			foreach (KeyValuePair<string, JsonData> data in jsonData.Inst_Object)
			{
				string key = data.Key.ToString();
				if (key.Equals("texBIdx"))
				{
					// Outside deploy mode, the value is an index into SceneLoader's used-bundle
					// table. A missing bundle only logs a warning, and the id is still assigned,
					// which starts the texture lookup at once.
					if (!deploy)
					{
						int basicIndex = int.Parse(data.Value.ToString());
						string bundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(basicIndex);
						string bundleVer = SceneLoader.Instance.GetBundleVersionByUsedIndex(basicIndex);
						string ext = SceneLoader.Instance.GetBundleExtByUsedIndex(basicIndex);
						BundleObj bundleObj = BundleLibrary.Instance.FindOrCreateBundleObj(bundleId, BundleType.Texture, bundleVer, ext);
						if (bundleObj == null)
						{
							Debug.LogWarning("can not find bundle " + bundleId + ",version " + bundleVer);
						}
						TextureBundleID = bundleId;
					}
					else
					{
						TextureBundleID = data.Value.ToString();
					}
				}
				else if (key.Equals("pos"))
				{
					mLoadedPos = StringConverter.ParseVector3(data.Value.ToString());
				}
				else if (key.Equals("col"))
				{
					string[] dataStr = data.Value.ToString().Split(' ');
					Color col = new Color(float.Parse(dataStr[0]), float.Parse(dataStr[1]), float.Parse(dataStr[2]), float.Parse(dataStr[3]));
					SetColor(col);
				}
				else if (key.Equals("path"))
				{
                    mLoadedPathPoints.Clear();
					JsonData path = data.Value;
					// Parsed with the invariant culture, which matches the format SaveJson writes.
					for (int i = 0; i < path.Count; i++)
					{
						string[] item = path[i].ToString().Split(' ');
                        Vector3 pos = new Vector3(float.Parse(item[0], CultureInfo.InvariantCulture), float.Parse(item[1], CultureInfo.InvariantCulture), float.Parse(item[2], CultureInfo.InvariantCulture));
						mLoadedPathPoints.Add(pos);
					}

				}
			}
		}
        /// <summary>
        /// Captures a Loft for undo and JSON transfer. Restore writes the fields directly,
        /// bypassing the property setters, so no section or texture refresh happens there. It also
        /// clears mIsLoaded, so points are recreated from the stored relative path on the next
        /// Build.
        /// </summary>
        public class LoftMemento : IMemento
        {
            private string uId;
            private float mSectionRadius;
            private LoftSection.SectionType mSectionType;
            private Color mColor;
            private string mTexBundleID;
            private Vector2 mBodyMatScale;
            private string mID;
            private string mParentID;
            private Vector3 mPos;
            private List<IMemento> mRoutePointsIMemList = new List<IMemento>();
            private List<Vector3> mPathPoint = new List<Vector3>();
            private Dictionary<string, MatManager.MatConfig> mMatCfgInfo = new Dictionary<string, MatManager.MatConfig>();
            public LoftMemento()
            {
            }
            public LoftMemento(Loft m)
            {
                this.uId = m.UserID;
                this.mSectionRadius = m.mSectionRadius;
                this.mSectionType = m.mSectionType;
                this.mTexBundleID = m.mTextureBundleID;
                this.mBodyMatScale = m.mBodyMatScale;
                this.mColor = m.mColor;
                this.mID = m.ID;
                // Requires the loft to have a parent object.
                this.mParentID = m.ParentObject.ID;
                this.mPos = m.transform.position;
                for (int i = 0; i < m.PathPoints.Count; i++)
                {
                    this.mPathPoint.Add(m.PathPoints[i]);
                }
                this.mMatCfgInfo = MatManager.FillMaterialConfig(m.cachedRenderers);
            }
            public string GetID()
            {
                return mID;
            }
            public string GetParentID()
            {
                return mParentID;
            }
            public string MementoType()
            {
                return "Loft";
            }
            public void SerializeToJson(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("type");
                // Writes 15, the same value as Loft.ClsID.
                jsonWriter.Write(15);
                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(mParentID);
                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(mID);
                jsonWriter.WritePropertyName("pos");
                jsonWriter.Write(StringConverter.ToString(mPos));

                jsonWriter.WritePropertyName("path");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < mPathPoint.Count; i++)
                {
                    jsonWriter.Write(StringConverter.ToString(mPathPoint[i]));
                }
                jsonWriter.WriteArrayEnd();
                jsonWriter.WritePropertyName("pointMem");
                jsonWriter.WriteArrayStart();
                for (int i = 0; i < mRoutePointsIMemList.Count; i++)
                {
                    mRoutePointsIMemList[i].SerializeToJson(jsonWriter);
                }
                jsonWriter.WriteArrayEnd();
            }
            /// <summary>
            /// Reads the id, parent id, position, relative path and the per-point mementos written
            /// by SerializeToJson.
            /// </summary>
            public void DeseriallizeFromJson(JsonData jsonData)
            {
                mPathPoint.Clear();
                mRoutePointsIMemList.Clear();
                this.mID = jsonData["id"].ToString();
                this.mParentID = jsonData["pID"].ToString();
                this.mPos = StringConverter.ParseVector3(jsonData["pos"].ToString());

                JsonData path = jsonData["path"];
                for (int i = 0; i < path.Count; i++)
                {
                    this.mPathPoint.Add(StringConverter.ParseVector3(path[i].ToString()));
                }
                JsonData pointMem = jsonData["pointMem"];

                for (int i = 0; i < pointMem.Count; i++)
                {
                    IMemento memento = new LoftPoint.LoftPointMemento();
                    memento.DeseriallizeFromJson(pointMem[i]);
                    mRoutePointsIMemList.Add(memento);
                }
            }
            /// <summary>
            /// The parent is looked up by id, which can yield no object if none is registered. Path
            /// points are appended to the staged list, which Build consumes and clears. Material
            /// settings are flagged for ReadyCloneMaterial.
            /// </summary>
            public void Restore(Loft m)
            {
                m.UserID = uId;
                m.mSectionType = mSectionType;
                m.mTextureBundleID = mTexBundleID;
                m.mBodyMatScale = mBodyMatScale;
                m.mSectionRadius = mSectionRadius;
                m.mColor = mColor;
                m.mColor = mColor;
                m.mIsLoaded = false;
                BaseObject parent = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
                m.ParentObject = parent;
                m.mLoadedPos = mPos;
                m.matCfgInfo = mMatCfgInfo;
                m.mIsLoadedMatConfigByClone = false;
                for (int i = 0; i < mPathPoint.Count; i++)
                {
                    m.mLoadedPathPoints.Add(mPathPoint[i]);
                }

            }
        }
	}

}
