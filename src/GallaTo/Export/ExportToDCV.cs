/*
 * Serializes the current Dranonor world into LitJson data through a version-specific world wrapper
 * chosen from Version.CurVer, adds a VERSIONINFO block, and returns the JSON text or writes it to
 * an Export folder. Each string method builds a fresh wrapper, has one of its export methods fill
 * a JsonData passed by reference, then calls AddVersionInfo. Each file method calls its string
 * counterpart and writes the result to disk.
 */
using UnityEngine;
using System.IO;
using GallaTo.Export.Class_3;
using GallaTo.Export.Class_4;
using Dranonor;
using LitJson;
using GallaTo.Export.Class_GALVORIO;


namespace GallaTo.Export
{
	class ExportToDCV
	{
		public ExportToDCV()
		{ }
		/// <summary>
		/// The text goes to an Export folder beside the Assets folder, which is created first if
		/// missing. The file name is the local time to the second, so two exports in the same
		/// second target the same file and the later one replaces it.
		/// </summary>
		public static void ExportToFile()
		{
			string str = ExportToString();
			//导出到文本文件
			if (!Directory.Exists(Application.dataPath + "/../Export/"))
			{
				Directory.CreateDirectory(Application.dataPath + "/../Export/");
			}
			string filename = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".json";
			StreamWriter sw = new StreamWriter(Application.dataPath + "/../Export/" + filename);
			sw.WriteLine(str);
			sw.Close();
		}

		public static void ExportCadToFile()
		{
			// The world built here is not used; the CAD data comes from the GALVORIO world's
			// Current instance whatever the configured version is.
			BaseClass exportWorldClass = GetExportWorld();

			var btr = new JsonData();
			GallaTo.Export.Class_GALVORIO.World.Current.ExportCadData(ref btr);
			AddVersionInfo(ref btr);
			string str = btr.ToJson();

			//导出到文本文件
			if (!Directory.Exists(Application.dataPath + "/../Export/"))
			{
				Directory.CreateDirectory(Application.dataPath + "/../Export/");
			}
			// The name is fixed, so each CAD export replaces the previous cad.json.
			var filename = "cad.json";
			StreamWriter sw = new StreamWriter(Application.dataPath + "/../Export/" + filename);
			sw.WriteLine(str);
			sw.Close();
		}

		public static string ExportToString()
		{
			BaseClass exportWorldClass = GetExportWorld();

			var btr = new JsonData();
			// The wrapper fills btr in place. AddVersionInfo then adds a VERSIONINFO key to that
			// same object before it is serialized.
			exportWorldClass.Export(ref btr);
			AddVersionInfo(ref btr);
			return btr.ToJson();

		}

		public static string ExportOnlyBuildingsToString()
		{
			BaseClass exportWorldClass = GetExportWorld();

			var btr = new JsonData();
			exportWorldClass.ExportOnlyBuildings(ref btr);
			AddVersionInfo(ref btr);
			return btr.ToJson();
		}
		public static void ExportOnlyBuildingsToFile()
		{
			string str = ExportOnlyBuildingsToString();
			//导出到文本文件
			if (!Directory.Exists(Application.dataPath + "/Export/"))
			{
				Directory.CreateDirectory(Application.dataPath + "/Export/");

			}
			string filename = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".json";
			StreamWriter sw = new StreamWriter(Application.dataPath + "/Export/" + filename);
			sw.WriteLine(str);
			sw.Close();
		}
		public static string ExportLayoutToString()
		{
			BaseClass exportWorldClass = GetExportWorld();
			var btr = new JsonData();
			exportWorldClass.ExportLayout(ref btr);
			AddVersionInfo(ref btr);
			return btr.ToJson();
		}

		public static void ExportLayoutToFile()
		{
			string str = ExportLayoutToString();

			if (!Directory.Exists(Application.dataPath + "/../Export/"))
			{
				Directory.CreateDirectory(Application.dataPath + "/../Export/");
			}
			string filename = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".json";
			StreamWriter sw = new StreamWriter(Application.dataPath + "/../Export/" + filename);
			sw.WriteLine(str);
			sw.Close();

		}


		/// <summary>
		/// A new wrapper around Dranonor.World.current is built on every call, and none is cached.
		/// </summary>
		private static BaseClass GetExportWorld()
		{
			BaseClass theExportWorld = null;
			// Returns null for any version other than Ver3, Ver4 and VerGALVORIO, so every export
			// caller would throw on the Export call that follows.
			switch (Version.CurVer)
			{
				case Version.Versions.Ver3:

					theExportWorld = new Class_3.World(Dranonor.World.current);

					return theExportWorld;
				case Version.Versions.Ver4:

					theExportWorld = new Class_4.World(Dranonor.World.current);
					return theExportWorld;
				case Version.Versions.VerGALVORIO:
					theExportWorld = new Class_GALVORIO.World(Dranonor.World.current);
					return theExportWorld;
				default:
					return null;

			}
		}

		//添加版本信息
		public static void AddVersionInfo(ref JsonData data)
		{
			JsonData versionInfo = new JsonData();
			// Every version except Ver3, VerGALVORIO included, is stamped as "4.0".
			if (Version.CurVer == Version.Versions.Ver3)
			{
				// Inner key names pass through LanguageE.get, so their written text depends on
				// that lookup. Only the outer VERSIONINFO key is fixed.
				versionInfo[LanguageE.get("版本")] = "3.0";
			}
			else
			{
				versionInfo[LanguageE.get("版本")] = "4.0";
			}
			// The source name and source version are constants, identical in every export.
			versionInfo[LanguageE.get("数据来源")] = "UBUILDER";
			versionInfo[LanguageE.get("来源版本")] = "0.8";
			data["VERSIONINFO"] = versionInfo;
		}
	}
}
