/*
 * Wraps one BepInEx log source named OldBioADS, which the static constructor registers once, and
 * forwards messages at the message, debug and error levels.
 */
using BepInEx.Logging;
using Player;

namespace OldBioADS
{
    internal static class OldBioADSLogger
    {
        private static readonly ManualLogSource _logger;
        static OldBioADSLogger()
        {
            _logger = new("OldBioADS");
            Logger.Sources.Add(_logger);
        }


        private static string Format(object msg) => msg.ToString();

        /// <summary>
        /// Info writes at the Message level rather than at Info.
        /// </summary>
        public static void Info(object data)
            => _logger.LogMessage(Format(data));
        /// <summary>
        /// Verbose writes nothing, so calls to it are dropped.
        /// </summary>
        public static void Verbose(object data)
        {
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
}
