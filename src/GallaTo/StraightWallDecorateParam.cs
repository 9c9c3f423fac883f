/*
 * Holds the decoration settings of a straight manual wall: shadow switches, a top offset, bundle
 * IDs for the right, left and edge textures, and a two-value UV multiplier. The constructor sets
 * the type name, height and thickness from Brush defaults.
 */
using System;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    [Serializable]
    public class StraightWallDecorateParam : WallDecorateParam
    {
        public bool UseShadow;
        public bool EnableRightShadow;
        public bool EnableLeftShadow;
        public Vector3 LocalTopOffSet;
        public string RightTexBundleID = Dranonor.StraightManualWall.DefaultWallBundleID;
        public string LeftTexBundleID = Dranonor.StraightManualWall.DefaultWallBundleID;
        public string EdgeTexBundleID = Dranonor.StraightManualWall.DefaultWallEdgeBundleID;
        public float[] UVMultiple = new float[] { 1f, 1f };
        //利用构造函数设置初始值只有修改墙壁功能才会修改这些东西
        public StraightWallDecorateParam()
        {
            Type = "StraightManualWall";
            Height = Brush.MANUALWALL_HEIGHT;
            Thick = Brush.MANUALWALL_THICK;
        }
    }
}
