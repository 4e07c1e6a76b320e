/*
 * Forwards messages to a BepInEx log source set by Init; before Init, the null-conditional calls
 * make every method do nothing.
 */
using BepInEx.Logging;

namespace EvriNia
{
    public static class Log
    {
        private static ManualLogSource _logSource;

        public static void Init(ManualLogSource logSource) => _logSource = logSource;

        public static void Debug(object data) => _logSource?.LogDebug(data);
        public static void Warning(object data) => _logSource?.LogWarning(data);
        public static void Error(object data) => _logSource?.LogError(data);
    }
}
