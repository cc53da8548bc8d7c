using System;
using UnityEngine;

/// <summary>
/// A grid cell or grid direction. x and z count tiles (one world unit each), y counts height levels
/// of a quarter of a world unit, so a player column of 4 levels is one unit tall. North is +z and
/// east is +x.
/// </summary>
[Serializable]
public struct Vector3i : IEquatable<Vector3i>
{
    public int x;
    public int y;
    public int z;

    public Vector3i(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static readonly Vector3i zero = new Vector3i(0, 0, 0);
    public static readonly Vector3i one = new Vector3i(1, 1, 1);
    public static readonly Vector3i up = new Vector3i(0, 1, 0);
    public static readonly Vector3i down = new Vector3i(0, -1, 0);
    public static readonly Vector3i north = new Vector3i(0, 0, 1);
    public static readonly Vector3i south = new Vector3i(0, 0, -1);
    public static readonly Vector3i east = new Vector3i(1, 0, 0);
    public static readonly Vector3i west = new Vector3i(-1, 0, 0);
    public static readonly Vector3i northeast = new Vector3i(1, 0, 1);
    public static readonly Vector3i southeast = new Vector3i(1, 0, -1);
    public static readonly Vector3i southwest = new Vector3i(-1, 0, -1);
    public static readonly Vector3i northwest = new Vector3i(-1, 0, 1);
    public static readonly Vector3i forward = north;
    public static readonly Vector3i back = south;
    public static readonly Vector3i right = east;
    public static readonly Vector3i left = west;

    /// <summary>
    /// The four horizontal directions, clockwise from north.
    /// </summary>
    public static readonly Vector3i[] cardinals = { north, east, south, west };

    /// <summary>
    /// The eight horizontal directions, clockwise from north; the diagonals sit at odd indices.
    /// </summary>
    public static readonly Vector3i[] compass = { north, northeast, east, southeast, south, southwest, west, northwest };

    public static Vector3i operator +(Vector3i a, Vector3i b)
    {
        return new Vector3i(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static Vector3i operator -(Vector3i a, Vector3i b)
    {
        return new Vector3i(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static Vector3i operator -(Vector3i a)
    {
        return new Vector3i(-a.x, -a.y, -a.z);
    }

    public static Vector3i operator *(Vector3i a, int b)
    {
        return new Vector3i(a.x * b, a.y * b, a.z * b);
    }

    /// <summary>
    /// Component-wise product; Sum of it gives the dot product.
    /// </summary>
    public static Vector3i operator *(Vector3i a, Vector3i b)
    {
        return new Vector3i(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    /// <summary>
    /// Scaling by a fraction gives a world-space vector.
    /// </summary>
    public static Vector3 operator *(Vector3i a, float b)
    {
        return a.ToVector3() * b;
    }

    /// <summary>
    /// Integer division, truncating toward zero on each component.
    /// </summary>
    public static Vector3i operator /(Vector3i a, int b)
    {
        return new Vector3i(a.x / b, a.y / b, a.z / b);
    }

    public static bool operator ==(Vector3i a, Vector3i b)
    {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator !=(Vector3i a, Vector3i b)
    {
        return !(a == b);
    }

    /// <summary>
    /// A vector is true when any component is non-zero, so an unset direction tests false.
    /// </summary>
    public static bool operator true(Vector3i a)
    {
        return a.x != 0 || a.y != 0 || a.z != 0;
    }

    public static bool operator false(Vector3i a)
    {
        return a.x == 0 && a.y == 0 && a.z == 0;
    }

    public static bool operator !(Vector3i a)
    {
        return a.x == 0 && a.y == 0 && a.z == 0;
    }

    /// <summary>
    /// Grid to world: y levels become quarter units.
    /// </summary>
    public static implicit operator Vector3(Vector3i a)
    {
        return a.ToVector3();
    }

    /// <summary>
    /// World to grid, rounding to the nearest cell and level.
    /// </summary>
    public static explicit operator Vector3i(Vector3 a)
    {
        return a.ToVector3i();
    }

    public Vector3 ToVector3()
    {
        return new Vector3(x, y * 0.25f, z);
    }

    /// <summary>
    /// The same cell at water level (y = 0).
    /// </summary>
    public Vector3i AtWater()
    {
        return new Vector3i(x, 0, z);
    }

    public Vector3i AtY(int y)
    {
        return new Vector3i(x, y, z);
    }

    public bool IsCardinal()
    {
        return y == 0 && ((x == 0 && (z == 1 || z == -1)) || (z == 0 && (x == 1 || x == -1)));
    }

    /// <summary>
    /// One of the eight horizontal neighbours' offsets.
    /// </summary>
    public bool IsCardinalOrIntercardinal()
    {
        return y == 0 && x >= -1 && x <= 1 && z >= -1 && z <= 1 && (x != 0 || z != 0);
    }

    /// <summary>
    /// Along the same axis, either way.
    /// </summary>
    public bool IsParallelTo(Vector3i other)
    {
        return y * other.z - z * other.y == 0 && z * other.x - x * other.z == 0 && x * other.y - y * other.x == 0;
    }

    /// <summary>
    /// At right angles in the horizontal plane.
    /// </summary>
    public bool IsPerpendicularTo(Vector3i other)
    {
        return x * other.x + z * other.z == 0;
    }

    public bool IsOppositeOf(Vector3i other)
    {
        return this == -other;
    }

    /// <summary>
    /// True when this is other turned a quarter clockwise, seen from above.
    /// </summary>
    public bool IsClockwiseOf(Vector3i other)
    {
        return this == RotateClockwise(other);
    }

    /// <summary>
    /// The cardinal direction of the longer horizontal component; zero when neither is longer.
    /// </summary>
    public Vector3i ToCardinal()
    {
        int ax = Math.Abs(x);
        int az = Math.Abs(z);
        if (ax > az)
            return x > 0 ? east : west;
        if (az > ax)
            return z > 0 ? north : south;
        return zero;
    }

    public static int Sum(Vector3i a)
    {
        return a.x + a.y + a.z;
    }

    public static Vector3i Min(Vector3i a, Vector3i b)
    {
        return new Vector3i(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
    }

    public static Vector3i Max(Vector3i a, Vector3i b)
    {
        return new Vector3i(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    }

    public static int ManhattanDistance(Vector3i a, Vector3i b)
    {
        return Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y) + Math.Abs(a.z - b.z);
    }

    /// <summary>
    /// Turns v about the vertical axis by the turn that takes north to facing; y is kept. For
    /// example Rotate(north, east) is east and Rotate(east, east) is south.
    /// </summary>
    public static Vector3i Rotate(Vector3i v, Vector3i facing)
    {
        return new Vector3i(v.x * facing.z + v.z * facing.x, v.y, v.z * facing.z - v.x * facing.x);
    }

    /// <summary>
    /// The reverse of Rotate: takes facing back to north.
    /// </summary>
    public static Vector3i InverseRotate(Vector3i v, Vector3i facing)
    {
        return new Vector3i(v.x * facing.z - v.z * facing.x, v.y, v.x * facing.x + v.z * facing.z);
    }

    public static Vector3i RotateClockwise(Vector3i v)
    {
        return Rotate(v, right);
    }

    public static Vector3i RotateCounterClockwise(Vector3i v)
    {
        return Rotate(v, left);
    }

    public bool Equals(Vector3i other)
    {
        return this == other;
    }

    public override bool Equals(object other)
    {
        return other is Vector3i && this == (Vector3i)other;
    }

    public override int GetHashCode()
    {
        return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
    }

    public override string ToString()
    {
        return $"({x}, {y}, {z})";
    }
}

public static class Vector3ExtensionsForVector3i
{
    /// <summary>
    /// World to grid: rounds x and z to the nearest tile and y to the nearest quarter-unit level.
    /// </summary>
    public static Vector3i ToVector3i(this Vector3 v)
    {
        return new Vector3i(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y * 4f), Mathf.RoundToInt(v.z));
    }
}
