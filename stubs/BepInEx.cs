// Stand-in for BepInEx, the IL2CPP plug-in loader. Not the real loader: only the members that the
// plug-in calls, with the log written to the console as the loader's console shows it.
using System;
using System.Collections.Generic;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }
}

namespace BepInEx.IL2CPP
{
    public abstract class BasePlugin
    {
        public abstract void Load();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogMessage(object data) => Log("Message", data);

        public void LogDebug(object data) => Log("Debug", data);

        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }

    public static class Logger
    {
        public static List<ManualLogSource> Sources { get; } = new();
    }
}
