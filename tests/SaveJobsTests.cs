/*
 * Drives the running game through its save flows, each on a fresh folder from Run.NewFolder: moves
 * kept across a quit, the thumbnail written at quit, resetting the game, a raft kept after a ride,
 * play time, the load menu with three slots, unreadable metadata and a backup restore. Helpers
 * open the load menu from gameplay with Escape, read each row's private slotKey, and take the
 * current slot from the profile. Boards are compared as screen text so that two runs of the
 * program can be matched.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using LightBuzz.Jpeg;
using Persistence;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>The save jobs run from the start: autosave and restart, thumbnail, reset game, load menu, backups.</summary>
[Collection("Engine")]
public class SaveJobsTests
{
    /// <summary>Quits and starts again on the folder, dropping the capture clock of an earlier test's time, which a new process would not have.</summary>
    static void QuitAndStartAgain(string folder)
    {
        // This must come before the quit, since the quit is what writes the slot's save.jpg in the
        // thumbnail test.
        typeof(Thumbnail).GetField("nextAllowedCaptureTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0f);
        Program.Run("quit");
        Run.ToMenu(folder);
    }

    static string Board()
    {
        string screen = Program.Run("show");
        // The cut runs from the "island " header to the end of the "player at " line, keeping the
        // board and player line but nothing shown after them.
        int start = screen.IndexOf("island "), end = screen.IndexOf('\n', screen.IndexOf("player at "));
        return screen.Substring(start, end - start);
    }

    static void Click(Component target)
    {
        // Sends a pointer click straight to the component's object through the current
        // EventSystem, for buttons reached by reference rather than by name, then waits for the
        // menu to change.
        ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Program.Run("wait 2s");
    }

    static SaveSlotUI[] OpenLoadMenu()
    {
        Program.Run("key Escape");
        Program.Run("wait 2s");
        Program.Run("click mainMenu_loadButton");
        Program.Run("wait 2s");
        // Only rows active in the hierarchy count, so hidden template or spare rows are left out;
        // callers index the result in the menu's list order.
        return Globals.simulator.hud.loadMenu.existingSaveSlots.Where(s => s.gameObject.activeInHierarchy).ToArray();
    }

    static uint SlotOf(SaveSlotUI slot)
    {
        // The field is private, so it is read by reflection and unboxed to uint to compare with
        // the profile's slot id.
        return (uint)typeof(SaveSlotUI).GetField("slotKey", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(slot);
    }

    static uint CurrentSlot()
    {
        return Globals.simulator.progress.profile.slotUniqueID;
    }

    /// <summary>Rolls the log at (7,4) onto the log in the bay at (7,3) and rides the raft to Far Shore, staying on it.</summary>
    static void RideTheRaftOfTwoLogsToFarShore()
    {
        foreach (string key in "Right Up Up Up Up Up Up Right Right Right Right Right Down Down Down Left Right".Split(' '))
        {
            Program.Run("key " + key + "Arrow");
            // Only the final Left starts the raft ride, which needs the longer wait to land.
            Program.Run(key == "Left" ? "wait 4s" : "wait 1s");
        }
    }

    [Fact]
    public void MovesQuitAndStartAgainBringBackTheBoardAndThePlayer()
    {
        string folder = Run.NewFolder();
        Run.NewGame(folder);
        // Four steps north make the board and position differ from a fresh game's, so the restart
        // check means something.
        foreach (string key in new[] { "UpArrow", "UpArrow", "UpArrow", "UpArrow" })
        {
            Program.Run("key " + key);
            Program.Run("wait 1s");
        }
        string board = Board();
        Vector3i position = Globals.simulator.player.position;

        QuitAndStartAgain(folder);
        // After the restart, Play continues the saved slot instead of starting over.
        Program.Run("click mainMenu_playButton");
        Program.Run("wait 5s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.Equal(position, Globals.simulator.player.position);
        Assert.Equal(board, Board());
    }

    [Fact]
    public void QuitWritesTheThumbnailAsA663By375JpegThatTheLoadMenuShows()
    {
        string folder = Run.NewFolder();
        Run.NewGame(folder);
        string path = Path.Combine(folder, CurrentSlot().ToString(), "save.jpg");
        uint slot = CurrentSlot();
        // With the file gone, finding it after the restart proves the quit wrote it.
        File.Delete(path);
        QuitAndStartAgain(folder);
        using (var decoder = new JpegDecoder())
        {
            JpegImage image = decoder.Decode(File.ReadAllBytes(path), LightBuzz.Jpeg.PixelFormat.RGB, Flag.NONE);
            Assert.Equal(663, image.Info.Width);
            Assert.Equal(375, image.Info.Height);
        }
        // The load menu's row reads it back as its thumbnail.
        Program.Run("click mainMenu_loadButton");
        Program.Run("wait 2s");
        // Single fails unless the slot is listed exactly once.
        Texture2D shown = Globals.simulator.hud.loadMenu.existingSaveSlots.Single(s => SlotOf(s) == slot).thumbImage.sprite.texture;
        Assert.Equal((663, 375), (shown.width, shown.height));
    }

    [Fact]
    public void ResetGameDeletesTheSlotAndPlayStartsANewGame()
    {
        string folder = Run.NewFolder();
        Run.NewGame(folder);
        uint slot = CurrentSlot();
        Program.Run("key Escape");
        Program.Run("wait 2s");
        Program.Run("click mainMenu_progressButton");
        Program.Run("wait 2s");
        Program.Run("click progress_resetGameButton");
        Program.Run("wait 3s");
        // Resetting removes both the slot's folder and its metadata entry, then returns to the
        // menu.
        Assert.False(Directory.Exists(Path.Combine(folder, slot.ToString())));
        Assert.Empty(PersistenceMapper.GetMetadata().dataList);
        Assert.Equal(GameState.Menu, GameState.Current);

        Program.Run("click mainMenu_playButton");
        Program.Run("wait 10s");
        Assert.NotEqual(slot, CurrentSlot());
        // The new game starts where the ferry leaves the player.
        Assert.Equal(new Vector3i(1, 2, 0), Globals.simulator.player.position);
    }

    [Fact]
    public void TheRaftOfTwoLogsOnOneCellComesBackAfterQuitAndStartAgainWithoutEitherLog()
    {
        string folder = Run.NewFolder();
        Run.NewGame(folder);
        RideTheRaftOfTwoLogsToFarShore();
        // Walks ashore.
        Program.Run("key UpArrow");
        Program.Run("wait 1s");
        Assert.Equal(new Vector3i(11, 2, 4), Globals.simulator.player.position);

        QuitAndStartAgain(folder);
        Program.Run("click mainMenu_playButton");
        Program.Run("wait 5s");
        Assert.Equal(new Vector3i(11, 2, 4), Globals.simulator.player.position);
        // The raft still stands at (10, 3) on Far Shore after loading.
        Assert.IsType<Raft>(Globals.simulator.board.GetPhysicalPieceBelow(new Vector3i(10, 8, 3)));
        Program.Run("teleport 1");
        Assert.Contains("\n  #####Lo~~~R\n", Board());
    }

    [Fact]
    public void TimeWaitedAfterTheRaftLandsCountsInTimePlayedAfterQuit()
    {
        string folder = Run.NewFolder();
        Run.NewGame(folder);
        // Landing starts a new undo line and saves without syncing.
        RideTheRaftOfTwoLogsToFarShore();
        Program.Run("wait 20s");
        QuitAndStartAgain(folder);
        // The range allows for the ride's own time on top of the 20 s wait.
        Assert.InRange(PersistenceMapper.GetMetadata().dataList.Single().playtime, 45f, 60f);
    }

    [Fact]
    public void LoadMenuListsThreeNewGamesLoadsTheSecondAndThirdByNumberAndDeletesOne()
    {
        // A new process has no capture clock from an earlier test's time.
        typeof(Thumbnail).GetField("nextAllowedCaptureTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0f);
        string folder = Run.NewFolder();
        Run.NewGame(folder);
        // The first game takes its step at once; for the others a new game is started from the
        // load menu first, so each slot holds one different step from (1, 2, 0): north, east or
        // west.
        foreach (string key in new[] { "UpArrow", "RightArrow", "LeftArrow" })
        {
            if (key != "UpArrow")
            {
                OpenLoadMenu();
                Program.Run("click newGameButton");
                Program.Run("wait 10s");
            }
            // A step tells the slots apart (a game without a step or a felled tree starts with the ferry again).
            Program.Run("key " + key);
            Program.Run("wait 1s");
        }

        // Three rows with their thumbnails; not the row template, the conflict rows or the new-game row; the HUD stays.
        var errors = new System.Collections.Generic.List<string>();
        // Errors logged while the menu fills its rows are caught and must be none.
        Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
        Application.logMessageReceived += onLog;
        SaveSlotUI[] slots = OpenLoadMenu();
        Application.logMessageReceived -= onLog;
        Assert.Empty(errors);
        Assert.Equal(3, slots.Length);
        Assert.All(slots, s => Assert.Equal(663, s.thumbImage.sprite.texture.width));
        // The "buttons: " line of the screen text is split on ", " to count the row buttons by
        // name.
        string buttons = Program.Run("show").Split("buttons: ")[1].Split('\n')[0];
        Assert.Equal(3, buttons.Split(", ").Count(b => b == "loadButton"));
        Assert.DoesNotContain("newGameButton", buttons);
        Assert.Contains("menu_backButton", buttons);

        Vector3i[] positions = { new Vector3i(1, 2, 1), new Vector3i(2, 2, 0), new Vector3i(0, 2, 0) };
        // Load buttons are numbered from 1 in row order, matching slots[n - 1]; loading closes the
        // menu, so it is reopened before the third.
        foreach (int n in new[] { 2, 3 })
        {
            if (n == 3)
                OpenLoadMenu();
            Program.Run("click loadButton " + n);
            Program.Run("wait 5s");
            Assert.Equal(SlotOf(slots[n - 1]), CurrentSlot());
            Assert.Equal(positions[n - 1], Globals.simulator.player.position);
        }

        // The second row's slot is read before it is deleted; OK confirms the delete.
        uint second = SlotOf(OpenLoadMenu()[1]);
        Program.Run("click deleteButton 2");
        Program.Run("click OKButton");
        Program.Run("wait 2s");
        Assert.False(Directory.Exists(Path.Combine(folder, second.ToString())));
        Assert.Equal(2, PersistenceMapper.GetMetadata().dataList.Count);
        // With two slots left, the new-game button is back.
        Assert.Contains("newGameButton", Program.Run("show"));
    }

    [Fact]
    public void UnreadableMetadataIsReplacedAndTheGameStartsOnTheDummySlot()
    {
        string folder = Run.NewFolder();
        File.WriteAllText(Path.Combine(folder, "metadata"), "not json {");
        Run.ToMenu(folder);
        Assert.Equal(GameState.Menu, GameState.Current);
        Assert.True(Globals.simulator.progress.profile.isDummySave);
        // The broken file is rewritten as metadata with an empty list.
        Assert.Empty(JsonUtility.FromJson<Metadata>(File.ReadAllText(Path.Combine(folder, "metadata"))).dataList);
    }

    [Fact]
    public void RestoringAMissingBackupFailsAndLeavesTheSave()
    {
        string folder = Run.NewFolder();
        Run.NewGame(folder);
        string save = Path.Combine(folder, CurrentSlot().ToString(), "save");
        string before = File.ReadAllText(save);
        bool? restored = null;
        // No backup 7 exists, and the callback reports false before the next line runs.
        Globals.simulator.progress.LoadFallbackProfile(CurrentSlot(), 7, ok => restored = ok);
        Assert.False(restored);
        Assert.Equal(before, File.ReadAllText(save));
    }

    [Fact]
    public void TheFerrysForcedCopyIsListedInTheBackupMenuAndRestored()
    {
        string folder = Run.NewFolder();
        Run.NewGame(folder);
        uint slot = CurrentSlot();
        Vector3i landed = Globals.simulator.player.position;
        Program.Run("key UpArrow");
        Program.Run("wait 1s");
        Click(OpenLoadMenu().Single(s => SlotOf(s) == slot).backupButton);
        BackupSavesMenu backups = Object.FindObjectOfType<BackupSavesMenu>();
        // Exactly one backup row is visible, the forced copy at index 0.
        BackupSaveButton row = Assert.Single(backups.saveButtons, b => b.canvasGroup.alpha > 0);
        Assert.Equal(0, row.ArchiveIndex);
        Assert.Contains("0.00:00:02", row.TMPTimePlayed.text);
        Click(backups.loadButton);
        Program.Run("wait 5s");
        Assert.Equal(GameState.Gameplay, GameState.Current);
        Assert.Equal(slot, CurrentSlot());
        // The restore puts the player back where the ferry landed, before the Up step.
        Assert.Equal(landed, Globals.simulator.player.position);
    }
}
