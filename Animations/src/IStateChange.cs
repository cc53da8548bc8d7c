/// <summary>
/// One reversible change recorded in the history. GetPiece returns the piece it changed, or null.
/// </summary>
public interface IStateChange
{
    void Redo();
    void Undo();
    Piece GetPiece();
}
