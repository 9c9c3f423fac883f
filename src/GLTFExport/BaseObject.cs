/*
 * Base of the export objects. Parse copies identity, transform and properties from a Dranonor
 * scene object. SaveJson writes these as name/value pairs into a JSON object that the caller has
 * already opened. The overrides shown here call the base methods first and then add their own
 * fields.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
namespace GLTFExport
{
    namespace All
    {
        public class BaseObject
        {
            /// <summary>
            /// Reserved property key whose value becomes the type field instead of an entry in the
            /// properties dictionary.
            /// </summary>
            private static string PROP_CLSID = "_TYPE_";
            private static string EXPORT_CLSID = "type";
            private static string EXPORT_NAME = "name";
            private static string EXPORT_ID = "id";
            private static string EXPORT_GLTFID = "gltfid";

            private static string EXPORT_PROP = "properties";

            public string ID;

            public string UserID ;
            public Transform Trans;

            protected Dranonor.BaseObject baseObject;

            protected string clsid;

            public string GLTF_ID = string.Empty;

			public Dictionary<string,string> Properteis = new Dictionary<string, string>();

            /// <summary>
            /// Must run only once per instance: Properteis.Add throws on a key already present, so
            /// a second Parse with the same properties would fail.
            /// </summary>
            public virtual void Parse( Dranonor.BaseObject uBaseObj )
            {
                ID = uBaseObj.ID;
                baseObject = uBaseObj;
                UserID = uBaseObj.UserID;

				Trans = uBaseObj.transform;

				foreach(string pName in uBaseObj.PropertyDict.Keys)
				{
                    if (pName.Equals(PROP_CLSID))
                    {
                        clsid = uBaseObj.PropertyDict[pName];
                    }
                    else
                    {
                        Properteis.Add(pName, uBaseObj.PropertyDict[pName]);
                    }
                }
			}

			/// <summary>
			/// Writes only property names and values, with no object start or end. The id is always
			/// written; name, gltfid and type are written only when non-empty. For example,
			/// PropertyDict {"_TYPE_":"door","w":"90"} gives "type":"door" and
			/// "properties":{"w":"90"}.
			/// </summary>
			public virtual void SaveJson(JsonWriter jsonWriter)
			{
				jsonWriter.WritePropertyName(EXPORT_ID);
				jsonWriter.Write(ID);

                if(!string.IsNullOrEmpty(UserID))
                {
                    jsonWriter.WritePropertyName(EXPORT_NAME);
                    jsonWriter.Write(UserID);
                }

                if (!string.IsNullOrEmpty(GLTF_ID))
                {
                    jsonWriter.WritePropertyName(EXPORT_GLTFID);
                    jsonWriter.Write(GLTF_ID);
                }


                if (!string.IsNullOrEmpty(clsid))
                {
                    jsonWriter.WritePropertyName(EXPORT_CLSID);
                    jsonWriter.Write(clsid);
                }

                if (Properteis.Count > 0)
                {
                    jsonWriter.WritePropertyName(EXPORT_PROP);
                    jsonWriter.WriteObjectStart();
                    foreach (string pName in Properteis.Keys)
                    {
                        jsonWriter.WritePropertyName(pName);
                        jsonWriter.Write(Properteis[pName]);
                    }
                    jsonWriter.WriteObjectEnd();
                }
			}
		}
    }


}
