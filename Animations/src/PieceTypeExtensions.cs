/*
 * Maps between PieceType values and the Piece subclasses that report them, building each lookup
 * table on first use. Every type in Piece's assembly that is Piece or derives from it is added to
 * a temporary inactive GameObject so its type property can be read. The object is then destroyed.
 * Lookups for unknown keys return null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PieceTypeExtensions {
    private static Dictionary<PieceType, Type> pieceTypeToType;
    private static Dictionary<Type, PieceType> typeToPieceType;

    public static Type ToType(this PieceType pieceType) {
        if(pieceTypeToType == null) {
            pieceTypeToType = new Dictionary<PieceType, Type>();
            Type[] types = typeof(Piece).Assembly.GetTypes();
            for(int i = 0, count = types.Length; i < count; i++) {
                Type type = types[i];
                if(typeof(Piece).IsAssignableFrom(type)) {
                    GameObject go = new GameObject("TemporaryPiece");
                    // Deactivating before AddComponent keeps the component's Awake and OnEnable
                    // from running.
                    go.SetActive(false);
                    Piece piece = go.AddComponent(type) as Piece;
                    // If two classes report the same PieceType, whichever is visited last wins.
                    pieceTypeToType[piece.type] = type;
                    // Destroy is deferred, so the temporary objects remain until the end of the
                    // frame.
                    UnityEngine.Object.Destroy(go);
                }
            }
        }
        if(pieceTypeToType.TryGetValue(pieceType, out Type value)) {
            return value;
        } else {
            return null;
        }
    }

    public static PieceType? ToPieceType(this Type pieceType) {
        // Built separately from the first table by repeating the same scan, so each direction pays
        // its own one-time cost.
        if(typeToPieceType == null) {
            typeToPieceType = new Dictionary<Type, PieceType>();
            Type[] types = typeof(Piece).Assembly.GetTypes();
            for(int i = 0, count = types.Length; i < count; i++) {
                Type type = types[i];
                if(typeof(Piece).IsAssignableFrom(type)) {
                    GameObject go = new GameObject("TemporaryPiece");
                    go.SetActive(false);
                    Piece piece = go.AddComponent(type) as Piece;
                    typeToPieceType[type] = piece.type;
                    UnityEngine.Object.Destroy(go);
                }
            }
        }
        if(typeToPieceType.TryGetValue(pieceType, out PieceType value)) {
            return value;
        } else {
            return null;
        }
    }
}
