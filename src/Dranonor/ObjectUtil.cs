using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Helpers over game object hierarchies: bounding boxes, layers and the pick plane of a floor.
    /// </summary>
    public static class ObjectUtil
    {
        /// <summary>
        /// World box around every active renderer under obj, obj included. Without renderers it is
        /// a zero-size box at obj's position, which callers test with size == Vector3.zero.
        /// </summary>
        public static Bounds CalculateBounds(GameObject obj)
        {
            if (obj == null)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            return CalculateBounds(obj.transform);
        }

        public static Bounds CalculateBounds(Transform trans)
        {
            if (trans == null)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            Renderer[] renderers = trans.GetComponentsInChildren<Renderer>();
            bool found = false;
            Bounds bounds = new Bounds(trans.position, Vector3.zero);
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] == null)
                {
                    continue;
                }
                if (!found)
                {
                    bounds = renderers[i].bounds;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(renderers[i].bounds);
                }
            }
            return bounds;
        }

        /// <summary>
        /// World box around the enabled colliders under trans, trans included. Without colliders it
        /// falls back to the renderers' box, so an object that is not pickable still has a size.
        /// </summary>
        public static Bounds CalculateColliderBounds(this Transform trans)
        {
            if (trans == null)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            Collider[] colliders = trans.GetComponentsInChildren<Collider>();
            bool found = false;
            Bounds bounds = new Bounds(trans.position, Vector3.zero);
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i] == null || !colliders[i].enabled)
                {
                    continue;
                }
                if (!found)
                {
                    bounds = colliders[i].bounds;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(colliders[i].bounds);
                }
            }
            if (!found)
            {
                return CalculateBounds(trans);
            }
            return bounds;
        }

        public static Bounds CalculateColliderBounds(GameObject obj)
        {
            if (obj == null)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            return CalculateColliderBounds(obj.transform);
        }

        /// <summary>
        /// Centre of the box that holds all the objects; objects without renderers count by their
        /// position. An empty list gives the origin.
        /// </summary>
        public static Vector3 CalculateObjectsCenter(List<BaseObject> objects)
        {
            bool found = false;
            Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i] == null)
                {
                    continue;
                }
                Bounds b = CalculateBounds(objects[i].transform);
                if (!found)
                {
                    bounds = b;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(b);
                }
            }
            return bounds.center;
        }

        /// <summary>
        /// A grid of lines on the local x/z plane, 100 by 100 units around the origin with one line
        /// every unit, carried by a MeshFilter and a MeshRenderer. The caller adds the collider,
        /// material and scale.
        /// </summary>
        public static GameObject CreateWirePlane()
        {
            const int cells = 100;
            const float half = cells / 2f;

            GameObject plane = new GameObject("WirePlane");
            MeshFilter filter = plane.AddComponent<MeshFilter>();
            plane.AddComponent<MeshRenderer>();

            Vector3[] vertices = new Vector3[(cells + 1) * 4];
            int[] indices = new int[(cells + 1) * 4];
            int v = 0;
            for (int i = 0; i <= cells; i++)
            {
                float t = i - half;
                // One line along z at x = t, one along x at z = t.
                vertices[v] = new Vector3(t, 0, -half); indices[v] = v; v++;
                vertices[v] = new Vector3(t, 0, half); indices[v] = v; v++;
                vertices[v] = new Vector3(-half, 0, t); indices[v] = v; v++;
                vertices[v] = new Vector3(half, 0, t); indices[v] = v; v++;
            }

            Mesh mesh = new Mesh();
            mesh.name = "WirePlane";
            mesh.vertices = vertices;
            mesh.SetIndices(indices, MeshTopology.Lines, 0);
            mesh.RecalculateBounds();
            filter.mesh = mesh;
            return plane;
        }

        /// <summary>
        /// Puts obj and all its children on the named layer. An unknown name gives layer -1, which
        /// is passed on as it is.
        /// </summary>
        public static void SetLayerRecursively(GameObject obj, string layerName)
        {
            SetLayerRecursively(obj, LayerMask.NameToLayer(layerName));
        }

        public static void SetLayerRecursively(GameObject obj, int layer)
        {
            if (obj == null)
            {
                return;
            }
            obj.layer = layer;
            foreach (Transform child in obj.transform)
            {
                if (child == null)
                {
                    continue;
                }
                SetLayerRecursively(child.gameObject, layer);
            }
        }
    }
}
