using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The top of a room, seen from above: the outline facing up at the height of the floor plan's
    /// ceiling, with a coarser texture block than the floor.
    /// </summary>
    public class Roof : Floor
    {
        public static new Vector2 DefaultBlockSize = new Vector2(2f, 2f);

        public override string Cls
        {
            get { return "Roof"; }
        }

        public override int ClsID
        {
            get { return (int)BaseTypeID.CLASS_ROOF; }
        }

        public override string TagString
        {
            get { return "Roof"; }
        }

        public override string GetDefaultTextureID()
        {
            return DefaultResources.DefaultRoofID;
        }

        protected override Texture2D ResourceTexture
        {
            get { return DefaultResources.RoofTexture; }
        }

        /// <summary>
        /// 0.1 below the floor plan's height, like the ceiling.
        /// </summary>
        protected override float GetDefaultHeight()
        {
            return GetPlanHeight() - 0.1f;
        }

        protected override Vector2 GetDefaultBlockSize()
        {
            return DefaultBlockSize;
        }

        /// <summary>
        /// Unlike the floor, this keeps the texture and the visibility as they are.
        /// </summary>
        public override void BuildParam()
        {
            ResetBlock();
        }

        /// <summary>
        /// The outline facing up, with no bottom.
        /// </summary>
        public override void CreateMesh(Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] tris)
        {
            CreateSurface(vertices, normals, uvs, tris);
        }
    }
}
