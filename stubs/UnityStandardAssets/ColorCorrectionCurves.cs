// Stand-in for the ColorCorrectionCurves image effect of Unity's Standard Assets
// (UnityStandardAssets.ImageEffects). The project only finds it on the main camera and switches it
// on or off (its enabled flag, which the component keeps); no image is corrected.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionCurves : MonoBehaviour
    {
    }
}
