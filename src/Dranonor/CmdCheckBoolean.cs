using System.Collections;
using LitJson;

namespace Dranonor
{
    /// <summary>
    /// 命令类：检查一个值并把布尔结果写入缓冲区
    /// Reads a value from "fromBuffer" (or takes "value" from the JSON), turns it into a bool and
    /// saves it to "toBuffer", where ExeCheckBoolean picks it up. A bool stays as it is, a number is
    /// true when not 0, a string when it parses as true or is a non-zero number, a list or other
    /// collection when it has items, any other object when it is not null. "not" inverts the
    /// result.
    /// </summary>
    public class CmdCheckBoolean : ObjectCommand
    {
        protected JsonData value;
        protected bool not = false;

        public CmdCheckBoolean()
        {
            dirtyScene = false;
        }

        public override void Execute()
        {
            object val;
            if (value != null)
            {
                val = Util.GetValueByJsonData(value);
            }
            else if (!string.IsNullOrEmpty(fromBuffer.Key))
            {
                // An "ObjectGroup" buffer is read as its list of objects.
                if (fromBuffer.Key == "ObjectGroup")
                {
                    val = FindObjects();
                }
                else
                {
                    val = GetFromBuffer(fromBuffer);
                }
            }
            else
            {
                // Without a value or buffer, the check is whether the targeted objects exist.
                val = FindObjects();
            }

            bool result = ToBoolean(val);
            if (not)
            {
                result = !result;
            }

            if (!string.IsNullOrEmpty(toBuffer.Key))
            {
                SaveToBuffer(toBuffer, result);
            }
        }

        public static bool ToBoolean(object val)
        {
            if (val == null)
            {
                return false;
            }
            if (val is bool)
            {
                return (bool)val;
            }
            if (val is string)
            {
                string s = ((string)val).Trim();
                bool b;
                if (bool.TryParse(s, out b))
                {
                    return b;
                }
                double d;
                if (double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                {
                    return d != 0;
                }
                return false;
            }
            if (val is int || val is long || val is float || val is double || val is short || val is byte || val is uint || val is ulong || val is decimal)
            {
                return System.Convert.ToDouble(val) != 0;
            }
            if (val is JsonData)
            {
                JsonData jd = (JsonData)val;
                if (jd.IsBoolean)
                {
                    return (bool)jd;
                }
                if (jd.IsArray || jd.IsObject)
                {
                    return jd.Count > 0;
                }
                return ToBoolean(jd.ToString());
            }
            if (val is ICollection)
            {
                return ((ICollection)val).Count > 0;
            }
            UnityEngine.Object uo = val as UnityEngine.Object;
            if (!ReferenceEquals(uo, null))
            {
                // A destroyed engine object compares equal to null.
                return uo != null;
            }
            return true;
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            value = jsonData.ContainsKey("value") ? jsonData["value"] : null;
            not = false;
            CommandJson.Read(jsonData, "not", ref not);
        }
    }
}
