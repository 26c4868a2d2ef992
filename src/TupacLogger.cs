/*
 * Static wrapper around a single BepInEx log source that is registered on first use; Verbose and
 * Debug both log at debug level, Info logs at message level, and a null argument throws in
 * Format's ToString call.
 */
using BepInEx.Logging;

namespace tupac;

internal static class TupacLogger
{
    private static readonly ManualLogSource _logger;

    static TupacLogger()
    {
        _logger = new ManualLogSource("tupac");
        Logger.Sources.Add(_logger);
    }

    private static string Format(object msg)
    {
        return msg.ToString();
    }

    public static void Info(object data)
    {
        _logger.LogMessage(Format(data));
    }

    public static void Verbose(object data)
    {
        _logger.LogDebug(Format(data));
    }

    public static void Debug(object data)
    {
        _logger.LogDebug(Format(data));
    }

    public static void Error(object data)
    {
        _logger.LogError(Format(data));
    }
}
