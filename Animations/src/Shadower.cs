/*
 * Gives each shadow-casting piece that overlaps the camera's flat bounds a pooled shadow and keeps
 * that shadow one unit above the piece. LateUpdate releases the shadows of pieces that left the
 * board or the view before it adds shadows for newly visible pieces, so the dictionary tracks only
 * pieces still on camera.
 */
using UnityEngine;
using System.Collections.Generic;

public class Shadower : MonoBehaviour
{
    public Board board;
    public Camera camera;
    public ShadowPool shadowPool;

    List<Piece> piecesOnCamera;
    List<Piece> piecesJustLeftCamera;
    /// <summary>
    /// Each key owns one shadow taken from the pool, and its entry is removed when that shadow is
    /// released.
    /// </summary>
    Dictionary<Piece, Shadow> piecesToShadows;

    void OnEnable()
    {
        piecesOnCamera = new List<Piece>();
        piecesJustLeftCamera = new List<Piece>();
        piecesToShadows = new Dictionary<Piece, Shadow>();
    }

    void OnDisable()
    {
        piecesOnCamera.Clear();
        piecesJustLeftCamera.Clear();
        piecesToShadows.Clear();

        shadowPool.Clear();
    }

    void LateUpdate()
    {
        var bounds = camera.GetBounds();

        // remove shadows on pieces that left camera
        {
            // Pieces are gathered first and removed afterwards, because removing dictionary
            // entries while enumerating its Keys would throw.
            piecesJustLeftCamera.Clear();
            foreach (var piece in piecesToShadows.Keys)
            {
                // A piece with no board has been taken off it, so its shadow is dropped whatever
                // its bounds are.
                if (piece.board != null)
                {
                    var pieceBounds = piece.bounds;
                    if (pieceBounds.IntersectsFlat(bounds))
                    {
                        continue;
                    }
                }
                piecesJustLeftCamera.Add(piece);
            }

            foreach (var piece in piecesJustLeftCamera)
            {
                RemoveShadow(piece);
            }
        }

        // add shadows to pieces on camera
        {
            piecesOnCamera.Clear();
            board.GetPhysicalPiecesIntersectingFlat(bounds, piecesOnCamera);
            foreach (var piece in piecesOnCamera)
            {
                if (!piece.castsShadow)
                {
                    continue;
                }

                if (!piecesToShadows.ContainsKey(piece))
                {
                    AddShadow(piece);
                }

                // This runs every frame, not only when the shadow is added, so the shadow follows
                // a moving piece.
                piecesToShadows[piece].transform.position = piece.transform.position + Vector3.up;
            }
        }
    }

    void AddShadow(Piece piece)
    {
        var shadow = shadowPool.Get();
        shadow.transform.parent = transform;
        shadow.name = "Shadow (" + piece.name + ")";
        shadow.projector.orthographicSize = piece.shadowRadius;
        piecesToShadows[piece] = shadow;
    }

    void RemoveShadow(Piece piece)
    {
        var shadow = piecesToShadows[piece];
        shadowPool.Release(shadow);
        piecesToShadows.Remove(piece);
    }
}
