using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// How much a log line matters. Lines below DebugUtil.MinLogLevel are dropped.
    /// </summary>
    public enum LogLevel
    {
        Low = 0,
        Middle = 1,
        High = 2,
    }

    /// <summary>
    /// How serious an error is. Errors below DebugUtil.MinErrorLevel are written as warnings.
    /// </summary>
    public enum LogErrorLevel
    {
        Low = 0,
        Middle = 1,
        High = 2,
    }

    /// <summary>
    /// Level-filtered logging on top of the engine log.
    /// </summary>
    public static class DebugUtil
    {
        public static LogLevel MinLogLevel = LogLevel.Low;
        public static LogErrorLevel MinErrorLevel = LogErrorLevel.Low;

        public static void Log(string msg, LogLevel level)
        {
            if (level < MinLogLevel)
            {
                return;
            }
            Debug.Log("[" + level + "] " + msg);
        }

        public static void LogError(string msg, LogErrorLevel level)
        {
            if (level < MinErrorLevel)
            {
                Debug.LogWarning("[" + level + "] " + msg);
                return;
            }
            Debug.LogError("[" + level + "] " + msg);
        }
    }
}
