// Stand-in for the HighlightingSystem asset's Highlighter component, with the members the project
// calls. Nothing is drawn, so turning the highlight on or off changes nothing that can be seen.
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        /// <summary>Reads again the renderers (and their materials) under this object.</summary>
        public void ReinitMaterials() { }

        /// <summary>Turns the constant highlight on in the given colour, fading in over time seconds.</summary>
        public void ConstantOn(Color color, float time) { }

        /// <summary>Shows the constant highlight at full strength at once.</summary>
        public void ConstantOnImmediate() { }

        /// <summary>Hides the constant highlight at once.</summary>
        public void ConstantOffImmediate() { }
    }
}
