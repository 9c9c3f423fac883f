using System.Collections.Generic;
using Beebyte.Obfuscator;
using Jurassic.Library;
using UnityEngine;
using Vectrosity;

/// <summary>
/// Lets scripts draw lines: published to the script engine as __VectorLine__ (JSManager). A line
/// is made from a script array of points (wrapped Vector3 values or objects with x, y and z),
/// drawn, recoloured, and destroyed through these static calls.
/// </summary>
[Skip]
public class VectorLineScript
{
    /// <summary>
    /// A line through the points, of width pixels, joined at its corners. Drawn at once.
    /// </summary>
    public static VectorLine Create(string name, ArrayInstance points, float width)
    {
        VectorLine line = new VectorLine(name, ToPoints(points), null, width, LineType.Continuous, Joins.Weld);
        line.Draw3D();
        return line;
    }

    /// <summary>
    /// Replaces the line's points and draws it again.
    /// </summary>
    public static void SetPoints(VectorLine line, ArrayInstance points)
    {
        line.points3.Clear();
        line.points3.AddRange(ToPoints(points));
        line.Draw3D();
    }

    public static void SetColor(VectorLine line, Color color)
    {
        line.SetColor(color);
    }

    public static void SetWidth(VectorLine line, float width)
    {
        line.SetWidth(width);
    }

    public static void Draw(VectorLine line)
    {
        line.Draw3D();
    }

    public static void Destroy(VectorLine line)
    {
        VectorLine.Destroy(ref line);
    }

    private static List<Vector3> ToPoints(ArrayInstance points)
    {
        List<Vector3> list = new List<Vector3>();
        if (points == null)
        {
            return list;
        }
        foreach (object item in points.ElementValues)
        {
            ClrInstanceWrapper wrapper = item as ClrInstanceWrapper;
            if (wrapper != null && wrapper.WrappedInstance is Vector3)
            {
                list.Add((Vector3)wrapper.WrappedInstance);
                continue;
            }
            ObjectInstance obj = item as ObjectInstance;
            if (obj != null)
            {
                list.Add(new Vector3(ToFloat(obj["x"]), ToFloat(obj["y"]), ToFloat(obj["z"])));
            }
        }
        return list;
    }

    private static float ToFloat(object value)
    {
        return (float)Jurassic.TypeConverter.ToNumber(value);
    }
}
