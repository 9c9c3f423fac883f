/*
 * Turns a ring of points on the floor plane into a filled, optionally round-cornered mesh, with a
 * CurveLine outline and per-vertex edit handles joined by red lines. Build is the main path. It
 * trims self-crossing vertices with ReGetVertices and flips the order when CalculateArea is
 * negative. It then moves the transform to the centroid, closes the ring, rounds it if asked, and
 * triangulates it through CreatePolygonMesh and CreateMesh. After that, InitEdit and
 * RefreshEdgeLine bring the handles and the outline in line with the new vertices. The vertices,
 * relativeVertices, center and pointsList fields must stay in step, and Build must run before
 * selection handlers touch edgeLine.
 */
using LitJson;
using ICSharpCode.SharpZipLib.Zip;
using DataT = UnityEngine.Vector2;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dranonor
{
	public class Polygon : BaseObject
	{
		#region Static
		/// <summary>
		/// Global switch read by OnSelect and OnDeselect: when true, every polygon shows its own
		/// edit handles instead of using the base selection behaviour.
		/// </summary>
		public static bool IsEditMode = false;
		public static Color DefaultColor = Color.white;
		/// <summary>
		/// One Material instance shared by every polygon; writing its mainTexture, as the
		/// constructor does, changes that single shared object.
		/// </summary>
		public static Material DefaultMaterial = new Material( Shader.Find("Legacy Shaders/Transparent/Diffuse") );

		public enum CornerType
		{
			Default,
			Rounded
		}
		/// <summary>
		/// Read by Build to choose between the plain closed ring and GetRoundedVertices.
		/// RefreshEdgeLine also reads it, but only when it first creates the outline, so a later
		/// change does not alter an existing outline's line type.
		/// </summary>
		public CornerType CornersType = CornerType.Rounded;

		#endregion

		#region BaseObject
		public override string Cls { get { return "Polygon"; } }
		public override int ClsID { get { return ObjectFactory.CLSID_POLYGON; } }
		public override string TagString { get { return "Polygon"; } }
		#endregion

		#region Member
		protected CurveLine edgeLine;
		/// <summary>
		/// The Vector3 literal is converted implicitly to Vector2, which drops its z component.
		/// </summary>
		protected Vector2 edgeLineTextureTiling = new Vector3( 1, 1 );
		protected Color edgeLineColor = Color.green;
		protected float edgeLineWidth = 0f;
		protected string edgeLineTexBundleID;

		/// <summary>
		/// One edit handle per vertex, in the same order; InitEdit pads or trims it to the vertex
		/// count, and Build reverses it together with the vertices.
		/// </summary>
		protected List<PolygonEditPoint> pointsList = new List<PolygonEditPoint>( );
		/// <summary>
		/// Absolute positions that Build works from; relativeVertices holds each one minus center.
		/// </summary>
		protected List<Vector3> vertices = new List<Vector3>();
		protected List<Vector3> relativeVertices = new List<Vector3>();
		protected List<int> triangles = new List<int>();
		protected List<Line> connectLinesList = new List<Line>();

		protected MeshRenderer meshRender;
		protected MeshFilter meshFilter;
		protected BundleObj textureBundleObj;
		protected string textureBundleID;
		protected Texture2D texture;
		protected bool isEditing;
		protected Color color;
		protected bool regBundleCallback = false;
		/// <summary>
		/// Destroyed and re-added on every CreateMesh call.
		/// </summary>
		protected Collider meshCollider; 
		/// <summary>
		/// Arithmetic mean of the vertices from CalCenter; Build moves the transform here so the
		/// mesh can be built in local coordinates.
		/// </summary>
		protected Vector3 center;
		protected bool isShowEdgeLine = true;

		/// <summary>
		/// The renderer and filter added here are the ones Build and CreateMesh reuse later.
		/// </summary>
		public Polygon( )
		{
			Material material = DefaultMaterial;
			material.mainTexture = DefaultResources.RouteDefaultTex;
			meshRender = gameObject.AddComponent<MeshRenderer>( );
			meshRender.material = material;
			meshFilter = gameObject.AddComponent<MeshFilter>( );
		}

		#endregion

		#region Properties
		public List<Vector3> Vertices
		{
			get
			{
				// A null list assigned through the setter is replaced lazily, so callers never
				// receive null.
				if (vertices == null)
				{
					vertices = new List<Vector3>();
				}
				return vertices;
			}
			set { vertices = value; }
		}
		public Color Color
		{
			get { return color; }
			set { color = value; }
		}
		public bool IsShowEdgeLine
		{
			get { return isShowEdgeLine; }
			set { isShowEdgeLine = value; }
		}
		public float EdgeLineWidth
		{
			get { return edgeLineWidth; }
			set { edgeLineWidth = value; }
		}
		public Color EdgeLineColor
		{
			get { return edgeLineColor; }
			set { edgeLineColor = value; }
		}
		public string EdgeLineTexBunldeID
		{
			get { return edgeLineTexBundleID; }
			set { edgeLineTexBundleID = value; }
		}
		public Vector2 EdgeLineTextureTiling
		{
			get { return edgeLineTextureTiling; }
			set { edgeLineTextureTiling = value; }
		}
		/// <summary>
		/// Null or empty clears the texture. An unchanged id leaves the bundle alone, but the
		/// shader check below still runs. The texture field is only stored here; CreateMesh takes
		/// the visible texture from textureBundleObj on the next Build.
		/// </summary>
		public string TexBundleId
		{
			get { return textureBundleID; }
			set 
			{
				string bundleId = null; 
				if (!string.IsNullOrEmpty(value))
				{
					bundleId = value;
				}
				if (meshRender != null)
				{
					if (!meshRender.material.shader.name.Equals(DefaultMaterial.shader.name))
					{
						//可能之前被切换了shader需要恢复
						meshRender.material = DefaultMaterial;
					}
				}
				if (textureBundleID != bundleId)
				{
					// The old bundle's script is detached from this object before the id switches.
					if (!string.IsNullOrEmpty(textureBundleID))
					{
						BundleObj bundleObj = GetBundleObj( textureBundleID );
						if (!string.IsNullOrEmpty(bundleObj.scriptKey)) bundleObj.RemoveScript( gameObject );
					}
					if (string.IsNullOrEmpty(bundleId))
					{
						textureBundleObj = null;
						textureBundleID = null;
						texture = null;
                        return;
					}
					textureBundleID = bundleId;
					textureBundleObj = GetBundleObj( textureBundleID );
					// Throws only when all three checks fail; a bundle passes if its type is
					// Texture or Custom, or if its extension is "bundle".
					if (textureBundleObj.type != BundleType.Texture && 
						textureBundleObj.type != BundleType.Custom&&
						textureBundleObj.ext != "bundle")
					{
                        throw new Exception( "bundle type not right!" );
                    }
					// Until the bundle is ready, the placeholder is kept; TextureBundleCallback
					// rebuilds once it arrives.
					if( !textureBundleObj.ready )
					{
                        texture = DefaultResources.LoadingTexture;
                    }
                    else
                    {
                        texture = textureBundleObj.texture;
                    }
				}
			}
		}

		public List<PolygonEditPoint> Points
		{
			get { return pointsList; }
			set { pointsList = value; }
		}
		#endregion


		public override void Build()
		{
			triangles.Clear( );
			// With fewer than three vertices, the triangle list is emptied but the existing mesh,
			// handles and outline are left untouched.
			if( Vertices.Count < 3 )
			{
				return;
			}
			
			// ReGetVertices may cut the ring short at the first self-crossing, so later steps see
			// only the kept prefix.
			Vector3[] ver = ReGetVertices(Vertices.ToArray( ));
			float area = CalculateArea( ver );
			PolygonEditPoint[] points = Points.ToArray( );
			// A negative area means the opposite winding; reversing the handles along with the
			// vertices keeps index i of each list pointing at the same corner.
			if( area < 0 )
			{
				Array.Reverse( ver );
				Array.Reverse( points );
			}
			vertices = ver.ToList( );
			base.Build( );
			Points = points.ToList( );

			// Example: a square (0,0,0),(4,0,0),(4,0,4),(0,0,4) has center (2,0,2), so
			// relativeVertices starts with (-2,0,-2).
			relativeVertices = new List<Vector3>( );
			CalCenter( );
			for( int i = 0; i < Vertices.Count; i++ )
			{
				relativeVertices.Add( Vertices[i] - center );
			}

			ver = relativeVertices.ToArray( );
			transform.position = center;

			// The ring is built from absolute positions; subtracting center below puts the mesh
			// into the transform's local space.
			List<Vector3> closedVerticesList = null;
			switch (CornersType)
			{
				case CornerType.Default:
					closedVerticesList = ChangeVerticesToClosed( Vertices );
                    break;
				case CornerType.Rounded:
					closedVerticesList = GetRoundedVertices( ChangeVerticesToClosed( Vertices ) );
                    break;
			}
			if (meshRender == null)
			{
				meshRender = gameObject.AddComponent<MeshRenderer>( );
			}
			if (meshFilter == null)
			{
				meshFilter = gameObject.AddComponent<MeshFilter>( );
			}
			List<Vector3> realVertices = new List<Vector3>();
			for (int i =0; i < closedVerticesList.Count; i ++ )
			{
				realVertices.Add( closedVerticesList[i] - center );
			}
			CreatePolygonMesh( realVertices );
			InitEdit( );
			RefreshEdgeLine( );
			// The outline is shown either because it is set to be always visible or because the
			// polygon is currently selected.
			bool edgeLineShown = isShowEdgeLine ? true:selected;
			ShowEdgeLine( edgeLineShown );
		}

		/// <summary>
		/// Here the parameter pointsList hides the field of the same name; it holds the closed,
		/// centered ring of points.
		/// </summary>
		public void CreatePolygonMesh( List<Vector3> pointsList)
        {
			if (pointsList.Count == 0)
			{
				Debug.Log( "pointsList is zero" );
				return;
			}
			List<DVector3> pointLs = new List<DVector3>();
			for (int i = 0; i < pointsList.Count; i++)
			{
				pointLs.Add( new DVector3( pointsList[i] ) );
			}
			//计算多边形围成的面积
            var area = GeometricAlgorithm.area_of_polygon(pointLs);
			//删除重复顶点,并保留原顶点序号
			if (area < 0)
			{
				pointLs.Reverse( );
				area = GeometricAlgorithm.area_of_polygon( pointLs );
			}
            List<DVector3> ptList = new List<DVector3>();
			var map = new Dictionary<DVector3, int>( );
			List<int> ptIndexList = new List<int>();
			// Duplicates are merged through DVector3 equality. Example: ring A,B,C,B gives ptList
			// A,B,C and ptIndexList 0,1,2,1, so the ring order survives as indices into the unique
			// points.
			foreach (DVector3 pt in pointLs)
			{
				if (!map.ContainsKey( pt ))
				{
					ptList.Add( pt );
					map[pt] = ptList.Count - 1;
					ptIndexList.Add( ptList.Count - 1 );
				}
				else
				{
					ptIndexList.Add( map[pt] );
				}
			}
			List<List<int>> pLinks = new List<List<int>>();
			for (int i =0; i<ptList.Count;i ++)
			{
				pLinks.Add( new List<int>( ) );
			}
			for (int i = 1; i <= ptIndexList.Count; i++)
			{
				pLinks[ptIndexList[(i - 1 + ptIndexList.Count) % ptIndexList.Count]].Add(
					ptIndexList[(i) % ptIndexList.Count] );
			}
			//将顶点转换为mesh格式
            Vector3[] v = new Vector3[ptList.Count];
            Vector3[] normals = new Vector3[ptList.Count];
            Vector2[] uvs = new Vector2[ptList.Count];
            for (int i = 0; i < ptList.Count; i++)
            {
                v[i] = ptList[i].ToVector3( );
            }
            for (int i = 0; i < v.Length; i++)
            {
                // UVs are the local x and z coordinates, so a texture repeats once per world unit;
                // the up normals are overwritten later by RecalculateNormals.
                uvs[i] = new Vector2( v[i].x, v[i].z );
                normals[i] = Vector3.up;
            }
			int[] tris;
            // A simple ring of n points gives n-2 triangles, so a ring of 6 points needs 12
            // indices. Here n counts ring entries, duplicates included.
            tris = new int[3*(ptIndexList.Count-2)];
            // Fills tris from offset 0 with indices into ptList.
            GeometricAlgorithm.Triangulation_new(ptList,area,ptIndexList, ref tris, 0);
            // Finally, set all the mesh to body (only Vertices, normals, uvs, triangles is essential)
			CreateMesh(v, normals, uvs, tris, null, null); 
        }

        /// <summary>
        /// With a null body, the polygon's own object is used. With no MeshFilter present, a new
        /// filter, mesh and renderer are created; otherwise the filter's existing mesh is refilled.
        /// </summary>
        private void CreateMesh(Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] tris, GameObject body, Texture2D tex)
        {
            if (body == null)
                body = gameObject;
            MeshFilter mesh = body.GetComponent<MeshFilter>();
			Mesh m = null;
            if (mesh != null)
            {
				m = mesh.mesh;
            }

			if (mesh == null)
            {
                mesh = body.AddComponent<MeshFilter>();
				m = new Mesh();
				m.MarkDynamic( );
				m.vertices = vertices;
				m.normals = normals;
				m.uv = uvs;
				m.triangles = tris;
				m.RecalculateNormals( );
				m.RecalculateBounds( );

				m.Optimize( );

				mesh.mesh = m;
				MeshRenderer temp1 = body.AddComponent<MeshRenderer>();
                temp1.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                temp1.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                temp1.receiveShadows = true;
                temp1.material = DefaultMaterial;
                if (tex != null)
                {
                    temp1.material.mainTexture = tex;
                }
                else
                {
                    temp1.material.mainTexture = null;
                }
			}
			else
			{
                // Clearing first stops old triangle indices from pointing past a shorter new
                // vertex array while the arrays are swapped.
                m.Clear( );
                m.vertices = vertices;
                m.normals = normals;
                m.uv = uvs;
                m.triangles = tris;
                m.RecalculateNormals();
                m.RecalculateBounds( );
				m.Optimize( );
                
                MeshCollider tempCollider = body.GetComponent<MeshCollider>();

				if( tempCollider )
                {
                }

				MeshRenderer temp1 = (MeshRenderer)body.GetComponent<MeshRenderer>();

				temp1.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				temp1.receiveShadows = true;
				temp1.material = DefaultMaterial;
				if (tex != null)
				{
					temp1.material.mainTexture = tex;
				}
				else
				{
					temp1.material.mainTexture = null;
				}
			}
			// Both branches end here. The material is reset to the shared default and tinted with
			// Color, and it is textured only when the bundle has finished loading.
			meshRender.material = DefaultMaterial;
			meshRender.material.color = Color;
			if (textureBundleObj != null && textureBundleObj.ready)
			{
				meshRender.material.mainTexture = textureBundleObj.texture;
			}
			else
			{
				meshRender.material.mainTexture = null;
			}
			
			// The collider is rebuilt from scratch so it matches the new shape instead of keeping
			// the previous one.
			if (meshCollider != null)
			{
				GameObject.Destroy( meshCollider );
			}
			meshCollider = gameObject.AddComponent<MeshCollider>( );




			//获取渲染器
			Renderer curRenderer = gameObject.GetComponent<Renderer>( );
			Renderer[] renderers = new Renderer[1] { curRenderer };
			mesh.mesh = m;
			// Replaces the BaseObject renderer cache with a wrapper for this object's single
			// renderer.
			cachedRenderers = new RendererWrapper[renderers.Length];
			for (int i = 0; i < cachedRenderers.Length; i++)
			{
				cachedRenderers[i] = new RendererWrapper( );
				cachedRenderers[i].Init( renderers[i] );
			}
		}

		/// <summary>
		/// Takes the closed ring from ChangeVerticesToClosed. The first and last points pass
		/// through unchanged, and each interior corner that turns by at least 1° is replaced by an
		/// arc of points.
		/// </summary>
		private List<Vector3> GetRoundedVertices(List<Vector3> vertices)
		{
			//圆角折线次数
			int YUANJIAO_CUT_NUM = 15;
			Vector3 upDir = Vector3.up;
			float angleStart = 1.0f;
			float radius = 1.0f;
			float minLength = 0.0001f;

			// With the constants below, angleStart 1.0 is not less than radius/2 (0.5), so the arc
			// radius is 1.0.
			float radiusVal = (angleStart < (radius / 2.0f)) ? radius / 2.0f : angleStart;

			List<Vector3> returnVertices = new List<Vector3>( );
			Vector3 dir1 = vertices[1] - vertices[0];
			dir1.Normalize( );
			Vector3 upDir1 = Vector3.Cross( dir1, upDir ).normalized;

			returnVertices.Add( vertices[0] );
			for (int i = 1; i < vertices.Count - 1; i++)
			{
				Vector3 dir2 = vertices[i + 1] - vertices[i];

				Vector3 upDir2 = (Mathf.Abs( Vector3.Angle( Vector3.Cross( dir1, dir2 ), upDir ) - 90.0f ) < 1.0f) ? upDir1 : Vector3.Cross( dir2, upDir ).normalized;
				dir2.Normalize( );

				// A turn under 1° is treated as a straight run, and the vertex is kept as it is.
				if (Vector3.Angle( dir2, dir1 ) < 1.0f)
				{
					returnVertices.Add( vertices[i] );
					dir1 = dir2;
					upDir1 = upDir2;
					continue;
				}
				//插入一点
				float length1 = Mathf.Min( (vertices[i] - vertices[i - 1]).magnitude, (vertices[i + 1] - vertices[i]).magnitude ) * 0.5f;
				float length2 = radiusVal;

				//圆心位置计算
				Vector3 centerDir = ((-dir1).normalized + dir2.normalized).normalized;
				// If the bisector collapses, as on a near-reversal, or the side normals differ,
				// the arc center direction is rebuilt from the two edge perpendiculars.
				if (centerDir.magnitude < minLength || (upDir1 - upDir2).magnitude < minLength)
				{
					Vector3 cross1 = -Vector3.Cross(dir1, upDir1);
					Vector3 cross2 = -Vector3.Cross(dir2, upDir2);
					centerDir = (cross1 + cross2).normalized;
				}

				float angle = Vector3.Angle( dir1, centerDir );
				// Right-angle example: the bisector lies 135° from dir1, so length3 = 1/sin 135° ≈
				// 1.414 to the arc center, and the tangent distance is sqrt(2 − 1) = 1.
				float length3 = length2 / Mathf.Sin( angle * Mathf.PI / 180.0f );
				float tempVertice = Mathf.Sqrt( length3 * length3 - length2 * length2 );


				//确定两个点，一定要让两个点都在两直线包围部分
				if (tempVertice > length1)
				{
					tempVertice = length1;
					length3 = tempVertice / Mathf.Cos( angle * Mathf.PI / 180.0f );
				}
				Vector3 centerPoint1 = vertices[i] + centerDir * length3;
				Vector3 centerPoint2 = vertices[i] - centerDir * length3;

				Vector3 cornerPoint1 = vertices[i] + tempVertice * dir2;
				Vector3 cornerPoint2 = vertices[i] + tempVertice * -dir1;
				// Of the two candidate centers, it picks the one whose offset to cornerPoint2 is
				// perpendicular to the incoming edge.
				Vector3 arcCenter = (Mathf.Abs( Vector3.Dot( cornerPoint2 - centerPoint1, dir1 ) ) < minLength) ? centerPoint1 : centerPoint2;

				// Draws in the editor's Scene view only; it has no effect on the vertices
				// produced.
				Debug.DrawLine( arcCenter, cornerPoint2, Color.red, 10000.0f);


				//圆形角度
				Vector3 arcDir = Vector3.Cross( dir1, dir2 );
				Vector3 arcVector = (cornerPoint2 - arcCenter);
				angle = Vector3.Angle( cornerPoint2 - arcCenter, cornerPoint1 - arcCenter );

				// The arc is split into steps of about 15°. A 90° corner gives 6 steps:
				// cornerPoint2, five rotated points, then cornerPoint1, for 7 points in total.
				int cutNum = (int)(angle / YUANJIAO_CUT_NUM + 0.5f);
				float angleStep = angle / cutNum;
				Quaternion rotate = Quaternion.AngleAxis( angleStep, arcDir );

				returnVertices.Add( cornerPoint2 );
				
				for (int c = 0; c < cutNum - 1; c++)
				{
					arcVector = rotate * arcVector;
					returnVertices.Add( arcCenter + arcVector );
				}

				returnVertices.Add( cornerPoint1 );

				dir1 = dir2;
				upDir1 = upDir2;
			}
			returnVertices.Add( vertices[vertices.Count - 1] );
			return returnVertices;
		}

		/// <summary>
		/// Needs at least two vertices. Square A,B,C,D becomes M,B,C,D,A,M′, where M is the
		/// midpoint of AB and M′ lies 0.1 short of M along AB. Starting and ending mid-edge means
		/// every original corner, A included, counts as interior for GetRoundedVertices, and it
		/// avoids a duplicated closing point.
		/// </summary>
		protected List<Vector3> ChangeVerticesToClosed( List<Vector3> orgVertices )
		{
			List<Vector3> closedVertices = new List<Vector3>( );
			Vector3 startPoint = (orgVertices[0] + orgVertices[1]) / 2.0f;
			closedVertices.Add( startPoint );
			for (int i = 1; i < orgVertices.Count; i++)
			{
				closedVertices.Add( orgVertices[i] );
			}
			closedVertices.Add( orgVertices[0] );
			Vector3 startDir = orgVertices[1] - orgVertices[0];
			startDir.Normalize( );
			closedVertices.Add( startPoint - startDir * 0.1f );
			return closedVertices;
		}

		/// <summary>
		/// Build calls this only after it has checked for at least three vertices, so the division
		/// is never by zero there.
		/// </summary>
		protected void CalCenter( )
		{
			center = Vector3.zero;
			for (int i = 0; i < Vertices.Count; i++)
			{
				center += Vertices[i];
			}
			center /= Vertices.Count;
		}

		/// <summary>
		/// Keeps handle and vertex indices aligned; a later Build is needed before the mesh
		/// reflects the new point.
		/// </summary>
		public void InsertPoint( Vector3 pos, int idx )
		{
			PolygonEditPoint polygonEp = ObjectManager.Instance.CreateObject<PolygonEditPoint>( ObjectManager.Instance.GenObjectID( ), this );
			polygonEp.SetPosition( pos );
			pointsList.Insert( idx, polygonEp );
			vertices.Insert( idx, pos );
		}

		/// <summary>
		/// Only consecutive pairs are checked, not the closing edge from the last vertex back to
		/// the first. It returns the index of the first segment whose line lies within 1.1 units of
		/// pos and whose foot point is inside the segment, or -1. Example: segment (0,0,0)-(4,0,0)
		/// with pos (2,0,0.5) projects to (2,0,0) at distance 0.5, which returns 0.
		/// </summary>
		public int GetSegmentIndexByPos( Vector3 pos )
		{
			for( int i = 1; i < vertices.Count; i ++ )
			{
				Vector3 startPos = vertices[i-1];
				Vector3 endPos = vertices[i];
				Vector3 crossline = endPos - startPos;
				Vector3 diffVec = pos - startPos;
				crossline.Normalize( );
				Vector3 projectLine = Vector3.Project( diffVec, crossline ) + startPos;
				if( Vector3.Distance(projectLine, pos) - 1f < 0.1f && checkInRange(projectLine, startPos, endPos) )
				{
					return i-1;
				}
			}
			return -1;
		}

		/// <summary>
		/// Because the tested point already lies on the segment's line, being inside the segment's
		/// axis-aligned box (bounds inclusive) means it lies between the two endpoints.
		/// </summary>
		protected bool checkInRange( Vector3 pos, Vector3 startPos, Vector3 endPos )
		{
			float xMin = Mathf.Min( startPos.x, endPos.x );
			float xMax = Mathf.Max( startPos.x, endPos.x );
			float yMin = Mathf.Min( startPos.y, endPos.y );
			float yMax = Mathf.Max( startPos.y, endPos.y );
			float zMin = Mathf.Min( startPos.z, endPos.z );
			float zMax = Mathf.Max( startPos.z, endPos.z );
			float offsetVec = 0.0f;
			if( pos.x - xMin >= offsetVec && xMax - pos.x >= offsetVec &&
				pos.y - yMin >= offsetVec && yMax - pos.y >= offsetVec &&
				pos.z - zMin >= offsetVec && zMax - pos.z >= offsetVec )
			{
				return true;
			}
			return false;
		}

		public bool IsEditing
		{
			get { return isEditing; }
			set
			{
				isEditing = value;
				// InitEdit runs only when editing is switched on; the handles are shown or hidden
				// either way.
				if (isEditing)
				{
					InitEdit( );
				}

				for (int i = 0; i < pointsList.Count; i++)
				{
					pointsList[i].Show( isEditing );
				}
			}
		}

		/// <summary>
		/// Built from the edit handles' positions, not from the vertex list, and it needs at least
		/// two handles. The path starts and ends at the midpoint of the first edge, so the seam
		/// falls mid-edge, as it does in the mesh ring.
		/// </summary>
		protected virtual void RefreshEdgeLine()
		{
			List<Vector3> verticesEdge = new List<Vector3>();
			Vector3 startPoint = (Points[0].GetPosition( ) + Points[1].GetPosition( ))/2;
			verticesEdge.Add( startPoint );
			for (int i = 1; i < Points.Count; i++)
			{
				verticesEdge.Add( Points[i].GetPosition( ) );
			}
			verticesEdge.Add( Points[0].GetPosition( ) );
			verticesEdge.Add( startPoint );

			if (edgeLine == null)
			{
				// Created once, with an id derived from this polygon's id; later calls only
				// replace its vertices.
				edgeLine = ObjectManager.Instance.CreateObject<CurveLine>( this.ID+"_1", FloorPlan.current );
				switch( CornersType )
				{
					case CornerType.Default:
						edgeLine.clRenderer.type = CurveLineRenderer.LineType.Default;
						break;
					case CornerType.Rounded:
						edgeLine.clRenderer.type = CurveLineRenderer.LineType.Rounded;
						break;
				}
				edgeLine.Width = 0.1f;
				edgeLine.ParentObject = this;
				for( int i = 0; i < verticesEdge.Count; i++ )
				{
					edgeLine.AddPoint( verticesEdge[i] );
				}
				edgeLine.SetPickEnabled(false);
				edgeLine.Color = Color.green;
			}
			else
			{
				edgeLine.Vertices = verticesEdge;
				// The handle positions are world positions, so the line is offset by the negative
				// of the polygon's position to keep them in place relative to the polygon.
				edgeLine.transform.localPosition = -transform.position;
            }
			// Styling is reapplied on each refresh. Width changes from the 0.1 set at creation
			// only when EdgeLineWidth is positive.
			edgeLine.TextureTiling = EdgeLineTextureTiling;
			edgeLine.Color = EdgeLineColor;
			if (!string.IsNullOrEmpty(EdgeLineTexBunldeID))
			{
				edgeLine.TextureBundleID = EdgeLineTexBunldeID;
            }
			if( EdgeLineWidth > 0 ) edgeLine.Width = EdgeLineWidth;
			edgeLine.Build();
        }

		/// <summary>
		/// Brings the handles and the connecting lines up to one per vertex. Surplus entries are
		/// taken from the front of each list. Positions come from relativeVertices plus the
		/// transform position, which equal the absolute vertices after Build.
		/// </summary>
		protected virtual void InitEdit( )
		{
			int editPointCount = pointsList.Count;
			int vertexCount = vertices.Count;

			string pickNamePrefix;
			if (string.IsNullOrEmpty( UserID ))
			{
				pickNamePrefix = ID;
			}
			else
			{
				pickNamePrefix = UserID;
			}

			if (editPointCount < vertexCount)
			{
				int addCount = vertexCount - editPointCount;
				for (int i = 0; i < addCount; i++)
				{
					PolygonEditPoint plyPoint = ObjectManager.Instance.CreateObject<PolygonEditPoint>( ObjectManager.Instance.GenObjectID( ), this );
					pointsList.Add( plyPoint );
				}
			}
			else if (editPointCount > vertexCount)
			{
				int removeCount = editPointCount - vertexCount;
				for (int i = 0; i < removeCount; i++)
				{
					PolygonEditPoint plyPoint = pointsList[0];
					plyPoint.Clear( );
					pointsList.Remove( plyPoint );
				}
			}
			// Only as many handles as relativeVertices holds are positioned, so before the first
			// Build no handle is moved.
			for (int i = 0; i < relativeVertices.Count; i++)
			{
				pointsList[i].SetPosition( relativeVertices[i] + transform.position );
				pointsList[i].Show(IsEditing);
			}

			int lineCount = connectLinesList.Count;
			int wantedLineCount = vertexCount;
			if (lineCount < wantedLineCount)
			{
				int addCount = wantedLineCount - lineCount;
				for (int i = 0; i < addCount; i++)
				{
					Line connectLine = ObjectManager.Instance.CreateObject<Line>( ObjectManager.Instance.GenObjectID( ), this );
					connectLine.transform.parent = this.transform;
					connectLinesList.Add( connectLine );
					connectLine.transform.position = transform.position;
				}
			}
			else if (lineCount > wantedLineCount)
			{
				int removeCount = lineCount - wantedLineCount;
				for (int i = 0; i < removeCount; i++)
				{
					Line connectLine = connectLinesList[0];
					connectLinesList.Remove( connectLine );
					ObjectManager.Instance.DestroyObject( connectLine );
				}
			}
			// Each vertex owns the line to the next one, and the last vertex owns the closing line
			// back to vertex 0. Every line is raised 0.1 above the surface and is active only
			// while editing.
			for (int i = 0; i < vertexCount; i++ )
			{
				if( i != vertexCount - 1 )
				{
					connectLinesList[i].Path = new Vector3[2]
					{
						relativeVertices[i] + new Vector3(0, 0.1f, 0) + transform.position,
						relativeVertices[i+1] + new Vector3(0, 0.1f, 0) + transform.position
					};
				}
				else
				{
					connectLinesList[i].Path = new Vector3[2]
					{
						relativeVertices[i] + new Vector3(0, 0.1f, 0) + transform.position,
						relativeVertices[0] + new Vector3(0, 0.1f, 0) + transform.position
					};
				}
				connectLinesList[i].SetColor( Color.red );
				connectLinesList[i].Build( );
				connectLinesList[i].gameObject.SetActive( isEditing );
			}
		}

		/// <summary>
		/// Edit mode needs a prior Build, because edgeLine is used without a null check. The
		/// outline is forced visible while selected even when IsShowEdgeLine is off.
		/// </summary>
		public override void OnSelect()
		{
			if (IsEditMode)
			{
				//创建线和编辑点
				isEditing = true;
				InitEdit();

                edgeLine.SetPickEnabled(true);
				for (int i = 0; i < pointsList.Count; i++)
				{
					pointsList[i].Show( true );
				}
				for (int i = 0; i < connectLinesList.Count; i++)
				{
					connectLinesList[i].Show( true );
				}
				
				if (!IsShowEdgeLine)
				{
					edgeLine.gameObject.SetActive( true );
				}
			}
			else
			{
				base.OnSelect();
			}
		}

		/// <summary>
		/// Undoes OnSelect. The outline is hidden again only when it is not set to be always
		/// visible.
		/// </summary>
		public override void OnDeselect()
		{
			if (IsEditMode)
			{
				isEditing = false;
				for (int i = 0; i < pointsList.Count; i++)
				{
					pointsList[i].Show(false);
				}
				for (int i = 0; i < connectLinesList.Count; i++)
				{
					connectLinesList[i].Show( false );
				}
				edgeLine.SetPickEnabled(false);
				if (!IsShowEdgeLine)
				{
					edgeLine.gameObject.SetActive( false );
				}
			}
			else
			{
				base.OnDeselect();
			}
		}

		/// <summary>
		/// Copies dragged handle positions back into the vertex list; with no handles, the vertices
		/// are left as they are. Call Build afterwards to re-mesh.
		/// </summary>
		public void RefreshVeticesByPoints()
		{
			if (pointsList.Count > 0)
			{
				vertices.Clear( );
				for (int i = 0; i < pointsList.Count; i++)
				{
					vertices.Add(pointsList[i].GetPosition( ));
				}
			}
		}

		public void ShowEdgeLine( bool flag )
		{
            edgeLine.Show( flag );
		}

		/// <summary>
		/// The outline follows the object's visibility only when it is set to be always shown.
		/// </summary>
		public override void Show(bool bShow) 
		{
			base.Show( bShow );
            if (IsShowEdgeLine)
            {
                ShowEdgeLine(bShow);
            }
		}

		protected void TextureBundleCallback( BundleState state, float prog, string msg )
		{
			if (state == BundleState.Progress)
			{
				var c = textureBundleObj.color;
				c.a = 0.15f + prog * 0.75f;
			}
			else if (state == BundleState.Ready)
			{
				texture = textureBundleObj.texture;
				Build( );
			}
			else if (state == BundleState.Error)
			{
				var c = Color.red;
				c.a = 0.15f + prog * 0.75f;
			}
		}

		/// <summary>
		/// An id containing a slash or backslash is treated as a path for a custom texture
		/// download. A download result of 1 returns null, and a result of 2 registers the callback.
		/// Any other id goes through the library's texture bundles, which are requested if needed
		/// and report back through TextureBundleCallback.
		/// </summary>
		protected BundleObj GetBundleObj( string bundleID )
		{
			if( bundleID.IndexOf("\\") != -1 || bundleID.IndexOf("/") != -1 )
			{
				BundleObj ray1bundleObj;
				int result = BundleLibrary.Instance.DownloadCustomTexture( bundleID, out ray1bundleObj );
				if( result == 0 )
				{
					return ray1bundleObj;
				}
				else if( result == 1 )
				{
					return null;
				}
				else if( result == 2 )
				{
					ray1bundleObj.TextureChangeList.Add( TextureBundleCallback );
				}

				return ray1bundleObj;
			}

			BundleObj bundleObj = BundleLibrary.Instance.FindOrCreateBundleObj( bundleID, BundleType.Texture );
			if (!bundleObj.ready)
			{
				if (!bundleObj.request)
				{
					BundleLibrary.Instance.AddBundleRequest( bundleID );
				}
				bundleObj.AddCallback( TextureBundleCallback );
				regBundleCallback = true;
			}
			return bundleObj;
		}

		/// <summary>
		/// Registers with the floor plan and sits at the origin of its polygon root. A parent that
		/// is not a FloorPlan is left alone.
		/// </summary>
		protected override void NotifyParentChanged()
		{
			if (ParentObject == null)
			{
				return;
			}
			FloorPlan fp = ParentObject as FloorPlan;
			if (fp == null)
			{
				return;
			}
			fp.polygonList.Add(this);
			transform.parent = fp.polygonRoot;
			transform.localPosition = Vector3.zero;
		}

		/// <summary>
		/// 三角化  
		/// </summary>
		/// <param name="vers">不共线                                                                                                                                                                    的点</param>
		/// <param name="vertices">所有的点，用于确定三角形的顺序</param>
		protected void EarClipFace(Vector3[] vers, List<Vector3> vertices)
		{
			if (vers.Length < 3) return;
			if (vers.Length == 3)
			{
				for (int i = 0; i < vers.Length; i++)
				{
					triangles.Add(vertices.IndexOf(vers[i]));
				}
				return;
			}
			List<Vector3> temp = new List<Vector3>();
			temp = vers.ToList();
			int lastIndex = -1;//防止出现重复耳朵的死循环
			for (int i = 0; i < vers.Length - 1; i++)
			{
				int tempLastIndex = lastIndex == -1 ? i : lastIndex;
				int curIndex, nextIndex;
				if (i == vers.Length - 1) { curIndex = 0; nextIndex = 1; }//是否出现3+个点共线的情况，有的话需要删除一个//最后一个点前两个点
				else if (i == vers.Length - 2) { curIndex = i + 1; nextIndex = 0; }
				else { curIndex = i + 1; nextIndex = i + 2; }
				if (IsConcave(vers[nextIndex] - vers[curIndex], vers[tempLastIndex] - vers[curIndex]))//凹
				{
					lastIndex = -1;
					continue;
				}
				List<int> findNum = new List<int>();
				findNum.Add(tempLastIndex);
				findNum.Add(curIndex);
				findNum.Add(nextIndex);
				if (IsVerticeInFace(findNum, vers))//如果存在当前机器内部的点，不合格
				{
					lastIndex = -1;
					continue;//换一个耳朵
				}
				triangles.Add(vertices.IndexOf(vers[tempLastIndex]));
				triangles.Add(vertices.IndexOf(vers[curIndex]));
				triangles.Add(vertices.IndexOf(vers[nextIndex]));
				temp.Remove(vers[curIndex]);
				lastIndex = tempLastIndex;//因为找完会一次删除三个点，如果同一个耳朵和vers上一个index上的耳朵同时找到会出错
			}
			List<Vector3> inciso = vers.ToList();
			EarClipFace(temp.ToArray(), vertices);
		}

		//判断verIndex中数组在vertices上是否包含其他点
		private bool IsVerticeInFace(List<int> verIndex, Vector3[] vertices)
		{
			// Returns true as soon as one point outside the three listed indices is not to the
			// right of any edge of that triangle, judged by the sign of the cross product's y
			// component.
			int count = 0;
			for (int i = 0; i < vertices.Length; i++)
			{
				bool isInside = true;
				if (verIndex.Contains(i))
				{
					continue;
				}
				for (int j = 0; j < verIndex.Count; j++)
				{
					int next = j == verIndex.Count - 1 ? 0 : j + 1;
					Vector3 cur = Vector3.Normalize(vertices[verIndex[j]] - vertices[i]);
					Vector3 nex = Vector3.Normalize(vertices[verIndex[next]] - vertices[i]);
					float d = Vector3.Cross(cur, nex).y;
					if (d < 0)
					{
						isInside = false;
						break;
					}
				}
				if (isInside)
				{
					count++;
					break;
				}
			}
			return count > 0;
		}

		/// <summary>
		/// A non-positive y component of the cross product counts as concave, so collinear edges
		/// are treated as concave too.
		/// </summary>
		private bool IsConcave(Vector3 lhs, Vector3 rhs)
		{
			float area = Vector3.Cross(lhs, rhs).y;
			return area <= 0;
		}

		/// <summary>
		/// The first three points are always kept. Each later point is appended unless the edge
		/// from the last kept point to it crosses an earlier edge, and the first such point stops
		/// the scan, dropping it and everything after.
		/// </summary>
		protected Vector3[] ReGetVertices( Vector3[] vers )
		{
			List<Vector3> verticesFiltered = new List<Vector3>( );

			for( int i = 0; i < vers.Length; i++ )
			{
				if( i <= 2 )
				{
					verticesFiltered.Add( vers[i] );
				}
				else
				{
					if( IsLineCross( vers[i], verticesFiltered ) )
					{
						break;
					}
					verticesFiltered.Add( vers[i] );
				}
			}

			// The last point is then removed while the closing edge back to the first point still
			// crosses; a check that finds no crossing leaves the list unchanged for the remaining
			// iterations. At least three points always remain.
			for( int i = verticesFiltered.Count - 1; i >= 3; i-- )
			{
				if( IsLineCross( verticesFiltered[0], verticesFiltered ) )
				{
					verticesFiltered.RemoveAt( i );
				}
			}

			return verticesFiltered.ToArray( );
		}
		/// <summary>
		/// Picking is switched by moving the object between layer 0 and layer 2 rather than by
		/// touching its collider.
		/// </summary>
		public override void SetPickEnabled( bool bEnable )
		{
			isPickEnabled = bEnable;
			if (isPickEnabled)
			{
				gameObject.layer = 0;
			}
			else
			{
				gameObject.layer = 2;
			}
		}

		/// <summary>
		/// Tests the candidate edge from the list's last point to point against every earlier edge
		/// except the adjacent one.
		/// </summary>
		private bool IsLineCross( Vector3 point, List<Vector3> pointsList )
		{
			bool crosses = false;
			if( pointsList.Count >= 2 )
			{
				Vector3 line1 = point - pointsList[pointsList.Count - 1];
				Vector3 line2 = pointsList[pointsList.Count - 1] - pointsList[pointsList.Count - 2];

				// Rejects a new edge that runs straight back along the previous one. Example:
				// ...,(0,0,0),(2,0,0) followed by point (1,0,0) gives line1 (-1,0,0) and line2
				// (2,0,0); their cross product is zero and their dot product is negative.
				bool isPoint = Vector3.Cross( line1, line2 ).magnitude == 0f && Vector3.Dot( line1, line2 ) < 0f;
				if( isPoint ) return true;
			}
			for( int i = 0; i < pointsList.Count - 2; i++ )
			{
				Vector3 line1 = pointsList[pointsList.Count - 1] - point;
				Vector3 line2 = pointsList[i + 1] - point;
				Vector3 line3 = pointsList[i] - point;
				float temp1 = Vector3.Dot( Vector3.Cross( line1, line2 ), Vector3.Cross( line1, line3 ) );

				Vector3 line4 = pointsList[i + 1] - pointsList[i];
				Vector3 line5 = point - pointsList[i];
				Vector3 line6 = pointsList[pointsList.Count - 1] - pointsList[i];
				float temp2 = Vector3.Dot( Vector3.Cross( line4, line5 ), Vector3.Cross( line4, line6 ) );
				//如果不相等则说明在直线两端，如果相等则在直线同侧
				//0也认为在同侧
				if( temp1 <= 0 && temp2 <= 0 )
				{//真的相交
					if( temp1 == 0 && temp2 == 0 )
					{//共线
						continue;
					}
					crosses = true;
					break;
				}
			}
			return crosses;
		}

		public void AddVertice( Vector3 pos )
		{
			// Stored as an offset from the polygon's current position.
			vertices.Add( pos-transform.position );
		}

		public void SetColorFlash(bool enable, Color color, float time)
		{
			float startValue = 0.0f;
			float endValue = 1.0f;

			var mmName = "_mat_modifier_color_flash_" + ID;
			// Any earlier flash on this polygon is removed first, so repeated calls replace it
			// rather than stack; enable = false only removes it.
			ModifierManager.Instance.DestroyModifier( mmName );

			if( enable == false )
			{
				return;
			}

			var mm = ModifierManager.Instance.CreateModifier<ColorFlashCurveLineAndPloygonModifier>( mmName );
			mm.ColorFlash( color, startValue, endValue, time );
			mm.AddObject( this );
			mm.UpdateModify( );
		}

		/// <summary>
		/// Signed shoelace sum. For points at y = 0, each cross product lies along y, so its
		/// magnitude times its sign equals its y component. Example:
		/// (0,0,0),(4,0,0),(4,0,4),(0,0,4) gives terms 0, −16, −16 and 0, for an area of −16, which
		/// Build then reverses.
		/// </summary>
		protected float CalculateArea( Vector3[] vertices )
		{
			float area = 0.0f;//存储计算出来的面积
			for (int i = 0; i < vertices.Length; i++)
			{

				int j = i == vertices.Length - 1 ? 0 : i + 1;
				//two points
				//P1.x × P2.y - P2.x × P1.y
				Vector3 result = Vector3.Cross( vertices[i], vertices[j] );
				float sign = result.normalized.y > 0.0f ? 1 : -1;
				area += result.magnitude * sign * 0.5f;
			}
			return area;
		}

		#region Implement BaseObject
		public override void Clear( )
		{
			base.Clear( );
			if (edgeLine != null)
			{
				ObjectManager.Instance.DestroyObject( edgeLine );
			}

			// The class id is checked before the cast, so only a floor plan parent has this
			// polygon removed from its list.
			if (ParentObject != null && ParentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN)
			{
				FloorPlan fp = ParentObject as FloorPlan;
				fp.polygonList.Remove( this );
			}

			for( int i = 0; i < pointsList.Count; i++ )
			{
				ObjectManager.Instance.DestroyObject( pointsList[i] );
			}
			transform.parent = null;
		}
		#endregion

		#region JS
		/// <summary>
		/// Lowercase members in this region forward to the main API for script callers.
		/// </summary>
		public Color getColor()
		{
			return Color;
		}

		public void setColor( Color col )
		{
			Color = col;
		}

		/// <summary>
		/// Goes through TexBundleId, so the same clearing rules and the same exception apply.
		/// </summary>
		public string texID
		{
			set { TexBundleId = value; }
			get { return TexBundleId; }
		}

		public void refresh()
		{
			RefreshVeticesByPoints();
		}

		/// <summary>
		/// Reads the handles' world positions, not the stored vertex list, so the result reflects
		/// dragged points even before refresh or build.
		/// </summary>
		public List<Vector3> getVertices()
		{
			List<Vector3> newVertices = new List<Vector3>();
			for (int i = 0; i < Points.Count; i++)
			{
				newVertices.Add(Points[i].transform.position);
			}
            return newVertices;
		}

		public void setVertices( List<Vector3> value )
		{
			Vertices = value;
		}

		public void build()
		{
			Build();
		}

		public void setColorFlash( bool enable )
		{
			this.SetColorFlash( enable, Color.red, 1.0f );
		}

		public void setColorFlash( bool enable, Color color )
		{
			this.SetColorFlash( enable, color, 1.0f );
		}

		public void setColorFlash( bool enable, Color color, float time )
		{
			this.SetColorFlash( enable, color, time );
		}

		public void buildBorder()
		{
			RefreshEdgeLine( );
			bool edgeLineShown = isShowEdgeLine ? true : selected;
			// The outline's visibility follows the object's own shown state here.
			ShowEdgeLine( IsShown );
		}

		public Color borderColor
		{
			get { return EdgeLineColor; }
			set { EdgeLineColor = value; }
		}

		public string borderTexBundleID
		{
			get { return EdgeLineTexBunldeID; }
			set { EdgeLineTexBunldeID = value; }
		}

		public float borderWidth
		{
			get { return EdgeLineWidth; }
			set { EdgeLineWidth = value; }
		}

		public Vector2 borderTexTiling
		{
			get { return EdgeLineTextureTiling; }
			set { EdgeLineTextureTiling = value; }
		}

		public void destroy()
		{
			// After the object manager destroys it, the polygon is also dropped from the script
			// manager's record of objects that scripts created.
			ObjectManager.Instance.DestroyObject(this);
            ScriptManager.GetInstance().RemoveObjectBornInScript(this);
		}
		#endregion
	}
}
