/*
 * Holds a set of sky parameters in inspector fields, pushes them onto a uSkyManager found in the
 * scene, and saves or loads them as JSON with short two-letter keys. Awake locates the sky object,
 * registers Instance and applies the defaults from ResetValue; after that, changing a field has no
 * visible effect until UpdateValue copies the fields onto Sky. Saving reads the values back from
 * Sky, while loading writes into the fields and then calls UpdateValue, so the fields and Sky
 * agree after any completed load. ShowSky switches the skybox material, the ambient light and the
 * sky object together.
 */
using Dranonor;
using UnityEngine;
using System;
using LitJson;

namespace GallaTo
{
    public class SkyBoxManager : MonoBehaviour
    {
        public uSkyManager Sky;
        public GameObject uSkyObj;
        public static SkyBoxManager Instance { get; private set; }
        JsonData skyJsonData;
        // Configure the sky through script
        [Range(0, 24)]
        [SerializeField]
        public float timelineValue;
        /// <summary>
        /// Range limits only the inspector sliders; values assigned from code or read by LoadJson
        /// are not clamped, so a loaded sunDirection of 270 is passed to Sky unchanged.
        /// </summary>
        [Range(-180, 180f)]
        [SerializeField]
        public float sunDirection;
        [Space(10)]
        [Range(0, 5)]
        [SerializeField]
        public float exposure;
        [Range(0, 5)]
        [SerializeField]
        public float rayleigh;
        [Range(0, 5)]
        [SerializeField]
        public float mie_Scattering;
        [Range(0, 0.9995f)]
        [SerializeField]
        public float sun_anisotropy_Factor;
        [Range(0.001f, 10)]
        [SerializeField]
        public float sunSize;
        [Range(380, 780)]
        [SerializeField]
        public float wavelengths_X;
        [Range(380, 780)]
        [SerializeField]
        public float wavelengths_Y;
        [Range(380, 780)]
        [SerializeField]
        public float wavelengths_Z;

        [Range(0, 5)]
        [SerializeField]
        public float star_Intensity;
        [Range(0, 2)]
        [SerializeField]
        public float outer_space_Intensity;

        [Range(0, 1)]
        [SerializeField]
        public float moonSize;

        [Range(0, 1)]
        [SerializeField]
        public float moon_Inner_Corona;

        [Range(0, 1)]
        [SerializeField]
        public float moon_Outer_Corona;

        [Range(0.0001f, 0.1f)]
        [SerializeField]
        public float density;

        [Range(0.06f, 0.4f)]
        [SerializeField]
        public float color_Decay;
        /// <summary>
        /// Each channel is a 0 to 255 value divided by 255, with one float operand so the division
        /// is not integer division: 148f / 255 is about 0.58, whereas 148 / 255 would be 0.
        /// AmbientColor1 is used while the sky is shown and AmbientColor2 while it is hidden.
        /// </summary>
        public Color AmbientColor1 = new Color(148f / 255, 179 / 255f, 219 / 255f, 1);
        public Color AmbientColor2 = new Color(200f / 255, 200 / 255f, 200 / 255f, 1);
        void Awake()
        {
            // GameObject.Find returns only an active object with exactly this name; if none exists
            // at Awake, uSkyObj is null and the GetComponent call on the next line throws.
            uSkyObj = GameObject.Find("uSkyManager_Fog");
            Sky = uSkyObj.GetComponent<uSkyManager>();
            Instance = this;
            // Instance is set before ResetValue, and ResetValue needs Sky already assigned because
            // it ends in UpdateValue.
            ResetValue();
        }

        /// <summary>
        /// Showing restores the default skybox material and uses AmbientColor1; hiding clears
        /// RenderSettings.skybox and uses AmbientColor2. The uSkyManager object is activated or
        /// deactivated to match.
        /// </summary>
        public void ShowSky(bool bl)
        {
            if(bl)
            {
                RenderSettings.skybox = DefaultResources.SkyboxMaterial;
                RenderSettings.ambientLight = AmbientColor1;
            }
            else
            {
                RenderSettings.skybox = null;
                RenderSettings.ambientLight = AmbientColor2;
            }


            uSkyObj.SetActive(bl);
        }


        /// <summary>
        /// Sets the default look, for example a timeline of 14 and wavelengths of 680, 550 and 440,
        /// and applies it at once through UpdateValue.
        /// </summary>
        public void ResetValue()
        {
            timelineValue = 14f;
            sunDirection = -164.1232f;
            
            exposure = 0.75f;
            rayleigh = 1f;
            mie_Scattering = 1f;
            sun_anisotropy_Factor = 0.76f;
            sunSize = 1f;
            wavelengths_X = 680f;
            wavelengths_Y = 550f;
            wavelengths_Z = 440f;
            star_Intensity = 1f;
            outer_space_Intensity = 0.25f;
            moon_Inner_Corona = 0.5f;
            moon_Outer_Corona = 0.5f;
            moonSize = 0.2f;

            UpdateValue();
        }
        /// <summary>
        /// Copies every field that ResetValue and LoadJson set onto Sky; for the two moon coronas
        /// only the alpha channel is written, leaving their colour on the uSkyManager unchanged.
        /// </summary>
        public void UpdateValue()
        {
            
            Sky.Timeline = timelineValue;
            
            Sky.SunDirection = sunDirection;
            
            Sky.Exposure = exposure;
            
            Sky.RayleighScattering = rayleigh;
            Sky.MieScattering = mie_Scattering;
            Sky.SunAnisotropyFactor = sun_anisotropy_Factor;
            Sky.SunSize = sunSize;
            Sky.Wavelengths.x = wavelengths_X;
            Sky.Wavelengths.y = wavelengths_Y;
            Sky.Wavelengths.z = wavelengths_Z;
            Sky.StarIntensity = star_Intensity;
            Sky.OuterSpaceIntensity = outer_space_Intensity;
            Sky.MoonInnerCorona.a = moon_Inner_Corona;
            Sky.MoonOuterCorona.a = moon_Outer_Corona;
            Sky.MoonSize = moonSize;
        }

        

        /// <summary>
        /// Builds a standalone JSON object from the current Sky values, not from the fields, so
        /// field edits not yet applied by UpdateValue are not saved. The keys here, in the writer
        /// overload and in both LoadJson overloads must stay identical.
        /// </summary>
        public string SaveJson()
        {
            JsonData skyJsonData = new JsonData();
            skyJsonData["tl"] = Sky.Timeline;
            skyJsonData["sd"] = Sky.SunDirection;
            skyJsonData["ex"] = Sky.Exposure;
            skyJsonData["rs"] = Sky.RayleighScattering;
            skyJsonData["mi"] = Sky.MieScattering;
            skyJsonData["sa"] = Sky.SunAnisotropyFactor;
            skyJsonData["ss"] = Sky.SunSize;
            skyJsonData["wx"] = Sky.Wavelengths.x;
            skyJsonData["wy"] = Sky.Wavelengths.y;
            skyJsonData["wz"] = Sky.Wavelengths.z;
            skyJsonData["si"] = Sky.StarIntensity;
            skyJsonData["os"] = Sky.OuterSpaceIntensity;
            skyJsonData["mc"] = Sky.MoonInnerCorona.a;
            skyJsonData["mo"] = Sky.MoonOuterCorona.a;
            skyJsonData["ms"] = Sky.MoonSize;

            return skyJsonData.ToJson();
        }

        /// <summary>
        /// Writes the same fifteen name/value pairs into an existing writer without opening or
        /// closing an object; LitJson's writer accepts property names only inside an object, so the
        /// caller must start the object before this call and end it afterwards.
        /// </summary>
        public void SaveJson(LitJson.JsonWriter jsonWriter)
        {
            jsonWriter.WritePropertyName("tl");
            jsonWriter.Write(Sky.Timeline);
            jsonWriter.WritePropertyName("sd");
            jsonWriter.Write(Sky.SunDirection);
            jsonWriter.WritePropertyName("ex");
            jsonWriter.Write(Sky.Exposure);
            jsonWriter.WritePropertyName("rs");
            jsonWriter.Write(Sky.RayleighScattering);
            jsonWriter.WritePropertyName("mi");
            jsonWriter.Write(Sky.MieScattering);
            jsonWriter.WritePropertyName("sa");
            jsonWriter.Write(Sky.SunAnisotropyFactor);
            jsonWriter.WritePropertyName("ss");
            jsonWriter.Write(Sky.SunSize);
            jsonWriter.WritePropertyName("wx");
            jsonWriter.Write(Sky.Wavelengths.x);
            jsonWriter.WritePropertyName("wy");
            jsonWriter.Write(Sky.Wavelengths.y);
            jsonWriter.WritePropertyName("wz");
            jsonWriter.Write(Sky.Wavelengths.z);
            jsonWriter.WritePropertyName("si");
            jsonWriter.Write(Sky.StarIntensity);
            jsonWriter.WritePropertyName("os");
            jsonWriter.Write(Sky.OuterSpaceIntensity);
            jsonWriter.WritePropertyName("mc");
            jsonWriter.Write(Sky.MoonInnerCorona.a);
            jsonWriter.WritePropertyName("mo");
            jsonWriter.Write(Sky.MoonOuterCorona.a);
            jsonWriter.WritePropertyName("ms");
            jsonWriter.Write(Sky.MoonSize);
        }

        /// <summary>
        /// Reads each known key that is present into its field, leaves absent keys at their current
        /// values, then applies the result with UpdateValue. Values pass through ToString and
        /// float.TryParse; text that does not parse sets the field to 0, so "ex":"abc" gives an
        /// exposure of 0 instead of keeping the old one.
        /// </summary>
        public void LoadJson(LitJson.JsonData jd)
        {
            try
            {
                if (jd.ContainsKey("tl"))
                {
                    float.TryParse(jd["tl"].ToString(), out timelineValue);
                }
                if (jd.ContainsKey("sd"))
                {
                    float.TryParse(jd["sd"].ToString(), out sunDirection);
                }
                if (jd.ContainsKey("ex"))
                {
                    float.TryParse(jd["ex"].ToString(), out exposure);
                }
                if (jd.ContainsKey("rs"))
                {
                    float.TryParse(jd["rs"].ToString(), out rayleigh);
                }
                if (jd.ContainsKey("mi"))
                {
                    float.TryParse(jd["mi"].ToString(), out mie_Scattering);
                }
                if (jd.ContainsKey("sa"))
                {
                    float.TryParse(jd["sa"].ToString(), out sun_anisotropy_Factor);
                }
                if (jd.ContainsKey("ss"))
                {
                    float.TryParse(jd["ss"].ToString(), out sunSize);
                }
                if (jd.ContainsKey("wx"))
                {
                    float.TryParse(jd["wx"].ToString(), out wavelengths_X);
                }
                if (jd.ContainsKey("wy"))
                {
                    float.TryParse(jd["wy"].ToString(), out wavelengths_Y);
                }
                if (jd.ContainsKey("wz"))
                {
                    float.TryParse(jd["wz"].ToString(), out wavelengths_Z);
                }
                if (jd.ContainsKey("si"))
                {
                    float.TryParse(jd["si"].ToString(), out star_Intensity);
                }
                if (jd.ContainsKey("os"))
                {
                    float.TryParse(jd["os"].ToString(), out outer_space_Intensity);
                }
                if (jd.ContainsKey("mc"))
                {
                    float.TryParse(jd["mc"].ToString(), out moon_Inner_Corona);
                }
                if (jd.ContainsKey("mo"))
                {
                    float.TryParse(jd["mo"].ToString(), out moon_Outer_Corona);
                }
                if (jd.ContainsKey("ms"))
                {
                    float.TryParse(jd["ms"].ToString(), out moonSize);
                }
                UpdateValue();
            }
            catch(System.Exception e)
            {
                // Any exception, for instance from a jd that is not a JSON object, is only logged.
                // Fields read before the failure keep their new values but UpdateValue is skipped,
                // so the fields and Sky can disagree until the next UpdateValue.
                Debug.Log(e);
            }
        }


        /// <summary>
        /// Parses the text with JsonMapper, then applies the same key-by-key rules as the JsonData
        /// overload; the two bodies are separate copies, so a key added to one must also be added
        /// to the other.
        /// </summary>
        public void LoadJson(string json)
        {
            try
            {
                // Malformed text throws here, before any field is touched, so a bad string only
                // logs the error and changes nothing.
                JsonData jd = JsonMapper.ToObject(json);
                if (jd.ContainsKey("tl"))
                {
                    float.TryParse(jd["tl"].ToString(), out timelineValue);
                }
                if (jd.ContainsKey("sd"))
                {
                    float.TryParse(jd["sd"].ToString(), out sunDirection);
                }
                if (jd.ContainsKey("ex"))
                {
                    float.TryParse(jd["ex"].ToString(), out exposure);
                }
                if (jd.ContainsKey("rs"))
                {
                    float.TryParse(jd["rs"].ToString(), out rayleigh);
                }
                if (jd.ContainsKey("mi"))
                {
                    float.TryParse(jd["mi"].ToString(), out mie_Scattering);
                }
                if (jd.ContainsKey("sa"))
                {
                    float.TryParse(jd["sa"].ToString(), out sun_anisotropy_Factor);
                }
                if (jd.ContainsKey("ss"))
                {
                    float.TryParse(jd["ss"].ToString(), out sunSize);
                }
                if (jd.ContainsKey("wx"))
                {
                    float.TryParse(jd["wx"].ToString(), out wavelengths_X);
                }
                if (jd.ContainsKey("wy"))
                {
                    float.TryParse(jd["wy"].ToString(), out wavelengths_Y);
                }
                if (jd.ContainsKey("wz"))
                {
                    float.TryParse(jd["wz"].ToString(), out wavelengths_Z);
                }
                if (jd.ContainsKey("si"))
                {
                    float.TryParse(jd["si"].ToString(), out star_Intensity);
                }
                if (jd.ContainsKey("os"))
                {
                    float.TryParse(jd["os"].ToString(), out outer_space_Intensity);
                }
                if (jd.ContainsKey("mc"))
                {
                    float.TryParse(jd["mc"].ToString(), out moon_Inner_Corona);
                }
                if (jd.ContainsKey("mo"))
                {
                    float.TryParse(jd["mo"].ToString(), out moon_Outer_Corona);
                }
                if (jd.ContainsKey("ms"))
                {
                    float.TryParse(jd["ms"].ToString(), out moonSize);
                }
                UpdateValue();
            }
            catch(System.Exception e)
            {
                Debug.Log(e);
            }
        }
    }
}
