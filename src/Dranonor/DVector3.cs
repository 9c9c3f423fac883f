using System;
using UnityEngine;

/// <summary>
/// A point or vector in double precision (global namespace: the room code of every layer names it
/// without a namespace), used for room outlines so that the polygon tests and
/// the triangulation do not lose accuracy on large plans. Two points are equal only when all
/// three coordinates are exactly equal, so repeated outline points merge as dictionary keys.
/// </summary>
public struct DVector3 : IEquatable<DVector3>
{
    public double x;
    public double y;
    public double z;

    public DVector3(double x, double y, double z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public DVector3(Vector3 v)
    {
        x = v.x;
        y = v.y;
        z = v.z;
    }

    public static DVector3 zero
    {
        get { return new DVector3(0, 0, 0); }
    }

    public double magnitude
    {
        get { return Math.Sqrt(x * x + y * y + z * z); }
    }

    public Vector3 ToVector3()
    {
        return new Vector3((float)x, (float)y, (float)z);
    }

    public static double Distance(DVector3 a, DVector3 b)
    {
        return (a - b).magnitude;
    }

    public static implicit operator DVector3(Vector3 v)
    {
        return new DVector3(v);
    }

    public static DVector3 operator +(DVector3 a, DVector3 b)
    {
        return new DVector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static DVector3 operator -(DVector3 a, DVector3 b)
    {
        return new DVector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static DVector3 operator /(DVector3 a, double d)
    {
        return new DVector3(a.x / d, a.y / d, a.z / d);
    }

    public bool Equals(DVector3 other)
    {
        return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
    }

    public override bool Equals(object obj)
    {
        return obj is DVector3 && Equals((DVector3)obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(x, y, z);
    }

    public override string ToString()
    {
        return Dranonor.StringConverter.ToString(this);
    }
}
