using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One island as authored: its pieces in level-local space and its settings. SerializedLevel.LoadInto
/// spawns an Island from it.
/// </summary>
public class SerializedIsland : ScriptableObject, IIsland
{
    /// <summary>
    /// Names an island across saves. uid 0 is none, which is also the default value.
    /// </summary>
    [Serializable]
    public struct Identifier : IEquatable<Identifier>
    {
        public int uid;

        public static readonly Identifier none = new Identifier { uid = 0 };

        public static bool operator ==(Identifier a, Identifier b)
        {
            return a.uid == b.uid;
        }

        public static bool operator !=(Identifier a, Identifier b)
        {
            return a.uid != b.uid;
        }

        public bool Equals(Identifier other)
        {
            return uid == other.uid;
        }

        public override bool Equals(object other)
        {
            return other is Identifier && this == (Identifier)other;
        }

        public override int GetHashCode()
        {
            return uid;
        }

        public override string ToString()
        {
            return uid.ToString();
        }
    }

    /// <summary>
    /// What the camera frames while the player is on the island: the island or its whole level.
    /// </summary>
    public enum CameraFocus
    {
        Island,
        Level,
    }

    public Identifier id;
    public SerializedLevel serializedLevel;

    public CameraFocus cameraFocus;
    public GameplayCamera.PlayerPositionCameraZoom playerPositionCameraZoom;
    public bool isHiddenIsland;
    public bool isIntroIsland;
    public string exhibitDescriptionId;
    public TutorialPromptFailureBehaviour failureBehaviour;
    public int postboxPriority;

    /// <summary>
    /// Level-local bounds of the island's pieces.
    /// </summary>
    public Boundsi bounds;

    /// <summary>
    /// The bounds in world space; LoadLevels sets them when it starts.
    /// </summary>
    [NonSerialized]
    public Boundsi worldBounds;

    public List<Piece.SerializedPiece> serializedPieces = new List<Piece.SerializedPiece>();
    public List<Log.SerializedLog> serializedLogs = new List<Log.SerializedLog>();

    public List<SerializedIsland> serializedIslandsReachableFromHere = new List<SerializedIsland>();
    public List<SerializedIsland> serializedIslandsThisIsReachableFrom;

    SerializedIsland IIsland.serializedIsland => this;
    SerializedLevel IIsland.serializedLevel => serializedLevel;
    bool IIsland.isHiddenIsland => isHiddenIsland;
    int IIsland.id => id.uid;

    /// <summary>
    /// Level-local to world: moves the position by the level's offset; the direction is kept.
    /// </summary>
    public Piece.PieceState TransformPieceState(Piece.PieceState pieceState)
    {
        pieceState.position += serializedLevel.position;
        return pieceState;
    }

    public Piece.PieceState InverseTransformPieceState(Piece.PieceState pieceState)
    {
        pieceState.position -= serializedLevel.position;
        return pieceState;
    }

    /// <summary>
    /// World-space union of the bounds of the island's land pieces, or default bounds if it has
    /// none.
    /// </summary>
    public Boundsi CalculateLandBounds()
    {
        Boundsi result = default(Boundsi);
        bool first = true;
        foreach (Piece.SerializedPiece serializedPiece in serializedPieces)
        {
            if (!serializedPiece.isLandPiece)
                continue;
            Boundsi pieceBounds = serializedPiece.prefab.GetComponent<Piece>().GetPieceBounds(TransformPieceState(serializedPiece.pieceState));
            result = first ? pieceBounds : Boundsi.Union(result, pieceBounds);
            first = false;
        }
        return result;
    }
}
