/*
 * Holds three static version strings, one each for the all, split and JSON export modes.
 */
using UnityEngine;

namespace Unity2GLTFExport
{
    public class VersionManager
    {
        public static string AllExportVersion = "1.1.0";
        public static string SplitExportVersion = "2.1.1";
        public static string JsonExportVersion = "3.0.0";
    }
}
