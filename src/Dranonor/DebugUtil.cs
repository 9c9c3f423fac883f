using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// How much a log line matters; written in front of the line.
    /// </summary>
    public enum LogLevel
    {
        Low = 0,
        Middle = 1,
        High = 2,
    }

    /// <summary>
    /// How serious an error is; written in front of the line.
    /// </summary>
    public enum LogErrorLevel
    {
        Low = 0,
        Middle = 1,
        High = 2,
    }

    /// <summary>
    /// Logging with a level, on top of the engine log.
    /// </summary>
    public static class DebugUtil
    {
        public static void Log(string msg, LogLevel level)
        {
            Debug.Log("[" + level + "] " + msg);
        }

        public static void LogError(string msg, LogErrorLevel level)
        {
            Debug.LogError("[" + level + "] " + msg);
        }
    }
}
