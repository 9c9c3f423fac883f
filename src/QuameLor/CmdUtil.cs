/*
 * Static helpers that take a vertex path, a colour, and a loft section type or a texture, typed to
 * return a Route, PipeLine or LeakWaterLine; as written, each returns null.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace QuameLor
{
    public class CmdUtil
    {
        public static Route CreateRouteByCmd(LoftSection.SectionType type,List<Vector3> path,Color color)
        {
            return null;
        }

        public static PipeLine CreatePipeLineByCmd(LoftSection.SectionType type, List<Vector3> path, Color color)
        {
            return null;
        }

        public static LeakWaterLine CreateLeakWaterLineByCmd(List<Vector3> path, Color color,Texture2D tex)
        {
            return null;
        }
    }
}
