using UnityEngine;

/// <summary>
/// A struct representing axis-aligned bounding boxes that operate on integers (i.e. tiles).
/// Equivalent to UnityEngine.Bounds, but using Vector3i instead of Vector3 and operating on integers.
/// Actually the "i" should probably be capitalized on "Boundsi"... Blah! Too many long words in too little type.
/// </summary>
[System.Serializable]
public struct Boundsi
{
    /// <summary>
    /// The "lower" point of the bounds.
    /// The components of .min are the smallest of those in .max.
    /// </summary>
    public Vector3i min;

    /// <summary>
    /// The "greater than or equal to" point of the bounds.
    /// No components are lesser than the components of .min.
    /// </summary>
    public Vector3i max;

    /// <summary>
    /// A measure of the volume contained within these bounds, calculated by subtracting .min from .max.
    /// </summary>
    public Vector3i size
    {
        // Size is max minus min with no plus one, so a box holding a single tile has size zero on
        // every axis.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        get { return max - min; }
    }

    /// <summary>
    /// Creates bounds spanning the given min and max points.
    /// </summary>
    public Boundsi(Vector3i min, Vector3i max)
    {
        // Nothing reorders the corners here; every test below assumes min is not greater than max
        // on any axis.
        this.min = min;
        this.max = max;
    }

    /// <summary>
    /// Checks if the given point lies within the bounds, including the edges.
    /// </summary>
    public bool Contains(Vector3i point)
    {
        // Both edges are inclusive, so a point on max counts as inside. For min (0,0,0) and max
        // (2,0,2), x=2 is contained.
        return (point.x >= min.x) && (point.x <= max.x) &&
               (point.y >= min.y) && (point.y <= max.y) &&
               (point.z >= min.z) && (point.z <= max.z);
    }

    /// <summary>
    /// Checks if a given point lies within the bounds, centered on Y.
    /// </summary>
    public bool ContainsFlat(Vector3i point)
    {
        // Y is ignored entirely, so this tests only the XZ footprint at any height.
        return (point.x >= min.x) && (point.x <= max.x) &&
               (point.z >= min.z) && (point.z <= max.z);
    }

    /// <summary>
    /// Checks if the given bounds lie within the bounds.
    /// </summary>
    public bool Contains(Boundsi other)
    {
        // Equal bounds contain each other, because the comparisons are not strict.
        return (min.x <= other.min.x) && (max.x >= other.max.x) &&
               (min.y <= other.min.y) && (max.y >= other.max.y) &&
               (min.z <= other.min.z) && (max.z >= other.max.z);
    }

    /// <summary>
    /// Checks if other's footprint lies within the footprint of the bounds.
    /// </summary>
    public bool ContainsFlat(Boundsi other)
    {
        return (min.x <= other.min.x) && (max.x >= other.max.x) &&
               (min.z <= other.min.z) && (max.z >= other.max.z);
    }

    /// <summary>
    /// Determines whether a is bounding box intersects b bounding box.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool Intersects(Boundsi other)
    {
        // Boxes that only share an edge tile count as intersecting. For example, max.x 3 and
        // other.min.x 3 overlap.
        return (max.x >= other.min.x) && (other.max.x >= min.x) &&
               (max.y >= other.min.y) && (other.max.y >= min.y) &&
               (max.z >= other.min.z) && (other.max.z >= min.z);
    }

    /// <summary>
    /// Determines whether a's footprint intersects b's footprint.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool IntersectsFlat(Boundsi other)
    {
        return (max.x >= other.min.x) && (other.max.x >= min.x) &&
               (max.z >= other.min.z) && (other.max.z >= min.z);
    }

    /// <summary>
    /// Determines whether a given point is directly above (i.e. y+1) these bounds.
    /// I.e. Whether its Y value is equal to our minimum Y value, and XZ lies within.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool IsDirectlyAbove(Vector3i point)
    {
        // The test is point.y == min.y, which is the bottom layer of the bounds and not y+1 as the
        // summary says.
        return point.y == min.y &&
            point.x >= min.x && point.x <= max.x &&
            point.z >= min.z && point.z <= max.z;
    }

    /// <summary>
    /// Determines whether a given point is directly below (i.e. y-1) these bounds.
    /// I.e. Whether its Y value is equal to our maximum Y plus one, and XZ lies within.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool IsDirectlyBelow(Vector3i point)
    {
        // One layer past max.y, with XZ inside the footprint.
        return point.y == max.y + 1 &&
            point.x >= min.x && point.x <= max.x &&
            point.z >= min.z && point.z <= max.z;
    }

    /// <summary>
    /// Determines whether a given point is orthogonally adjacent to our footprint.
    /// I.e. one line prior to our minimum X/Z values, or one line after our maximum X/Z values, and lays within our footprint.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool IsOrthogonallyAdjacentTo(Vector3i point)
    {
        // The ranges are widened by one on a single axis at a time, so diagonal corners are
        // excluded while interior points still pass.
        return ((point.x >= min.x && point.x <= max.x) && (point.z >= min.z - 1 && point.z <= max.z + 1)) ||
            ((point.z >= min.z && point.z <= max.z) && (point.x >= min.x - 1 && point.x <= max.x + 1));
    }

    /// <summary>
    /// Similar to IsOrthogonallyAdjacentTo, but disregards diagonal lines.
    /// </summary>
    public bool IsOrthogonallyFlush(Vector3i point)
    {
        // Only the ring one tile outside the footprint passes; interior points and diagonal
        // corners both fail.
        return ((point.x >= min.x && point.x <= max.x) && (point.z == min.z - 1 || point.z == max.z + 1)) ||
            ((point.z >= min.z && point.z <= max.z) && (point.x == min.x - 1 || point.x == max.x + 1));
    }

    /// <summary>
    /// Determines which point on this Boundsi is closest to a given direction from the center of these bounds.
    /// </summary>
    public Vector3i GetEdge(Vector3i direction)
    {
        // A zero component picks max, so direction (0,0,0) returns max.
        return new Vector3i(
            direction.x < 0 ? min.x : max.x,
            direction.y < 0 ? min.y : max.y,
            direction.z < 0 ? min.z : max.z);
    }

    /// <summary>
    /// The result is the smallest box holding both; any gap between them is included.
    /// </summary>
    public static Boundsi Union(Boundsi a, Boundsi b)
    {
        return new Boundsi(Vector3i.Min(a.min, b.min), Vector3i.Max(a.max, b.max));
    }

    /// <summary>
    /// Gets the shortest distance between two footprints.
    /// This assumes that we're talking about a normal plane, and not a spherical one.
    /// </summary>
    public static float DistanceFlat(Boundsi a, Boundsi b)
    {
        // These overlap tests are inclusive, matching IntersectsFlat.
        bool xIntersects = a.max.x >= b.min.x && a.min.x <= b.max.x;
        bool zIntersects = a.max.z >= b.min.z && a.min.z <= b.max.z;

        if (xIntersects && zIntersects)
        {
            // Touching or overlapping footprints are at distance zero.
            return 0;
        }

        if (xIntersects)
        {
            // The footprints overlap on X, so only the gap along Z matters. With a at z 0..2 and b
            // at z 5..7, this gives min(3,7) = 3.
            return Mathf.Min(Mathf.Abs(a.max.z - b.min.z), Mathf.Abs(b.max.z - a.min.z));
        }
        if (zIntersects)
        {
            return Mathf.Min(Mathf.Abs(a.max.x - b.min.x), Mathf.Abs(b.max.x - a.min.x));
        }
        // The boxes are separated on both axes, so the answer is the nearest corner pair. Only the
        // four opposite-corner pairings are tried.
        return Mathf.Min(
            Vector3.Distance(new Vector3(a.min.x, 0, a.min.z), new Vector3(b.max.x, 0, b.max.z)),
            Vector3.Distance(new Vector3(a.min.x, 0, a.max.z), new Vector3(b.max.x, 0, b.min.z)),
            Vector3.Distance(new Vector3(a.max.x, 0, a.min.z), new Vector3(b.min.x, 0, b.max.z)),
            Vector3.Distance(new Vector3(a.max.x, 0, a.max.z), new Vector3(b.min.x, 0, b.min.z)));
    }

    /// <summary>
    /// Grows the size of this bounds, if necessary, such that the specified point now lays within it.
    /// </summary>
    public void Encapsulate(Vector3i point)
    {
        // Min and max both change together, so a point lying inside leaves the bounds unchanged.
        min = Vector3i.Min(min, point);
        max = Vector3i.Max(max, point);
    }

    /// <summary>
    /// Returns a new bounds that is similar to this bounds, but with its edges extended by
    /// the given border on every side.
    /// </summary>
    public Boundsi GrowBy(Vector3i border)
    {
        // A negative border shrinks the box, and it can leave min greater than max.
        return new Boundsi(min - border, max + border);
    }

    /// <summary>
    /// Returns a new bounds that, given a bounds and specified offset, will have x added to each component of the original's min and max.
    /// </summary>
    public Boundsi OffsetBy(Vector3i offset)
    {
        return new Boundsi(min + offset, max + offset);
    }

    /// <summary>
    /// Provides a conversion between Boundsi and Bounds.
    /// </summary>
    public static explicit operator Bounds(Boundsi bounds)
    {
        Bounds result = new Bounds();

        // Integer corners become float corners directly, so a single-tile Boundsi becomes a Bounds
        // with zero size.
        result.SetMinMax((Vector3)bounds.min, (Vector3)bounds.max);

        return result;
    }

    /// <summary>
    /// Provides a conversion between Bounds and Boundsi via rounding.
    /// </summary>
    public static explicit operator Boundsi(Bounds bounds)
    {
        // The rounding follows the Vector3i explicit cast; min and max are converted
        // independently.
        return new Boundsi()
        {
            min = (Vector3i)bounds.min,
            max = (Vector3i)bounds.max
        };
    }

    public static bool operator ==(Boundsi a, Boundsi b)
    {
        return a.min == b.min && a.max == b.max;
    }

    public static bool operator !=(Boundsi a, Boundsi b)
    {
        // This is the exact negation of ==.
        return a.min != b.min || a.max != b.max;
    }

    // Feels like these are redundant, but Unity's Color struct does it, so must be necessary.

    public override bool Equals(object other)
    {
        // A boxed Boundsi is compared by value through ==.
        return other is Boundsi && this == (Boundsi)other;
    }

    public override int GetHashCode()
    {
        // The shift keeps swapped min and max from cancelling to the same hash.
        return min.GetHashCode() ^ (max.GetHashCode() << 2);
    }

    public override string ToString()
    {
        return string.Format("Min: {0}, Max: {1}", min, max);
    }
}
