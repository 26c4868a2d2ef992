/*
 * Stores customization data per lobby slot and applies it to player models. Awake builds the local
 * payload from the config and subscribes to Patch's events. On a status change, all stored data is
 * cleared, the local entry is stored under its lobby index, and a request is broadcast; peers
 * answer through OnRequestData, and OnRecieveData keeps the first reply from each sender. When the
 * game finds a model's helmet lights, ApplyCustomizationData styles it with that slot's data.
 */
using GTFO.API;
using HarmonyLib;
using SNetwork;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace tupac;

/// <summary>
/// Network payload sent with SendCustomData; playerIndex is the sender's own position in
/// LobbyPlayers, and the receiver uses it as its dictionary key.
/// </summary>
public struct pCustomizationData
{
    public int playerIndex;

    public bool MaskLightsEnabled;
    public Color MaskLightColor;
    public float MaskLightIntensity;

    public Color GlassColor;
    public float GlassAlpha;
    public bool OpaqueGlass;

    public float PlayerScale;

    public Color SkinColor;
}

public class TupacManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static network handlers reach instance state only through this field.
    /// </summary>
    public static TupacManager Current;

    private pCustomizationData m_LocalCustomizationData;

    private Dictionary<int, pCustomizationData> m_lobbyCustomizationData = new();

    /// <summary>
    /// Sender ids that have already answered since the last RequestData, which clears the list.
    /// </summary>
    private List<ulong> m_CachedUsers = new();

    public TupacManager(IntPtr value) : base(value) { }

    public void Awake()
    {
        Current = this;
        // Convert config to local editable data

        ColorUtility.TryParseHtmlString(EntryPoint.s_Config.MaskLightColor, out Color maskLightColor);
        ColorUtility.TryParseHtmlString(EntryPoint.s_Config.GlassColor, out Color glassColor);
        ColorUtility.TryParseHtmlString(EntryPoint.s_Config.SkinColor, out Color skinColor);
        // TryParseHtmlString's result is ignored, so an unparsable string is not reported. For
        // example, a PlayerSize of 2.0 clamps to 1.15 and 0.5 clamps to 0.85; GlassIntensity
        // scales every channel of the glass color, alpha included, because Color multiplication is
        // component-wise.
        m_LocalCustomizationData = new()
        {
            MaskLightsEnabled = EntryPoint.s_Config.MaskLightsEnabled,
            MaskLightColor = maskLightColor,
            MaskLightIntensity = Math.Clamp(EntryPoint.s_Config.MaskLightIntensity, 0.0f, 5.0f),
            GlassColor = glassColor * EntryPoint.s_Config.GlassIntensity,
            GlassAlpha = Math.Clamp(EntryPoint.s_Config.GlassAlpha, 0, 255),
            OpaqueGlass = EntryPoint.s_Config.GlassOpaque,
            PlayerScale = Math.Clamp(EntryPoint.s_Config.PlayerSize, 0.85f, 1.15f),
            SkinColor = skinColor
        };

        m_LocalCustomizationData.GlassColor = m_LocalCustomizationData.GlassColor.AlphaMultiplied(1.15f);

        Patch.a_OnFindGFXParts += ApplyCustomizationData;
        Patch.a_OnLobbyPlayerStatusChange += RequestData;
        Patch.a_OnCreateLobby += OnCreateLobby;

        // Until RequestData or OnCreateLobby runs, the local data is assumed to sit at lobby index
        // 0.
        m_lobbyCustomizationData.Add(0, m_LocalCustomizationData);
    }

    public void Start()
    {
    }

    public void Update()
    {
    }

    /// <summary>
    /// Runs on every lobby status change: it recomputes the local index, drops all remote data and
    /// the answered-sender list, then asks peers to resend their data.
    /// </summary>
    public void RequestData()
    {
        int localIdx = SNet.LobbyPlayers.IndexOf(SNet.LocalPlayer);
        
        m_LocalCustomizationData.playerIndex = localIdx;

        m_lobbyCustomizationData.Clear();
        m_lobbyCustomizationData.Add(localIdx, m_LocalCustomizationData);
        m_CachedUsers.Clear();

        // OnRequestData never reads the int payload; only the event itself matters.
        NetworkAPI.InvokeEvent("RequestCustomData", 0, SNet_ChannelType.GameOrderCritical);
    }

    public void OnCreateLobby()
    {
        m_lobbyCustomizationData.Clear();
        m_lobbyCustomizationData.Add(0, m_LocalCustomizationData);
    }

    /// <summary>
    /// The local index is refreshed before broadcasting, so the receiver files the data under this
    /// player's current lobby position.
    /// </summary>
    public static void OnRequestData(ulong senderId, int payload)
    {
        Current.m_LocalCustomizationData.playerIndex = SNet.LobbyPlayers.IndexOf(SNet.LocalPlayer);
        NetworkAPI.InvokeEvent("SendCustomData", Current.m_LocalCustomizationData, SNet_ChannelType.GameOrderCritical);
    }

    public static void OnRecieveData(ulong senderId, pCustomizationData data)
    {
        // Only the first payload from each sender id since the last request is accepted. Later
        // payloads from the same id are ignored.
        if (Current.m_CachedUsers.Contains(senderId)) return;

        Current.m_CachedUsers.Add(senderId);

        TupacLogger.Info($"Recieved custom data from player {senderId}. Registering");

        // Entries are keyed by the index the sender put in the payload, not by senderId; a payload
        // with playerIndex 2 replaces whatever slot 2 held.
        if (!Current.m_lobbyCustomizationData.ContainsKey(data.playerIndex))
        {
            Current.m_lobbyCustomizationData.Add(data.playerIndex, data);
        }
        else
        {
            Current.m_lobbyCustomizationData[data.playerIndex] = data;
        }
    }

    public void ApplyCustomizationData(PlayerSyncModelData instance, int playerIndex)
    {
        // Slots with no stored data are skipped, which leaves that model untouched.
        if (!m_lobbyCustomizationData.ContainsKey(playerIndex)) return;

        var data = m_lobbyCustomizationData[playerIndex];

        // Apply helmet light settings
        foreach (var lightKVP in instance.m_helmetLights)
        {
            var light = lightKVP.key;
            if (light == null) continue;

            if (data.MaskLightsEnabled)
            {
                light.color = data.MaskLightColor;
                light.intensity = data.MaskLightIntensity;
            }
            else
            {
                // Unlike in Tupac, a disabled light is also set to black.
                light.color = Color.black;
                light.intensity = 0.0f;
            }
        }

        // Apply mask glass
        foreach (var maskPart in instance.m_gfxHead)
        {
            if (maskPart == null) continue;

            foreach (var renderer in maskPart.GetComponentsInChildren<Renderer>())
            {
                if (renderer == null) continue;

                foreach (var mat in renderer.materials)
                {
                    if (Tupac.s_GlassShaders.Contains(mat.shader.name))
                    {
                        mat.SetColor("_Color", data.GlassColor);
                        if (!data.OpaqueGlass)
                        {
                            mat.SetFloat("_FresnelAlpha", data.GlassAlpha);
                        }
                        else
                        {
                            // Opaque glass ignores GlassAlpha and sets the fresnel alpha to
                            // float.MaxValue.
                            mat.SetFloat("_FresnelAlpha", float.MaxValue);
                        }
                    }
                }
            }

            // The face color is applied only when this mask part carries a PlayerFaceController,
            // and every matching face material is recolored.
            var faceCon = maskPart.GetComponent<PlayerFaceController>();
            if (faceCon != null)
            {
                foreach(var mat in faceCon.m_headRenderer.materials)
                {
                    if (mat.name.Contains("face", StringComparison.OrdinalIgnoreCase))
                    {
                        mat.color = data.SkinColor;
                    }
                }
            }
        }

        // Apply scale
        instance.transform.localScale = Vector3.one * data.PlayerScale;
    }
}
