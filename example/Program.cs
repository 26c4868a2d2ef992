using CellMenu;
using GTFO.API;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SNetwork;
using System;
using System.Linq;
using tupac;
using UnityEngine;

namespace example;

/// <summary>
/// The start: plays the loader's and the game's part on the stand-ins of stubs/ and sets the plug-in
/// going, then prints what it sent and how each player model looks.
/// </summary>
public static class Program
{
    public static void Main()
    {
        new EntryPoint().Load();
        AssetAPI.RaiseImplReady();

        SNet_Core_STEAM.OnLobbyCreated();
        var loadout = LoadoutScreen();
        var peer = new SNet_Player();
        SNet_GlobalManager.OnSessionPlayerAction(peer, true);
        loadout.UpdatePlayerList();

        // Every lobby change rebuilds the table, so the second player's looks come after the list
        // update: first its own request, then its looks for slot 1.
        const ulong peerId = 76561190000000002;
        NetworkAPI.Receive("RequestCustomData", peerId, 0);
        NetworkAPI.Receive("SendCustomData", peerId, new pCustomizationData
        {
            playerIndex = 1,
            MaskLightsEnabled = true,
            MaskLightColor = new Color(1f, 0.5f, 0f, 1f),
            MaskLightIntensity = 3f,
            GlassColor = new Color(0f, 0.6f, 1f, 1f),
            GlassAlpha = 128f,
            PlayerScale = 1.1f,
            SkinColor = new Color(0.45f, 0.3f, 0.2f, 1f)
        });
        foreach (var (name, payload) in NetworkAPI.Sent)
        {
            Console.WriteLine(payload is pCustomizationData data ? $"sent {name}: {Describe(data)}" : $"sent {name}");
        }

        foreach (var bar in loadout.m_playerLobbyBars)
        {
            bar.m_modelData.FindHelmetLights();
            Print($"loadout, slot {SNet.LobbyPlayers.IndexOf(bar.m_player)}", bar.m_modelData);
        }

        var inGame = Model();
        inGame.Owner = new PlayerAgent { Owner = SNet.LocalPlayer };
        inGame.FindHelmetLights();
        Print("in game, local player", inGame);
    }

    /// <summary>
    /// The loadout screen with a lobby bar, and its model, for each of two players.
    /// </summary>
    public static CM_PageLoadout LoadoutScreen()
    {
        var bars = Enumerable.Range(0, 2).Select(_ => new CM_PlayerLobbyBar { m_modelData = Model() }).ToArray();
        return CM_PageLoadout.Current = new CM_PageLoadout { m_playerLobbyBars = new(bars) };
    }

    /// <summary>
    /// A player model with one head part: a helmet light, and a renderer with a glass material, a
    /// material on another shader and a face material under a face controller.
    /// </summary>
    public static PlayerSyncModelData Model()
    {
        var head = new GameObject("Head");
        var renderer = head.AddComponent<Renderer>();
        renderer.materials = new[]
        {
            new Material(new Shader { name = "GTFO/Glass" }) { name = "Visor" },
            new Material(new Shader { name = "GTFO/Standard" }) { name = "Suit" },
            new Material(new Shader { name = "GTFO/Standard" }) { name = "Face" },
        };
        head.AddComponent<PlayerFaceController>().m_headRenderer = renderer;
        var light = new GameObject("HelmetLight");
        light.AddComponent<Light>();
        light.transform.SetParent(head.transform);

        var model = new GameObject("PlayerModel").AddComponent<PlayerSyncModelData>();
        head.transform.SetParent(model.transform);
        model.m_gfxHead.Add(head);
        return model;
    }

    private static string Describe(pCustomizationData data) =>
        $"slot {data.playerIndex}, lights {(data.MaskLightsEnabled ? "on" : "off")} {data.MaskLightColor} x{data.MaskLightIntensity}, " +
        $"glass {data.GlassColor} alpha {data.GlassAlpha}{(data.OpaqueGlass ? " opaque" : "")}, scale {data.PlayerScale}, skin {data.SkinColor}";

    private static void Print(string title, PlayerSyncModelData model)
    {
        var light = model.m_helmetLights[0].key;
        var materials = model.m_gfxHead[0].GetComponent<Renderer>().materials;
        Console.WriteLine($"{title}:\n  helmet light {light.color} x{light.intensity}\n" +
            $"  glass {materials[0].color}, fresnel alpha {materials[0].GetFloat("_FresnelAlpha")}\n" +
            $"  other material {materials[1].color}\n  skin {materials[2].color}\n  scale {model.transform.localScale}");
    }
}
