/*
 * Settings read from and written to the JSON file; the colors are HTML color strings, and
 * TupacManager.Awake parses them and clamps the numeric values.
 */
namespace tupac;

public class TupacConfig
{
    public bool MaskLightsEnabled { get; set; }
    public string MaskLightColor { get; set; } = "#FFFFFF";
    public float MaskLightIntensity { get; set; } = 0.25f;
    public string GlassColor { get; set; } = "#361d18";
    public float GlassIntensity { get; set; } = 1.0f;
    public bool GlassOpaque { get; set; }
    public float GlassAlpha { get; set; }
    public float PlayerSize { get; set; } = 1.0f;
    public string SkinColor { get; set; } = "#FFFFFF";
}
