// Stand-in for the HighlightingSystem asset's Highlighter component, with the members the project
// calls. It keeps the highlight state (on or off, colour, fade time) and the renderers it would
// outline; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        private readonly List<Renderer> renderers = new List<Renderer>();
        private bool constantly;
        private Color constantColor = Color.yellow;
        private float transitionTime;
        private float constantIntensity;

        /// <summary>Reads again the renderers (and their materials) under this object.</summary>
        public void ReinitMaterials()
        {
            renderers.Clear();
            renderers.AddRange(GetComponentsInChildren<Renderer>());
        }

        /// <summary>Turns the constant highlight on in the given colour, fading in over time seconds.</summary>
        public void ConstantOn(Color color, float time)
        {
            constantColor = color;
            transitionTime = time;
            constantly = true;
        }

        /// <summary>Shows the constant highlight at full strength at once.</summary>
        public void ConstantOnImmediate()
        {
            constantly = true;
            constantIntensity = 1f;
        }

        /// <summary>Hides the constant highlight at once.</summary>
        public void ConstantOffImmediate()
        {
            constantly = false;
            constantIntensity = 0f;
        }
    }
}
