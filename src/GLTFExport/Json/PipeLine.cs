/*
 * BaseObject subtype with no added members, created for pipe lines.
 */
using UnityEngine;
using LitJson;

namespace GLTFExport.Json
{
    public class PipeLine : BaseObject
    {
        public PipeLine() : base()
        {
        }
    }
}
