using System;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A suspended ceiling hanging below the room's ceiling: seen from below like the ceiling, with
    /// its own texture and height.
    /// </summary>
    public class HungCeiling : Floor
    {
        public static new Vector2 DefaultBlockSize = new Vector2(0.6f, 0.6f);

        /// <summary>
        /// How far below the floor plan's height it hangs by default.
        /// </summary>
        public static float DefaultDrop = 0.4f;

        public HungCeiling() : base()
        {
        }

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

        public override Texture2D GetDefaultTexture()
        {
            return DefaultTexture != null ? DefaultTexture : DefaultResources.HungCeilingTexture;
        }

        protected override float GetDefaultHeight()
        {
            Room room = GetRoom();
            FloorPlan fp = room != null ? room.ParentObject as FloorPlan : null;
            float planHeight = fp != null ? fp.Height : FloorPlan.DefaultHeight;
            return planHeight - DefaultDrop;
        }

        protected override Vector2 GetDefaultBlockSize()
        {
            return DefaultBlockSize;
        }

        /// <summary>
        /// Resets texture, block and height, and keeps the visibility the user chose.
        /// </summary>
        public override void BuildParam()
        {
            TextureBundleID = GetDefaultTextureID();
            blockSize = DefaultBlockSize;
            height = GetDefaultHeight();
            blockAngle = 0f;
            blockOffset = Vector2.zero;
            showState = GetTempShow() != 0;
        }

        /// <summary>
        /// Seen from below: normals point down and every triangle's winding is flipped.
        /// </summary>
        public override void CreateMesh(Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] tris)
        {
            Vector3[] down = new Vector3[normals.Length];
            for (int i = 0; i < down.Length; i++)
            {
                down[i] = Vector3.down;
            }
            int[] rtris = tris.Clone() as int[];
            Array.Reverse(rtris);
            CreateMesh(vertices, down, DivideByBlock(uvs), rtris, gameObject, texture);
            CacheRenderers();
        }

        private void Awake()
        {
            bundleID = GetDefaultTextureID();
            blockSize = GetDefaultBlockSize();
            height = FloorPlan.DefaultHeight - DefaultDrop;
            DefaultTexture = DefaultResources.HungCeilingTexture;
        }
    }
}
