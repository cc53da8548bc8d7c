/// <summary>
/// What a PieceAnimations coroutine asks of LegacyPieceAnimation at each yield: Setup once its
/// preparation is done, Continue to wait for the next frame, Trigger to release what waits on it.
/// </summary>
public enum PieceAnimationInstruction {
    Setup,
    Continue,
    Trigger
}
