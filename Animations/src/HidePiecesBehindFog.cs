/*
 * Periodically shows or hides each piece's renderer GameObjects according to the fog colour under
 * it. Update runs UpdatePiecesVisibility checkFrequency times per second. That method pads the
 * camera's flat bounds, shifts each piece by zOffset, maps it into the FogMeshGenerator colour
 * array and picks a fog state, and SetRenderers applies that state. A static dictionary remembers
 * the last active flag applied per piece, so GameObjects are only toggled when that flag changes,
 * and it is emptied while the world map is active.
 */
using System.Collections.Generic;
using UnityEngine;

public class HidePiecesBehindFog : MonoBehaviour
{
    [SerializeField, Range(0, 1)] private float threshold = 0.98f;
    [SerializeField] private int zOffset = 2;
    [SerializeField] private int screenPadding = 1;
    [SerializeField] private float checkFrequency = 48f;
    /// <summary>
    /// Static, so every instance of the component shares one record of the last active flag per
    /// piece.
    /// </summary>
    private static Dictionary<Piece, bool> lastPieceActiveState = new Dictionary<Piece, bool>();

    private float nextVisibilityCheck;

    private void Update()
    {
        if (Time.time > nextVisibilityCheck)
        {
            nextVisibilityCheck = Time.time + 1f / checkFrequency;
            UpdatePiecesVisibility();
        }
    }

    private void UpdatePiecesVisibility()
    {
        void SetRenderers(Piece p, Piece.FogOcclusionState newState)
        {
            if (p.fogOcclusionState != newState)
            {
                p.fogOcclusionState = newState;
                bool active = newState == Piece.FogOcclusionState.NotOccludedByFog;
                // Two guards apply: the stored state must differ, and the derived active flag must
                // differ from the last one applied. For example, going from OutsideOfBounds to
                // OccludedByFog changes the state but keeps active false, so no GameObject is
                // touched.
                if (lastPieceActiveState.TryGetValue(p, out bool lastActiveState) && lastActiveState == active)
                {
                    return;
                }
                lastPieceActiveState[p] = active;
                var count = p.renderers.Count;
                for (int i = 0; i < count; i++)
                {
                    p.renderers[i].gameObject.SetActive(active);
                }
            }
        }

        if (Worldmap.IsActive)
        {
            if (lastPieceActiveState.Count > 0)
            {
                lastPieceActiveState.Clear();
            }
            return;
        }

        Piece.FogOcclusionState defaultState = Piece.FogOcclusionState.NotApplicable;
        var viewBox = GameplayCamera.MainCamera.GetBounds();
        viewBox.min.x -= screenPadding;
        viewBox.min.z -= screenPadding;
        viewBox.max.x += screenPadding;
        viewBox.max.z += screenPadding;

        var pieceCount = Piece.all.Count;

        var sizeX = FogMeshGenerator.colors.Length;
        var sizeZ = FogMeshGenerator.bounds.size.z;
        var minX = FogMeshGenerator.bounds.min.x;
        var minZ = FogMeshGenerator.bounds.min.z;

        for (int i = 0; i < pieceCount; i++)
        {
            var piece = Piece.all[i];
            defaultState = Piece.FogOcclusionState.NotApplicable;
            // Landmarks, land, rafts, warp points and hidden pieces are skipped, so their
            // renderers are left as they are.
            if (piece is Landmark || piece is Land || piece is Raft || piece is WarpPoint || piece.hidden)
            {
                continue;
            }
            var pos = piece.position;
            pos.z += zOffset;

            // Pieces outside the padded view keep this state and are deactivated just like fogged
            // ones.
            defaultState = Piece.FogOcclusionState.OutsideOfBounds;
            if (viewBox.ContainsFlat(pos))
            {
                int x = pos.x - minX;
                int z = pos.z - minZ;

                // Colours are laid out with sizeZ entries per x column; with sizeZ 20, x 3 and z 5
                // the index is 65.
                int index = x * sizeZ + z;

                defaultState = Piece.FogOcclusionState.OccludedByFog;

                // sizeX is the whole colour array length, so this only keeps the index inside the
                // array. A red channel below threshold counts as clear of fog.
                if (index >= 0 &&
                    index < sizeX &&
                    FogMeshGenerator.colors[index].r < threshold)
                {
                    defaultState = Piece.FogOcclusionState.NotOccludedByFog;
                }
            }
            SetRenderers(piece, defaultState);
        }
    }
}
