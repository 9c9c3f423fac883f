/*
 * Holds seven keyword strings as public static fields and in a lookup table the static constructor
 * builds once; isRegType tests a string against that table by exact, case-sensitive key. The table
 * is filled from literals, so reassigning the public fields does not change what isRegType
 * accepts.
 */
using System.Collections.Generic;

namespace Dranonor
{
	public class RegType
	{
        public static string OBJECT = "OBJECT";
        public static string CLASSID = "CLASSID";
        public static string ATTRIBUTE = "ATTRIBUTE";
        public static string FUNCTION = "FUNCTION";
        public static string AND = "AND";
        public static string OR = "OR";
        public static string NOT = "NOT";
		static Dictionary<string, string> _lib;
		
		public RegType ()
		{
			
		}
		
		static RegType ()
		{
			Dictionary<string, string> tmepLib = new Dictionary<string, string> ();
            tmepLib.Add("OBJECT", "OBJECT");
            tmepLib.Add("CLASSID", "CLASSID");
            tmepLib.Add("ATTRIBUTE", "ATTRIBUTE");
            tmepLib.Add("FUNCTION", "FUNCTION");
            tmepLib.Add("AND", "AND");
            tmepLib.Add("OR", "OR");
            tmepLib.Add("NOT", "NOT");
			_lib = tmepLib;
		}
		
		public static bool isRegType (string str)
		{
			return _lib.ContainsKey (str);
		}
	}
}
