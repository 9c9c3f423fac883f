using System;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A point or vector in double precision, used for room outlines so that the polygon tests and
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

        public double sqrMagnitude
        {
            get { return x * x + y * y + z * z; }
        }

        public Vector3 ToVector3()
        {
            return new Vector3((float)x, (float)y, (float)z);
        }

        public static double Dot(DVector3 a, DVector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static DVector3 Cross(DVector3 a, DVector3 b)
        {
            return new DVector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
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

        public static DVector3 operator -(DVector3 a)
        {
            return new DVector3(-a.x, -a.y, -a.z);
        }

        public static DVector3 operator *(DVector3 a, double d)
        {
            return new DVector3(a.x * d, a.y * d, a.z * d);
        }

        public static DVector3 operator *(double d, DVector3 a)
        {
            return new DVector3(a.x * d, a.y * d, a.z * d);
        }

        public static DVector3 operator /(DVector3 a, double d)
        {
            return new DVector3(a.x / d, a.y / d, a.z / d);
        }

        public static bool operator ==(DVector3 a, DVector3 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(DVector3 a, DVector3 b)
        {
            return !a.Equals(b);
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
            return StringConverter.ToString(this);
        }
    }
}
