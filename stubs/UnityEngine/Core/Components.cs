// Stand-in for the Unity engine: what Vector2, Vector3, Vector4, Quaternion and Color share,
// reading and writing a component by index and the text of their components.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Components
    {
        // The component `index` of the `count` floats that follow each other from `first` (the struct's fields x, y, z, w).
        internal static ref float At(ref float first, int count, int index, string type)
        {
            if ((uint)index >= (uint)count) throw new IndexOutOfRangeException("Invalid " + type + " index!");
            return ref Unsafe.Add(ref first, index);
        }

        // "(1.0, 2.0)", each value in `format` (`defaultFormat` when none), after `prefix`.
        internal static string Text(string prefix, string format, string defaultFormat, IFormatProvider formatProvider, params float[] values)
        {
            if (string.IsNullOrEmpty(format)) format = defaultFormat;
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture;
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++) parts[i] = values[i].ToString(format, formatProvider);
            return prefix + "(" + string.Join(", ", parts) + ")";
        }
    }
}
