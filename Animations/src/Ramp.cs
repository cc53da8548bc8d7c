/// <summary>
/// A one-cell-high, physical, standable piece that blocks land decoration and can be climbed only
/// from directions parallel to its own.
/// </summary>
public class Ramp : Piece
{
	public override int height => 1;

	public override PieceType type => PieceType.Ramp;

	public override bool IsPhysical()
	{
		return true;
	}
	
	public override bool IsStandable()
	{
		return true;
	}

	public override bool BlocksLandDecoration()
	{
		return true;
	}

	public override bool CanClimbFrom(Vector3i d)
	{
		return d.IsParallelTo (direction);
	}
}
