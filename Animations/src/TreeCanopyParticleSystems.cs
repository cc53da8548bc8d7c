/*
 * Keeps pooled canopy particle effects on tree pieces near the main camera. Each camera update
 * first disposes instances whose piece has left its board or no longer meets the padded camera
 * bounds. It then walks the world's islands and spawns one instance for each nearby tree that
 * lacks one, drawing from a pool per prefab that is created on first use. OnEnable rebuilds the
 * dictionaries, and OnDisable empties them and clears each pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreeCanopyParticleSystems : MonoBehaviour
{
    [SerializeField]
    private World world;

    [SerializeField]
    private int cameraBorderPadding = 10;

    private Dictionary<GameObject, ParticleSystemPool> particleSystemPoolsByPrefab;
    private Dictionary<Piece, GameObjectPool<ParticleSystem>.Instance> particleSystemInstancesByPiece;
    /// <summary>
    /// Scratch list reused between updates: pieces are gathered here during the dictionary loop and
    /// removed afterwards, because removing from a Dictionary while enumerating it throws.
    /// </summary>
    private List<Piece> piecesExitingScreen;

    private void OnEnable()
    {
        particleSystemPoolsByPrefab = new Dictionary<GameObject, ParticleSystemPool>();
        particleSystemInstancesByPiece = new Dictionary<Piece, GameObjectPool<ParticleSystem>.Instance>();
        piecesExitingScreen = new List<Piece>();
        Events.cameraUpdated += OnCameraUpdated;
    }

    private void OnDisable()
    {
        foreach (ParticleSystemPool pool in particleSystemPoolsByPrefab.Values)
        {
            pool.Clear();
        }
        particleSystemPoolsByPrefab.Clear();
        particleSystemInstancesByPiece.Clear();
        Events.cameraUpdated -= OnCameraUpdated;
    }

    private void OnCameraUpdated()
    {
        // While warp mode is active, nothing is spawned or disposed and existing instances stay as
        // they are.
        if (WarpMode.currentWarpMode)
            return;

        Boundsi mainCameraBounds = GameplayCamera.MainCamera.GetBounds();
        Boundsi borderBounds = mainCameraBounds.GrowBy(Vector3i.one * cameraBorderPadding);

        foreach (KeyValuePair<Piece, GameObjectPool<ParticleSystem>.Instance> pair in particleSystemInstancesByPiece)
        {
            Piece piece = pair.Key;
            GameObjectPool<ParticleSystem>.Instance instance = pair.Value;

            // An instance is kept only while its piece is still on a board and its bounds meet the
            // padded camera bounds.
            if (piece.board != null && piece.bounds.IntersectsFlat(borderBounds))
                continue;

            piecesExitingScreen.Add(piece);
            instance.Dispose();
        }

        foreach (Piece piece in piecesExitingScreen)
        {
            particleSystemInstancesByPiece.Remove(piece);
        }

        piecesExitingScreen.Clear();

        foreach (Island island in world.GetIslands())
        {
            // Whole islands outside the padded bounds are skipped before any of their pieces are
            // checked.
            if (!island.board.Bounds.IntersectsFlat(borderBounds))
                continue;

            for (int i = 0; i < island.board.Count; i++)
            {
                Piece piece = island.board[i];

                if (piece.type != PieceType.Tree)
                    continue;

                if (!piece.bounds.IntersectsFlat(borderBounds))
                    continue;

                // A tree that already has an instance keeps it, so each piece maps to at most one
                // effect.
                if (particleSystemInstancesByPiece.ContainsKey(piece))
                    continue;

                TreeLog log = piece as TreeLog;
                GameObject particleSystemPrefab = piece.biome.trees.GetCanopyParticleSystemPrefab(log.canopy);

                // A canopy with no prefab gets no effect.
                if (particleSystemPrefab == null)
                    continue;

                GameObjectPool<ParticleSystem>.Instance instance = GetParticleSystemPool(particleSystemPrefab).Auto();
                particleSystemInstancesByPiece[piece] = instance;
                instance.value.transform.parent = transform;
                instance.value.transform.position = piece.transform.position;
            }
        }
    }

    /// <summary>
    /// Returns the cached pool for a prefab, or creates and caches one on the first request.
    /// </summary>
    private ParticleSystemPool GetParticleSystemPool(GameObject particleSystemPrefab)
    {
        if (particleSystemPoolsByPrefab.TryGetValue(particleSystemPrefab, out var pool))
            return pool;

        pool = new ParticleSystemPool(particleSystemPrefab);
        particleSystemPoolsByPrefab[particleSystemPrefab] = pool;

        return pool;
    }
}
