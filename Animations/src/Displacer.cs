/// <summary>
/// Told of the pieces that move through the water while an animation runs (rolling, sliding or falling
/// logs), so that the water around them could be pushed aside; the water here is not drawn, so it keeps none.
/// </summary>
public static class Displacer
{
    public static void Register(Piece piece)
    {
    }

    public static void Deregister(Piece piece)
    {
    }
}
