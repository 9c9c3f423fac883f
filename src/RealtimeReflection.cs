/*
 * Singleton that configures the ReflectionProbe on its own GameObject in Awake and lets callers
 * swap the probe's custom baked cubemap between a world map and an indoor map.
 */
using UnityEngine;

public class RealtimeReflection : MonoBehaviour
{
    public static RealtimeReflection Instance { get; private set; }

    public ReflectionProbe probe;
    private Camera cam;
    public Cubemap worldTex;
    public Cubemap indoorTex;
    void Awake()
    {
        Instance = this;
        probe = this.gameObject.GetComponent<ReflectionProbe>();
        // A 10000-unit box makes the probe cover the whole scene.
        probe.size = new Vector3(10000, 10000, 10000);
        probe.intensity = 1.32f;
        cam = Camera.main;        
        // Both cubemaps are loaded from Resources; a missing one loads as null.
        worldTex = Resources.Load<Cubemap>("Textures/CubeMaps/CubemapC_skybox");
        indoorTex = Resources.Load<Cubemap>("Textures/CubeMaps/CubemapC");
    }

    public void SetReflectionMap(int index)
    {
        // Index 0 picks the world map, 1 picks the indoor map, and any other value falls back to
        // the world map.
        switch (index)
        {
            case 0:
                probe.customBakedTexture = worldTex;                
                break;
            case 1:
                probe.customBakedTexture = indoorTex;                
                break;
            default:
                probe.customBakedTexture = worldTex;                
                break;
        }
    }

    void Update()
    {  

    }
}
