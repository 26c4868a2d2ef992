// Stand-in for GTFO-API, the modding library of the game. Not the real library: events sent to the
// other players are recorded for the host side to read, and the host side delivers the peers' events.
using SNetwork;
using System;
using System.Collections.Generic;

namespace GTFO.API;

public static class NetworkAPI
{
    private static readonly Dictionary<string, Delegate> s_Handlers = new();

    /// <summary>
    /// Host side: every event handed to the other players, in order.
    /// </summary>
    public static readonly List<(string Name, object Payload)> Sent = new();

    public static void RegisterEvent<T>(string eventName, Action<ulong, T> onReceive) where T : struct
    {
        s_Handlers[eventName] = onReceive;
    }

    public static void InvokeEvent<T>(string eventName, T payload, SNet_ChannelType channelType) where T : struct
    {
        Sent.Add((eventName, payload));
    }

    /// <summary>
    /// Host side: a peer's event arrives from its sender id.
    /// </summary>
    public static void Receive<T>(string eventName, ulong senderId, T payload) where T : struct
    {
        ((Action<ulong, T>)s_Handlers[eventName])(senderId, payload);
    }
}

public static class AssetAPI
{
    public static event Action OnImplReady;

    /// <summary>
    /// Host side: the game's assets are loaded.
    /// </summary>
    public static void RaiseImplReady() => OnImplReady?.Invoke();
}
