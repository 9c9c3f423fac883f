/*
 * Keeps a numeric text field editable while its text round-trips through a number. LimiteStringIn
 * filters figureStr, records in limitFlag any trailing text that parsing would drop, and parses
 * it; LimiteStringOut reformats the stored value and appends that text again. The flags carry
 * state between the two calls, so they must run as a pair, In before Out.
 */
using System.Globalization;
using UnityEngine;
using Beebyte.Obfuscator;

namespace GallaTo
{
	public class FigureEdite 
	{
		public bool[] limitFlag;
		public string figureStr;

		public FigureEdite(string value)
		{
			limitFlag = new bool[5];
			figureStr = value;
		}
		public float LimiteStringIn(object value)
		{
			figureStr = System.Text.RegularExpressions.Regex.Replace(figureStr,"[^0-9.-]",string.Empty);
			// Text with no digits becomes "0" so parsing succeeds, and flag 0 makes Out show an
			// empty field instead; this also keeps the index check below in range.
			if(figureStr == string.Empty || figureStr == "." || figureStr == "-")
			{
				limitFlag[0] = true;
				figureStr = "0";
			}
			if(figureStr[figureStr.Length-1] == '.')
			{
				limitFlag[1] = true;
			}
			if(figureStr.Contains(".") && figureStr[figureStr.Length-1] == '0')
			{
				limitFlag[2] = true;
			}
			
			float tm = 0;
			// Input such as "1.2.3" or "1-2" passes the filter but fails here, so the caller's
			// previous value is returned, and it must be a boxed float.
			if(float.TryParse(figureStr,NumberStyles.Float | NumberStyles.AllowThousands,CultureInfo.InvariantCulture,out tm))
			{
				return tm;
			}			
			else
				return (float)value;
		}
		public void LimiteStringOut (object prevalue)
		{
            LimiteStringOut(prevalue, typeof(float));
		}

        public void LimiteStringOut(object prevalue, System.Type type)
        {
            if (type == typeof(float))
            {
                figureStr = ((float)prevalue).ToString(CultureInfo.InvariantCulture);
                if (figureStr.Contains(".") && figureStr.Split('.')[1].Length > 1)    //两位小数
                {
                    // Truncates rather than rounds to two decimals: 3.14159 gives "3.14".
                    figureStr = figureStr.Split('.')[0] + '.' + figureStr.Split('.')[1].Substring(0, 2);
                }
            }
            else if (type == typeof(double))
            {
                figureStr = ((double)prevalue).ToString(CultureInfo.InvariantCulture);
            }
            else if (type == typeof(int))
            {
                figureStr = ((int)prevalue).ToString();
            }

            if (limitFlag[0])
            {
                figureStr = string.Empty;
                limitFlag[0] = false;
            }
            if (limitFlag[1] && !figureStr.Contains("."))
            {
                figureStr += ".";
                limitFlag[1] = false;
            }
            // Example: typing "1.0" parses to 1 and formats as "1", then flag 2 appends ".0";
            // "1.50" becomes "1.5" and then "1.50".
            if (limitFlag[2])
            {
                if (figureStr.Contains("."))
                {
                    figureStr += "0";
                    limitFlag[2] = false;
                }
                else
                {
                    figureStr += ".0";
                    limitFlag[2] = false;
                }

            }
        }
	}
}
