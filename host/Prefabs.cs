/*
 * Create rebuilds three static caches (ByName for pieces, biomes and art by name) and fills a
 * PiecePrefabs asset from the pieces it makes, so it must run before Get, Trigger lookups or Biome
 * art are relied on. Every piece goes through MakePiece, which registers it in ByName. MakeLog,
 * MakeStump, MakeTree and MakeRaft then hang spawner children off the piece, each spawner's
 * container being its own object. Pieces that reference others (trees to their log and stump, the
 * long log to its halves) are made after what they point to. Biome and Art build on demand and
 * reuse earlier results with the same name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds in code the prefabs that the scene's PiecePrefabs asset and the world data name, with the
/// components and serialized values that the scripts read. Art is a blank placeholder: empty children,
/// and a MeshRenderer without a mesh where the code reads renderers. Prefabs get no messages.
/// </summary>
public static class Prefabs
{
    /// <summary>The piece prefabs by the names the world data uses ("land", "tree", "log", ...).</summary>
    public static Dictionary<string, GameObject> ByName = new Dictionary<string, GameObject>();

    /// <summary>
    /// Biomes made by Biome, keyed by name; emptied on each Create.
    /// </summary>
    static Dictionary<string, Biome> biomes = new Dictionary<string, Biome>();
    /// <summary>
    /// Art prefabs keyed by art name, shared by all biomes: two biomes both asking for
    /// "treesmall_canopy1" get the same GameObject.
    /// </summary>
    static Dictionary<string, GameObject> art = new Dictionary<string, GameObject>();

    /// <summary>Makes every prefab afresh (Engine.Reset destroys the earlier ones) and the PiecePrefabs asset over them.</summary>
    public static PiecePrefabs Create()
    {
        // New dictionaries rather than reused ones, so lookups by name only ever find prefabs made
        // in this run.
        ByName = new Dictionary<string, GameObject>();
        biomes = new Dictionary<string, Biome>();
        art = new Dictionary<string, GameObject>();
        PiecePrefabs prefabs = ScriptableObject.CreateInstance<PiecePrefabs>();
        prefabs.name = "PiecePrefabs";

        Land land = MakePiece<Land>("land");

        // A short log is one cell long; the long log below is two, and splits into the two half
        // logs.
        Log log = MakeLog("log", 1, TreeType.Short, SpawnTrunkPrefab.SpawnType.Short);
        Log halfA = MakeLog("log_half_a", 1, TreeType.Tall, SpawnTrunkPrefab.SpawnType.TallSplitA);
        Log halfB = MakeLog("log_half_b", 1, TreeType.Tall, SpawnTrunkPrefab.SpawnType.TallSplitB);
        // MakeLog leaves splitLogPrefabs empty, so only the long log (set just below) has halves
        // to split into.
        halfA.split = halfB.split = true;
        Log longLog = MakeLog("log_long", 2, TreeType.Tall, SpawnTrunkPrefab.SpawnType.Tall);
        longLog.splitLogPrefabs = new[] { halfA, halfB };

        TreeStump stump = MakeStump("stump", TreeType.Short, SpawnStumpPrefab.SpawnType.Short);
        TreeStump tallStump = MakeStump("stump_tall", TreeType.Tall, SpawnStumpPrefab.SpawnType.Tall);
        // The log and stump prefabs must exist first, as the tree keeps references to them.
        TreeLog tree = MakeTree("tree", TreeType.Short, log, stump);
        TreeLog tallTree = MakeTree("tree_tall", TreeType.Tall, longLog, tallStump);

        Raft raft = MakeRaft("raft", 1);
        Raft longRaft = MakeRaft("raft_long", 2);

        Rock rock = MakePiece<Rock>("rock");
        Rock tallRock = MakePiece<Rock>("rock_tall");
        // Only the tall rock gets a _height of 4; the plain rock keeps its component's default.
        Wire.Set(tallRock, "_height", 4);

        Obstacle obstacle = MakePiece<Obstacle>("obstacle");
        Wire.Set(obstacle, "animator", obstacle.gameObject.AddComponent<Animator>());

        WarpPoint postbox = MakePiece<WarpPoint>("postbox");
        // The postbox can be both entered and left.
        postbox.capabilities = WarpPoint.Capabilities.Entrance | WarpPoint.Capabilities.Exit;
        Wire.Set(postbox, "_height", 4);
        postbox.animator = postbox.gameObject.AddComponent<Animator>();
        postbox.burstParticles = Child(postbox.gameObject, "burst").AddComponent<ParticleSystem>();
        Placeholder(postbox.gameObject, "art");

        // An empty event name registers under plain "trigger"; any later Trigger("", ...) call
        // returns this same component whatever condition it passes.
        Trigger trigger = Trigger("", global::Trigger.Condition.Invalid);
        ShallowWater shallowWater = MakePiece<ShallowWater>("shallow_water");
        Ramp ramp = MakePiece<Ramp>("ramp");
        PassiveSpawnPoint spawn = MakePiece<PassiveSpawnPoint>("spawn");
        ActiveSpawnPoint activeSpawn = MakePiece<ActiveSpawnPoint>("spawn_active");
        ShouldBeLand shouldBeLand = MakePiece<ShouldBeLand>("should_be_land");
        ShouldBeWater shouldBeWater = MakePiece<ShouldBeWater>("should_be_water");

        // A caption exhibit's prefab is named by its exhibit id (Exhibits.tsv's id with "LM_" before it).
        foreach (string exhibit in new[] { "LM_Carousel", "LM_Toaster" })
        {
            // Landmark groups are made outside MakePiece and so are left out of the by-type list
            // below; each has one Landmark child of dimensions 1 x 4 x 1.
            GameObject landmarkGroup = Engine.CreatePrefab(exhibit);
            landmarkGroup.AddComponent<LandmarkGroup>();
            GameObject landmarkObject = Child(landmarkGroup, exhibit + " piece");
            Landmark landmark = landmarkObject.AddComponent<Landmark>();
            landmark.dimensions = new Vector3i(1, 4, 1);
            Placeholder(landmarkObject, "art");
            ByName[exhibit] = landmarkGroup;
        }

        // Level and Island are not put in ByName, so Get cannot return them.
        Level level = Engine.CreatePrefab("Level").AddComponent<Level>();
        level.prefabs = prefabs;

        GameObject islandObject = Engine.CreatePrefab("Island");
        Board board = islandObject.AddComponent<Board>();
        MeshFilter meshFilter = islandObject.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = islandObject.AddComponent<MeshRenderer>();
        // The mesh baker is given the island's own filter and renderer.
        MeshBaker meshBaker = islandObject.AddComponent<MeshBaker>();
        meshBaker.meshFilter = meshFilter;
        meshBaker.meshRenderer = meshRenderer;
        Island island = islandObject.AddComponent<Island>();
        island.prefabs = prefabs;
        island.board = board;
        island.meshBaker = meshBaker;
        island.foreignPieceTracker = islandObject.AddComponent<ForeignPieceTracker>();
        island.visitedTransitionEdgeRadius = 2f;
        island.visitedTransitionSpeed = 8f;

        prefabs.level = level;
        prefabs.island = island;
        prefabs.log = log;
        prefabs.raft = raft;
        prefabs.raftDoubleLength = longRaft;
        prefabs.treeStump = stump;
        prefabs.singleHeightRockPlaceholder = rock;
        prefabs.doubleHeightRockPlaceholder = tallRock;
        // Relies on the loop above having registered "LM_Carousel".
        prefabs.landmarkGroupPlaceholder = ByName["LM_Carousel"];
        prefabs.prefabSwapSequences = new List<PiecePrefabs.PrefabSequence>();
        var byType = new List<PiecePrefabs.PieceTypeToPrefab>();
        // Each piece made here is paired with its own type; the landmark groups, level and island
        // are not in this list.
        foreach (Piece piece in new Piece[] { land, tree, tallTree, stump, tallStump, log, longLog, halfA, halfB, raft, longRaft,
            rock, tallRock, obstacle, postbox, trigger, shallowWater, ramp, spawn, activeSpawn, shouldBeLand, shouldBeWater })
            byType.Add(new PiecePrefabs.PieceTypeToPrefab(piece.type, piece));
        Wire.Set(prefabs, "prefabsByPieceType", byType);
        // Called only after every prefab above is in ByName and the asset's fields are set.
        SceneInteract.Prefabs();
        SceneStory.Ferry();
        SceneLandmarks.Prefabs();
        return prefabs;
    }

    public static GameObject Get(string name)
    {
        // An unknown name throws KeyNotFoundException with the name in its message, rather than
        // returning null.
        if (!ByName.TryGetValue(name, out GameObject prefab))
            throw new KeyNotFoundException($"No prefab named '{name}'");
        return prefab;
    }

    /// <summary>A trigger prefab for one event name and condition, made once per pair.</summary>
    public static Trigger Trigger(string eventName, Trigger.Condition condition)
    {
        // Trigger("open", c) is keyed as "trigger open " followed by c's name, so each event and
        // condition pair has its own prefab.
        string name = eventName == "" ? "trigger" : $"trigger {eventName} {condition}";
        // A cached trigger is returned as is; its fields are not set again.
        if (ByName.TryGetValue(name, out GameObject existing))
            return existing.GetComponent<Trigger>();
        Trigger trigger = MakePiece<Trigger>(name);
        trigger.eventName = eventName;
        trigger.condition = condition;
        return trigger;
    }

    /// <summary>
    /// A biome by name, made once per name, with blank materials and placeholder tree art (the
    /// trunk, stump and canopy spawners of trees, logs, stumps and rafts pick from these lists).
    /// </summary>
    public static Biome Biome(string name)
    {
        // Null or empty names give no biome and nothing is cached.
        if (string.IsNullOrEmpty(name))
            return null;
        if (biomes.TryGetValue(name, out Biome biome))
            return biome;
        biome = ScriptableObject.CreateInstance<Biome>();
        biome.name = name;
        biome.landMaterial = new Material((Shader)null) { name = name + " land" };
        biome.fogMaterial = new Material((Shader)null) { name = name + " fog" };
        biome.trees = new TreePrefabs();
        TreePrefabs t = biome.trees;
        // Each of the eight art lists gets a single prefab; through Art, biomes share those
        // prefabs by name.
        foreach (var list in new[] { (t.shortCanopies, "treesmall_canopy1"), (t.shortStumps, "treesmall_stump1"), (t.shortTrunks, "treesmall_trunk1"),
            (t.tallCanopies, "treebig_canopy1"), (t.tallStumps, "treebig_stump1"), (t.tallTrunks, "treebig_trunk1"),
            (t.tallSplitTrunkAs, "treebig_trunkhalf1"), (t.tallSplitTrunkBs, "treebig_trunkhalf2") })
            list.Item1.prefabs = new List<GameObject> { Art(list.Item2) };
        // Particle lists are left empty rather than null.
        foreach (var list in new[] { t.shortCanopyParticleSystems, t.shortChopParticleSystems, t.shortHitParticleSystems,
            t.tallCanopyParticleSystems, t.tallChopParticleSystems, t.tallHitParticleSystems })
            list.prefabs = new List<GameObject>();
        return biomes[name] = biome;
    }

    /// <summary>
    /// A second call with the same name replaces the earlier ByName entry.
    /// </summary>
    static P MakePiece<P>(string name) where P : Piece
    {
        GameObject gameObject = Engine.CreatePrefab(name);
        ByName[name] = gameObject;
        return gameObject.AddComponent<P>();
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // worldPositionStays false keeps the child's local position, rotation and scale at their
        // defaults under the parent.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// A MeshFilter with no mesh beside a MeshRenderer, for code that reads renderers.
    /// </summary>
    static void Placeholder(GameObject parent, string name)
    {
        GameObject child = Child(parent, name);
        child.AddComponent<MeshFilter>();
        child.AddComponent<MeshRenderer>();
    }

    static GameObject Art(string name)
    {
        // Made once per art name; later calls return the cached prefab.
        if (!art.TryGetValue(name, out GameObject prefab))
        {
            prefab = Engine.CreatePrefab(name);
            prefab.AddComponent<MeshFilter>();
            prefab.AddComponent<MeshRenderer>();
            art[name] = prefab;
        }
        return prefab;
    }

    /// <summary>A spawner on its own child, which is also the container its art goes under.</summary>
    static S Spawner<S>(Piece piece, Transform parent, string name) where S : SpawnPrefabBase
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent, false);
        S spawner = child.AddComponent<S>();
        spawner.piece = piece;
        // The spawner's container is the spawner's own object, so spawned art ends up beside the
        // spawner component.
        spawner.container = child.transform;
        return spawner;
    }

    static Log MakeLog(string name, int length, TreeType treeType, SpawnTrunkPrefab.SpawnType trunkType)
    {
        Log log = MakePiece<Log>(name);
        log.length = length;
        log.treeType = treeType;
        // The trunk spawner sits under the log's own "log" child, not the piece root.
        log.logTransform = Child(log.gameObject, "log").transform;
        log.trunk = Spawner<SpawnTrunkPrefab>(log, log.logTransform, "trunk");
        log.trunk.spawnType = trunkType;
        log.splitLogPrefabs = new Log[0];
        return log;
    }

    static TreeStump MakeStump(string name, TreeType treeType, SpawnStumpPrefab.SpawnType stumpType)
    {
        TreeStump stump = MakePiece<TreeStump>(name);
        stump.treeType = treeType;
        stump.stump = Spawner<SpawnStumpPrefab>(stump, stump.transform, "stump");
        // The stump spawner's type is written through Wire.Set, while the trunk's type below is
        // assigned directly.
        Wire.Set(stump.stump, "spawnType", stumpType);
        return stump;
    }

    static TreeLog MakeTree(string name, TreeType treeType, Log log, TreeStump stump)
    {
        TreeLog tree = MakePiece<TreeLog>(name);
        tree.treeType = treeType;
        tree.logPrefab = log;
        tree.treeStumpPrefab = stump;
        // The tall flag picks Tall for all three spawners and Short otherwise: "tree_tall" with
        // TreeType.Tall gets Tall stump, trunk and canopy.
        bool tall = treeType == TreeType.Tall;
        tree.stump = Spawner<SpawnStumpPrefab>(tree, tree.transform, "stump");
        Wire.Set(tree.stump, "spawnType", tall ? SpawnStumpPrefab.SpawnType.Tall : SpawnStumpPrefab.SpawnType.Short);
        tree.trunk = Spawner<SpawnTrunkPrefab>(tree, tree.transform, "trunk");
        tree.trunk.spawnType = tall ? SpawnTrunkPrefab.SpawnType.Tall : SpawnTrunkPrefab.SpawnType.Short;
        tree.canopy = Spawner<SpawnCanopyPrefab>(tree, tree.transform, "canopy");
        tree.canopy.spawnType = tall ? SpawnCanopyPrefab.SpawnType.Tall : SpawnCanopyPrefab.SpawnType.Short;
        // The lean component is pointed back at this tree.
        tree.gameObject.AddComponent<LeanTreeOnSelect>().tree = tree;
        return tree;
    }

    static Raft MakeRaft(string name, int length)
    {
        Raft raft = MakePiece<Raft>(name);
        raft.length = length;
        // Both trunks and the straps hang under "container"; the water trail is a separate child
        // of the raft root.
        raft.container = Child(raft.gameObject, "container").transform;
        raft.firstTrunk = Spawner<SpawnTrunkPrefab>(raft, raft.container, "first trunk");
        raft.secondTrunk = Spawner<SpawnTrunkPrefab>(raft, raft.container, "second trunk");
        // The raft spawns its trunks itself on redraw, from the logs it was made of.
        Wire.Set(raft.firstTrunk, "autoRedraw", false);
        Wire.Set(raft.secondTrunk, "autoRedraw", false);
        raft.waterTrail = Child(raft.gameObject, "water trail").AddComponent<TrailRenderer>();
        raft.raftStraps = Child(raft.container.gameObject, "straps");
        // One animator, on the straps object.
        raft.raftStrapAnimators = new[] { raft.raftStraps.AddComponent<Animator>() };
        return raft;
    }
}
