/*
 * Runs the plug-in end to end against the game classes of stubs/. A static constructor sets up one
 * config folder and loads the plug-in once, so every test shares the patches, the manager and
 * whatever looks earlier tests stored. Each test rebuilds the lobby with OnLobbyCreated, then
 * drives joins, list updates and NetworkAPI.Receive events. It reads the outcome from
 * NetworkAPI.Sent, or from models built by the example program after FindHelmetLights has run on
 * them.
 */
using GTFO.API;
using HarmonyLib;
using SNetwork;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using tupac;
using UnityEngine;
using Xunit;
using static example.Program;

namespace tests;

/// <summary>
/// One test a job of ../shared/JOBS.md, then the branches the jobs rest on. The plug-in is loaded
/// once for all tests, from a settings file with trailing commas and values out of range.
/// </summary>
public class JobTests
{
    /// <summary>
    /// The trailing comma has to be accepted. Several values lie out of range: the tests expect
    /// MaskLightIntensity 9 to come out as 5, GlassAlpha 300 as 255 and PlayerSize 3 as scale 1.15,
    /// while the loaded config keeps 3.
    /// </summary>
    private const string k_Settings = """{ "MaskLightsEnabled": true, "MaskLightColor": "#FF8000", "MaskLightIntensity": 9, "GlassColor": "#204080", "GlassIntensity": 2, "GlassAlpha": 300, "PlayerSize": 3, "SkinColor": "#C68642", }""";

    private static readonly string s_SettingsPath;

    /// <summary>
    /// These looks have lights off, opaque glass and slot 1. The loadout test expects them to give
    /// a black light at 0, a fresnel alpha of float.MaxValue and scale 0.9.
    /// </summary>
    private static readonly pCustomizationData s_PeerLooks = new() { playerIndex = 1, MaskLightsEnabled = false, MaskLightColor = new(0f, 1f, 0f, 1f), MaskLightIntensity = 2f, GlassColor = new(0f, 0f, 1f, 1f), GlassAlpha = 9f, OpaqueGlass = true, PlayerScale = 0.9f, SkinColor = new(0.2f, 0.1f, 0f, 1f) };

    /// <summary>
    /// XDG_CONFIG_HOME must be set and the file written before Load, so that Load finds these
    /// settings instead of writing defaults. ImplReady is raised after Load, because the manager
    /// checked at 635 exists only from then on.
    /// </summary>
    static JobTests()
    {
        var home = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        s_SettingsPath = Path.Combine(home, "GTFO-Modding/Frog/Tupac.json");
        Directory.CreateDirectory(Path.GetDirectoryName(s_SettingsPath));
        File.WriteAllText(s_SettingsPath, k_Settings);
        new EntryPoint().Load();
        AssetAPI.RaiseImplReady();
    }

    /// <summary>
    /// Owner is set before FindHelmetLights, since an in-game model is matched to its player
    /// through the agent's Owner.
    /// </summary>
    private static PlayerSyncModelData InGameModel(SNet_Player player)
    {
        var model = Model();
        model.Owner = new PlayerAgent { Owner = player };
        model.FindHelmetLights();
        return model;
    }

    /// <summary>
    /// Joins through the patched OnSessionPlayerAction, so the plug-in sees the lobby change; a
    /// direct list edit, as at 702, bypasses it.
    /// </summary>
    private static SNet_Player Join()
    {
        var player = new SNet_Player();
        SNet_GlobalManager.OnSessionPlayerAction(player, true);
        return player;
    }

    [Fact]
    public void Load_PatchesAndReadsExistingSettingsAsTheyAre()
    {
        // Counts the methods that carry exactly one postfix. The stubbed game marks four methods
        // NoInlining.
        Assert.Equal(4, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Postfixes.Count == 1));
        Assert.Equal(3f, EntryPoint.s_Config.PlayerSize);
        // The file still holds its trailing comma and raw values, so Load did not rewrite it.
        Assert.Equal(k_Settings, File.ReadAllText(s_SettingsPath));
    }

    [Fact]
    public void Start_WritesDefaultSettingsWhenThereAreNone()
    {
        var home = Directory.CreateTempSubdirectory().FullName;
        // A child process starts with fresh static state. Its empty config home has no settings
        // file, so the test expects Load to write the indented defaults of a new TupacConfig.
        var start = new ProcessStartInfo("dotnet", typeof(example.Program).Assembly.Location) { RedirectStandardOutput = true };
        start.Environment["XDG_CONFIG_HOME"] = home;
        using var process = Process.Start(start);
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        Assert.Equal(0, process.ExitCode);
        Assert.Contains("Applied all patches!", output);
        var written = File.ReadAllText(Path.Combine(home, "GTFO-Modding/Frog/Tupac.json"));
        Assert.Equal(JsonSerializer.Serialize(new TupacConfig(), new JsonSerializerOptions { WriteIndented = true }), written);
    }

    [Fact]
    public void ImplReady_CreatesManagerWithClampedLocalLooks()
    {
        Assert.Equal("Tupac", TupacManager.Current.gameObject.name);
        Assert.Same(TupacManager.Current, EntryPoint.s_tupacManager);

        SNet_Core_STEAM.OnLobbyCreated();
        // Any sender's request makes the host reply with its own looks, which are the last entry
        // of Sent.
        NetworkAPI.Receive("RequestCustomData", 100, 0);
        var looks = (pCustomizationData)NetworkAPI.Sent.Last().Payload;

        Assert.Equal(5f, looks.MaskLightIntensity);
        // #204080 is 32, 64, 128 over 255, and GlassIntensity 2 doubles it to 64, 128, 256.
        Assert.Equal(new Color(64 / 255f, 128 / 255f, 256 / 255f, 2.3f), looks.GlassColor);
        Assert.Equal(255f, looks.GlassAlpha);
        Assert.Equal(1.15f, looks.PlayerScale);
    }

    [Fact]
    public void FindHelmetLights_ShowsTheOwnersLooks()
    {
        SNet_Core_STEAM.OnLobbyCreated();
        var model = InGameModel(SNet.LocalPlayer);

        var light = model.m_helmetLights.Single().key;
        // #FF8000 gives 1, 128/255 and 0, and intensity 9 comes out as 5.
        Assert.Equal((new Color(1f, 128 / 255f, 0f, 1f), 5f), (light.color, light.intensity));
        var materials = model.m_gfxHead[0].GetComponent<Renderer>().materials;
        Assert.Equal(new Color(64 / 255f, 128 / 255f, 256 / 255f, 2.3f), materials[0].color);
        Assert.Equal(255f, materials[0].GetFloat("_FresnelAlpha"));
        // The second material stays untouched, so its color is still the empty default.
        Assert.Equal(default, materials[1].color);
        // #C68642 is 198, 134 and 66 over 255.
        Assert.Equal(new Color(198 / 255f, 134 / 255f, 66 / 255f, 1f), materials[2].color);
        Assert.Equal(Vector3.one * 1.15f, model.transform.localScale);
    }

    [Fact]
    public void FindHelmetLights_OnLoadoutFindsOwnerThroughLobbyBar_LightsOffAndOpaqueGlass()
    {
        SNet_Core_STEAM.OnLobbyCreated();
        var loadout = LoadoutScreen();
        Join();
        // On the loadout the model's Owner is null, so the player is found through the bar, which
        // holds the joined player at slot 1. The looks are received after the list update because
        // every update rebuilds the table.
        loadout.UpdatePlayerList();
        NetworkAPI.Receive("SendCustomData", 101, s_PeerLooks);
        var model = loadout.m_playerLobbyBars.Last().m_modelData;
        model.FindHelmetLights();

        var light = model.m_helmetLights.Single().key;
        Assert.Equal((Color.black, 0f), (light.color, light.intensity));
        Assert.Equal(float.MaxValue, model.m_gfxHead[0].GetComponent<Renderer>().materials[0].GetFloat("_FresnelAlpha"));
        Assert.Equal(Vector3.one * 0.9f, model.transform.localScale);
    }

    [Fact]
    public void FindHelmetLights_LeavesModelWithoutLooksAsItIs()
    {
        SNet_Core_STEAM.OnLobbyCreated();
        // Neither a lobby player whose looks never arrived nor a player outside the lobby is
        // touched: the light keeps its default intensity 1 and the scale stays one.
        var withoutLooks = InGameModel(Join());
        var notInLobby = InGameModel(new SNet_Player());

        foreach (var model in new[] { withoutLooks, notInLobby })
        {
            Assert.Equal(1f, model.m_helmetLights.Single().key.intensity);
            Assert.Equal(Vector3.one, model.transform.localScale);
        }
    }

    [Fact]
    public void LobbyChange_RequestsLooksAndDropsThoseOfPlayersWhoLeft()
    {
        SNet_Core_STEAM.OnLobbyCreated();
        var loadout = LoadoutScreen();
        var gone = Join();
        NetworkAPI.Receive("SendCustomData", 102, s_PeerLooks);
        // Removing the player directly sends nothing. The Join at 705 must still drop the slot-1
        // looks that sender 102 stored.
        SNet.LobbyPlayers.Remove(gone);
        NetworkAPI.Sent.Clear();

        var joined = Join();
        Assert.Equal(Vector3.one, InGameModel(joined).transform.localScale);
        NetworkAPI.Receive("SendCustomData", 103, s_PeerLooks);
        // The update rebuilds the table, so the looks received at 707 are dropped and have to
        // arrive again at 710. Both requests in Sent come from the join and this update.
        loadout.UpdatePlayerList();
        Assert.Equal(Vector3.one, InGameModel(joined).transform.localScale);
        NetworkAPI.Receive("SendCustomData", 103, s_PeerLooks);
        Assert.Equal(Vector3.one * 0.9f, InGameModel(joined).transform.localScale);

        Assert.Equal(new[] { "RequestCustomData", "RequestCustomData" }, NetworkAPI.Sent.Select(e => e.Name));
        Assert.Equal(Vector3.one * 1.15f, InGameModel(SNet.LocalPlayer).transform.localScale);
    }

    [Fact]
    public void RequestFromPeer_SendsLocalLooksAtTheCurrentSlot()
    {
        SNet_Core_STEAM.OnLobbyCreated();
        // A player slipped in at slot 0 moves the local player to slot 1. The reply must carry
        // slot 1, so the slot is looked up when the request arrives.
        SNet.LobbyPlayers.Insert(0, new SNet_Player());
        NetworkAPI.Sent.Clear();

        NetworkAPI.Receive("RequestCustomData", 104, 0);

        var (name, payload) = NetworkAPI.Sent.Single();
        Assert.Equal("SendCustomData", name);
        Assert.Equal(1, ((pCustomizationData)payload).playerIndex);
    }

    [Fact]
    public void SendFromPeer_StoresFirstPayloadOfEachSender()
    {
        SNet_Core_STEAM.OnLobbyCreated();
        var peer = Join();
        var log = new StringWriter();
        Console.SetOut(log);

        NetworkAPI.Receive("SendCustomData", 105, s_PeerLooks with { PlayerScale = 0.95f });
        // A second payload from the same sender is ignored. A different sender with the same slot
        // replaces the stored looks, giving 0.9 at 743.
        NetworkAPI.Receive("SendCustomData", 105, s_PeerLooks with { PlayerScale = 1.05f });
        Assert.Equal(Vector3.one * 0.95f, InGameModel(peer).transform.localScale);
        NetworkAPI.Receive("SendCustomData", 106, s_PeerLooks);
        Assert.Equal(Vector3.one * 0.9f, InGameModel(peer).transform.localScale);
        Assert.Contains("Recieved custom data from player 105", log.ToString());
    }

    [Fact]
    public void LobbyCreated_ResetsToLocalLooksAtSlot0()
    {
        SNet_Core_STEAM.OnLobbyCreated();
        SNet.LobbyPlayers.Insert(0, new SNet_Player());
        // Looks for slot 0 are stored while another player holds it. The new lobby at 754 must
        // drop them, so slot 0 shows the local looks again.
        NetworkAPI.Receive("SendCustomData", 107, s_PeerLooks with { playerIndex = 0 });

        SNet_Core_STEAM.OnLobbyCreated();

        Assert.Equal(Vector3.one * 1.15f, InGameModel(SNet.LocalPlayer).transform.localScale);
    }

    [Fact]
    public void Tupac_AppliesLooksToItsModel()
    {
        var model = Model();
        var materials = model.m_gfxHead[0].GetComponent<Renderer>().materials;
        // The model's own GameObject gets a face controller that points at the head renderer,
        // beside the one that Model puts on the head.
        model.gameObject.AddComponent<PlayerFaceController>().m_headRenderer = model.m_gfxHead[0].GetComponent<Renderer>();
        model.Owner = new PlayerAgent();
        model.FindHelmetLights();
        var tupac = model.gameObject.AddComponent<Tupac>();
        // Start is called by hand, because the stub's AddComponent calls only Awake.
        tupac.Start();

        tupac.ApplyCustomizationData(s_PeerLooks with { MaskLightsEnabled = true, OpaqueGlass = false });
        var light = model.m_helmetLights.Single().key;
        Assert.Equal((new Color(0f, 1f, 0f, 1f), 2f), (light.color, light.intensity));
        Assert.Equal((s_PeerLooks.GlassColor, 9f), (materials[0].color, materials[0].GetFloat("_FresnelAlpha")));
        Assert.Equal(s_PeerLooks.SkinColor, materials[2].color);
        Assert.Equal(Vector3.one * 0.9f, model.transform.localScale);

        tupac.ApplyCustomizationData(s_PeerLooks);
        // Applied directly, lights off keeps the earlier green and only sets intensity to 0.
        Assert.Equal((new Color(0f, 1f, 0f, 1f), 0f), (light.color, light.intensity));
    }
}
