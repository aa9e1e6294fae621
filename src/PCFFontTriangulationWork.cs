/*
 * Turns one bitmap font glyph into an extruded 3D mesh on a worker thread. The glyph's pixels are
 * read through an IPointMap and grouped by PolygonPointMapResult into connected filled and empty
 * sections. Each section is ranked by how deeply it is enclosed, traced into an outline polygon
 * with holes, and triangulated with Poly2Tri. AddPolygonTris turns those triangles into front
 * faces, side walls and a back face, sharing vertices through a quantized hash.
 * TriangulateMeshThread then copies the lists into arrays and raises isDone. font and codepoint
 * must be set before the thread runs, and every list field is rebuilt on each run.
 */
using UnityEngine;
using System.Collections.Generic;
using Poly2Tri;
using System;

public class PCFFontTriangulationWork
{
	/// <summary>
	/// Inputs: the glyph with this codepoint must exist in font.glyphs before TriangulateMeshThread
	/// runs.
	/// </summary>
	public PCFFont font;
	public int codepoint;
	/// <summary>
	/// Working lists filled by GetVertIndex and AddPolygonTris; index i of verts, normals and uvs
	/// describes the same vertex.
	/// </summary>
	public List<int> indices;
	public List<Vector3> verts;
	public List<Vector3> normals;
	public List<Vector2> uvs;

	/// <summary>
	/// Array copies of the lists, assigned just before isDone is set.
	/// </summary>
	public int[] indicesArray;
	public Vector3[] vertsArray;
	public Vector3[] normalsArray;
	public Vector2[] uvsArray;

	public Mesh mesh;
	/// <summary>
	/// Maps a quantized vertex key from GetVertIndex to its index in verts, so matching corners
	/// share one vertex.
	/// </summary>
	private Dictionary<int, int> vertMapping;
	/// <summary>
	/// Written last; because the field is volatile, a thread that polls it and reads true also sees
	/// the arrays assigned before it.
	/// </summary>
	public volatile bool isDone;



	/// <summary>
	/// Builds three layers along +z: the glyph face at depth 0 with walls to 0.5, then a
	/// one-pixel-grown outline from 0.5 to 1.0 closed by a back face.
	/// </summary>
	public void TriangulateMeshThread(System.Object args)
	{
		PointMap_FontGlyph pointMapFill = new PointMap_FontGlyph();
		pointMapFill.codepoint = codepoint;
		pointMapFill.font = font; 

		// With outlineOnly false this map is the glyph grown by one pixel in all eight directions,
		// padded by one pixel on each side.
		PointMap_Outline pointMapOutline = new PointMap_Outline(pointMapFill);
		pointMapOutline.includeDiagonals = true;
		pointMapOutline.outlineOnly = false;

		// Fresh containers on every run, so repeated calls never mix vertices from an earlier
		// glyph.
		indices = new List<int>();
		verts = new List<Vector3>();
		normals = new List<Vector3>();
		uvs = new List<Vector2>();
		vertMapping = new Dictionary<int, int>();

		// add the triangles for the characters filled face
		Vector3 offset = new Vector3(font.glyphs[codepoint].bbx.x, font.glyphs[codepoint].bbx.y, 0.0f);

		PolygonPointMapResult resultFill = new PolygonPointMapResult(pointMapFill);
		// Front face with u = 1, facing -z, plus side walls extruded 0.5 deep.
		AddPolygonTris(resultFill, 1.0f, offset, extrudeThickness: 0.5f);

		PolygonPointMapResult resultOutline = new PolygonPointMapResult(pointMapOutline);
		// The grown outline with u = 0 starts where the glyph walls end and adds its own 0.5-deep
		// walls.
		AddPolygonTris(resultOutline, 0.0f, offset + Vector3.forward * 0.5f, extrudeThickness: 0.5f);
		// Back cap at z = 1 with flipped winding and a +z normal, and no walls of its own.
		AddPolygonTris(resultOutline, 0.0f, offset + Vector3.forward * 1.0f, extrudeThickness: 0.0f, reverseWinding: true);

		vertsArray = verts.ToArray();
		normalsArray = normals.ToArray();
		uvsArray = uvs.ToArray();
		indicesArray = indices.ToArray();

		isDone = true;
	}
//-----------------------------------------------------------------------

	static int GetNormalIndex(Vector3 normal)
	{
		// Buckets a normal into one of six axis directions by testing components against ±0.1 in
		// x, y, z order; a normal with no component past 0.1 falls back to 0, the same bucket as
		// -x.
		if (normal.x < -0.1f) { return 0; }
		if (normal.x >  0.1f) { return 1; }
		if (normal.y < -0.1f) { return 2; }
		if (normal.y >  0.1f) { return 3; }
		if (normal.z < -0.1f) { return 4; }
		if (normal.z >  0.1f) { return 5; }
		else { return 0; }
	}
//-----------------------------------------------------------------------

	int GetVertIndex(Vector3 pos, Vector3 normal, float u)
	{
		// create a unique hash based on quantized versions of the position, normal, and u data fields
		int hash = 0;
		// Packs each field into its own slot: x and y at half-unit steps offset by 10 in slots 64
		// wide, z in a slot 4 wide, the normal bucket in a slot 6 wide, and u as 0 or 1. Example:
		// pos (1.5, 2, 0.5), normal -z (bucket 4), u 1 gives 13 + 14*64 + 1*4096 + 4*16384 +
		// 1*98304 = 168845.
		int mult = 1;
		hash += mult * (Mathf.RoundToInt(pos.x * 2.0f) + 10);
		mult *= 64;
		hash += mult * (Mathf.RoundToInt(pos.y * 2.0f) + 10);
		mult *= 64;
		hash += mult * (Mathf.RoundToInt(pos.z * 2.0f) + 0);
		mult *= 4;
		hash += mult * GetNormalIndex(normal);
		mult *= 6;
 		hash += mult * Mathf.RoundToInt(Mathf.Clamp01(u * 10.0f));
		mult *= 10;

		// add or find a vertex index based on our hashed vertex
		int vIndex;
		// A vertex whose key is already present is reused, keeping the position, normal and u it
		// was first added with.
		if (vertMapping.TryGetValue(hash, out vIndex))
		{
			return vIndex;
		}
		
		// add a new vertex
		vIndex = verts.Count;
		// uv.y is always 0.5, so only u varies across the texture.
		vertMapping.Add(hash, vIndex);
		uvs.Add(new Vector2(u, 0.5f));
		normals.Add(normal);
		verts.Add(pos);
		return vIndex;
	}
//-----------------------------------------------------------------------

	Vector3 RoundTriPosToPoint(TriangulationPoint triPoint, Vector3 offset)
	{
		// Snaps x and y to the nearest half unit, which removes the 0.001 corner inset added while
		// tracing. Example: 3.001 becomes Round(6.002) / 2 = 3. z comes from offset unchanged.
		Vector3 pos = new Vector3(triPoint.Xf, triPoint.Yf, 0.0f) + offset;
		pos.x = Mathf.Round(pos.x * 2.0f) / 2.0f;
		pos.y = Mathf.Round(pos.y * 2.0f) / 2.0f;
		return pos;
	}
//-----------------------------------------------------------------------

	void AddPolygonTris(PolygonPointMapResult polygon, float u, Vector3 offset, float extrudeThickness, bool reverseWinding = false)
	{
		// Unreversed faces take the corners in 2,1,0 order and face -z; reversed faces take 0,1,2
		// and face +z, so the two caps point away from each other.
		int[] indexMap   = reverseWinding ? new int[] { 0, 1, 2 } : new int[] { 2, 1, 0 };
		Vector3 zNormal = Vector3.back;
		if (reverseWinding) { zNormal = Vector3.forward; }

		foreach (Polygon poly in polygon.finalPolys)
		{
			foreach (var tri in poly.Triangles)
			{
				// skip this triangle if any vertices are the same to prevent zero area triangles
				bool dup = false;
				// Snapping can merge two corners into one vertex; such a face would have zero
				// area, so it is skipped. Its edges are still considered for walls below.
				int[] triIndices = new int[3];
				for (int i = 0; i < 3; i++)
				{
					Vector3 pos     = RoundTriPosToPoint(tri.Points[indexMap[i]], offset);
					triIndices[i]   = GetVertIndex(pos, zNormal, u);
					for (int j = 0; j < i; j++) { if (triIndices[j] == triIndices[i]) { dup = true; } }
				}
				if (!dup)
				{
					for (int i = 0; i < 3; i++) { indices.Add(triIndices[i]); }
				}

				// add tris for extruding edges
				if (extrudeThickness > 0)
				{
					for (int i = 0; i < 3; i++)
					{
						TriangulationPoint p1 = tri.Points[indexMap[i]];
						TriangulationPoint p2 = tri.Points[indexMap[(i + 1) % 3]];

						// Only constrained edges, which are the traced outline and hole edges, get
						// walls; interior triangulation edges do not.
						if (tri.EdgeIsConstrained[tri.EdgeIndex(p1, p2)])
						{
							Vector3 v0 = RoundTriPosToPoint(p1, offset);
							Vector3 v1 = RoundTriPosToPoint(p2, offset);
							Vector3 v2 = RoundTriPosToPoint(p1, offset + Vector3.forward * extrudeThickness);
							Vector3 v3 = RoundTriPosToPoint(p2, offset + Vector3.forward * extrudeThickness);
							// The wall normal is derived from the quad corners, so it is generally
							// a different bucket from the -z face normal. The wall then gets its
							// own vertices and a hard edge where it meets the face.
							Vector3 normal    = Vector3.Cross(v2 - v1, v3 - v1).normalized;

							int v0Index = GetVertIndex(v0, normal, u);
							int v1Index = GetVertIndex(v1, normal, u);
							int v2Index = GetVertIndex(v2, normal, u);
							int v3Index = GetVertIndex(v3, normal, u);
							// Two triangles v0,v2,v1 and v1,v2,v3 form the quad between the edge
							// at the front depth and the same edge extrudeThickness further along
							// +z.
							indices.Add(v0Index);
							indices.Add(v2Index);
							indices.Add(v1Index);
							indices.Add(v1Index);
							indices.Add(v2Index);
							indices.Add(v3Index);
						}
					}
				}

			}
		}
	}
//=======================================================================

	#region Class PCFFontTriangulationWork.Point
	/**************************************************************/
	public struct Point
	{
		/// <summary>
		/// Integer grid coordinate used for pixels and pixel corners throughout the section and
		/// tracing code.
		/// </summary>
		public int x;
		public int y;

		public Point(int px, int py) { x = px; y = py; }
		public static Point left  { get { return new Point(-1, 0); } }
		public static Point right { get { return new Point( 1, 0); } }
		public static Point down  { get { return new Point( 0,-1); } }
		public static Point up    { get { return new Point( 0, 1); } }
		public static Point zero  { get { return new Point( 0, 0); } }
		public static Point operator +(Point a, Point b) { return new Point(a.x + b.x, a.y + b.y); }
		public static Point operator -(Point a, Point b) { return new Point(a.x - b.x, a.y - b.y); }
		public static bool operator ==(Point a, Point b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Point a, Point b) { return a.x != b.x || a.y != b.y; }
		public override bool Equals(object obj)
		{
			if (obj != null && obj.GetType() == typeof(Point))
			{
				Point b = (Point)obj;
				return x == b.x && y == b.y;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Orders points by x first and then by y. SectionOffShapes uses this order to pick each
		/// section's firstPixel.
		/// </summary>
		public static bool operator > (Point a, Point b)
		{
			if (a.x == b.x) { return a.y > b.y; }
			else { return a.x > b.x; }
		}
		public static bool operator < (Point a, Point b)
		{
			if (a.x == b.x) { return a.y < b.y; }
			else { return a.x < b.x; }
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// True only for 0 &lt;= x &lt; dim.x and 0 &lt;= y &lt; dim.y.
		/// </summary>
		public bool IsWithinDimensions(Point dim) { return x >= 0 && x < dim.x && y >= 0 && y < dim.y; }
		public Vector3 ToVector3() { return new Vector3(x, y, 0.0f); }
		public static Point ComponentWiseMax(Point a, Point b) { return new Point(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y)); }
		public static Point ComponentWiseMin(Point a, Point b) { return new Point(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y)); }
		public void SetComponentWiseMax(Point other) { x = Mathf.Max(x, other.x); y= Mathf.Max(y, other.y); }
		public void SetComponentWiseMin(Point other) { x = Mathf.Min(x, other.x); y= Mathf.Min(y, other.y); }
	}
	#endregion
//=======================================================================

	#region Class PCFFontTriangulationWork.Section
	/**************************************************************/
	public class Section
	{
		/// <summary>
		/// One connected region of pixels that are all filled or all empty. Filled regions connect
		/// through diagonals and empty regions only through edges.
		/// </summary>
		public int numPixelsInSection;
		public bool isFilledSection;
		int hasPropegatedEnclosedSectionsUpToLevel;
		/// <summary>
		/// 0 means not yet ranked. Empty regions touching the map border are 1 and filled ones
		/// touching it are 2. Each deeper level alternates: holes get 3, islands in holes get 4,
		/// and so on.
		/// </summary>
		public int enclosementLevel;
		public Polygon polygon;
		/// <summary>
		/// Lowest pixel by the Point ordering; tracing starts and stops at its lower-left corner.
		/// The min/max corners start inverted so the first pixel sets them.
		/// </summary>
		public Point firstPixel = new Point(int.MaxValue, int.MaxValue);
		public Point lastPixel = new Point(int.MinValue, int.MinValue);
		public Point minCorner = new Point(int.MaxValue, int.MaxValue);
		public Point maxCorner = new Point(int.MinValue, int.MinValue);
		/// <summary>
		/// Sections of the opposite fill state that share a pixel edge with this one, linked both
		/// ways during flood fill.
		/// </summary>
		public List<Section> touchingSections = new List<Section>();

		public void PropegateEnclosedSectionsToLevel(int level)
		{
			// isOddLevel is true for even levels, so only filled sections propagate at even levels
			// and only empty ones at odd levels.
			bool isOddLevel = level % 2 == 0;
			if (level == enclosementLevel && isFilledSection == isOddLevel)
			{
				for (int i = 0; i < touchingSections.Count; i++)
				{
					Section s = touchingSections[i];
					if (s.isFilledSection == isOddLevel)
					{
						if (s.enclosementLevel == 0 || s.enclosementLevel > level)
						{
							s.enclosementLevel = level;
							s.PropegateEnclosedSectionsToLevel(level);
						}
					}
					else
					{
						// An opposite-state neighbour that is unranked or ranked deeper becomes
						// one level deeper than this section, and is not recursed into here.
						if (s.enclosementLevel == 0 || s.enclosementLevel > level)
						{
							s.enclosementLevel = level + 1;
						}
					}
				}
			}
		}
	}
	#endregion
//=======================================================================

	#region Class PCFFontTriangulationWork.PointMap_PixelColor32
	/**************************************************************/
	public class PointMap_PixelColor32 : IPointMap
	{
		/// <summary>
		/// Texture dimensions and pixels in row-major order from the bottom row, as read at
		/// construction.
		/// </summary>
		int width;
		int height;
		Color32[] pixels;

		public PointMap_PixelColor32(Texture2D texture)
		{
			pixels = texture.GetPixels32();
			width  = texture.width;
			height = texture.height;
		}

		public Point GetDimensions() { return new Point(width, height); }

		public bool IsPointFilled(Point point)
		{
			int x = point.x;
			int y = point.y;
			if (x >= 0 && x < width && y >= 0 && y < height)
			{
				Color32 pixel = pixels[x + (y * width)];
				// Any pixel whose RGB is not all zero counts as filled, whatever its alpha; points
				// outside the texture are empty.
				bool isBlack = (pixel.r == 0 && pixel.g == 0 && pixel.b == 0);
				return !isBlack;
			}
			return false;
		}

		public Vector2 GetPositionForPoint(Point point) { return new Vector2(point.x, point.y); }
	}
	#endregion
//=======================================================================

	#region Class PCFFontTriangulationWork.PointMap_FontGlyph
	/**************************************************************/
	public class PointMap_FontGlyph : IPointMap
	{
		/// <summary>
		/// Must be assigned before use; dimensions come from the glyph's bounding box and fill
		/// tests go to the font.
		/// </summary>
		public PCFFont font;
		public int codepoint;

		public PointMap_FontGlyph() {}

		public Point GetDimensions() { PCFFont.Rect rect = font.GetBBXForGlyph(codepoint); return new Point(rect.width, rect.height); }
		public bool IsPointFilled(Point point) { return font.IsPointFilledForGlyph(codepoint, point.x, point.y); }
		public Vector2 GetPositionForPoint(Point point) { return new Vector2(point.x, point.y); }
	}
	#endregion

	#region Class PCFFontTriangulationWork.PointMap_2X
	/**************************************************************/
	public class PointMap_2X : IPointMap
	{
		/// <summary>
		/// Doubles the grid resolution of referenceMap: each source pixel becomes a 2x2 block.
		/// </summary>
		public IPointMap referenceMap;

		public PointMap_2X(IPointMap _referenceMap)
		{
			referenceMap = _referenceMap;
		}

		public Point GetDimensions()
		{
			Point dim = referenceMap.GetDimensions();
			dim.x *= 2;
			dim.y *= 2;
			return dim;
		}

		public bool IsPointFilled(Point point)
		{
			// Halves the coordinate and floors it; the 0.001 guards the float product. Example: 5
			// gives Floor(2.501) = 2, and -1 gives Floor(-0.499) = -1.
			point.x = Mathf.FloorToInt(point.x * 0.5f + 0.001f);
			point.y = Mathf.FloorToInt(point.y * 0.5f + 0.001f);
			return referenceMap.IsPointFilled(point);
		}

		public Vector2 GetPositionForPoint(Point point)
		{
			// The reference position for the same point is halved, so corner positions land on
			// half units; point (5,3) gives (2.5,1.5) when the reference returns it unchanged.
			Vector2 returnVal = referenceMap.GetPositionForPoint(point);
			returnVal *= 0.5f;
			return returnVal;
		}
	}
	#endregion
//=======================================================================

	#region Class PCFFontTriangulationWork.PointMap_Outline
	/**************************************************************/
	public class PointMap_Outline : IPointMap
	{
		/// <summary>
		/// Wraps referenceMap with a one-pixel border. A point counts as filled when any
		/// 4-neighbour, or 8-neighbour with includeDiagonals, is filled in the reference. The
		/// reference pixel itself counts only when outlineOnly is false.
		/// </summary>
		public IPointMap referenceMap;
		public bool includeDiagonals;
		public bool outlineOnly = true;

		public PointMap_Outline(IPointMap _referenceMap)
		{
			referenceMap = _referenceMap;
		}

		public Point GetDimensions()
		{
			// Two extra pixels in each dimension leave room for growth on every side.
			return referenceMap.GetDimensions() + new Point(2,2);
		}

		public bool IsPointFilled(Point point)
		{
			// Outline coordinates are shifted back by one pixel into the reference map's
			// coordinates.
			point -= new Point(1,1);
			if (referenceMap.IsPointFilled(point)) { return !outlineOnly; }
			if (referenceMap.IsPointFilled(point + Point.left)) { return true; }
			if (referenceMap.IsPointFilled(point + Point.right)) { return true; }
			if (referenceMap.IsPointFilled(point + Point.up)) { return true; }
			if (referenceMap.IsPointFilled(point + Point.down)) { return true; }
			if (includeDiagonals)
			{
				if (referenceMap.IsPointFilled(point + Point.left + Point.up)) { return true; }
				if (referenceMap.IsPointFilled(point + Point.right + Point.down)) { return true; }
				if (referenceMap.IsPointFilled(point + Point.up + Point.right)) { return true; }
				if (referenceMap.IsPointFilled(point + Point.down + Point.left)) { return true; }
			}
			return false;
		}

		public Vector2 GetPositionForPoint(Point point)
		{
			// Subtracting the position of (1,1) cancels the padding, so outline corners line up
			// with the reference glyph; outline point (1,1) maps to position (0,0) for an identity
			// reference.
			Vector2 returnVal = referenceMap.GetPositionForPoint(point);
			returnVal -= referenceMap.GetPositionForPoint(new Point(1,1));
			return returnVal;
		}
	}
	#endregion
//=======================================================================

	#region Class PCFFontTriangulationWork.PointArray
	/**************************************************************/
	public struct PointArray
	{
		/// <summary>
		/// Fixed-capacity point list with unordered removal by swapping the last entry in.
		/// </summary>
		public int width;
		public int height;
		public int length;
		/// <summary>
		/// A zero slot means the point whose linear index is that slot, which lets a prefilled
		/// array hold every grid point without writing it. A real (0,0) is stored with x =
		/// int.MaxValue to tell it apart.
		/// </summary>
		Point[] array;

		public PointArray(int _width, int _height, bool prefilled)
		{
			width = _width;
			height = _height;
			// Prefilled arrays start holding every grid point implicitly; others start empty.
			length = prefilled ? width * height : 0;
			array = new Point[width * height];
		}

		public void Clear() { length = 0; }
		public void Add(Point p)
		{
			// Encodes (0,0) so it is not read back as the implicit value of its slot.
			if (p == Point.zero) { p.x = int.MaxValue; }
			array[length++] = p;
		}

		public Point GetValue(int index)
		{
			Point p = array[index];
			// Decodes an implicit slot from its index. Example: width 4 and index 9 give y = 2, x
			// = 1.
			if (p == Point.zero)
			{
				p.y = index / width;
				p.x = index - (p.y * width);
			}
			else if (p.x == int.MaxValue)
			{
				p = Point.zero;
			}
			return p;
		}

		public void Remove(Point p)
		{
			// Fast path: if p's own slot is still implicit and within length, that slot holds p;
			// otherwise a linear search finds it.
			int pIndex = p.x + p.y * width;
			if (pIndex < length && array[pIndex] == Point.zero)
			{
				Remove(pIndex);
			}
			else
			{
				for (int i = 0; i < length; i++)
				{
					if (array[i] == p)
					{
						Remove(i);
						return;
					}
				}
			}
		}

		public void Remove(int index)
		{
			// Moves the decoded last entry into the removed slot, re-encoding (0,0). The moved
			// value is stored explicitly because its implicit meaning depended on its old slot.
			Point end = GetValue(--length);
			if (end == Point.zero) { end.x = int.MaxValue; }
			array[index] = end;
		}
	}
	#endregion
//=======================================================================

	#region Class PCFFontTriangulationWork.IPointMap
	/**************************************************************/
	public interface IPointMap
	{
		/// <summary>
		/// Grid source for PolygonPointMapResult: its size, whether a grid point is filled, and the
		/// position a grid corner maps to.
		/// </summary>
		Point GetDimensions();
		bool IsPointFilled(Point point);
		Vector2 GetPositionForPoint(Point point);
	}
	#endregion
//=======================================================================

	#region Class PCFFontTriangulationWork.PolygonPointMapResult
	/**************************************************************/
	public class PolygonPointMapResult
	{
		public IPointMap pointMap;
		/// <summary>
		/// Section for every grid point, indexed [x, y].
		/// </summary>
		public Section[,] sectionMap;
		public List<Section> sections = new List<Section>();
		/// <summary>
		/// Triangulated polygons, one per filled section that traced and triangulated without an
		/// exception.
		/// </summary>
		public List<Poly2Tri.Polygon> finalPolys = new List<Poly2Tri.Polygon>();

		public PolygonPointMapResult(IPointMap _pointMap)
		{
			pointMap = _pointMap;
			Point dimensions = pointMap.GetDimensions();
			int dimX = dimensions.x;
			int dimY = dimensions.y;
			
			// sections each unique 
			SectionOffShapes();

			// extract polyon outlines from sections
			for (int i = 0; i < sections.Count; i++)
			{
				Point traceStart = sections[i].firstPixel;
				Section section = sections[i];
				// Background empty regions (level 1) and unranked ones get no outline.
				if (section.enclosementLevel < 2) { continue; }

				// Walks pixel corners starting at firstPixel's lower-left corner. Because
				// firstPixel is the lowest pixel by x then y, only the pixel above-right of that
				// corner belongs to the section, so the first step goes up.
				Point direction = Point.left;		// this is the direction that we went to get to our current point
				List<PolygonPoint> points = new List<PolygonPoint>();
				bool isFilledSection = section.isFilledSection;

				Point currentPixel = traceStart;
				for (;;)
				{
					Point nextDirection = Point.zero;
					int sum = 0;
					// Bits mark which of the four pixels around the corner belong to this section:
					// 1 below-left, 2 below-right, 4 above-left, 8 above-right. GetSection returns
					// null off the map, so edge corners still work.
					if (GetSection(currentPixel - new Point(1,1)) == section) { sum |= 1; }
					if (GetSection(currentPixel - new Point(0,1)) == section) { sum |= 2; }
					if (GetSection(currentPixel - new Point(1,0)) == section) { sum |= 4; }
					if (GetSection(currentPixel - new Point(0,0)) == section) { sum |= 8; }
					const float pixelInset = 0.001f;
					double tx = 0.0;
					double ty = 0.0;
					switch (sum)
					{
						// Each case keeps the section's pixels on one fixed side of the walk.
						case  1:		// left bottom
						case  5:		// right bottom
						case 13:		// right bottom
							nextDirection = Point.down;
							break;
						case  2:		// left top
						case  3:		// right top
						case  7:		// right top
							nextDirection = Point.right;
							break;
						case  4:		// right bottom left
						case 12:		// right bottom left
						case 14:		// right bottom left
							nextDirection = Point.left;
							break;
						case  8:		// right top left
						case 10:		// right top left
						case 11:		// right top left
							nextDirection = Point.up;
							break;
						// The two saddle cases have diagonal pixels only. Filled sections, which
						// are diagonally connected, turn one way and empty sections the other, so
						// each walk follows its own connectivity.
						case  6:		// right bottom topleft
							nextDirection.x = -direction.y * (isFilledSection ? 1 : -1);
							break;
						case  9:		// right top bottomleft
							nextDirection.y = direction.x * (isFilledSection ? 1 : -1);
							break;
					}
					Point nextPixel = currentPixel + nextDirection;

					// Only add outlines for points where lines changed direction
					if (nextDirection != direction)
					{
						Vector2 tempP = pointMap.GetPositionForPoint(currentPixel);
						tx = tempP.x;
						ty = tempP.y;
						// At each turn the corner is pushed 0.001 perpendicular to both the
						// incoming and outgoing edge, with opposite sign for filled and empty
						// sections. A hole outline and the filled outline around it therefore
						// never share an identical point.
						double d = pixelInset;
						if (isFilledSection) { d = -d; }
						tx += direction.y * d;
						ty -= direction.x * d;
						tx += nextDirection.y * d;
						ty -= nextDirection.x * d;
						direction = nextDirection;
						points.Add(new PolygonPoint(tx, ty));
					}

					// increment
					currentPixel = nextPixel;
					// The walk ends on returning to the start corner.
					if (currentPixel == section.firstPixel)
					{
						break;
					}
				}
				// Points are handed to Poly2Tri in the reverse of the traced order.
				points.Reverse();
				section.polygon = new Poly2Tri.Polygon(points);
			}

			// link sections with holes into a tree and propegate enclosure levels down the tree for each branch
			// this forms the side and top faces of our 3d shape
			int maxSections = 0;
			for (int i = 0; i < sections.Count; i++)
			{
				Section section = sections[i];
				maxSections = Mathf.Max(maxSections, section.enclosementLevel);
				if (section.isFilledSection && section.polygon != null && section.polygon.Points.Count > 0)
				{
					for (int j = 0; j < section.touchingSections.Count; j++)
					{
						Section touching = section.touchingSections[j];
						// A filled section takes as holes only the touching sections exactly one
						// level deeper, i.e. the empty regions directly inside it; islands inside
						// those holes keep their own polygons.
						if (section.enclosementLevel + 1 == touching.enclosementLevel)
						{
							if (touching.polygon != null && touching.polygon.Points.Count > 0)
							{
								section.polygon.AddHole(touching.polygon);
							}
						}
					}
				}
			}

			// triangulate our final shape
			for (int i = 0; i < sections.Count; i++)
			{
				Section section = sections[i];
				if (section.isFilledSection && section.polygon != null && section.polygon.Points.Count > 0)
				{
					// A polygon whose triangulation throws is left out of finalPolys, so that part
					// of the glyph produces no triangles.
					try {
						P2T.Triangulate(section.polygon);
						finalPolys.Add(section.polygon);
					} catch {}
				}
			}
		}
//-----------------------------------------------------------------------

		private void SectionOffShapes()
		{
			// Neighbour offsets; odd indices are diagonals.
			Point[] points = new Point[8];
			points[0]       = Point.down;
			points[1]		= Point.left	+ Point.down;
			points[2]		= Point.left;
			points[3]		= Point.left  	+ Point.up;
			points[4]		= Point.up;
			points[5]		= Point.right	+ Point.up;
			points[6]		= Point.right;
			points[7]		= Point.right + Point.down;

			Point dim = pointMap.GetDimensions();
			sectionMap = new Section[dim.x, dim.y];

			int dimX = dim.x;
			int dimY = dim.y;

			// sections each unique shape
			sectionMap = new Section[dimX, dimY];
			// Holds every grid point not yet in a section, starting with all of them implicitly.
			PointArray pointsToAssign = new PointArray(dimX, dimY, true);
			PointArray newFloodFillPoints = new PointArray(dimX, dimY, false);
			while (pointsToAssign.length > 0)
			{
				// Each pass takes any unassigned point, opens a new section with its fill state,
				// and flood-fills from it until the region is exhausted.
				Point start = pointsToAssign.GetValue(0);
				bool advFilled = pointMap.IsPointFilled(start);
				Section currentSection = new Section();
				currentSection.isFilledSection = advFilled;
				sections.Add(currentSection);

				sectionMap[start.x, start.y] = currentSection;
				currentSection.firstPixel = start;
				currentSection.minCorner.SetComponentWiseMin(start);
				currentSection.maxCorner.SetComponentWiseMax(start);

				newFloodFillPoints.Clear();
				newFloodFillPoints.Add(start);
				pointsToAssign.Remove(0);

				while (newFloodFillPoints.length > 0)
				{
					Point p1 = newFloodFillPoints.GetValue(0);
					newFloodFillPoints.Remove(0);

					for (int i = 0; i < 8; i++)
					{
						Point p2 = p1 + points[i];
						bool isDiagonal = points[i].x != 0 && points[i].y != 0;

						// Empty regions only spread through edges, so an empty region cannot leak
						// between two diagonally touching filled pixels.
						if (isDiagonal && !advFilled) { continue; }

						if (p2.IsWithinDimensions(dim))
						{
							Section secAtPoint = sectionMap[p2.x, p2.y];
							if (secAtPoint != null)
							{
								// An edge-adjacent pixel already in a section of the other fill
								// state links the two sections as touching.
								if (!isDiagonal && secAtPoint.isFilledSection != advFilled)
								{
									secAtPoint.touchingSections.AddUnique(currentSection);
									currentSection.touchingSections.AddUnique(secAtPoint);
								}
							}
							else if (pointMap.IsPointFilled(p2) == advFilled && secAtPoint == null)
							{
								sectionMap[p2.x, p2.y] = currentSection;
								// Keeps firstPixel the lowest member by the Point ordering and
								// grows the bounding box.
								if (p2 < currentSection.firstPixel) { currentSection.firstPixel = p2; }
								currentSection.minCorner.SetComponentWiseMin(p2);
								currentSection.maxCorner.SetComponentWiseMax(p2);
								pointsToAssign.Remove(p2);
								newFloodFillPoints.Add (p2);
							}
						}
					}
				}
			}

			// find the sections that are the enclosing sections
			List<Section> tempEnclosingSections = sections;
			for (int i = 0; i < sections.Count; i++)
			{
				Section section = sections[i];
				// A section whose bounding box reaches the map border is ranked directly: 1 if
				// empty, 2 if filled. All others start unranked.
				if (section.minCorner.x == 0 || section.minCorner.y == 0 || section.maxCorner.x >= (dimX-1) || section.maxCorner.y >= (dimY-1))
				{
					section.enclosementLevel = section.isFilledSection ? 2 : 1;
				}
				else
				{
					section.enclosementLevel = 0;
				}
			}

			// figure out enclosement levels
			for (int levelToSet = 1; tempEnclosingSections.Count > 0 && levelToSet < sections.Count; levelToSet++)
			{
				// Each round ranks the neighbours of sections at this level, then keeps only
				// sections still unranked or ranked deeper. A lone survivor is ranked one level
				// deeper and the loop ends.
				for (int i = 0; i < tempEnclosingSections.Count; i++)
				{
					tempEnclosingSections[i].PropegateEnclosedSectionsToLevel(levelToSet);
				}
				List<Section> newTemp = new List<Section>();
				for (int i = 0; i < tempEnclosingSections.Count; i++)
				{
					if (tempEnclosingSections[i].enclosementLevel == 0 || tempEnclosingSections[i].enclosementLevel > levelToSet)
					{
						newTemp.Add(tempEnclosingSections[i]);
					}
				}
				tempEnclosingSections = newTemp;
				if (tempEnclosingSections.Count == 1)
				{
					tempEnclosingSections[0].enclosementLevel = levelToSet + 1;
					tempEnclosingSections.Clear();
				}
			}
		}

		public Section GetSection(Point p)
		{
			// Out-of-range points return null instead of throwing, which the tracing code relies
			// on at the map edges.
			if (p.x >= 0 && p.x < sectionMap.GetLength(0) && p.y >= 0 && p.y < sectionMap.GetLength(1))
			{
				return sectionMap[p.x, p.y];
			}
			return null;
		}
	}
	#endregion
}
