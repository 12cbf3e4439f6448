/*
 * Static logging wrapper that creates one BepInEx log source on first use and registers it with
 * Logger.Sources; Info logs at message level, and Verbose discards its input.
 */
using BepInEx.Logging;

namespace BulletWeaponPlus {
    internal static class L {
        private static readonly ManualLogSource _logger;

        static L() {
            _logger = new ManualLogSource("BulletWeaponPlus");
            Logger.Sources.Add(_logger);
        }

        private static string Format(object msg) {
            return (msg).ToString();
        }

        public static void Info(object data) { _logger.LogMessage(Format(data)); }
        public static void Verbose(object data) { }
        public static void Debug(object data) { _logger.LogDebug(Format(data)); }
        public static void Error(object data) { _logger.LogError(Format(data)); }
    }
}
