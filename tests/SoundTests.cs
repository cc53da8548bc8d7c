/*
 * Checks which FMOD events the game starts, stops or sets parameters on, by running scripted
 * Program.Run commands and then reading either RuntimeManager's drained log or the "show" report.
 * The log helpers keep only "start " entries, so each test drains the log after starting a game to
 * leave start-up sounds out. Sound.GetEvent is tested on a OneShot whose event list the test
 * builds, with the biome, sound set and sequence changed between plays. A test that leaves a
 * looping sound playing stops it, since the sound objects outlive the game.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Sounds;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SoundTests
{
    /// <summary>
    /// Runs each newline-separated command, then returns the started event paths in log order;
    /// Substring(6) drops the six-character "start " prefix.
    /// </summary>
    static List<string> Started(string commands)
    {
        foreach (string line in commands.Split('\n'))
            Program.Run(line);
        return RuntimeManager.DrainLog().Where(l => l.StartsWith("start ")).Select(l => l.Substring(6)).ToList();
    }

    [Fact]
    public void ChoppingAndUndoStartTheSoundsTheCodeNames()
    {
        Player.GridMovement player = Run.NewGame();
        // Clears the start-up entries so the loop below sees only the walk's own starts.
        RuntimeManager.DrainLog();
        // The tree stands at (1, 4) on the starting island; walk up to it and chop.
        for (int z = player.position.z; z < 3; z++)
            Assert.Contains("event:/Player/Player Move", Started("key UpArrow\nwait 1s"));
        // Each step north starts the move sound until z reaches 3; from (1, 2, 3) the tree is the
        // next tile north, so the next UpArrow chops it.
        Assert.Equal(new Vector3i(1, 2, 3), player.position);
        Assert.Contains("event:/Player/Player Chop", Started("key UpArrow\nwait 2s"));
        Assert.Contains("event:/History/Undo", Started("key Z\nwait 1s"));
    }

    [Fact]
    public void TheMenuPlaysItsSoundAndTheMusicSliderSetsTheMusicVca()
    {
        Run.NewGame();
        Assert.Contains("event:/UI/Options Pause", Started("key Escape\nwait 2s\nclick mainMenu_settingsButton\nwait 1s"));
        // Slider value 3 maps to 0.3, which is checked on the VCA, in Config and in the report;
        // the last argument compares to three decimal places.
        Assert.Contains("event:/UI/Slider", Started("slide settings_musicVolume 3"));
        Assert.Equal(0.3f, Volume("vca:/music"), 3);
        Assert.Equal(0.3f, Config.musicVolume, 3);
        Assert.Contains("volumes: music 0.30", Program.Run("show"));
    }

    static float Volume(string vca)
    {
        RuntimeManager.GetVCA(vca).getVolume(out float volume);
        return volume;
    }

    /// <summary>Sound.GetEvent: the first event in list order whose path is valid and whose biomes, set and sequences match.</summary>
    [Fact]
    public void GetEventTakesTheFirstValidEventMatchingBiomeSetAndSequence()
    {
        Run.NewGame();
        Biome biome = Biomes.Current;
        // Picks a sequence type other than the current one, C when the current is B and B
        // otherwise, so inSequence starts out matching no sequence.
        Sounds.Sounds.SequenceType other = Sounds.Sounds.sequence.type == Sounds.Sounds.SequenceType.B ? Sounds.Sounds.SequenceType.C : Sounds.Sounds.SequenceType.B;
        // A fresh Biome is never the current one, so inBiome stays unmatched until the current
        // biome is added to its list.
        var inBiome = new Sound.Event { path = "event:/T/Biome", biomes = new List<Biome> { ScriptableObject.CreateInstance<Biome>() } };
        var inSet = new Sound.Event { path = "event:/T/Set", biomes = new List<Biome>(), set = Set.Set02 };
        var inSequence = new Sound.Event { path = "event:/T/Sequence", biomes = new List<Biome>(), sequences = other };
        OneShot sound = ScriptableObject.CreateInstance<OneShot>();
        // Order decides the result: the first entry is skipped for its invalid path, and the
        // catch-all Any, placed last, wins only while none of the three filtered entries match.
        var events = new Sound.EventList
        {
            new Sound.Event { path = "not an event", biomes = new List<Biome>() },
            inBiome, inSet, inSequence,
            new Sound.Event { path = "event:/T/Any", biomes = new List<Biome>() },
        };
        Wire.Set(sound, "events", events);
        string Chosen() { RuntimeManager.DrainLog(); sound.Play(); return RuntimeManager.DrainLog().First(l => l.StartsWith("start ")).Substring(6); }

        Assert.Equal("event:/T/Any", Chosen());
        // Adding the current type to the flags makes inSequence match, and it comes before Any.
        inSequence.sequences = other | Sounds.Sounds.sequence.type;
        Assert.Equal("event:/T/Sequence", Chosen());
        Set set = biome.soundSet;
        // inSet now matches and sits before inSequence, so it wins.
        biome.soundSet = Set.Set02;
        Assert.Equal("event:/T/Set", Chosen());
        biome.soundSet = set;
        // With the set restored inSet fails again, and inBiome, the earliest filtered entry, now
        // matches.
        inBiome.biomes.Add(biome);
        Assert.Equal("event:/T/Biome", Chosen());
        GameState.Set(GameState.Loading);
        RuntimeManager.DrainLog();
        sound.Play();
        Assert.DoesNotContain(RuntimeManager.DrainLog(), l => l.StartsWith("start "));
    }

    /// <summary>
    /// Each space-separated word either idles two seconds in all, for "wait", or presses the arrow
    /// with that name and waits one; "Down wait" gives DownArrow, one second, then two more.
    /// </summary>
    static string Show(string keys)
    {
        foreach (string k in keys.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
        {
            Program.Run(k == "wait" ? "wait 1s" : "key " + k + "Arrow");
            Program.Run("wait 1s");
        }
        return Program.Run("show");
    }

    [Fact]
    public void PushingALogAndRidingTheRaftShowTheSoundsTheCodeNames()
    {
        Run.NewGame();
        Show("Right Up Up Up Up Up Up Right Right Right Right Right");
        string pushed = Show("Down Down wait");
        Assert.Contains("event:/Player/Player Push Impact, event:/Logs/Roll Log, event:/Logs/Log Roll Dynamic, event:/Rafts/Form Raft", pushed);
        Assert.Contains("stopped: event:/Logs/Roll Log", pushed);
        // The tuple's elements are evaluated left to right, so Current is read only after the two
        // moves.
        Assert.Equal(GameState.RidingRaft, (Show("Down Left"), GameState.Current).Current);
        string ridden = Show("wait wait");
        Assert.Contains("sounds: event:/Rafts/Move Raft And Bounce, event:/World/Discover Island", ridden);
        // Visiting the new island moves the puzzle music on to the next sequence step.
        Assert.Contains("event:/Music/Island Puzzle A=0 B=1", ridden);
    }

    /// <summary>Conductor: the base loops start once with the puzzle music fading in at the floor fullness; sitting idle lets it fall to 0, which starts the ocean theme; standing fades it back.</summary>
    [Fact]
    public void TheBaseLoopsStartAtTheFloorAndSittingIdleStartsTheOceanTheme()
    {
        Run.NewGame();
        Assert.Subset(new HashSet<string> { "event:/Ambience/Ambience", "event:/Ambience/Fog Ambience", "event:/Music/Island Puzzle" }, RuntimeManager.PlayingEvents().ToHashSet());
        Show("Left Left");
        Assert.True(Globals.simulator.player.sitting);
        Program.Run("wait 16s");
        string sat = Program.Run("show");
        Assert.Contains("sounds: event:/Music/Sitting By The Ocean", sat);
        Assert.Contains("event:/Music/Island Puzzle Fullness=0", sat);
        Assert.Contains("event:/Music/Sitting By The Ocean Fade=", sat);
        Assert.Contains("event:/Music/Sitting By The Ocean (fade)", Show("Right wait wait wait"));
    }
}

[Collection("Engine")]
public class IntroThemeTests
{
    static string Show(string commands)
    {
        foreach (string line in commands.Split('\n'))
            Program.Run(line);
        return Program.Run("show");
    }

    /// <summary>Glade (112, 113): intro islands of a rainy biome with sound set Set02, each with a standing log east of the spawn.</summary>
    [Fact]
    public void TheIntroThemePlaysOncePerSoundSetAndTheBiomesRainLoopsWhileThere()
    {
        Run.NewGame();
        string glade = Show("teleport 112\nwait 2s");
        Assert.Contains("event:/Ambience/Rainy Weather", glade.Split('\n').First(l => l.StartsWith("sounds:")));
        Assert.Contains("event:/Music/Island Puzzle 2", glade);
        Assert.False(Globals.simulator.progress.profile.HasPlayedIntroTheme(Set.Set02));
        // Stepping right starts the intro theme once and records Set02 as played in the profile.
        Assert.Contains("event:/Music/Intro Theme", Show("key RightArrow\nwait 3s"));
        Assert.True(Globals.simulator.progress.profile.HasPlayedIntroTheme(Set.Set02));
        string echo = Show("teleport 113\nwait 2s\nkey RightArrow\nwait 3s");
        Assert.Contains("event:/Logs/Knock Over Log", echo);
        // Island 113 shares Set02, so knocking its log over no longer starts the intro theme.
        Assert.DoesNotContain("Intro Theme", echo);
        // The intro theme's asset outlives the game: stop it so later tests' dynamic sounds are allowed.
        Object.FindObjectOfType<Conductor>().sounds.introTheme.Stop();
        // Leaving for island 1 stops the rain loop, which then shows on the stopped: line.
        Assert.Contains("event:/Ambience/Rainy Weather", Show("teleport 1\nwait 8s").Split('\n').First(l => l.StartsWith("stopped:")));
    }
}
