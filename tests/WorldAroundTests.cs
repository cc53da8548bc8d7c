/*
 * Engine tests that start a fresh game with Run.NewGame and drive it through Program.Run text
 * commands such as show, wait, key, hold, teleport and click. They check the show report against
 * live scene objects found with FindObjectOfType. The tests cover camera framing, tilt, pan and
 * zoom, fog and biome colour blending, level streaming and despawning, grid and name toggles, and
 * a raft ride. Tests that subscribe to Events or change Config or worldmap settings undo this in
 * finally blocks, because both classes share the "Engine" collection, which xUnit runs serially.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The world around the player: camera framing, fog of the islands in view, level streaming.</summary>
[Collection("Engine")]
public class WorldAroundTests
{
    /// <summary>
    /// The cell that two tests teleport to; after the move, the simulator reports the island there
    /// as Reef.
    /// </summary>
    static readonly Vector3i reefSpawn = new Vector3i(2, 2, 13);

    /// <summary>
    /// Returns null when no loaded Level has this serialized name, so callers can check whether a
    /// level is in the scene.
    /// </summary>
    static Level Loaded(string name) => Object.FindObjectsOfType<Level>().FirstOrDefault(l => l.serializedLevel.name == name);

    [Fact]
    public void TeleportFramesTheNewIslandAndVisitingItClearsItsFog()
    {
        Run.NewGame();
        string before = Program.Run("show");
        Assert.Contains("fog: Landing (1) clear, Far Shore (2) half, Reef (3) fogged", before);
        Assert.Contains("biome Meadow", before);
        OffsetCamera offset = Object.FindObjectOfType<OffsetCamera>();
        // At the start the camera frames Landing, so its z stays between 0 and 6; after the
        // teleport it must move to 12..18.
        Assert.InRange(offset.position.z, 0f, 6f);

        Globals.simulator.TeleportPlayerTo(reefSpawn, Vector3i.north);
        // Three seconds gives the camera time to settle and the visit time to clear Reef's fog
        // before the report is read.
        Program.Run("wait 3s");
        string after = Program.Run("show");
        Assert.Equal("Reef", Globals.simulator.island.name);
        Assert.InRange(offset.position.z, 12f, 18f);
        Assert.InRange(offset.position.x, 0f, 7f);
        Assert.Contains("Reef (3) clear", after);
        Assert.Contains("biome Reef", after);
        // The report prints the live camera position and distance to one decimal each, so it must
        // match the OffsetCamera object exactly.
        Assert.Contains($"camera at ({offset.position.x:0.0}, {offset.position.y:0.0}, {offset.position.z:0.0}) distance {offset.distance:0.0}", after);
    }

    /// <summary>
    /// First throws if the report has no biome line, so a missing line fails the test.
    /// </summary>
    static string BiomeLine() => Program.Run("show").Split('\n').First(l => l.StartsWith("biome "));

    [Fact]
    public void ReachingAnotherBiomeBlendsTheLandAndFogColoursOverFiveSeconds()
    {
        Run.NewGame();
        int changed = 0, coloured = 0;
        Events.VoidEvent onChanged = () => changed++, onColoured = () => coloured++;
        Events.biomeChanged += onChanged;
        Events.biomeColorsChanged += onColoured;
        try
        {
            string meadow = BiomeLine();
            Assert.Contains("_LandColor: RGBA(0.450, 0.700, 0.350, 1.000)", meadow);
            Globals.simulator.TeleportPlayerTo(reefSpawn, Vector3i.north);
            Program.Run("wait 1s");
            string early = BiomeLine();
            // The blend lasts five seconds, so one second in it should be near 20 percent.
            Assert.InRange(Biomes.transitionPercentage, 0.15f, 0.25f);
            Program.Run("wait 2s");
            string later = BiomeLine();
            Program.Run("wait 3s");
            string reef = BiomeLine();
            Assert.Equal("biome Reef (_LandColor: RGBA(0.900, 0.850, 0.600, 1.000), _FogColor: RGBA(0.700, 0.850, 0.950, 1.000))", reef);
            // The lines at one, three and six seconds differ from each other and from Meadow,
            // which shows a gradual blend rather than a jump to the final colours.
            Assert.Equal(4, new[] { meadow, early, later, reef }.Distinct().Count());
            // The biome changes only once per crossing, but the colour event fires about once per
            // frame while the blend runs, so about 300 times over five seconds.
            Assert.Equal(1, changed);
            Assert.InRange(coloured, 290, 310);
        }
        finally
        {
            // Handlers left on the static events would keep counting in later tests.
            Events.biomeChanged -= onChanged;
            Events.biomeColorsChanged -= onColoured;
        }
    }

    [Fact]
    public void ALevelLeftOutStreamsBackInOnceTheCameraSeesIt()
    {
        Run.NewGame();
        LoadLevels levels = Object.FindObjectOfType<LoadLevels>();
        Level reef = Loaded("Reef");
        levels.DespawnLevel(reef);
        Program.Run("wait 2");
        // Unity's overloaded equality makes a destroyed Level compare equal to null, even though
        // the C# reference still exists.
        Assert.True(reef == null);
        // The camera still sees Reef, so within the wait a new Reef level is streamed back in.
        Assert.NotNull(Loaded("Reef"));
        Assert.Equal("Reef", Globals.simulator.world.GetIsland(3).name);
        Assert.Contains("levels: Reef, Shore", Program.Run("show"));
    }

    [Fact]
    public void WithTheWorldmapBuiltInLevelsFarOffScreenDespawnKeepingTheirBoundsButNeverTheCurrentOne()
    {
        Run.NewGame();
        LoadLevels levels = Object.FindObjectOfType<LoadLevels>();
        Level shore = Loaded("Shore");
        // This union is what the despawned Shore level is expected to record as its loaded bounds.
        Boundsi shoreBounds = Boundsi.Union(shore.islands[0].board.Bounds, shore.islands[1].board.Bounds);
        // The settings field is private, so reflection reads it; forcing the worldmap into builds
        // is what lets far levels despawn here.
        WorldmapSettings settings = (WorldmapSettings)typeof(Worldmap).GetField("settings", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Object.FindObjectOfType<Worldmap>());
        settings.forceIncludeInBuilds = true;
        try
        {
            Program.Run("wait 2s");
            Assert.Contains("levels: Reef, Shore\n", Program.Run("show"));
            Program.Run("teleport 110");
            Program.Run("wait 3s");
            Assert.Contains("levels: Raft Dock\n", Program.Run("show"));
            Assert.True(shore == null);
            // The destroyed level's managed fields can still be read, which is how the recorded
            // bounds are checked.
            Assert.Equal(shoreBounds, shore.serializedLevel.loadedBounds);
            // With the padding shrinking the camera's view to nothing, every level counts as off screen but the player's.
            Level dock = Loaded("Raft Dock");
            levels.despawnPadding = new Vector3i(-500, 0, -500);
            Program.Run("wait 3s");
            // The dock holds the player's island, uid 110, so it survives even though every level
            // now counts as off screen.
            Assert.True(dock != null);
            Assert.Equal(110, Globals.simulator.island.serializedIsland.id.uid);
        }
        finally
        {
            settings.forceIncludeInBuilds = false;
        }
    }

    static string CameraLine() => Program.Run("show").Split('\n').First(l => l.StartsWith("camera at"));

    [Fact]
    public void TheCameraTiltsWithThePlayerAndShiftPansAndZoomsOutEveryFrame()
    {
        Run.NewGame();
        GameplayCamera camera = Object.FindObjectOfType<GameplayCamera>();
        OffsetCamera offset = Object.FindObjectOfType<OffsetCamera>();
        int updates = 0;
        Events.VoidEvent onUpdated = () => updates++;
        Events.cameraUpdated += onUpdated;
        try
        {
            string start = CameraLine();
            // Each report line ends with the two tilt angles of the camera.
            Assert.EndsWith("tilt -2.5, 2.3", start);
            Program.Run("key RightArrow");
            Program.Run("wait 1s");
            Program.Run("key RightArrow");
            Program.Run("wait 1s");
            Assert.EndsWith("tilt -2.5, 0.6", CameraLine());
            // The camera update event fires about once per frame, so about 120 times over two
            // seconds.
            Assert.InRange(updates, 110, 130);

            Config.cameraTilt = false;
            Program.Run("wait 2s");
            // With tilt turned off, the tilt container returns to no rotation within 0.2 degrees
            // in two seconds.
            Assert.InRange(Quaternion.Angle(camera.tiltContainer.localRotation, Quaternion.identity), 0f, 0.2f);
            Config.cameraTilt = true;

            float x = offset.position.x, distance = offset.distance;
            Program.Run("hold LeftShift");
            Program.Run("wait 1s");
            // Holding shift zooms the camera out by 60 to 70 units within one second.
            Assert.InRange(offset.distance, distance + 60f, distance + 70f);
            Program.Run("hold RightArrow");
            Program.Run("wait 1s");
            string panned = CameraLine();
            Assert.InRange(offset.position.x, x + 40f, x + 100f);
            Assert.Contains($"camera at ({offset.position.x:0.0}, {offset.position.y:0.0}, {offset.position.z:0.0}) distance {offset.distance:0.0}", panned);
            Program.Run("release RightArrow");
            Program.Run("release LeftShift");
            Program.Run("wait 3s");
            Assert.Equal(new Vector3i(3, 2, 0), Globals.simulator.player.position);
            // After both keys are released, the camera x and distance return to their saved values
            // within 0.1.
            Assert.InRange(offset.position.x, x - 0.1f, x + 0.1f);
            Assert.InRange(offset.distance, distance - 0.1f, distance + 0.1f);
        }
        finally
        {
            Events.cameraUpdated -= onUpdated;
            Config.cameraTilt = true;
        }
    }

    [Fact]
    public void OnALogBridgeOutsideTheFrameTheCameraShiftsTowardItAndTheNextIslandIsFramedOnArrival()
    {
        Run.NewGame();
        OffsetCamera offset = Object.FindObjectOfType<OffsetCamera>();
        Program.Run("teleport 1436");
        Program.Run("wait 3s");
        Program.Run("key LeftArrow");
        Program.Run("wait 1s");
        Program.Run("key LeftArrow");
        Program.Run("wait 2s");
        // The position is saved before the step that puts the player on the log outside the frame.
        float x = offset.position.x;
        // The log at x 41 lies past the frame of Loose Change (land x 42..52), so the frame moves one cell west.
        Program.Run("key LeftArrow");
        Program.Run("wait 2s");
        Assert.Equal(new Vector3i(41, 2, 31), Globals.simulator.player.position);
        Assert.Equal("Loose Change", Globals.simulator.island.name);
        Assert.InRange(offset.position.x, x - 1.1f, x - 0.9f);
        Assert.StartsWith("camera at (45.5, 0.0, 31.4) distance 7.3", CameraLine());
        Program.Run("key LeftArrow");
        Program.Run("wait 2s");
        Assert.Equal("West Shore", Globals.simulator.island.name);
        // When the player reaches West Shore, the frame and distance switch to that island, and
        // the report shows the x range in view.
        Assert.StartsWith("camera at (37.9, 0.3, 31.4) distance 5.4  view x 28..47", CameraLine());
    }

    static string GridLine() => Program.Run("show").Split('\n').First(l => l.StartsWith("grid "));

    [Fact]
    public void TheGridKeyAndTheSettingsTogglesShowTheGridAndTheIslandNames()
    {
        Run.NewGame();
        try
        {
            // A new game starts with both the grid and the island names hidden.
            Assert.Equal("grid hidden, island names hidden", GridLine());
            Program.Run("key G");
            Assert.Equal("grid shown, island names hidden", GridLine());
            Program.Run("key Escape");
            Program.Run("wait 1s");
            Program.Run("key G");
            // With the menu open after Escape, G no longer toggles the grid.
            Assert.Equal("grid shown, island names hidden", GridLine());
            Program.Run("click mainMenu_settingsButton");
            Program.Run("wait 1s");
            Program.Run("click general_islandCoordinates");
            Program.Run("click accessibility_gridView");
            // The settings buttons toggle the grid back off and turn the island names on, and they
            // also update Config.
            Assert.Equal("grid hidden, island names shown", GridLine());
            Assert.True(Config.islandCoordinates);
        }
        finally
        {
            // Resetting Config keeps the toggled settings from leaking into later tests.
            Config.gridView = false;
            Config.islandCoordinates = false;
        }
    }
}

[Collection("Engine")]
public class RaftJourneyTests
{
    [Fact]
    public void ALongRaftRideToAFarIslandStreamsItsLevelInAndPlaysTheJourneyStingers()
    {
        Run.NewGame();
        Program.Run("teleport 110");
        Program.Run("wait 2s");
        // Before the ride, the far level is not among the loaded levels.
        Assert.DoesNotContain("Far Isle", Program.Run("show").Split('\n').First(l => l.StartsWith("levels:")));
        Program.Run("key RightArrow");
        Program.Run("wait 1s");
        // Clearing the audio log first means the next drain holds only events started by boarding
        // the raft.
        FMODUnity.RuntimeManager.DrainLog();
        Program.Run("key DownArrow");
        Program.Run("wait 1s");
        var started = FMODUnity.RuntimeManager.DrainLog();
        Assert.Equal(GameState.RidingRaft, GameState.Current);
        Assert.Contains("start event:/Music/Raft Journey Short", started);
        Assert.Contains("start event:/Music/Raft Journey Long", started);
        // Twenty seconds is enough for the ride to end and the game to return to Gameplay.
        Program.Run("wait 20s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.Equal(111, Globals.simulator.island.serializedIsland.id.uid);
        Assert.Equal(new Vector3i(-78, 2, 31), Globals.simulator.player.position);
        string show = Program.Run("show");
        Assert.Contains("Far Isle", show.Split('\n').First(l => l.StartsWith("levels:")));
        // On arrival the report lists the long journey stinger as stopped.
        Assert.Contains("stopped: event:/Music/Raft Journey Long", show);
    }
}
