/*
 * A component that holds one customization payload and applies it to the player model it is
 * attached to: helmet lights, glass materials, the face material's color and a uniform scale.
 * Start must run before ApplyCustomizationData, since it caches the model data and face material
 * that the apply step reads. s_GlassShaders is also used by TupacManager to decide which materials
 * count as glass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace tupac;

public class Tupac : MonoBehaviour
{
    public pCustomizationData CustomizationData;        

    public static List<string> s_GlassShaders = new()
    {
        "GTFO/Glass",
        "GTFO/RefractiveGlass",
        "GTFO/Glass_DoubleSided",
        "GTFO/TankGlass"
    };

    private PlayerSyncModelData m_ModelData;

    private PlayerFaceController m_FaceController;

    private Material m_FaceMat = null;

    /// <summary>
    /// Il2CppInterop needs this pointer constructor so the injected type can be wrapped when the
    /// native side creates it.
    /// </summary>
    public Tupac(IntPtr value) : base(value) { }

    public void Awake()
    {
    }

    public void Start()
    {
        m_ModelData = GetComponent<PlayerSyncModelData>();
        m_FaceController = GetComponent<PlayerFaceController>();
        if (m_FaceController != null)
        {
            foreach (var mat in m_FaceController.m_headRenderer.materials)
            {
                // Any material whose name contains "face", ignoring case, matches; when several
                // match, the last one is kept.
                if (mat.name.Contains("face", StringComparison.OrdinalIgnoreCase))
                {
                    m_FaceMat = mat;
                }
            }
        }
    }

    public void Update()
    {
    }

    public void ApplyCustomizationData(pCustomizationData data)
    {
        CustomizationData = data;
        ApplyCustomizationData();
    }

    public void ApplyCustomizationData()
    {      
        // Apply helmet light settings
        foreach (var lightKVP in m_ModelData.m_helmetLights)
        {
            var light = lightKVP.key;
            if (light == null) continue;

            if (CustomizationData.MaskLightsEnabled)
            {
                light.color = CustomizationData.MaskLightColor;
                light.intensity = CustomizationData.MaskLightIntensity;
            }
            else
            {
                // A disabled light keeps its color and only loses its intensity.
                light.intensity = 0.0f;
            }
        }

        // Apply mask glass
        foreach (var maskPart in m_ModelData.m_gfxHead)
        {
            if (maskPart == null) continue;

            foreach (var renderer in maskPart.GetComponentsInChildren<Renderer>())
            {
                if (renderer == null) continue;

                foreach (var mat in renderer.materials)
                {
                    if (s_GlassShaders.Contains(mat.shader.name))
                    {
                        mat.SetColor("_Color", CustomizationData.GlassColor);
                        if (!CustomizationData.OpaqueGlass)
                        {
                            mat.SetFloat("_FresnelAlpha", CustomizationData.GlassAlpha);
                        }
                        else
                        {
                            // Opaque glass ignores GlassAlpha and pushes the fresnel alpha to
                            // float.MaxValue instead.
                            mat.SetFloat("_FresnelAlpha", float.MaxValue);
                        }
                    }
                }
            }
        }

        m_FaceMat.color = CustomizationData.SkinColor;

        // Apply scale
        transform.localScale = Vector3.one * CustomizationData.PlayerScale;
    }
}
