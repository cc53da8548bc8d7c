/*
 * Covers the support form in the settings, the About menu, start-up logging, phone screen handling
 * and the cloud save queue, all through scripted commands against one engine. The form test points
 * SceneSupport.ServerUrl at a local SupportServer and reads back what it received; the phone test
 * overrides the screen size, platform and device model. Each such override is set back in a
 * finally block, because later tests in the collection share the same static state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class SupportTests
{
    /// <summary>
    /// Starts a game, opens the pause menu with Escape and enters the settings, waiting one second
    /// after each step.
    /// </summary>
    static void ToSettings()
    {
        Run.NewGame();
        Program.Run("key Escape");
        Program.Run("wait 1s");
        Program.Run("click mainMenu_settingsButton");
        Program.Run("wait 1s");
    }

    /// <summary>Runs frames until the server's reply shows as an alert (the request runs on real time).</summary>
    static string AwaitReply()
    {
        // Polls while the sending overlay is active, sleeping 10 ms of real time per frame, so at
        // most 500 rounds or about five seconds, then allows one more second for the alert.
        for (int i = 0; i < 500 && Program.FindActive("sendingOverlay") != null; i++)
        {
            System.Threading.Thread.Sleep(10);
            Program.Run("wait 1");
        }
        Program.Run("wait 1s");
        return Program.Run("show");
    }

    [Fact]
    public void TheSupportFormSendsNameEmailAndFilesToTheServerAndAnEmptyEmailGetsItsMessage()
    {
        using (SupportServer server = new SupportServer())
        {
            SceneSupport.ServerUrl = server.Url;
            try
            {
                ToSettings();
                Program.Run("click general_emailsupport");
                Program.Run("wait 3");
                // Opening the support form hides the settings tabs; they show again once the
                // thank-you alert is closed.
                Assert.Null(Program.FindActive("tab_graphics"));
                Program.Run("click support_attachLog");
                Program.Run("click OKButton");
                Program.Run("type support_nameField Ada");
                Program.Run("key Tab");
                // Tab moves focus from the name field to the email field, and Shift+Tab moves it
                // back.
                Assert.Equal("support_emailField", EventSystem.current.currentSelectedGameObject.name);
                Program.Run("hold LeftShift");
                Program.Run("key Tab");
                Program.Run("release LeftShift");
                Assert.Equal("support_nameField", EventSystem.current.currentSelectedGameObject.name);
                Program.Run("click support_sendButton");
                // A send with an empty email field still reaches the server, which is why Received
                // holds two submissions after the second send.
                Assert.Contains("Please enter your email address", AwaitReply());
                Program.Run("click OKButton");
                Program.Run("wait 1s");
                Program.Run("type support_emailField ada@example.org");
                Program.Run("click support_sendButton");
                Assert.Contains("Thank you! Your message has been sent.", AwaitReply());
                SupportServer.Submission form = server.Received.Last();
                Assert.Equal(2, server.Received.Count);
                Assert.Equal("Ada", form.fields["userName"]);
                Assert.Equal("ada@example.org", form.fields["userEmail"]);
                // The successful form carries the version text, the save file, its metadata
                // archive and the player log with its logged lines.
                Assert.Contains("Application version = 1.0 - commit", form.fields["description"]);
                Assert.Equal("save.json", form.files["savedata"].fileName);
                Assert.Equal("metadata.json", form.files["archive"].fileName);
                Assert.True(form.files["savedata"].data.Length > 0);
                Assert.Contains("[Log] ", System.Text.Encoding.UTF8.GetString(form.files["playerlog"].data));
                Program.Run("click OKButton");
                Program.Run("wait 1s");
                Assert.Contains("tab_graphics", Program.Run("show"));
                Program.Run("click general_emailsupport");
                Program.Run("type support_emailField grace@example.org");
                Program.Run("click support_sendButton");
                AwaitReply();
                // A later send keeps the name typed earlier and sends only the newly typed email.
                Assert.Equal(("Ada", "grace@example.org"), (server.Received.Last().fields["userName"], server.Received.Last().fields["userEmail"]));
            }
            finally
            {
                // Clears the server address even when an assert fails, before the server is
                // disposed.
                SceneSupport.ServerUrl = null;
            }
        }
    }

    [Fact]
    public void AboutShowsTheVersionItsButtonsOpenTheirAddressesAndSettingsOpensTheSaveFolder()
    {
        ToSettings();
        Program.Run("click general_openSaveFolder");
        // The open-folder button opens the persistent data path with a trailing slash.
        Assert.Equal(Application.persistentDataPath + "/", OpenInFileBrowser.Opened.Last());
        Program.Run("click menu_backButton");
        Program.Run("click mainMenu_aboutButton");
        Program.Run("wait 1s");
        Assert.Contains("Version: 1.0 - commit", Program.Run("show"));
        Program.Run("click about_websiteButton");
        Assert.Equal("https://game-support.example/", Application.openedURLs.Last());
        Program.Run("click about_emailButton");
        string mail = Application.openedURLs.Last();
        Assert.StartsWith("mailto:support@game-support.example?subject=", mail);
        // The email body carries the current island uid and the URL-escaped save folder path.
        Assert.Contains("&body=Current+island+uid+%3D+1", mail);
        Assert.Contains(Uri.EscapeDataString(Application.persistentDataPath + "/"), mail);
    }

    [Fact]
    public void TheCommitDetailsAreLoggedAtStartup()
    {
        var log = new System.IO.StringWriter();
        // Captures the log only for the start and puts the earlier writer back even if the start
        // throws.
        System.IO.TextWriter before = Engine.LogWriter;
        Engine.LogWriter = log;
        try { Run.ToMenu(); }
        finally { Engine.LogWriter = before; }
        Assert.Contains("git commit hash: commit ", log.ToString());
    }

    [Fact]
    public void OnAPhoneTheSplashPicksTheNearestSpritePortraitIsRefusedAndTheLoadMenuNamesTheDevice()
    {
        // A 2532x1170 landscape screen on an iPhone platform, set before the engine restarts so
        // that the splash reads them.
        Program.ScreenSize = new[] { 2532, 1170 };
        Application.platform = RuntimePlatform.IPhonePlayer;
        SystemInfo.deviceModel = "iPhone12,1";
        try
        {
            Engine.Reset();
            Program.Start(Run.NewFolder());
            // Portrait is refused and the splash picks the sprite with the nearest ratio:
            // 2532/1170 is about 2.16, and 19.5/9 is about 2.17.
            Assert.Contains("screen 2532x1170, portrait not allowed, arcade splash (hidden) sprite 19.5:9", Program.Run("show"));
            foreach (string line in "wait 20s|click mainMenu_playButton|wait 10s|key Escape|wait 2s|click mainMenu_loadButton|wait 2s".Split('|'))
                Program.Run(line);
            // The load menu lists the device by the name the game gives its model.
            Assert.Contains("| iPhone 11", Program.Run("show"));
        }
        finally
        {
            // Restores the 1600x900 Linux PC setup for the tests that follow.
            Program.ScreenSize = new[] { 1600, 900 };
            Application.platform = RuntimePlatform.LinuxPlayer;
            SystemInfo.deviceModel = "PC";
        }
    }

    [Fact]
    public void TheCloudQueueHandsTheBridgeOneItemAtATimeInItsPriorityOrderAndTheDebugPanelShowsItsLog()
    {
        Run.ToMenu();
        var done = new List<string>();
        CloudKitQueue.AddToDeleteQueue("a", ok => done.Add("delete " + ok));
        CloudKitQueue.AddToJsonReadQueue("a", (cloud, local) => done.Add("read " + cloud + " " + local));
        CloudKitQueue.AddToJsonWriteQueue("a", "{}", ok => done.Add("write " + ok));
        CloudKitQueue.WaitForEmptyQueue(() => done.Add("empty"));
        // After one frame only the write has been handed over, though it was queued last; the read
        // follows, then the delete.
        Program.Run("wait 1");
        Assert.Equal(new[] { "write True" }, done);
        Program.Run("wait 2s");
        // Two more seconds finish the read and the delete, and the empty-queue callback runs last.
        Assert.Equal(new[] { "write True", "read {} {}", "delete True", "empty" }, done);
        string shown = Program.Run("show");
        // The debug report logs each queue's request line and callback line.
        Assert.Contains("jsonWriteQueue Save a\njsonWriteQueue SaveCallback a True", shown);
        Assert.Contains("deleteQueue Delete a\ndeleteQueue Callback a", shown);
    }
}
