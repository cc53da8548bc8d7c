/*
 * Plays pooled particle effects when pieces raise events (logs rolling, falling, lifted, sliding,
 * splitting, splashing; rafts splashing; trees chopped or hit) and keeps each effect following
 * transforms of its piece. Each handler picks a pool: a serialized one chosen by piece length, or
 * for trees one created lazily per prefab. It then passes that pool to PlayParticleSystem, which
 * records each started instance in particleSystemInstances. LateUpdate walks that list every
 * frame, moving live effects to their transforms and disposing ones that stopped playing or whose
 * piece or transforms are gone. OnEnable builds the collections before subscribing, and OnDisable
 * clears them before unsubscribing.
 */
using System.Collections.Generic;
using UnityEngine;

public class PieceEventParticleSystems : MonoBehaviour
{
    // Fields
    [SerializeField] private ParticleSystemPool shortRollParticleSystemPool;
    [SerializeField] private ParticleSystemPool shortFallParticleSystemPool;
    [SerializeField] private ParticleSystemPool shortLiftParticleSystemPool;
    [SerializeField] private ParticleSystemPool shortSplashParticleSystemPool;
    [SerializeField] private ParticleSystemPool tallRollParticleSystemPool;
    [SerializeField] private ParticleSystemPool tallFallParticleSystemPool;
    [SerializeField] private ParticleSystemPool tallSlideParticleSystemPool;
    [SerializeField] private ParticleSystemPool tallSplitParticleSystemPool;
    [SerializeField] private ParticleSystemPool tallSplashParticleSystemPool;
    [SerializeField] private ParticleSystemPool shortRaftSplashParticleSystemPool;
    [SerializeField] private ParticleSystemPool tallRaftSplashParticleSystemPool;

    // Dictionaries
    private Dictionary<GameObject, ParticleSystemPool> particleSystemPoolsByPrefab;

    // Lists
    private List<(
        GameObjectPool<ParticleSystem>.Instance, 
        Piece, 
        Transform, 
        Transform
    )> particleSystemInstances;



    // Messages

    private void OnEnable()
    {
        // Both collections are rebuilt on every enable, since OnDisable cleared them, and they
        // must exist before the handlers below subscribe. The dictionary caches one pool per
        // tree-effect prefab and is filled lazily by GetParticleSystemPool.
        particleSystemPoolsByPrefab = new Dictionary<GameObject, ParticleSystemPool>();
        // Each entry holds the pooled instance, its piece, the transform whose position it follows
        // and the transform whose rotation it follows; LateUpdate removes entries, while
        // StopParticleSystemFor only stops them.
        particleSystemInstances = new List<(
            GameObjectPool<ParticleSystem>.Instance, 
            Piece, 
            Transform, 
            Transform
        )>();

        Events.logStartedRolling += LogStartedRolling;
        Events.logFinishedRolling += LogFinishedRolling;
        Events.logFell += LogFell;
        Events.logLifted += LogLifted;
        Events.logSlid += LogSlid;
        Events.logSplit += LogSplit;
        Events.logSplashed += LogSplashed;
        Events.treeChopped += TreeChopped;
        Events.treeHit += TreeHit;
        Events.raftSplashed += RaftSplashed;
    }

    private void OnDisable()
    {
        // Only the lazily created pools in the dictionary are cleared here; the serialized pool
        // fields are not touched.
        foreach (ParticleSystemPool particleSystemPool in particleSystemPoolsByPrefab.Values)
        {
            particleSystemPool.Clear();
        }
        particleSystemPoolsByPrefab.Clear();
        particleSystemInstances.Clear();

        Events.logStartedRolling -= LogStartedRolling;
        Events.logFinishedRolling -= LogFinishedRolling;
        Events.logFell -= LogFell;
        Events.logLifted -= LogLifted;
        Events.logSlid -= LogSlid;
        Events.logSplit -= LogSplit;
        Events.logSplashed -= LogSplashed;
        Events.treeChopped -= TreeChopped;
        Events.treeHit -= TreeHit;
        Events.raftSplashed -= RaftSplashed;
    }

    private void LateUpdate()
    {
        for (int i = 0; i < particleSystemInstances.Count; i++)
        {
            (
                GameObjectPool<ParticleSystem>.Instance particleSystemInstance,
                Piece piece,
                Transform positionMatchingTransform,
                Transform rotationMatchingTransform
            ) = particleSystemInstances[i];

            ParticleSystem particleSystem = particleSystemInstance.value;

            // Transform comparisons with null also catch destroyed objects, so an effect whose
            // followed transform was destroyed ends here instead of having its position read
            // below.
            var particleSystemShouldBeStopped = (
                !particleSystemInstance.value.isPlaying ||
                piece == null ||
                positionMatchingTransform == null ||
                rotationMatchingTransform == null
            );

            if (particleSystemShouldBeStopped)
            {
                particleSystem.Stop();

                // The instance is disposed and its entry dropped in the same step, so no later
                // frame touches it again.
                particleSystemInstance.Dispose();

                particleSystemInstances.RemoveAt(i);
                // Stepping i back makes up for RemoveAt shifting the next entry into slot i. For
                // example, removing index 2 of 5 moves the old index 3 to 2, and i-- followed by
                // i++ revisits 2 so it isn't skipped this frame.
                i--;
                continue;
            }

            // Position and rotation may come from different transforms, such as a log's
            // logTransform for position and the log's own transform for rotation.
            particleSystem.transform.position = positionMatchingTransform.position;
            particleSystem.transform.rotation = rotationMatchingTransform.rotation;
        }
    }



    // Particle Systems

    private ParticleSystemPool GetParticleSystemPool(
        GameObject particleSystemPrefab
    )
    {
        // Tree handlers pass whatever prefab the biome returns; a null prefab yields a null pool,
        // which PlayParticleSystem treats as nothing to play.
        if (particleSystemPrefab == null)
        {
            return null;
        }

        if (particleSystemPoolsByPrefab.TryGetValue(
            particleSystemPrefab,
            out ParticleSystemPool particleSystemPool
        ))
        {
            return particleSystemPool;
        }

        // The first request for a prefab creates its pool and stores it, so later requests for the
        // same prefab reuse that pool.
        particleSystemPool = new ParticleSystemPool(
            particleSystemPrefab
        );

        particleSystemPoolsByPrefab[particleSystemPrefab] = particleSystemPool;

        return particleSystemPool;
    }
    
    /// <summary>
    /// True when an entry already has the same piece, the same position and rotation transforms and
    /// an instance from the same pool. Entries stay listed until LateUpdate removes them, so an
    /// effect stopped earlier this frame still counts.
    /// </summary>
    private bool AlreadyPlayingParticleSystem(
        Piece matchPiece,
        Transform matchPositionTransform,
        Transform matchRotationTransform,
        ParticleSystemPool matchParticleSystemPool
    )
    {
        foreach ((
            GameObjectPool<ParticleSystem>.Instance particleSystemInstance,
            Piece piece,
            Transform positionMatchingTransform,
            Transform rotationMatchingTransform
        ) in particleSystemInstances)
        {
            var isAlreadyPlayingParticleSystem = (
                piece == matchPiece &&
                positionMatchingTransform == matchPositionTransform &&
                rotationMatchingTransform == matchRotationTransform &&
                particleSystemInstance.IsFrom(matchParticleSystemPool)
            );

            if (isAlreadyPlayingParticleSystem)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null without playing when the game state disallows particle effects, the pool is
    /// null or invalid, or an identical effect is already recorded; the handlers here ignore the
    /// returned system. Otherwise it takes an instance from the pool, records it for LateUpdate,
    /// parents it under this component and snaps it to the transforms at once.
    /// </summary>
    private ParticleSystem PlayParticleSystem(
        Piece piece,
        Transform positionTransform,
        Transform rotationTransform,
        ParticleSystemPool particleSystemPool
    )
    {
        if (!GameState.Has(GameState.Capabilities.AllowsParticleEffects))
        {
            return null;
        }

        if (particleSystemPool == null || !particleSystemPool.IsValid())
        {
            return null;
        }

        if (AlreadyPlayingParticleSystem(
            piece, 
            positionTransform, 
            rotationTransform, 
            particleSystemPool
        ))
        {
            return null;
        }

        GameObjectPool<ParticleSystem>.Instance particleSystemInstance = particleSystemPool.Auto();

        particleSystemInstances.Add((
            particleSystemInstance,
            piece,
            positionTransform,
            rotationTransform
        ));

        ParticleSystem particleSystem = particleSystemInstance.value;

        particleSystem.transform.SetParent(transform);
        particleSystem.transform.position = positionTransform.position;
        particleSystem.transform.rotation = rotationTransform.rotation;

        return particleSystem;
    }

    /// <summary>
    /// Stops every recorded effect of this piece drawn from this pool, not just the first. The
    /// entries stay in the list, and LateUpdate disposes them once they no longer report playing.
    /// </summary>
    private void StopParticleSystemFor(
        Piece pieceToStopFor,
        ParticleSystemPool particleSystemPool
    )
    {
        foreach ((
            GameObjectPool<ParticleSystem>.Instance particleSystemInstance,
            Piece piece,
            _,
            _
        ) in particleSystemInstances)
        {
            var foundPieceToStopFor = (
                piece == pieceToStopFor &&
                particleSystemInstance.IsFrom(particleSystemPool) &&
                true
            );

            if (!foundPieceToStopFor)
            {
                continue;
            }

            particleSystemInstance.value.Stop();
        }
    }

    // Log Events

    private void LogStartedRolling(Log log)
    {
        // Length 1 picks the short pool and any other length the tall one; a length 2 log, for
        // example, uses tallRollParticleSystemPool. LogFinishedRolling must choose with the same
        // rule so that it stops the pool that was played.
        PlayParticleSystem(
            piece: log,
            positionTransform: log.logTransform,
            rotationTransform: log.transform,
            particleSystemPool: log.length == 1 ? shortRollParticleSystemPool : tallRollParticleSystemPool
        );
    }
    
    private void LogFinishedRolling(Log log)
    {
        StopParticleSystemFor(
            pieceToStopFor: log,
            particleSystemPool: log.length == 1 ? shortRollParticleSystemPool : tallRollParticleSystemPool
        );
    }

    private void LogFell(Log log)
    {
        PlayParticleSystem(
            piece: log,
            positionTransform: log.logTransform,
            rotationTransform: log.transform,
            particleSystemPool: log.length == 1 ? shortFallParticleSystemPool : tallFallParticleSystemPool
        );
    }

    private void LogLifted(Log log)
    {
        // Lifting always uses the short pool, whatever the log's length.
        PlayParticleSystem(
            piece: log,
            positionTransform: log.logTransform,
            rotationTransform: log.transform,
            particleSystemPool: shortLiftParticleSystemPool
        );
    }

    private void LogSlid(Log log)
    {
        // Sliding always uses the tall pool, whatever the log's length.
        PlayParticleSystem(
            piece: log,
            positionTransform: log.logTransform,
            rotationTransform: log.transform,
            particleSystemPool: tallSlideParticleSystemPool
        );
    }

    private void LogSplit(Log log)
    {
        // Rotation follows logTransform here, unlike the other log events, which take rotation
        // from the log's own transform.
        PlayParticleSystem(
            piece: log,
            positionTransform: log.logTransform,
            rotationTransform: log.logTransform,
            particleSystemPool: tallSplitParticleSystemPool
        );
    }

    private void LogSplashed(Log log)
    {
        PlayParticleSystem(
            piece: log,
            positionTransform: log.logTransform,
            rotationTransform: log.transform,
            particleSystemPool: log.length == 1 ? shortSplashParticleSystemPool : tallSplashParticleSystemPool
        );
    }



    // Raft Events

    private void RaftSplashed(Raft raft)
    {
        // Raft effects follow the raft's transform for both position and rotation, using the same
        // rule of short for length 1 and tall otherwise.
        PlayParticleSystem(
            piece: raft,
            positionTransform: raft.transform,
            rotationTransform: raft.transform,
            particleSystemPool: raft.length == 1 ? shortRaftSplashParticleSystemPool : tallRaftSplashParticleSystemPool
        );
    }

    

    // Tree Events

    private void TreeChopped(TreeLog tree)
    {
        // The pool comes from the biome's chop prefab for this canopy and is cached per prefab by
        // GetParticleSystemPool; TreeHit does the same with the hit prefab.
        PlayParticleSystem(
            piece: tree,
            positionTransform: tree.transform,
            rotationTransform: tree.transform,
            particleSystemPool: GetParticleSystemPool(
                particleSystemPrefab: (
                    tree.biome.trees.GetChopParticleSystemPrefab(
                        tree.canopy
                    )
                )
            )
        );
    }

    private void TreeHit(TreeLog tree)
    {
        PlayParticleSystem(
            piece: tree,
            positionTransform: tree.transform,
            rotationTransform: tree.transform,
            particleSystemPool: GetParticleSystemPool(
                particleSystemPrefab: (
                    tree.biome.trees.GetHitParticleSystemPrefab(
                        tree.canopy
                    )
                )
            )
        );
    }
}
