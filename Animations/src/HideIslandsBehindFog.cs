/*
 * Turns a piece's renderers off while it is behind fog and back on otherwise, through the static
 * SetRenderersEnabled, and keeps a next-check timestamp that Update moves 1/50 of a second ahead
 * each time it passes.
 */
using System.Collections.Generic;
using UnityEngine;

public class HideIslandsBehindFog : MonoBehaviour
{
    [SerializeField] private Vector2Int fogOffset = new Vector2Int(0, 4);
    [SerializeField, Range(0, 1)] private float threshold = 0.9f;

    private float nextIslandVisiblityCheck;
    private List<Island> allIslands;

    private void Update()
    {
        if (Time.time > nextIslandVisiblityCheck)
        {

            nextIslandVisiblityCheck = Time.time + (1f / 50f);
        }
    }

    internal static void SetRenderersEnabled(Piece piece, bool isBehindFog)
        {
            // Hidden pieces are returned from untouched, so this method never turns their
            // renderers back on.
            if (piece.hidden) return;
            for (int i = 0, count = piece.renderers.Count; i < count; i++)
            {
                var piecePieceMeshRenderer = piece.renderers[i];
                if (piecePieceMeshRenderer == null) continue;
                piecePieceMeshRenderer.enabled = !isBehindFog;
            }
        }
}
