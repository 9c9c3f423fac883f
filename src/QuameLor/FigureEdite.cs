/*
 * Keeps a numeric text field's typed text and its float value in step. LimiteStringIn filters
 * figureStr, parses it, and notes in limitFlag the typing states that parsing would lose.
 * LimiteStringOut then formats the stored value back into figureStr and restores those states.
 * Calls must come in that order, since Out consumes and clears the flags that In sets.
 */
using System;
using System.Globalization;

namespace QuameLor
{
    public class FigureEdite
    {
        /// <summary>
        /// Index 0 marks a field emptied to nothing, 1 a trailing point, and 2 a trailing zero
        /// after a point.
        /// </summary>
        public bool[] limitFlag;
        public string figureStr;

        public FigureEdite(string value)
        {
            limitFlag = new bool[5];
            figureStr = value;
        }

        public float LimiteStringIn(object value)
        {
            // Everything except digits, '.' and '-' is dropped, so "1,000" becomes "1000" and
            // "12.a" becomes "12.".
            figureStr = System.Text.RegularExpressions.Regex.Replace(figureStr, "[^0-9.-]", string.Empty);

            if (figureStr == string.Empty || figureStr == "." || figureStr == "-")
            {
                limitFlag[0] = true;
                figureStr = "0";
            }

            if (figureStr[figureStr.Length - 1] == '.')
            {
                limitFlag[1] = true;
            }

            if (figureStr.Contains("."))
            {
                if (figureStr[figureStr.Length - 1] == '0')
                {
                    limitFlag[2] = true;
                }
            }

            float val = 0.0f;
            // Text that still does not parse, such as "1-2", makes the method return the caller's
            // value, which must be a boxed float.
            if (float.TryParse(figureStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
                return val;

            return (float)value;
        }

        public void LimiteStringOut(object prevalue)
        {
            LimiteStringOut(prevalue, typeof(float));
        }

        public void LimiteStringOut(object prevalue, System.Type type)
        {
            if (type == typeof(float))
            {
                figureStr = ((float)prevalue).ToString(CultureInfo.InvariantCulture);

                if (figureStr.Contains("."))
                {
                    // Float text is cut, not rounded, to two decimals: 3.14159 gives "3.14", and
                    // 2.5 stays "2.5".
                    if(figureStr.Split('.')[1].Length > 1)
                    {
                        figureStr = figureStr.Split('.')[0] + "." + figureStr.Split('.')[1].Substring(0,2);
                    } 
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

            // A cleared field shows empty even though the value became 0.
            if (limitFlag[0])
            {
                figureStr = string.Empty;
                limitFlag[0] = false;
            }

            // "12." parsed to 12 formats as "12", so the point is put back. If the text already
            // has a point, the flag stays set.
            if (limitFlag[1] && !figureStr.Contains(("."))) //添加一个点
            {
                figureStr += '.';
                limitFlag[1] = false;
            }

            // "1.50" parses to 1.5 and gets its "0" appended back; "1.0" formats as "1" and
            // becomes "1.0".
            if (limitFlag[2]) //添加一个0
            {
                if (figureStr.Contains("."))
                {
                    figureStr += '0';
                    limitFlag[2] = false;
                }
                else
                {
                    figureStr += '.';
                    figureStr += '0';
                    limitFlag[2] = false;
                }

            }
        }
    }
}
