// Stand-in for the uSky asset's uSkyManager component, with the settings the project reads and
// writes. It keeps them; no sky is drawn. The starting values are plain ones (the project sets its
// own through SkyBoxManager.ResetValue).
using UnityEngine;

public class uSkyManager : MonoBehaviour
{
    /// <summary>Time of day in hours, 0 to 24.</summary>
    public float Timeline = 17f;
    /// <summary>Sun direction around the vertical axis, in degrees.</summary>
    public float SunDirection = 0f;
    public float Exposure = 1f;
    public float RayleighScattering = 1f;
    public float MieScattering = 1f;
    public float SunAnisotropyFactor = 0.76f;
    public float SunSize = 1f;
    /// <summary>Wavelengths of the three primaries, in nanometres.</summary>
    public Vector3 Wavelengths = new Vector3(680f, 550f, 440f);
    public float StarIntensity = 1f;
    public float OuterSpaceIntensity = 0.25f;
    public Color MoonInnerCorona = new Color(1f, 1f, 1f, 0.5f);
    public Color MoonOuterCorona = new Color(0.25f, 0.39f, 0.5f, 0.5f);
    public float MoonSize = 0.15f;
}
