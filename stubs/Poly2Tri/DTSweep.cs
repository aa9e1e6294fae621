// Stand-in for the Poly2Tri library's sweep-line triangulator. Written from scratch: each hole
// is bridged into the outer boundary, the resulting ring is cut into triangles by ear clipping,
// and non-boundary edges are then flipped until the triangulation is constrained Delaunay.
// Triangles come out counter-clockwise; an edge is constrained when it joins two neighbouring
// points of the outer ring or of a hole ring.
using System;
using System.Collections.Generic;

namespace Poly2Tri
{
    public static class DTSweep
    {
        public static void Triangulate(DTSweepContext tcx)
        {
            if (tcx.Triangulatable == null || tcx.Rings.Count == 0) { throw new InvalidOperationException("Nothing prepared for triangulation."); }
            foreach (DelaunayTriangle t in new Triangulator(tcx.Rings).Run()) { tcx.Triangulatable.Triangles.Add(t); }
        }

        sealed class Triangulator
        {
            readonly List<TriangulationPoint> pts = new List<TriangulationPoint>();
            readonly List<int[]> rings = new List<int[]>();
            readonly HashSet<long> constrained = new HashSet<long>();
            readonly List<int[]> segments = new List<int[]>();
            readonly List<int> nodePt = new List<int>(), nxt = new List<int>(), prv = new List<int>();
            readonly List<int[]> tris = new List<int[]>();
            double eps;

            public Triangulator(List<IList<TriangulationPoint>> input)
            {
                double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                foreach (var ring in input)
                {
                    foreach (var p in ring)
                    {
                        minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
                        minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
                    }
                }
                double size = Math.Max(maxX - minX, maxY - minY);
                eps = size * size * 1e-12;
                for (int r = 0; r < input.Count; r++)
                {
                    var ring = input[r];
                    int n = ring.Count;
                    if (n < 3) { throw new ArgumentException("A polygon ring needs at least 3 points, got " + n + "."); }
                    int[] ids = new int[n];
                    double area = 0;
                    for (int k = 0; k < n; k++)
                    {
                        TriangulationPoint a = ring[k], b = ring[(k + 1) % n];
                        if (a.X == b.X && a.Y == b.Y) { throw new ArgumentException("Repeated consecutive point " + a + " in polygon ring."); }
                        area += a.X * b.Y - b.X * a.Y;
                        ids[k] = pts.Count;
                        pts.Add(a);
                    }
                    if (Math.Abs(area) * 0.5 <= eps || double.IsNaN(area)) { throw new ArgumentException("Polygon ring has zero area."); }
                    for (int k = 0; k < n; k++) { segments.Add(new[] { ids[k], ids[(k + 1) % n] }); }
                    // Outer ring counter-clockwise, holes clockwise: the inside is always on the left.
                    if ((area > 0) != (r == 0)) { Array.Reverse(ids); }
                    rings.Add(ids);
                }
                foreach (int[] s in segments) { constrained.Add(Key(s[0], s[1])); }
            }

            long Key(int a, int b) { return a < b ? (long)a * pts.Count + b : (long)b * pts.Count + a; }
            long DirKey(int a, int b) { return (long)a * pts.Count + b; }

            double Cross(int a, int b, int c)
            {
                TriangulationPoint pa = pts[a], pb = pts[b], pc = pts[c];
                return (pb.X - pa.X) * (pc.Y - pa.Y) - (pb.Y - pa.Y) * (pc.X - pa.X);
            }

            int NewNode(int p)
            {
                nodePt.Add(p); nxt.Add(-1); prv.Add(-1);
                return nodePt.Count - 1;
            }

            int AddRingNodes(int[] ids)
            {
                int first = nodePt.Count;
                for (int k = 0; k < ids.Length; k++) { NewNode(ids[k]); }
                for (int k = 0; k < ids.Length; k++)
                {
                    nxt[first + k] = first + (k + 1) % ids.Length;
                    prv[first + k] = first + (k + ids.Length - 1) % ids.Length;
                }
                return first;
            }

            public List<DelaunayTriangle> Run()
            {
                int start = AddRingNodes(rings[0]);
                int count = rings[0].Length;
                for (int h = 1; h < rings.Count; h++)
                {
                    BridgeHole(start, AddRingNodes(rings[h]), rings[h].Length);
                    count += rings[h].Length + 2;
                }
                ClipEars(start, count);
                FlipToDelaunay();
                var result = new List<DelaunayTriangle>(tris.Count);
                foreach (int[] t in tris)
                {
                    // Each triangle gets only its points and constrained-edge flags; no neighbour
                    // links are set, unlike the library's sweep, which marks neighbouring
                    // triangles as it builds the mesh.
                    var dt = new DelaunayTriangle(pts[t[0]], pts[t[1]], pts[t[2]]);
                    for (int i = 0; i < 3; i++) { dt.EdgeIsConstrained[i] = constrained.Contains(Key(t[(i + 1) % 3], t[(i + 2) % 3])); }
                    result.Add(dt);
                }
                return result;
            }

            // True when the direction from node's point towards point d runs strictly into the
            // inside (the left side) of the boundary at that node.
            bool InCone(int node, int d)
            {
                int a = nodePt[prv[node]], b = nodePt[node], c = nodePt[nxt[node]];
                if (Cross(a, b, c) > -eps) { return Cross(b, c, d) > eps && Cross(b, d, a) > eps; }
                return !(Cross(b, a, d) > -eps && Cross(b, d, c) > -eps);
            }

            bool Touches(int p, int q, int a, int b)
            {
                double d1 = Cross(p, q, a), d2 = Cross(p, q, b), d3 = Cross(a, b, p), d4 = Cross(a, b, q);
                if ((d1 > eps && d2 > eps) || (d1 < -eps && d2 < -eps)) { return false; }
                if ((d3 > eps && d4 > eps) || (d3 < -eps && d4 < -eps)) { return false; }
                if (Math.Abs(d1) <= eps && Math.Abs(d2) <= eps)
                {
                    // Collinear: they meet only if their extents overlap.
                    TriangulationPoint pp = pts[p], pq = pts[q], pa = pts[a], pb = pts[b];
                    return Math.Max(Math.Min(pp.X, pq.X), Math.Min(pa.X, pb.X)) <= Math.Min(Math.Max(pp.X, pq.X), Math.Max(pa.X, pb.X))
                        && Math.Max(Math.Min(pp.Y, pq.Y), Math.Min(pa.Y, pb.Y)) <= Math.Min(Math.Max(pp.Y, pq.Y), Math.Max(pa.Y, pb.Y));
                }
                return true;
            }

            bool SegmentIsClear(int p, int q)
            {
                foreach (int[] s in segments)
                {
                    if (s[0] == p || s[0] == q || s[1] == p || s[1] == q) { continue; }
                    if (Touches(p, q, s[0], s[1])) { return false; }
                }
                return true;
            }

            double Dist2(int a, int b)
            {
                double dx = pts[a].X - pts[b].X, dy = pts[a].Y - pts[b].Y;
                return dx * dx + dy * dy;
            }

            // Joins the hole to the merged ring by a two-way cut between mutually visible points.
            void BridgeHole(int start, int holeFirst, int holeCount)
            {
                var holeNodes = new List<int>();
                for (int k = 0; k < holeCount; k++) { holeNodes.Add(holeFirst + k); }
                holeNodes.Sort((x, y) => pts[nodePt[y]].X.CompareTo(pts[nodePt[x]].X));
                var ringNodes = new List<int>();
                int n = start;
                do { ringNodes.Add(n); n = nxt[n]; } while (n != start);
                foreach (int m in holeNodes)
                {
                    int mp = nodePt[m];
                    ringNodes.Sort((x, y) => Dist2(nodePt[x], mp).CompareTo(Dist2(nodePt[y], mp)));
                    foreach (int p in ringNodes)
                    {
                        int pp = nodePt[p];
                        if (!InCone(p, mp) || !InCone(m, pp) || !SegmentIsClear(pp, mp)) { continue; }
                        int m2 = NewNode(mp), p2 = NewNode(pp);
                        int mPrev = prv[m], pNext = nxt[p];
                        nxt[p] = m; prv[m] = p;
                        nxt[mPrev] = m2; prv[m2] = mPrev;
                        nxt[m2] = p2; prv[p2] = m2;
                        nxt[p2] = pNext; prv[pNext] = p2;
                        segments.Add(new[] { pp, mp });
                        return;
                    }
                }
                throw new InvalidOperationException("Could not connect a hole to the polygon boundary; the hole may overlap the boundary or another hole.");
            }

            bool InsideOrOn(int a, int b, int c, int p)
            {
                return Cross(a, b, p) >= -eps && Cross(b, c, p) >= -eps && Cross(c, a, p) >= -eps;
            }

            bool IsEar(int an, int bn, int cn)
            {
                int a = nodePt[an], b = nodePt[bn], c = nodePt[cn];
                if (Cross(a, b, c) <= eps) { return false; }
                for (int v = nxt[cn]; v != an; v = nxt[v])
                {
                    int p = nodePt[v];
                    if (p != a && p != b && p != c && InsideOrOn(a, b, c, p)) { return false; }
                }
                return true;
            }

            void Unlink(int node)
            {
                nxt[prv[node]] = nxt[node];
                prv[nxt[node]] = prv[node];
            }

            void ClipEars(int node, int count)
            {
                int stall = 0;
                while (count >= 3)
                {
                    int a = prv[node], c = nxt[node];
                    if (nodePt[node] == nodePt[c]) { Unlink(c); count--; stall = 0; continue; }
                    // A zero-width spike left behind by a hole cut: drop its tip.
                    if (nodePt[a] == nodePt[c]) { Unlink(node); node = a; count--; stall = 0; continue; }
                    if (IsEar(a, node, c))
                    {
                        tris.Add(new[] { nodePt[a], nodePt[node], nodePt[c] });
                        Unlink(node); node = c; count--; stall = 0;
                        continue;
                    }
                    node = c;
                    if (++stall > count) { throw new InvalidOperationException("Triangulation failed: the polygon is not simple (edges cross or holes touch)."); }
                }
            }

            static double InCircle(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c, TriangulationPoint d)
            {
                double ax = a.X - d.X, ay = a.Y - d.Y, bx = b.X - d.X, by = b.Y - d.Y, cx = c.X - d.X, cy = c.Y - d.Y;
                return (ax * ax + ay * ay) * (bx * cy - cx * by)
                     - (bx * bx + by * by) * (ax * cy - cx * ay)
                     + (cx * cx + cy * cy) * (ax * by - bx * ay);
            }

            int Third(int[] t, int a)
            {
                for (int i = 0; i < 3; i++) { if (t[i] == a) { return t[(i + 2) % 3]; } }
                return -1;
            }

            // Lawson flips of unconstrained edges until every such edge is locally Delaunay.
            void FlipToDelaunay()
            {
                var edges = new Dictionary<long, int>();
                var stack = new Stack<int[]>();
                for (int t = 0; t < tris.Count; t++)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        int a = tris[t][i], b = tris[t][(i + 1) % 3];
                        if (edges.ContainsKey(DirKey(a, b))) { return; }
                        edges[DirKey(a, b)] = t;
                        if (!constrained.Contains(Key(a, b))) { stack.Push(new[] { a, b }); }
                    }
                }
                double eps4 = eps * eps * 1e12;
                // Flipping stops once this step count runs out, even with edges still on the
                // stack, so a result can then fall short of constrained Delaunay, which the
                // library's sweep always yields.
                long budget = 100L * tris.Count * tris.Count + 1000;
                while (stack.Count > 0 && budget-- > 0)
                {
                    int[] e = stack.Pop();
                    int a = e[0], b = e[1], t1, t2;
                    if (!edges.TryGetValue(DirKey(a, b), out t1) || !edges.TryGetValue(DirKey(b, a), out t2)) { continue; }
                    int c = Third(tris[t1], a), d = Third(tris[t2], b);
                    if (InCircle(pts[a], pts[b], pts[c], pts[d]) <= eps4 || Cross(c, a, d) <= eps || Cross(d, b, c) <= eps) { continue; }
                    foreach (int t in new[] { t1, t2 })
                    {
                        for (int i = 0; i < 3; i++) { edges.Remove(DirKey(tris[t][i], tris[t][(i + 1) % 3])); }
                    }
                    tris[t1] = new[] { c, a, d };
                    tris[t2] = new[] { d, b, c };
                    foreach (int t in new[] { t1, t2 })
                    {
                        for (int i = 0; i < 3; i++) { edges[DirKey(tris[t][i], tris[t][(i + 1) % 3])] = t; }
                    }
                    foreach (int[] o in new[] { new[] { a, d }, new[] { d, b }, new[] { b, c }, new[] { c, a } })
                    {
                        if (!constrained.Contains(Key(o[0], o[1]))) { stack.Push(o); }
                    }
                }
            }
        }
    }
}
