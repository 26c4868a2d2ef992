// Stand-in for the game's own classes. Not the game: a lobby list, the loadout screen and the
// player models, with only the members that the plug-in uses and the host's part needs. The methods
// that the plug-in patches are never inlined, so that the patches always run.
using CellMenu;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SNetwork;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace SNetwork
{
    public class SNet_Player
    {
    }

    public enum SNet_ChannelType
    {
        GameOrderCritical
    }

    public static class SNet
    {
        /// <summary>
        /// The players by lobby slot; null until a lobby exists.
        /// </summary>
        public static List<SNet_Player> LobbyPlayers { get; internal set; }

        public static SNet_Player LocalPlayer { get; } = new();
    }

    public static class SNet_GlobalManager
    {
        /// <summary>
        /// A player joins or leaves the lobby list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnSessionPlayerAction(SNet_Player player, bool joined)
        {
            if (joined)
            {
                SNet.LobbyPlayers.Add(player);
            }
            else
            {
                SNet.LobbyPlayers.Remove(player);
            }
        }
    }

    public static class SNet_Core_STEAM
    {
        /// <summary>
        /// A new lobby holds only the local player.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnLobbyCreated()
        {
            SNet.LobbyPlayers = new() { SNet.LocalPlayer };
        }
    }
}

namespace CellMenu
{
    public class CM_PlayerLobbyBar
    {
        public PlayerSyncModelData m_modelData;

        public SNet_Player m_player;
    }

    public class CM_PageLoadout
    {
        public static CM_PageLoadout Current;

        public Il2CppReferenceArray<CM_PlayerLobbyBar> m_playerLobbyBars;

        /// <summary>
        /// Each bar takes the lobby player of its slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdatePlayerList()
        {
            int slot = 0;
            foreach (var bar in m_playerLobbyBars)
            {
                bar.m_player = slot < SNet.LobbyPlayers.Count ? SNet.LobbyPlayers[slot] : null;
                slot++;
            }
        }
    }
}

public class PlayerAgent
{
    public SNet_Player Owner;
}

public class PlayerSyncModelData : MonoBehaviour
{
    public struct HelmetLight
    {
        public Light key;
    }

    /// <summary>
    /// The agent of the player in game; null on the loadout screen.
    /// </summary>
    public PlayerAgent Owner;

    public List<GameObject> m_gfxHead = new();

    public List<HelmetLight> m_helmetLights = new();

    public PlayerSyncModelData(IntPtr pointer) : base(pointer) { }

    /// <summary>
    /// Collects the lights under the head parts.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FindHelmetLights()
    {
        m_helmetLights.Clear();
        foreach (var part in m_gfxHead)
        {
            foreach (var light in part.GetComponentsInChildren<Light>())
            {
                m_helmetLights.Add(new HelmetLight { key = light });
            }
        }
    }
}

public class PlayerFaceController : MonoBehaviour
{
    public Renderer m_headRenderer;

    public PlayerFaceController(IntPtr pointer) : base(pointer) { }
}
