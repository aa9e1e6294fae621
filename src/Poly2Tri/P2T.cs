namespace Poly2Tri
{
    /// <summary>
    /// Every entry point ends in DTSweep, the only algorithm handled.
    /// </summary>
    public static class P2T
    {
        private static TriangulationAlgorithm _defaultAlgorithm = TriangulationAlgorithm.DTSweep;

        /// <summary>
        /// Triangulates all polygons in the polygon set.
        /// </summary>
        public static void Triangulate(PolygonSet ps)
        {
            // One context serves every polygon. Clearing it after each one keeps triangulation
            // state from carrying into the next.
            var tcx = P2T.CreateContext(_defaultAlgorithm);
            foreach (var p in ps.Polygons)
            {
                tcx.PrepareTriangulation(p);
                P2T.Triangulate(tcx);
                tcx.Clear();
            }
        }

        public static void Triangulate(Polygon p)
        {
            Triangulate(P2T._defaultAlgorithm, p);
        }

        public static void Triangulate(ConstrainedPointSet cps)
        {
            Triangulate(P2T._defaultAlgorithm, cps);
        }

        public static void Triangulate(PointSet ps)
        {
            Triangulate(P2T._defaultAlgorithm, ps);
        }

        /// <summary>
        /// Create a new triangulation context based on TriangulationAlgorithm
        /// Use when you need to extend triangulation functionality, otherwise use one of the convenience methods
        /// </summary>
        /// <param name="algorithm"></param>
        /// <returns></returns>
        public static TriangulationContext CreateContext(TriangulationAlgorithm algorithm)
        {
            // Any other algorithm value also gets a DTSweep context.
            switch (algorithm)
            {
                case TriangulationAlgorithm.DTSweep:
                default:
                    return new DTSweepContext();
            }
        }

        /// <summary>
        /// Triangulate simple polygon with holes
        /// </summary>
        /// <param name="algorithm"></param>
        /// <param name="t"></param>
        public static void Triangulate(TriangulationAlgorithm algorithm, Triangulatable t)
        {
            TriangulationContext tcx = CreateContext(algorithm);
            tcx.PrepareTriangulation(t);

            Triangulate(tcx);
        }

        public static void Triangulate(TriangulationContext tcx)
        {
            switch (tcx.Algorithm)
            {
                case TriangulationAlgorithm.DTSweep:
                default:
                    // The cast needs a DTSweepContext, which every context from CreateContext is.
                    DTSweep.Triangulate((DTSweepContext)tcx);
                    break;
            }
        }

        public static void Warmup()
        {
        }
    }
}
