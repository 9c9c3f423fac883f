/*
 * Makes MaterialModifier copies with the legacy transparent diffuse shader and changes
 * transparency through the main color's alpha alone.
 */
using UnityEngine;

namespace Dranonor
{
    public class MaterialModifierForTransparent : MaterialModifier
    {
        public MaterialModifierForTransparent()
        {
            // applyModify builds copies with this shader, so SetColor(Color, float) changes
            // nothing here, because it handles only two other shader names.
            effectShaderName = "Legacy Shaders/Transparent/Diffuse";
        }

        public override void SetTransparency(float trans)
        {
            this._transparency = trans;

            for (int i = 0; i < copyMatList.Count; i++)
            {
                Material curMat = copyMatList[i];
                Color color = curMat.color;
                color.a = this._transparency;

                curMat.color = color;
            }
        }
    }
}
