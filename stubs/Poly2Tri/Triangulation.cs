// Stand-in for the Poly2Tri library's triangulation context, point and triangle types: the
// context collects the rings of the shape to triangulate, triangles keep their three corners
// counter-clockwise and mark the edges that lie on the shape's boundary.
using System.Collections.Generic;

namespace Poly2Tri
{
    public enum TriangulationAlgorithm { DTSweep }

    public interface Triangulatable
    {
        IList<DelaunayTriangle> Triangles { get; }
        // Clears old triangles and hands the shape's rings (outer boundary first) to the context.
        void Prepare(TriangulationContext tcx);
    }

    public abstract class TriangulationContext
    {
        internal readonly List<IList<TriangulationPoint>> Rings = new List<IList<TriangulationPoint>>();
        public abstract TriangulationAlgorithm Algorithm { get; }
        public Triangulatable Triangulatable { get; private set; }

        public virtual void PrepareTriangulation(Triangulatable t)
        {
            Clear();
            Triangulatable = t;
            t.Prepare(this);
        }

        public virtual void Clear()
        {
            Triangulatable = null;
            Rings.Clear();
        }

        internal void AddRing(IList<TriangulationPoint> ring) { Rings.Add(ring); }
    }

    public class DTSweepContext : TriangulationContext
    {
        public override TriangulationAlgorithm Algorithm { get { return TriangulationAlgorithm.DTSweep; } }
    }

    public class TriangulationPoint
    {
        public double X, Y;
        public TriangulationPoint(double x, double y) { X = x; Y = y; }
        public float Xf { get { return (float)X; } }
        public float Yf { get { return (float)Y; } }
        public override string ToString() { return "[" + X + "," + Y + "]"; }
    }

    public class DelaunayTriangle
    {
        // Corners counter-clockwise; edge i is the edge opposite corner i.
        public FixedArray3<TriangulationPoint> Points;
        public FixedBitArray3 EdgeIsConstrained;

        internal DelaunayTriangle(TriangulationPoint p1, TriangulationPoint p2, TriangulationPoint p3)
        {
            Points[0] = p1; Points[1] = p2; Points[2] = p3;
        }

        int IndexOf(TriangulationPoint p)
        {
            for (int i = 0; i < 3; i++) { if (ReferenceEquals(Points[i], p)) { return i; } }
            return -1;
        }

        // Index of the edge joining p1 and p2 (the corner that is neither), or -1.
        public int EdgeIndex(TriangulationPoint p1, TriangulationPoint p2)
        {
            int a = IndexOf(p1), b = IndexOf(p2);
            return (a < 0 || b < 0 || a == b) ? -1 : 3 - a - b;
        }
    }

    public struct FixedArray3<T> where T : class
    {
        public T _0, _1, _2;
        public T this[int index]
        {
            get { switch (index) { case 0: return _0; case 1: return _1; case 2: return _2; default: throw new System.IndexOutOfRangeException(); } }
            set { switch (index) { case 0: _0 = value; break; case 1: _1 = value; break; case 2: _2 = value; break; default: throw new System.IndexOutOfRangeException(); } }
        }
    }

    public struct FixedBitArray3
    {
        public bool _0, _1, _2;
        public bool this[int index]
        {
            get { switch (index) { case 0: return _0; case 1: return _1; case 2: return _2; default: throw new System.IndexOutOfRangeException(); } }
            set { switch (index) { case 0: _0 = value; break; case 1: _1 = value; break; case 2: _2 = value; break; default: throw new System.IndexOutOfRangeException(); } }
        }
    }
}
