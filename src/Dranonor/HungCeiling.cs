using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A suspended ceiling hanging below the room's ceiling: seen from below like the ceiling, with
    /// its own texture and height.
    /// </summary>
    public class HungCeiling : Ceiling
    {
        /// <summary>
        /// How far below the floor plan's height it hangs by default.
        /// </summary>
        public static float DefaultDrop = 0.4f;

        public override string Cls
        {
            get { return "HungCeiling"; }
        }

        public override int ClsID
        {
            get { return (int)BaseTypeID.CLASS_HUNGCEILING; }
        }

        public override string TagString
        {
            get { return "HungCeiling"; }
        }

        public override string GetDefaultTextureID()
        {
            return DefaultResources.DefaultHungCeilingID;
        }

        protected override Texture2D ResourceTexture
        {
            get { return DefaultResources.HungCeilingTexture; }
        }

        /// <summary>
        /// Its own texture, not the one the ceiling's Awake keeps.
        /// </summary>
        public override Texture2D GetDefaultTexture()
        {
            return ResourceTexture;
        }

        protected override float GetDefaultHeight()
        {
            return GetPlanHeight() - DefaultDrop;
        }

        /// <summary>
        /// Resets texture, block and height, and keeps the visibility the user chose.
        /// </summary>
        public override void BuildParam()
        {
            TextureBundleID = GetDefaultTextureID();
            ResetBlock();
        }

        public override void CreateMesh(Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] tris)
        {
            Vector3[] down;
            int[] rtris;
            FaceDown(normals, tris, out down, out rtris);
            CreateSurface(vertices, down, uvs, rtris);
        }
    }
}
