using System.Collections.Generic;

/// <summary>
/// Keeps the pieces that are moving through the water while an animation runs (rolling, sliding or
/// falling logs), so that the water around them can be pushed aside while they are listed.
/// </summary>
public static class Displacer
{
    static readonly List<Piece> displacing = new List<Piece>();

    public static void Register(Piece piece)
    {
        displacing.AddOnce(piece);
    }

    public static void Deregister(Piece piece)
    {
        displacing.Remove(piece);
    }
}
