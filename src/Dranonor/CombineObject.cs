/*
 * Holds merged geometry: vertices, UVs, normals, and per-sub-mesh triangle lists with their
 * materials. Build turns these lists into a static GameObject with a MeshRenderer, a MeshFilter
 * and, when PickEnabled is set, a MeshCollider. Renderer settings are read from RenderID, which
 * Build parses in the layout that GenerateRenderHashId produces.
 */
using UnityEngine;
using UnityEngine.Rendering;
using TorveLin;
using System.Collections.Generic;

namespace Dranonor
{
    public class CombineObject
    {
        /// <summary>
        /// Sets the bound that IsExceedLimit checks; Build only logs when the count is above it and
        /// still builds.
        /// </summary>
        public static int MaxVerticesCount = 65232;
        public string Name;
        protected string type;
        public bool PickEnabled;
        public List<Vector3> Vertices;
        public List<Vector2> Uvs;
        public List<Vector2> Uv2s;
        public List<Vector3> Normals;
        public List<Material> Materials;
        public List<List<int>> Triangles;
        public List<string> HashIDs;
        public string RenderID;
        public int SubMeshCount;
        public string Layer;
        protected MeshRenderer render;
        protected MeshFilter filter;
        protected Mesh mesh;
        protected GameObject gameObject;
        protected FloorPlan attachPlan;
        /// <summary>
        /// Returns false when Vertices is null.
        /// </summary>
        public bool IsExceedLimit
        {
            get { 
                if (Vertices != null && Vertices.Count > MaxVerticesCount) {
                    return true;
                }
                return false;
            }
        }

        public GameObject GameObj
        {
            get { return gameObject; }
            set { gameObject = value; }
        }
        public FloorPlan AttachPlan
        {
            get
            {
                return attachPlan;
            }
        }
        /// <summary>
        /// Creates empty lists but leaves RenderID, Layer and SubMeshCount unset, and Build needs
        /// RenderID.
        /// </summary>
        public CombineObject(FloorPlan plan, string t)
        {
            Vertices = new List<Vector3>();
            Uvs = new List<Vector2>();
            Uv2s = new List<Vector2>();
            Normals = new List<Vector3>();
            Triangles = new List<List<int>>();
            Materials = new List<Material>();
            attachPlan = plan;
            HashIDs = new List<string>();
            type = t;
        }
        public virtual void AddBaseObject(Core_BaseObject obj)
        {
        }
        public virtual void SetGameObj(GameObject obj)
        {
        }
        /// <summary>
        /// Creates the GameObject first, so even when Build returns early for lack of materials or
        /// vertices, GameObj holds an empty object with no renderer or filter.
        /// </summary>
        public virtual void Build()
        {
            gameObject = new GameObject();
            if (Materials.Count == 0) {
                Debug.LogWarning("CombineObj Materials count is zero!");
                return;
            }
            if (Vertices.Count == 0) {
                Debug.LogWarning("CombineObj Vertices count is zero!");
                return;
            }
            render = gameObject.AddComponent<MeshRenderer>() as MeshRenderer;
            filter = gameObject.AddComponent<MeshFilter>() as MeshFilter;
            mesh = new Mesh();
            // Empty triangle lists are skipped so sub-mesh numbers stay dense. For example, lists
            // with 6, 0 and 3 indices become sub-meshes 0 and 1.
            int validSubMeshCount = 0;
            for (int i = 0; i < Triangles.Count; i++) {
                if (Triangles[i].Count == 0) {
                    continue;
                }
                validSubMeshCount++;
            }
            
            if (Vertices.Count > MaxVerticesCount) {
                Debug.Log("2222222222");
            }
            mesh.subMeshCount = validSubMeshCount;
            mesh.vertices = Vertices.ToArray();
            mesh.normals = Normals.ToArray();
            mesh.uv = Uvs.ToArray();
            // Assigns UV2 only when it is present; otherwise the mesh has no second UV set.
            if (Uv2s != null && Uv2s.Count != 0) {
                mesh.uv2 = Uv2s.ToArray();
            }
            int subMeshIndex = 0;
            for (int i = 0; i < Triangles.Count; i++) {
                if (Triangles[i].Count == 0) { 
                    continue;
                }
                mesh.SetIndices(Triangles[i].ToArray(), MeshTopology.Triangles, subMeshIndex++);
            }
            render.materials = Materials.ToArray();
            filter.mesh = mesh;
            // Expects four '_'-separated fields: reflection probe usage as a number, two bools,
            // and shadow casting mode as a number. For example, "1_True_True_1" gives BlendProbes,
            // both bools true and ShadowCastingMode.On; fewer fields or other text make the parse
            // throw.
            string[] strArr = RenderID.Split('_');
            render.reflectionProbeUsage = (ReflectionProbeUsage)(int)System.Enum.ToObject(typeof(ReflectionProbeUsage), int.Parse(strArr[0]));
            render.receiveShadows = bool.Parse(strArr[1]);
            render.useLightProbes = bool.Parse(strArr[2]);
            render.shadowCastingMode = (ShadowCastingMode)(int)System.Enum.ToObject(typeof(ShadowCastingMode), int.Parse(strArr[3]));
            // Adds the collider after the MeshFilter has its mesh, so the collider can take that
            // mesh when it is created.
            if (PickEnabled) {
                gameObject.AddComponent<MeshCollider>();	
            }
            gameObject.isStatic = true;
            // Applies the layer only when a name is given; otherwise the object keeps its default
            // layer.
            if (!string.IsNullOrEmpty(Layer)) {
                gameObject.layer = LayerMask.NameToLayer(Layer);
            }
        }
    }
}
