/*
 * Stores a scene's render settings in public fields and writes them to Unity's global
 * RenderSettings on Awake and on each OnEnable, so whichever component applied last wins. Grab
 * goes the other way, copying the current global values into the fields by reflection.
 */
using System.Reflection;
using UnityEngine;

public class SceneRenderSettings : MonoBehaviour
{
    public bool fog;
    public Color fogColor;
    public FogMode fogMode;
    public float fogDensity;
    public float fogStartDistance;
    public float fogEndDistance;

    public Color ambientLight;

    public Material skybox;

    public float haloStrength;
    public float flareStrength;

    public LightProbes lightProbes;

    public void Awake()
    {
        Apply();
        // Light probes are copied with Instantiate rather than assigned, and only once in Awake,
        // not in Apply.
        if (lightProbes != null)
            LightmapSettings.lightProbes = (LightProbes) Instantiate(lightProbes);
    }

    public void OnEnable()
    {
        Apply();
    }

    public void Apply()
    {
        RenderSettings.fog = fog;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogMode = fogMode;
        RenderSettings.fogDensity = fogDensity;
        RenderSettings.fogStartDistance = fogStartDistance;
        RenderSettings.fogEndDistance = fogEndDistance;
        RenderSettings.ambientLight = ambientLight;

        RenderSettings.skybox = skybox;

        RenderSettings.haloStrength = haloStrength;
        RenderSettings.flareStrength = flareStrength;
    }

    public void Grab()
    {
        var renderSettingType = typeof (RenderSettings);

        // Each public instance field is matched to a static RenderSettings property of the same
        // name, so an added or renamed field must match a property name or it is logged and
        // skipped.
        foreach (var field in GetType().GetFields())
        {
            // lightProbes has no RenderSettings counterpart and is handled in Awake instead.
            if (field.Name == "lightProbes")
                continue;
            var prop = renderSettingType.GetProperty(field.Name);
            if (prop == null)
            {
                Debug.LogError("Property not found in RenderSettings: " + field.Name);
                continue;
            }
            // A static property, so the target is null and there are no index arguments.
            field.SetValue(this, prop.GetValue(null, null));
        }
    }
}
