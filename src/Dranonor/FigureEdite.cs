/*
 * Keeps the text of a numeric edit field and its parsed value in step across edits. A caller puts
 * the typed text in figureStr, calls LimiteStringIn to clean and parse it, then calls
 * LimiteStringOut with the resulting value to rebuild the text. The limitFlag entries carry across
 * those two calls what formatting the number alone would lose: an empty entry, a trailing '.', or
 * a trailing '0' after the point.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 浮点数编辑工具；
    /// 输入限制，小数点后最多两位(与多处代码相关,不单独添加数据格式检测);
    /// </summary>
    public class FigureEdite
    {
        /// <summary>
        /// Indexes 0, 1 and 2 are used here (empty entry, trailing '.', trailing '0' after a '.').
        /// LimiteStringIn sets them and LimiteStringOut clears them once applied.
        /// </summary>
        public bool[] limitFlag;
        public string figureStr;

        /// <summary>
        /// 构造时传入初始值；
        /// </summary>
        public FigureEdite(string value)
        {
            limitFlag = new bool[5];
            this.figureStr = value;
        }

        /// <summary>
        /// 获取数据，转换为浮点数；
        /// 调用处理后图形字符串格式正确，但不需要刷新图形字符串；
        /// </summary>
        public float LimiteStringIn(object value)
        {
            // Keeps only digits, '.' and '-', so "12.3a" becomes "12.3". A misplaced sign, as in
            // "1-2", survives this step and then fails the parse below.
            figureStr = Regex.Replace(figureStr, "[^0-9.-]", string.Empty);
            //输入为空
            if (figureStr == string.Empty || figureStr == "." || figureStr == "-")
            {
                limitFlag[0] = true;
                figureStr = "0";
            }
            //输入小数，最后一个字符为 '.'
            if (figureStr[figureStr.Length - 1] == '.')
            {
                limitFlag[1] = true;
            }
            //小数点后 输入为‘0’
            if (figureStr.Contains(".") && figureStr[figureStr.Length - 1] == '0')
            {
                limitFlag[2] = true;
            }
            float f = 0;
            if (float.TryParse(figureStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out f))
            {
                return f;
            }
            // The parse failed, so the caller's previous value is returned. It must be a boxed
            // float, or the unboxing cast throws.
            return (float)value;
        }

        /// <summary>
        /// 显示数据
        /// </summary>
        public void LimiteStringOut(object prevalue)
        {
            LimiteStringOut(prevalue, typeof(float));
        }

        /// <summary>
        /// 显示数据
        /// </summary>
        public void LimiteStringOut(object prevalue, Type type)
        {
            if (type == typeof(float))
            {
                figureStr = ((float)prevalue).ToString(CultureInfo.InvariantCulture);
                // 小数点后最多只保留两位（浮点数）。
                if (figureStr.Contains(".") && figureStr.Split('.')[1].Length > 1)
                {
                    // Cuts rather than rounds to two decimals: 3.14159 becomes "3.14".
                    figureStr = figureStr.Split('.')[0] + "." + figureStr.Split('.')[1].Substring(0, 2);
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
                // An empty entry stays empty on screen, though the value returned for it was 0.
                figureStr = string.Empty;
                limitFlag[0] = false;
            }
            if (limitFlag[1] && !figureStr.Contains(".")) //输入小数，最后一个字符为 '.'
            {
                figureStr += ".";
                limitFlag[1] = false;
            }
            if (limitFlag[2])
            {
                if (figureStr.Contains(".")) //输入小数，小数点后最后一个字符为 '0'
                {
                    figureStr = figureStr + "0";
                    limitFlag[2] = false;
                }
                else //输入整数，整数最后一个字符为'0'
                {
                    // Case "2.0": it parses as 2 and prints as "2", so ".0" is appended to give
                    // "2.0" back. "2.50" prints as "2.5" instead and only gets "0".
                    figureStr = figureStr + ".0";
                    limitFlag[2] = false;
                }
            }
        }
    }
}
