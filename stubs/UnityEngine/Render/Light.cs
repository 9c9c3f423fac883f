// Stand-in for the Unity engine: lights, flares, reflection probes, LOD groups and the render settings,
// kept as data; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public sealed class Flare : Object
    {
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public Flare flare { get; set; }
    }

    public sealed class ReflectionProbe : Behaviour
    {
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Vector3 center { get; set; }
        public float intensity { get; set; } = 1f;
        public int resolution { get; set; } = 128;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Texture customBakedTexture { get; set; }
        public Texture bakedTexture { get; set; }
        public Texture texture { get { return customBakedTexture != null ? customBakedTexture : bakedTexture; } }
        public Bounds bounds { get { return new Bounds(transform.position + center, size); } }

        // Nothing is rendered: the render id is returned at once.
        public int RenderProbe() { return RenderProbe(null); }
        /// <summary>
        /// Every call gives the same id, 1, and the target texture is ignored, whereas Unity gives
        /// each render request its own id.
        /// </summary>
        public int RenderProbe(RenderTexture targetTexture) { return 1; }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.fadeTransitionWidth = 0f;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] m_LODs = new LOD[0];

        public bool enabled { get; set; } = true;
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;

        public void SetLODs(LOD[] lods)
        {
            m_LODs = lods == null ? new LOD[0] : (LOD[])lods.Clone();
            RecalculateBounds();
        }

        // Sizes the group to the world bounds of its renderers, in the group's local space.
        public void RecalculateBounds()
        {
            bool any = false;
            Bounds b = new Bounds();
            foreach (LOD l in m_LODs)
            {
                if (l.renderers == null) continue;
                foreach (Renderer r in l.renderers)
                {
                    if (r == null) continue;
                    if (!any) { b = r.bounds; any = true; }
                    else b.Encapsulate(r.bounds);
                }
            }
            if (!any) return;
            localReferencePoint = transform.InverseTransformPoint(b.center);
            size = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }
}
