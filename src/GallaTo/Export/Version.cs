/*
 * CurVer defaults to Ver3. The Export constants are keys in LanguageE's table, which maps them to
 * "Version", "DataSource" and "FromVersion".
 */
using UnityEngine;
using Dranonor;
using GallaTo;
using UnityEngine.UI;
using System;
namespace GallaTo.Export
{
    public class Version
    {
        public static Versions CurVer = Versions.Ver3;
        public enum Versions
        {
            Ver3 = 0,
            Ver4 = 1,
            VerGALVORIO = 2
        }
        public struct Export
        {
            public const string JSONDATA = "版本";

            public const string DATATYEP = "数据来源";

            public const string DATAVERSION = "来源版本";
        }
    }
}
