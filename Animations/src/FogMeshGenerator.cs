/*
 * Keeps the data behind a fog overlay and records where the player has rafted between islands. A
 * static table of 5×5 falloff weights is built once. Game events drive the component: camera
 * updates and thumbnail captures call Generate. Island arrivals and player moves decide whether
 * the player is standing on land, and raft start and stop events extend a list of axis-aligned
 * raft paths held in the loaded profile. FixedUpdate eases the fog radius and counts down short
 * timers, and fog values can be copied into the red channel of a texture. A separate StaticRandom
 * struct serves numbers from a fixed pre-filled table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

[RequireComponent(typeof(MeshFilter))]
public partial class FogMeshGenerator : MonoBehaviour
{

    /// <summary>
    /// Static, so one buffer is shared by every instance; OnGUI only displays it when debug info is
    /// on.
    /// </summary>
    private static StringBuilder fogLogString = new StringBuilder();
    /// <summary>
    /// LogAction caps this list: once it holds more than 20 entries the oldest is dropped before
    /// adding, so it settles at 21 entries.
    /// </summary>
    private static List<string> actionsHistory = new List<string>();

    /// <summary>
    /// While a thumbnail is being captured the thumbnail camera is used, so GetCameraBounds follows
    /// the capture instead of the gameplay view.
    /// </summary>
    private Camera CurrentCamera => Thumbnail.isCapturingRightNow ? GameplayCamera.ThumbnailCamera : GameplayCamera.MainCamera;

    /// <summary>
    /// Fills gauss with 25 tiles whose x/z offsets run from -2 to 2, each carrying a weight in
    /// [0,1] derived from a distance.
    /// </summary>
    static FogMeshGenerator()
    {
        // Divisor that scales the distance to a 0..1 range before clamping; sqrt(4.25) is about
        // 2.06.
        float maxGaussMagnitude = SqrtFast(4.25f);
        int midGauss = (GaussSize - 1) / 2;
        int gaussLength = GaussSize * GaussSize;

        gauss = new GaussTile[gaussLength];

        for (int i = 0; i < gaussLength; i++)
        {
            // Row-major split of i: i/5 gives the x offset and i%5 the z offset, both shifted by
            // midGauss = 2, so i = 23 gives x 2, z 1.
            int xi = (i / GaussSize) - midGauss;
            int yi = (i % GaussSize) - midGauss;

            // Distance is taken from (midGauss - xi, midGauss - yi); for i = 23 that is (0, 1), so
            // m = 1/2.06 ≈ 0.49 and amount = sqrt(0.51) ≈ 0.72, while i = 24 gives m = 0 and
            // amount 0.
            float xf = midGauss - xi;
            float yf = midGauss - yi;

            float m = (SqrtFast(xf * xf + yf * yf) / maxGaussMagnitude);

            if (m > 1f)
            {
                m = 1f;
            }
            else if (m < 0f)
            {
                m = 0f;
            }

            // A ref into the array is required because GaussTile is a struct; assigning through a
            // copy would leave the table unchanged.
            ref GaussTile G = ref gauss[i];

            G.x = xi;
            G.z = yi;

            if (m == 0f || m == 1f)
            {
                G.amount = m;
            }
            else
            {
                G.amount = SqrtFast(1f - m);
            }
        }
    }

    private static IIsland[] islandBuffer = new IIsland[2048];

    /// <summary>
    /// Public but overwritten every FixedUpdate by the rounded eased radius, so inspector edits do
    /// not persist while playing.
    /// </summary>
    public int visitedBorder = 1;
    public int fogRadius = 5;
    private float currentFogRadius = 5f;

    /// <summary>
    /// Keyed by island id; StateToFloat indexes it directly, so an id without an entry throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<int, IIsland> islRef = new Dictionary<int, IIsland>();
    /// <summary>
    /// Looked up by SetFogTile for every non-zero id in idMap; each land id written there must have
    /// an entry here.
    /// </summary>
    private Dictionary<int, LandState> islState = new Dictionary<int, LandState>();

    private int lastOpenID = -1;

    private static GaussTile[] gauss = new GaussTile[0];
    private static VoronoiTile[] voronoi = new VoronoiTile[0];
    /// <summary>
    /// Must stay odd so (GaussSize - 1) / 2 lands on the centre offset of the table.
    /// </summary>
    private const int GaussSize = 5;

    public static Boundsi bounds;

    public static Color[] colors = new Color[0];

    public Progress progress;
    public World world;

    public float resetProgress;
    public AnimationCurve resetGradient;

    public bool useOffset = true;
    public bool useExpand = true;

    private const int ArrayBufferMargin = 512;

    private MeshFilter meshFilter;

    private Vector3[] vertices;
    private Vector2[] uv;
    private int[] triangles;

    /// <summary>
    /// Flat per-cell island ids, indexed by the c passed to SetFogTile; 0 means water.
    /// </summary>
    private int[] idMap;
    private int[] originalIdMap;
    /// <summary>
    /// Flat fog values laid out x-major (index = x * sizeZ + z), which CreateOutputTexture
    /// transposes into texture rows.
    /// </summary>
    private float[] camFog;
    private Color[] colorize;
    private float[] dist;
    private TimeTile[] timeMap;
    /// <summary>
    /// Holds FogTile objects; SetFogTile mutates the object already stored in nextFogMap, so each
    /// cell it touches must be non-null.
    /// </summary>
    private FogTile[,] fogMap;
    private FogTile[,] nextFogMap;

    public float expectedGenerateProgress = 34f;
    private float lastGenerationTime = 0f;
    /// <summary>
    /// Seconds left of a forced period, set to 0.5 by pushoff and island arrival and counted down
    /// to zero in FixedUpdate.
    /// </summary>
    private float forceTime = 0f;
    /// <summary>
    /// Seconds during which CheckIfPlayerIsOnLand does nothing, so a pushoff is not undone by the
    /// player still standing on a land tile.
    /// </summary>
    private float stunPlayerOnLandCheck;

    /// <summary>
    /// Zeroed by OnEnable, resetFog and forceResync.
    /// </summary>
    private Vector3i lastMin;
    private Vector3i lastSize;

    /// <summary>
    /// Reassigned on every enable to a random value from 1000000 up to, but not including,
    /// int.MaxValue.
    /// </summary>
    private int openID;

    private EdgeTile[] edgeList;
    private EdgeTile[] edgeList2;

    public Bounds fogBounds;

    private bool playerOnLand = false;
    private bool errorOnLastFrame = false;

    public float seaFogOpacity = 1.0f;
    public float reachableFogOpacity = 0.5f;
    public float hiddenFogOpacity = 0.75f;

    public float generateProgress = -1f;

    public Texture2D outTex;

    /// <summary>
    /// Null until SetIsland runs; while null the player is never considered on land.
    /// </summary>
    private Island lastTouchedIsland;



    /// <summary>
    /// One straight raft segment in x/z: setState 0 is new, 1 has a start, 2 has an end, and
    /// offx/offz widen the covered span in joinRaftPaths.
    /// </summary>
    [System.Serializable]
    public class RaftPath {
        public int islandID = -1;
        public Boundsi islandBounds = new Boundsi();
        public Vector3i start = new Vector3i();
        public Vector3i end = new Vector3i();
        public int setState = -1;
        public int offx = 0, offz = 0;
        /// <summary>
        /// A single-cell segment (start equals end) counts as both horizontal and vertical.
        /// </summary>
        public bool horizontal {
            get {return (start.z == end.z);}
        }
        public bool vertical {
            get {return (start.x == end.x);}
        }
        public bool inBounds(Boundsi bounds) {
            return inBounds(bounds.min.x, bounds.min.z, bounds.max.x, bounds.max.z);
            
        }
        public bool inBounds(Vector3i min, Vector3i max) {
            return inBounds(min.x, min.z, max.x, max.z);
        }
        /// <summary>
        /// True when the segment touches the rectangle spanned by the two corners, which may be
        /// given in either order.
        /// </summary>
        public bool inBounds(int x1, int z1, int x2, int z2) {
            // Swaps without a temporary so x1 <= x2: x1 = 5, x2 = 2 becomes 7, 5, then 2, 5.
            if(x1 > x2) {x1 += x2; x2 = x1-x2; x1 -= x2;}
            if(z1 > z2) {z1 += z2; z2 = z1-z2; z1 -= z2;}
            // The span test needs one endpoint not above z2 and one not below z1, so a segment
            // from z 0 to 10 overlaps a rectangle covering z 3 to 5.
            if(start.x == end.x) {
                // Vertical
                if(start.x >= x1 && start.x <= x2 && (start.z <= z2 || end.z <= z2) && (start.z >= z1 || end.z >= z1)) {
                    return true;
                }
            } else if(start.z == end.z) {
                // Horizontal
                if(start.z >= z1 && start.z <= z2 && (start.x <= x2 || end.x <= x2) && (start.x >= x1 || end.x >= x1)) {
                    return true;
                }
            } else if(setState >= 2) {
                Debug.LogError("RaftPath boundary check error: This RaftPath is not horizontally or vertically aligned.");
            }
            
            return false;
        }
        /// <summary>
        /// Formats only the island id and the two endpoints.
        /// </summary>
        public string ToString() {
            return "[RaftPath -- ID: " + islandID + ", start: " + start + ", end: " + end + "]";
        }
    }
    // Loaded from profile...
    private List<RaftPath> raftPathList;

    private Vector3 lastPlayerPosition;
    private Vector3 bubblePosition;
    private float raftSmoother = 0f;
    private float rSmoothUp = 50f;
    private float rSmoothDown = 100f;
    private float logBubble;

    private Vector3i raftOffset;

    private Boundsi? lastPaddedBounds;
    private int? islandsIntersectingBounds;

    /// <summary>
    /// A class rather than a struct, so changes made through a reference in SetFogTile land in the
    /// map itself.
    /// </summary>
    class FogTile
    {
        public int id;
        public LandState state;
        public float time;
        public float level = 1f;

        public FogTile(int _id = 0, LandState _state = LandState.None, float _level = 1f, float _time = 0f)
        {
            this.id = _id;
            this.state = _state;
            this.level = _level;
            this.time = _time;
        }
    }

    struct TimeTile
    {
        public LandState state;
        public float time;

        public TimeTile(LandState _state = LandState.None, float _time = 0f)
        {
            this.state = _state;
            this.time = _time;
        }
    }

    /// <summary>
    /// IsWater is what SetFogTile assigns to cells with id 0; None and Unvisited fall to
    /// StateToFloat's default of full fog.
    /// </summary>
    enum LandState
    {
        None = 0,
        Visited = 1,
        Unvisited = 2,
        UnvisitedReachable = 3,
        IsWater = 4,
    }

    enum VisibilityState
    {
        Hidden = 0,
        Visible = 1,
    }

    struct EdgeTile
    {
        public int x;
        public int z;
        public int id;
        public LandState state;
    }

    public struct GaussTile
    {
        public int x;
        public int z;
        public float amount;
    }

    public struct VoronoiTile
    {
        public int xd;
        public int zd;

        public int d;
    }


    /// <summary>
    /// progress must be assigned before Awake. The land check reads
    /// progress.simulator.player.position before it tests lastTouchedIsland, so the simulator must
    /// already exist.
    /// </summary>
    void Awake()
    {
        raftPathList = progress.profile.raftPathList;
        generateProgress = -1f;
        OnPlayerHasMoved();
    }

    /// <summary>
    /// Each subscription here is removed in OnDisable, so toggling the component never leaves a
    /// handler registered twice.
    /// </summary>
    void OnEnable()
    {
        meshFilter = GetComponent<MeshFilter>();
        openID = UnityEngine.Random.Range(1000000, int.MaxValue);
        lastMin = new Vector3i();
        lastSize = new Vector3i();
        Events.cameraUpdated += Generate;
        Events.capturingThumbnail += BeganCapturingThumbnail;

        // Raft Pathfinding
        Events.playerTeleportedToIsland += SetIsland;
        Events.playerTravelledToIsland += SetIsland;
        Events.raftJourneyStopped += OnRaftJourneyStopped;
        Events.raftPushoff += OnRaftPushoff;
        // Re-reads the list reference whenever a profile loads, so raftPathList keeps pointing at
        // the current profile's list.
        Events.load += loadRaftPaths;
        Events.playerStartedRidingRaft += startRaft;
        Events.playerStoppedRidingRaft += stopRaft;
        Events.playerMoved += OnPlayerHasMoved;
    }


    void OnDisable()
    {
        Events.cameraUpdated -= Generate;
        Events.capturingThumbnail -= BeganCapturingThumbnail;
        Events.playerTeleportedToIsland -= SetIsland;
        Events.playerTravelledToIsland -= SetIsland;
        Events.raftJourneyStopped -= OnRaftJourneyStopped;
        Events.raftPushoff -= OnRaftPushoff;
        Events.load -= loadRaftPaths;
        Events.playerStartedRidingRaft -= startRaft;
        Events.playerStoppedRidingRaft -= stopRaft;
        Events.playerMoved -= OnPlayerHasMoved;
    }

    /// <summary>
    /// Marks the player as off land at once, blocks the land check for 0.25 s so the starting tile
    /// cannot flip it back, forces the 0.5 s timer and regenerates immediately.
    /// </summary>
    void OnRaftPushoff()
    {
        playerOnLand = false;
        stunPlayerOnLandCheck = 0.25f;
        forceTime = 0.5f;
        Generate();
    }

    /// <summary>
    /// Draws the shared log text and the recent action history only when debug info is switched on.
    /// </summary>
    void OnGUI()
    {
        if(DebugExtras.ShowDebugInfo) {
            GUILayout.Box(fogLogString.ToString());
            GUILayout.Box(string.Join("\n", actionsHistory));
        }
    }

    void BeganCapturingThumbnail()
    {
        Generate(true);
    }



    /// <summary>
    /// Called from every FixedUpdate and on each playerMoved event. It clears playerOnLand and sets
    /// it again only if the last touched island's board holds a Land piece at the player's flat
    /// position.
    /// </summary>
    void CheckIfPlayerIsOnLand()
    {
        if(stunPlayerOnLandCheck > 0f)
        {
            return;
        }
        playerOnLand = false;
        Vector3i playerPosition = progress.simulator.player.position;
        if(lastTouchedIsland == null)
        {
            return;
        }
        if(lastTouchedIsland.board.GetPieceAtFlat(playerPosition) is Land)
        {
            playerOnLand = true;
        }
    }

    void OnPlayerHasMoved()
    {
        CheckIfPlayerIsOnLand();
    }

    /// <summary>
    /// Oldest-first history: removing index 0 before adding keeps the newest entries.
    /// </summary>
    void LogAction(string action)
    {
        if(actionsHistory.Count > 20)
        {
            actionsHistory.RemoveAt(0);
        }
        actionsHistory.Add(action);
    }

    /// <summary>
    /// Grows the camera bounds by 2 cells on x and z, then snaps them outward to multiples of
    /// blockSize. That is 4, or 12 in warp mode outside thumbnails, so the result only changes in
    /// whole blocks.
    /// </summary>
    Boundsi GetCameraBounds()
    {
        int blockSize = 4;
        if(!Thumbnail.isCapturingRightNow && WarpMode.currentWarpMode)
        {
            blockSize = 12;
        }
        Boundsi bounds = CurrentCamera.GetBounds().GrowBy(new Vector3i(2, 0, 2));
        // Example with blockSize 4: min.x -3 gives floor(-0.75) = -1, so -4, and max.x 9 gives
        // ceil(2.25) = 3, so 12.
        bounds.min.x = Mathf.FloorToInt(bounds.min.x / (float)blockSize) * blockSize;
        bounds.max.x = Mathf.CeilToInt(bounds.max.x / (float)blockSize) * blockSize;
        bounds.min.z = Mathf.FloorToInt(bounds.min.z / (float)blockSize) * blockSize;
        bounds.max.z = Mathf.CeilToInt(bounds.max.z / (float)blockSize) * blockSize;
        return bounds;
    }

    /// <summary>
    /// Clears only lastSize, while forceResync clears lastMin as well.
    /// </summary>
    public void resetFog()
    {
        lastSize = new Vector3i();
    }

    /// <summary>
    /// Clears the profile's own list, because raftPathList shares it.
    /// </summary>
    public void resetRaftPaths() {
        raftPathList.Clear();
    }

    public void forceResync()
    {
        lastMin = new Vector3i();
        lastSize = new Vector3i();
    }

    /// <summary>
    /// Eases the fog radius toward 5 with the camera close and toward 3 when far, using the squared
    /// distance factor.
    /// </summary>
    void FixedUpdate()
    {
        const int minR = 3;
        const int maxR = 5;
        const float rLerpRate = 8f;

        float warpT = Mathf.Clamp01(WarpMode.CameraDistanceT);
        warpT *= warpT;
        // Example: CameraDistanceT 0.5 gives warpT 0.25 and rWarp = lerp(3, 5, 0.75) = 4.5; at
        // fixedDeltaTime 0.02 the radius closes 16% of the gap each step.
        float rWarp = Mathf.Lerp(minR, maxR, 1f - warpT);
        currentFogRadius = Mathf.Lerp(currentFogRadius, rWarp, rLerpRate * Time.fixedDeltaTime);
        fogRadius = Mathf.RoundToInt(currentFogRadius);

        // Both timers fall by one second per second of physics time and stop at zero.
        stunPlayerOnLandCheck = Mathf.MoveTowards(stunPlayerOnLandCheck, 0f, Time.fixedDeltaTime);
        forceTime = Mathf.MoveTowards(forceTime, 0f, Time.fixedDeltaTime);

        CheckIfPlayerIsOnLand();
    }



    void Generate()
    {
        Generate(false);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static float SqrtFast(float f)
    {
        return (float)Math.Sqrt(f);
    }

/// <summary>
/// Maps d onto [1 - smoother, 1]: d above dLim gives 1, and d = 2, dLim = 4, smoother 0.5 gives 0.5
/// + 0.25 = 0.75; with dLim 0 and d 0 the division yields NaN.
/// </summary>
float Smoothify(float d, float dLim, float smoother)
{
   if(d > dLim) {
    d = 1f;
   } else {
    d /= dLim;
    if(d < 0f) d = 0f;
   }

   d = 1f - smoother + d * smoother;

   return d;
}

    /// <summary>
    /// Writes camFog into the red channel of outTex. colorize is reused when the size matches, and
    /// its other channels are left as they were.
    /// </summary>
    void CreateOutputTexture(int camSizeX, int camSizeZ)
    {
        int camSize = camSizeX * camSizeZ;


        if(colorize == null || colorize.Length != camSize)
        {
            colorize = new Color[camSize];
        }

        for(int i = 0; i < camSize; i++)
        {
            // i_div is x and i_mod is z; with camSizeX 3 and camSizeZ 2, i = 3 is x 1, z 1 and
            // goes to pixel 1*3 + 1 = 4.
            int i_div = i / camSizeZ;
            int i_mod = i % camSizeZ;
            
            float fog = camFog[i];

            int tmp = i_mod * camSizeX + i_div;

            colorize[tmp].r = fog;
        }

        // Resize, SetPixels and Apply(false) must run in this order so the pixel count matches the
        // new size before upload; false leaves mipmaps un-recalculated.
        outTex.Resize(camSizeX, camSizeZ);
        outTex.SetPixels(colorize);
        outTex.Apply(false);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    void SetFogTile(int x, int z, int c)
    {
        int id = idMap[c];
        LandState state = id == 0 ? LandState.IsWater : islState[id];

        FogTile F = nextFogMap[x, z];
        F.id = id;
        F.time = 0f;
        F.state = state;
        F.level = StateToFloat(state);
    }

    /// <summary>
    /// Visited land is clear (0), water uses seaFogOpacity, and reachable land uses
    /// hiddenFogOpacity for hidden islands when an id is given; everything else is fully fogged.
    /// </summary>
    private float StateToFloat(LandState state, int id = -1)
    {
        switch (state)
        {
            case LandState.Visited: return 0f;
            case LandState.UnvisitedReachable:
                if(id != -1)
                {
                    return islRef[nonZeroID(id)].isHiddenIsland ? hiddenFogOpacity : reachableFogOpacity;
                } else
                {
                    return reachableFogOpacity;
                }
            case LandState.IsWater: return seaFogOpacity;
            default: return 1f;
        }
    }

    /// <summary>
    /// Converts an ID that is 0 to an exceptionally high value, so that no buffer index is invoked.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    int nonZeroID(int id)
    {
        // With id 0 the islRef lookup uses int.MaxValue as its key instead of 0.
        if(id == 0) return int.MaxValue;
        else return id;
    }

    /// <summary>
    /// Unions the board bounds of all non-empty islands; with no non-empty island it returns a
    /// default Boundsi.
    /// </summary>
    static Boundsi GetBoundsForIslands(IEnumerable<Island> islands)
    {
        Boundsi bounds = new Boundsi();
        bool first = true;
        foreach(Island island in islands)
        {
            if(island.board.Count == 0) continue;
            Boundsi otherBounds = island.board.Bounds;
            // The first non-empty board seeds the union, so the default bounds are never merged in
            // and cannot pull min or max toward the origin.
            if (first)
            {
                bounds = otherBounds;
                first = false;
                continue;
            }
            bounds.min = Vector3i.Min(bounds.min, otherBounds.min);
            bounds.max = Vector3i.Max(bounds.max, otherBounds.max);
        }
        return bounds;
    }
    


    /// <summary>
    /// Remembers the island for land checks and raft path creation, re-checks land at once and
    /// forces the 0.5 s timer.
    /// </summary>
    void SetIsland(Island island) {
        lastTouchedIsland = island;
        OnPlayerHasMoved();
        forceTime = 0.5f;
    }

    void loadRaftPaths() {
        raftPathList = progress.profile.raftPathList;
    }

    public void startRaft() {
        startRaft(true);
    }
    /// <summary>
    /// Opens a new path on lastTouchedIsland, which must already be set, and records the current
    /// position as its start.
    /// </summary>
    public void startRaft(bool popBubble = true) {
        if(GameState.Is(GameState.RidingRaftForever)) {return;}
        newRaftPath(lastTouchedIsland);
        appendPositionToRaftPath(progress.simulator.player.position);
        if(popBubble) {
            raftSmoother = 0f;
        }
        lastPlayerPosition = new Vector3(progress.simulator.player.position.x, progress.simulator.player.position.y, progress.simulator.player.position.z);
    }

    /// <summary>
    /// Records the final position, then attempts a single merge with an earlier overlapping path.
    /// </summary>
    public void stopRaft() {
        if(GameState.Is(GameState.RidingRaftForever)) {return;}
        appendPositionToRaftPath(progress.simulator.player.position);
        joinOverlappingRaftPaths();
    }

    public void newRaftPath(Island sourceIsland) {newRaftPath(sourceIsland, new Vector3i(0,0,0));}
    /// <summary>
    /// Stores the island's uid and its bounds at this moment; isRaftPathDesynced later compares
    /// against these stored bounds.
    /// </summary>
    public void newRaftPath(Island sourceIsland, Vector3i offset) {
        RaftPath p = new RaftPath();
        p.islandID = sourceIsland.id.uid;
        p.islandBounds = toBoundsi(sourceIsland.GetBounds());
        p.setState = 0;
        p.offx = offset.x;
        p.offz = offset.z;
        raftPathList.Add(p);
    }

    /// <summary>
    /// Updates only the last path. The first call sets start, and the next call that leaves the
    /// start cell sets end unless the move is diagonal. Later calls either extend the line or open
    /// a new path on a turn.
    /// </summary>
    public void appendPositionToRaftPath(Vector3i position) {
        if(raftPathList.Count == 0) {return;}
        RaftPath p = raftPathList[raftPathList.Count - 1];
        if(p.setState == 0) {
            p.start = position;
            p.setState = 1;
        } else if(p.setState == 1) {
            if(position.x != p.start.x || position.z != p.start.z) {
                if(position.x != p.start.x && position.z != p.start.z) {
                    Debug.LogError("RaftPath error (1): 2nd path point (" + position.x + "," + position.z + ") is not cardinally aligned to the first (" + p.start.x + "," + p.start.z + ").");
                    return;
                }
                if(p.start != position)
                p.end = position;
                p.setState = 2;
            }
        } else if(p.horizontal) {
            // Leaving the lane starts a fresh path on the same island, and the recursive call
            // makes this position its start.
            if(position.z != p.start.z) {
                newRaftPath(progress.simulator.world.GetIsland(p.islandID));
                appendPositionToRaftPath(position);
            } else if(position.x > p.start.x && position.x > p.end.x) {
                if(p.start.x > p.end.x) {
                    p.start.x = position.x;
                } else {
                    p.end.x = position.x;
                }
            } else if(position.x < p.start.x && position.x < p.end.x) {
                if(p.start.x < p.end.x) {
                    p.start.x = position.x;
                } else {
                    p.end.x = position.x;
                }
            }
        } else {
            if(position.x != p.start.x) {
                newRaftPath(progress.simulator.world.GetIsland(p.islandID));
                appendPositionToRaftPath(position);
            } else if(position.z > p.start.z && position.z > p.end.z) {
                if(p.start.z > p.end.z) {
                    p.start.z = position.z;
                } else {
                    p.end.z = position.z;
                }
            } else if(position.z < p.start.z && position.z < p.end.z) {
                if(p.start.z < p.end.z) {
                    p.start.z = position.z;
                } else {
                    p.end.z = position.z;
                }
            }
        }
    }

    /// <summary>
    /// Walks from the newest path backward, tries each earlier path k &lt; i, and removes path i on
    /// the first success. At most one merge happens per call.
    /// </summary>
    public void joinOverlappingRaftPaths() {
        for(int i = raftPathList.Count - 1;i >= 0;i--) {
            bool combined = false;
            for(int k = 0; k < i; k++) {
                // i is the path to be replaced / removed if the operation succeeds
                if(joinRaftPaths(raftPathList[i], raftPathList[k])) {
                    raftPathList.RemoveAt(i);
                    combined = true;
                    break;
                }
            }
            if(combined) {break;}
        }
    }

    /// <summary>
    /// Writes the union into RP1 when both paths run the same way, occupy the same lane widened by
    /// their offset, and overlap along the run.
    /// </summary>
    private bool joinRaftPaths(RaftPath RP1, RaftPath RP2) {
        float min, max;
        float otherMin, otherMax, delta;
        if(RP1.horizontal && RP2.horizontal) {
            min = RP1.start.z;
            // Lane range is start plus the offset on the cross axis, sorted so min <= max.
            max = RP1.start.z + RP1.offz;
            if(min > max) {
                otherMax = max;
                delta = min;
                min = otherMax;
                max = delta;
            }
            otherMin = RP2.start.z;
            otherMax = RP2.start.z + RP2.offz;
            if(otherMin > otherMax) {
                delta = otherMax;
                otherMax = otherMin;
                otherMin = delta;
            }
            if(min == otherMin && max == otherMax) {
                min = RP1.start.x;
                max = RP1.end.x;
                if(min > max) {
                    otherMax = max;
                    delta = min;
                    min = otherMax;
                    max = delta;
                }
                // A positive offset extends the far end of the run and a negative one the near
                // end.
                if(RP1.offx > 0) {
                    max += RP1.offx;
                } else {
                    min += RP1.offx;
                }
                otherMin = RP2.start.x;
                otherMax = RP2.end.x;
                if(otherMin > otherMax) {
                    delta = otherMax;
                    otherMax = otherMin;
                    otherMin = delta;
                }
                if(RP2.offx > 0) {
                    otherMax += RP2.offx;
                } else {
                    otherMin += RP2.offx;
                }
                // Overlap needs a shared length: 0..5 with 3..8 merges to 0..8 and 0..10 with 3..5
                // merges, but 0..3 with 3..6 does not, because a shared endpoint alone fails both
                // strict tests.
                if((min < otherMax && max >= otherMax) || (otherMin < max && otherMax >= max)) {
                    if(otherMin < min) {min = otherMin;}
                    if(otherMax > max) {max = otherMax;}
                    RP1.start.x = (int)min;
                    RP1.end.x = (int)max;
                    RP1.offx = 0;
                    return true;
                }
            }
        } else if(RP1.vertical && RP2.vertical) {
            min = RP1.start.x;
            max = RP1.start.x + RP1.offx;
            if(min > max) {
                otherMax = max;
                delta = min;
                min = otherMax;
                max = delta;
            }
            otherMin = RP2.start.x;
            otherMax = RP2.start.x + RP2.offx;
            if(otherMin > otherMax) {
                delta = otherMax;
                otherMax = otherMin;
                otherMin = delta;
            }
            if(min == otherMin && max == otherMax) {
                min = RP1.start.z;
                max = RP1.end.z;
                if(min > max) {
                    otherMax = max;
                    delta = min;
                    min = otherMax;
                    max = delta;
                }
                if(RP1.offz > 0) {
                    max += RP1.offz;
                } else {
                    min += RP1.offz;
                }
                otherMin = RP2.start.z;
                otherMax = RP2.end.z;
                if(otherMin > otherMax) {
                    delta = otherMax;
                    otherMax = otherMin;
                    otherMin = delta;
                }
                if(RP2.offz > 0) {
                    otherMax += RP2.offz;
                } else {
                    otherMin += RP2.offz;
                }
                if((min < otherMax && max >= otherMax) || (otherMin < max && otherMax >= max)) {
                    if(otherMin < min) {min = otherMin;}
                    if(otherMax > max) {max = otherMax;}
                    RP1.start.z = (int)min;
                    RP1.end.z = (int)max;
                    RP1.offz = 0;
                    return true;
                }
            }
        }
        return false;
    }
    

    /// <summary>
    /// Iterates backward so RemoveAt does not shift entries that have not been visited yet.
    /// </summary>
    public void deleteRaftPathsAttachedToIsland(Island island) {
        int uid = island.id.uid;
        for(int i = raftPathList.Count - 1;i >= 0;i--) {
            if(raftPathList[i].islandID == uid) {
                raftPathList.RemoveAt(i);
            }
        }
    }

    // Just delete the RaftPaths that are not congruous with the islandBounds
    public void cleanRaftPathList() {
        for(int i = raftPathList.Count - 1;i >= 0;i--) {
            if(isRaftPathDesynced(raftPathList[i])){
                raftPathList.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// A path is stale when its island no longer exists or its bounds differ from those stored at
    /// creation; paths with islandID -1 are never stale.
    /// </summary>
    private bool isRaftPathDesynced(RaftPath RP) {
        if(RP.islandID != -1) {
            Island island = progress.simulator.world.GetIsland(RP.islandID);
            if(island == null) {
                return true;
            } else if(toBoundsi(island.GetBounds()) != RP.islandBounds) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// .Value throws InvalidOperationException on null, and the int casts truncate toward zero, so
    /// 2.9 becomes 2 and -0.5 becomes 0.
    /// </summary>
    Boundsi toBoundsi(Bounds? B) {
        Bounds b = B.Value;
        return new Boundsi() {
            min = new Vector3i((int)b.min.x, (int)b.min.y, (int)b.min.z),
            max = new Vector3i((int)b.max.x, (int)b.max.y, (int)b.max.z)
        };
    }

    private bool showLogInfo = false;


    private float lastFogCalculationTime = 0f;
    private int lastFogRadius = 0;

    private Vector3i size;
    private int sizeArea;
    private Boundsi paddedBounds;
}

/// <summary>
/// Serves numbers from a table of 4096 doubles filled once at type initialisation; draws cycle
/// through it, so the sequence repeats every 4096 values.
/// </summary>
public struct StaticRandom
{
    public const int RandomLength = 4096;

    /// <summary>
    /// index is one static counter shared by every caller, and each Value or ValueDouble read
    /// advances it by one.
    /// </summary>
    public static readonly double[] values;
    public static int index;

    public static float Value {
        get {
            double f = values[index % RandomLength];
            index++;
            return (float)f;
        }
    }

    public static double ValueDouble {
        get {
            double f = values[index % RandomLength];
            index++;
            return f;
        }
    }

    /// <summary>
    /// Scales one table draw into the range from min toward max.
    /// </summary>
    public static float Range(double min, double max) {
        return (float)(Value * (max - min) + min);
    }

    /// <summary>
    /// Uses the float Value, so the result carries float precision even though it returns double.
    /// </summary>
    public static double RangeDouble(double min, double max) {
        return (Value * (max - min)) + min;
    }

    /// <summary>
    /// The cast truncates toward zero: Range(0, 10) with a draw of 0.57 gives 5, and Range(-5, 5)
    /// with 0.43 gives -0.7, which becomes 0.
    /// </summary>
    public static int Range(int min, int max) {
        return (int)(Value * (max - min) + min);
    }

    static StaticRandom()
    {
        // Seeded only from the current millisecond, so there are at most 1000 distinct tables.
        System.Random rand = new System.Random(DateTime.Now.Millisecond);
        values = new double[StaticRandom.RandomLength];
        for (int i = 0; i < StaticRandom.RandomLength; i++) {
            values[i] = rand.NextDouble();
        }
    }
}
