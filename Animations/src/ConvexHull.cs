/*
 * Keeps a 2D convex hull of points projected onto the XZ plane, built up as points are added, plus
 * bounds that grow to include each added point. Add ignores duplicates and, from the third point
 * on, points already inside. Otherwise it finds the two tangent vertices seen from the new point,
 * drops the vertices between them and inserts the point. Overlaps is an even-odd crossing test,
 * and VectorFrom gives the offset from an outside point to the nearest hull edge, zero inside.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConvexHull
{
	public Bounds bounds;

	private List<Vector2> vertices = new List<Vector2>();

	public void DebugRender()
	{
		int i = vertices.Count - 1;

		// i trails j by one and starts at the last vertex, so the closing edge is included;
		// Overlaps and VectorFrom loop the same way.
		for (int j = 0; j < vertices.Count; i = j++)
		{
			Debug.DrawLine(
				new Vector3(vertices[j].x, 0, vertices[j].y),
				new Vector3(vertices[i].x, 0, vertices[i].y),
				Color.red,
				0.2f,
				false // Draw through world.
			);
		}
	}

	public void Clear()
	{
		vertices.Clear();
	}

	public void Add(Vector3 vertex)
	{
		Add(new Vector2(vertex.x, vertex.z));
	}

	public void Add(Vector2 vertex)
    {
		for (int i = 0; i < vertices.Count; i++)
		{
			if (vertex == vertices[i])
				return;
		}

		// Bounds grow for every non-duplicate point, even one later found to lie inside the hull.
		bounds.Encapsulate(new Vector3(vertex.x, 0, vertex.y));

		// The first two points are stored as they are. With exactly two, the third is merged
		// without the inside test.
		if (vertices.Count <= 1)
		{
			vertices.Add(vertex);
		}
		else if (vertices.Count == 2 || !Overlaps(vertex))
		{
			int vtop = 0;
		    var etop = vertices[vtop] - vertex;
		    etop.Normalize();

		    for (int i = 1; i < vertices.Count; i++)
		    {
		        var enext = vertices[i] - vertex;
		        enext.Normalize();

		        // 2D cross product; a positive value means vertex i lies counterclockwise of the
		        // current extreme direction. vtop ends on one tangent and vbot, using the negative
		        // test, on the other.
		        if (etop.x * enext.y - etop.y * enext.x > 0)
		        {
		            etop = enext;
		            vtop = i;
		        }
		    }

		    int vbot = 0;
		    var ebot = vertices[vbot] - vertex;
		    ebot.Normalize();

		    for (int i = 1; i < vertices.Count; i++)
		    {
		        var enext = vertices[i] - vertex;
		        enext.Normalize();

		        if (ebot.x * enext.y - ebot.y * enext.x < 0)
		        {
		            ebot = enext;
		            vbot = i;
		        }
		    }

		    /*If the verts we find are in the correct order*/
		    if (vtop < vbot)
		    {
		        // Keeps vertices vtop..vbot and appends the point after vbot, e.g. [A,B,C,D] with
		        // vtop 1 and vbot 3 gives [B,C,D,P].
		        vertices.RemoveRange(vbot + 1, vertices.Count - (vbot + 1));
		        vertices.RemoveRange(0, vtop);
		        vertices.Add(vertex);
		    }
		    else
		    {
		        // Wraps around the end instead, e.g. [A,B,C,D] with vtop 3 and vbot 1 becomes
		        // [A,B,C,D,A,B], then [D,A,B], then [D,A,B,P].
		        vertices.AddRange(vertices.GetRange(0, vbot + 1));
		        vertices.RemoveRange(0, vtop);
		        vertices.Add(vertex);
		    }
		}		
	}

	public bool Overlaps(Vector3 vertex)
	{
		return Overlaps(new Vector2(vertex.x, vertex.z));
	}

	public bool Overlaps(Vector2 vertex)
	{
		bool inside = false;

		int i = vertices.Count - 1;

		for (int j = 0; j < vertices.Count; i = j++)
		{
			// An edge flips the result when it straddles the point's y and crosses at or left of
			// the point's x. The straddle check also keeps the denominator from being zero.
			if ((vertex.y < vertices[j].y) != (vertex.y < vertices[i].y) &&
				(vertex.x >= vertices[i].x + (vertices[j].x - vertices[i].x) * (vertex.y - vertices[i].y) / (vertices[j].y - vertices[i].y)))
				inside = !inside;
		}

		return inside;
	}

	// For an input vertex, find the ~nearest and return the vector.
	public Vector3 Vector3From(Vector3 vertex)
	{
		var v = VectorFrom(new Vector2(vertex.x, vertex.z));
		return new Vector3(v.x, 0, v.y);
	}

	public Vector2 VectorFrom(Vector2 vertex)
	{
		var offset = new Vector2();

		if (Overlaps(vertex))
			return offset;
	
		float minDistance = float.MaxValue;

		int i = vertices.Count - 1;

		for (int j = 0; j < vertices.Count; i = j++)
        {
            var edge = vertices[j] - vertices[i];
            // Projects the point onto edge i to j, clamped to the segment. Edge (0,0)-(2,0) and
            // point (3,1) give t = 1.5 clamped to 1, p = (2,0) and offset (-1,-1).
            float t = Mathf.Clamp01(Vector2.Dot(vertex - vertices[i], edge) / (edge.magnitude * edge.magnitude));
            var p = vertices[i] + t * edge;

            float distance = (p - vertex).magnitude;

	        if (distance < minDistance)
	        {
	        	minDistance = distance;
	        	offset = p - vertex;
	        }
        }

		return offset;
	}
}
