// Stand-in for the Poly2Tri library's shapes: a polygon with holes (the only shape the game
// triangulates), polygon sets, and point sets that are kept only so every entry point compiles.
using System;
using System.Collections.Generic;

namespace Poly2Tri
{
    public class PolygonPoint : TriangulationPoint
    {
        public PolygonPoint(double x, double y) : base(x, y) { }
    }

    public class Polygon : Triangulatable
    {
        readonly List<TriangulationPoint> _points = new List<TriangulationPoint>();
        readonly List<Polygon> _holes = new List<Polygon>();
        readonly List<DelaunayTriangle> _triangles = new List<DelaunayTriangle>();

        public Polygon(IEnumerable<PolygonPoint> points) { _points.AddRange(points); }

        public IList<TriangulationPoint> Points { get { return _points; } }
        public IList<DelaunayTriangle> Triangles { get { return _triangles; } }

        // Holes must lie strictly inside the polygon and touch neither it nor each other.
        public void AddHole(Polygon hole) { _holes.Add(hole); }

        public void Prepare(TriangulationContext tcx)
        {
            _triangles.Clear();
            tcx.AddRing(_points);
            foreach (Polygon h in _holes) { tcx.AddRing(h._points); }
        }
    }

    public class PolygonSet
    {
        readonly List<Polygon> _polygons = new List<Polygon>();
        public IList<Polygon> Polygons { get { return _polygons; } }
    }

    public class PointSet : Triangulatable
    {
        readonly List<DelaunayTriangle> _triangles = new List<DelaunayTriangle>();
        public IList<DelaunayTriangle> Triangles { get { return _triangles; } }

        public virtual void Prepare(TriangulationContext tcx)
        {
            throw new NotSupportedException("Only polygons can be triangulated; point sets are not supported.");
        }
    }

    public class ConstrainedPointSet : PointSet { }
}
