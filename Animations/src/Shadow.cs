using UnityEngine;

/// <summary>
/// A blob shadow projected down onto whatever is under a piece.
/// </summary>
public class Shadow : MonoBehaviour
{
    public Projector projector;
}
