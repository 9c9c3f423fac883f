// Stand-in for the Vectrosity line-drawing asset, with the members the project calls. A line keeps
// its points, texture, material, colour, width and the transform it is drawn with; Draw3D takes
// the points as drawn (in world space) and nothing is shown.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType
    {
        Continuous,
        Discrete,
    }

    public enum Joins
    {
        Weld,
        None,
    }

    public class VectorLine
    {
        private readonly string name;
        private readonly List<Vector3> points;
        private readonly List<Vector3> drawnPoints = new List<Vector3>();
        private readonly Texture texture;
        private readonly LineType lineType;
        private readonly Joins joins;
        private float lineWidth;
        private Color32 color = new Color32(255, 255, 255, 255);

        /// <summary>A line of separate segments (each pair of points).</summary>
        public VectorLine(string name, List<Vector3> points, Texture texture, float width)
            : this(name, points, texture, width, LineType.Discrete, Joins.None)
        {
        }

        public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            this.name = name;
            this.points = points;
            this.texture = texture;
            this.lineWidth = width;
            this.lineType = lineType;
            this.joins = joins;
            active = true;
        }

        /// <summary>The points of a 3D line; set them, then call Draw3D.</summary>
        public List<Vector3> points3
        {
            get { return points; }
        }

        /// <summary>Segments whose ends lie closer than this are welded together.</summary>
        public float maxWeldDistance { get; set; }

        /// <summary>The points are in this transform's space when set; in world space otherwise.</summary>
        public Transform drawTransform { get; set; }

        public Material material { get; set; }

        /// <summary>Cuts or pads (with zero points) the line's points to the given count.</summary>
        public void Resize(int newCount)
        {
            if (points.Count > newCount) points.RemoveRange(newCount, points.Count - newCount);
            while (points.Count < newCount) points.Add(Vector3.zero);
        }

        public bool active { get; set; }

        /// <summary>Takes the current points as drawn, in world space.</summary>
        public void Draw3D()
        {
            drawnPoints.Clear();
            if (!active) return;
            for (int i = 0; i < points.Count; i++)
                drawnPoints.Add(drawTransform != null ? drawTransform.TransformPoint(points[i]) : points[i]);
        }

        public void SetColor(Color32 color)
        {
            this.color = color;
        }

        public void SetWidth(float width)
        {
            lineWidth = width;
        }

        /// <summary>Drops the line and sets the reference to null.</summary>
        public static void Destroy(ref VectorLine line)
        {
            if (line == null) return;
            line.drawnPoints.Clear();
            line.active = false;
            line = null;
        }
    }
}
