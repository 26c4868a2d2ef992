/*
 * Harmony postfixes that turn game callbacks into plain C# events for TupacManager to subscribe
 * to. FindHelmetLights works out which lobby slot owns a model and reports that index, while
 * session player actions and loadout list refreshes both raise the same status-change event.
 */
using CellMenu;
using HarmonyLib;
using SNetwork;
using System;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace tupac;

[HarmonyPatch]
public class Patch
{
    public static event Action<PlayerSyncModelData, int> a_OnFindGFXParts;
    public static event Action a_OnLobbyPlayerStatusChange;
    public static event Action a_OnCreateLobby;

    [HarmonyPostfix]
    [HarmonyPatch(typeof(PlayerSyncModelData), "FindHelmetLights")]
    public static void FindHelmetLights(PlayerSyncModelData __instance)
    {
        if (SNet.LobbyPlayers == null)
        {
            return;
        }
        SNet_Player owner = null;
        if (__instance.Owner != null)
        {
            owner = __instance.Owner.Owner;
        }
        else
        {
            // Models in the loadout screen have no owning agent, so the owner is found by matching
            // the lobby bar that holds this model; if several bars match, the last one wins.
            foreach (CM_PlayerLobbyBar item in CM_PageLoadout.Current.m_playerLobbyBars)
            {
                if (item.m_modelData == __instance)
                {
                    owner = item.m_player;
                }
            }
        }
        // The index passed on is the player's position in LobbyPlayers, which is the same key
        // TupacManager stores data under.
        if (owner != null && SNet.LobbyPlayers.Contains(owner))
        {
            a_OnFindGFXParts?.Invoke(__instance, SNet.LobbyPlayers.IndexOf(owner));
        }
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(SNet_GlobalManager), "OnSessionPlayerAction")]
    public static void PlayerStatusChange()
    {
        a_OnLobbyPlayerStatusChange?.Invoke();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(CM_PageLoadout), "UpdatePlayerList")]
    public static void UpdatePlayerList()
    {
        a_OnLobbyPlayerStatusChange?.Invoke();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(SNet_Core_STEAM), "OnLobbyCreated")]
    public static void CreateLobby()
    {
        a_OnCreateLobby?.Invoke();
    }
}
