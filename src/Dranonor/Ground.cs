using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The ground under the scene: a square plane of Size metres centred on the object, facing up,
    /// with its texture repeated every TileSize metres. It has no collider, so picking goes through
    /// it. The editor gives it its material and hides it for screenshots.
    /// </summary>
    public class Ground : MonoBehaviour
    {
        public static Ground Instance { get; private set; }

        public const float Size = 2000f;
        public const float TileSize = 10f;

        void Awake()
        {
            Instance = this;

            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null)
            {
                filter = gameObject.AddComponent<MeshFilter>();
            }
            if (GetComponent<MeshRenderer>() == null)
            {
                gameObject.AddComponent<MeshRenderer>();
            }
            filter.sharedMesh = BuildMesh();
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        static Mesh BuildMesh()
        {
            float h = Size / 2;
            float uvMax = Size / TileSize;
            Mesh mesh = new Mesh();
            mesh.name = "Ground";
            mesh.vertices = new Vector3[]
            {
                new Vector3(-h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h), new Vector3(h, 0, -h),
            };
            mesh.uv = new Vector2[]
            {
                new Vector2(0, 0), new Vector2(0, uvMax), new Vector2(uvMax, uvMax), new Vector2(uvMax, 0),
            };
            mesh.normals = new Vector3[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
            mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
