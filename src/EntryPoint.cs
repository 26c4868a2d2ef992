/*
 * Plugin startup: Load applies every Harmony patch in the assembly, reads the JSON settings file
 * or writes a default one, registers the two network events handled by TupacManager, and defers
 * creating the manager until the asset layer reports ready. The config must be loaded here first,
 * because TupacManager.Awake reads s_Config when OnImplReady adds the component.
 */
using BepInEx;
using BepInEx.IL2CPP;
using GTFO.API;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using System;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace tupac;

[BepInPlugin("com.ixlevel.tupac", "tupac", "0.1.2")]
public class EntryPoint : BasePlugin
{
    public static TupacManager s_tupacManager;

    public static TupacConfig s_Config;

    private Harmony m_Harmony;

    public override void Load()
    {
        m_Harmony = new Harmony("com.ixlevel.tupac");
        m_Harmony.PatchAll();

        TupacLogger.Verbose("Applied all patches!");

        // The settings file sits under the per-user application-data folder, so its location does
        // not depend on where the game is installed.
        var configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GTFO-Modding/Frog/Tupac.json");

        var options = new JsonSerializerOptions()
        {
            WriteIndented = true,
            AllowTrailingCommas = true,
        };

        if (File.Exists(configPath))
        {
            s_Config = JsonSerializer.Deserialize<TupacConfig>(File.ReadAllText(configPath), options);
        }
        else
        {
            // With no file present, the defaults are written out so the user has a file to edit,
            // and this run uses those defaults.
            s_Config = new TupacConfig();
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            File.WriteAllText(configPath, JsonSerializer.Serialize(s_Config, options));
        }

        NetworkAPI.RegisterEvent<int>("RequestCustomData", TupacManager.OnRequestData);
        NetworkAPI.RegisterEvent<pCustomizationData>("SendCustomData", TupacManager.OnRecieveData);

        AssetAPI.OnImplReady += OnImplReady;
    }

    /// <summary>
    /// The injected types have to be registered with Il2Cpp before AddComponent can create them.
    /// </summary>
    public void OnImplReady()
    {
        ClassInjector.RegisterTypeInIl2Cpp<TupacManager>();
        ClassInjector.RegisterTypeInIl2Cpp<Tupac>();
        s_tupacManager = new GameObject("Tupac").AddComponent<TupacManager>();        
    }
}
