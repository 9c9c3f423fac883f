/*
 * Builds a flat textured quad on its own GameObject and keeps it turned to the main camera's
 * rotation every frame. Callers set Size, Color and Texture first and then call Build. The first
 * Build adds a MeshFilter and a MeshRenderer. Later calls rewrite the same mesh and material in
 * place.
 */
using UnityEngine;

namespace Dranonor {
    public class Billboard : MonoBehaviour {

        private Texture2D texture;
        private Vector2 size;
        private Color color = Color.white;
        /// <summary>
        /// The default quad is 4 by 4 units; only the Size setter changes width and height, and the
        /// mesh picks the new values up on the next Build call.
        /// </summary>
        private float width = 4;
        private float height = 4;

        /// <summary>
        /// The setter splits the vector into width (x) and height (y), which Build reads when it
        /// places the vertices.
        /// </summary>
        public Vector2 Size {
            set {
                this.size = value;
                width = size.x;
                height = size.y;
            }
            get {
                return size;
            }
        }

        public Color Color {
            set {
                this.color = value;
            }
            get {
                return color;
            }
        }

        public Texture2D Texture {
            set {
                this.texture = value;
            }
            get {
                return texture;
            }
        }

        void Start() {

        }

        private MeshFilter meshFilter;
        private MeshRenderer meshRender;

        /// <summary>
        /// Build can be called repeatedly: the null checks reuse the components added on the first
        /// call instead of adding another MeshFilter or MeshRenderer each time.
        /// </summary>
        public void Build() {

            Mesh mesh;
            if (meshFilter == null) {
                meshFilter = this.gameObject.AddComponent<MeshFilter>();
                mesh = new Mesh();
                meshFilter.mesh = mesh;
            } else {
                mesh = meshFilter.mesh;
            }

            Vector3[] vertices = new Vector3[4];
            // The vertices are centred on the local origin in the XY plane; with the default 4 by
            // 4 size the corners run from (-2,-2) to (2,2).
            vertices[0] = new Vector3(-width / 2, -height / 2, 0);
            vertices[1] = new Vector3(width / 2, -height / 2, 0);
            vertices[2] = new Vector3(-width / 2, height / 2, 0);
            vertices[3] = new Vector3(width / 2, height / 2, 0);
            mesh.vertices = vertices;

            // There are two triangles, 0-2-1 and 2-3-1, which share the 2-1 diagonal; their
            // winding and the -forward normals make the face point toward -Z.
            int[] indices = new int[] { 0, 2, 1, 2, 3, 1 };
            mesh.triangles = indices;

            Vector3[] normal = new Vector3[4];
            normal[0] = -Vector3.forward;
            normal[1] = -Vector3.forward;
            normal[2] = -Vector3.forward;
            normal[3] = -Vector3.forward;
            mesh.normals = normal;

            // UV (0,0) sits on the bottom-left vertex and (1,1) on the top-right one, so the
            // texture is mapped upright across the whole quad.
            Vector2[] uv = new Vector2[4];
            uv[0] = new Vector2(0, 0);
            uv[1] = new Vector2(1, 0);
            uv[2] = new Vector2(0, 1);
            uv[3] = new Vector2(1, 1);
            mesh.uv = uv;

            Material mat;
            if (meshRender == null) {
                meshRender = this.gameObject.AddComponent<MeshRenderer>();
                // Only the first Build creates a material, from the shader looked up by name;
                // later calls take the renderer's existing material and only update its texture
                // and color.
                mat = new Material(Shader.Find("GUI/Text Shader"));
            } else {
                mat = meshRender.material;
            }
            mat.SetTexture("_MainTex", texture);
            mat.color = color;
            meshRender.material = mat;
        }

        // Update is called once per frame
        void Update() {
            // rotation to camera
            this.transform.rotation = Global.mainCamera.transform.rotation;
        }
    }
}
