// Adapter beside the LitJson package (0.19): the project was written against a LitJson build that
// exposes a JSON object's entries as JsonData.Inst_Object. This supplies that property over the
// package's own JsonData: the object's own dictionary of entries (null when the value is no object).
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LitJson;

/// <summary>
/// In the global namespace, so that Inst_Object is found wherever JsonData is, as a member would be
/// (some files name LitJson.JsonData without importing LitJson).
/// </summary>
public static class LitJsonDataAdapter
{
    [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "inst_object")]
    private static extern ref IDictionary<string, JsonData> InstObject(JsonData data);

    extension(JsonData data)
    {
        /// <summary>The entries of a JSON object, keyed by name; null if the value is not an object.</summary>
        public JsonObjectEntries Inst_Object
        {
            get
            {
                ref IDictionary<string, JsonData> entries = ref InstObject(data);
                if (entries == null) return null;
                JsonObjectEntries own = entries as JsonObjectEntries;
                if (own == null)
                {
                    // Put the view in the place of the package's dictionary once, so the
                    // JsonData and the view share the same entries from then on.
                    own = new JsonObjectEntries(data, entries);
                    entries = own;
                }
                return own;
            }
        }
    }
}

namespace LitJson
{
    /// <summary>
    /// A JSON object's entries. It is the JsonData's own dictionary; an entry added through it is
    /// added to the JsonData too, so that the JsonData writes it out and lists it in order.
    /// </summary>
    public class JsonObjectEntries : Dictionary<string, JsonData>
    {
        private readonly JsonData owner;

        internal JsonObjectEntries(JsonData owner, IDictionary<string, JsonData> entries) : base(entries)
        {
            this.owner = owner;
        }

        public new void Add(string key, JsonData value)
        {
            // The JsonData adds to this dictionary and to its list of entries in order.
            ((IDictionary)owner).Add(key, value);
        }
    }
}
