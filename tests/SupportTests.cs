using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class SupportTests
{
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
                Program.Run("type support_nameField Ada");
                Program.Run("key Tab");
                Assert.Equal("support_emailField", EventSystem.current.currentSelectedGameObject.name);
                Program.Run("hold LeftShift");
                Program.Run("key Tab");
                Program.Run("release LeftShift");
                Assert.Equal("support_nameField", EventSystem.current.currentSelectedGameObject.name);
                Program.Run("click support_sendButton");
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
                Assert.Contains("Application version = 1.0 - commit", form.fields["description"]);
                Assert.Equal("save.json", form.files["savedata"].fileName);
                Assert.Equal("metadata.json", form.files["archive"].fileName);
                Assert.True(form.files["savedata"].data.Length > 0);
                Program.Run("click OKButton");
                Program.Run("wait 1s");
                Assert.Contains("general_openSaveFolder", Program.Run("show"));
                Assert.Equal("Ada", PlayerPrefs.GetString("userName"));
            }
            finally
            {
                SceneSupport.ServerUrl = null;
            }
        }
    }

    [Fact]
    public void AboutShowsTheVersionItsButtonsOpenTheirAddressesAndSettingsOpensTheSaveFolder()
    {
        ToSettings();
        Program.Run("click general_openSaveFolder");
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
        Assert.Contains("&body=Current+island+uid+%3D+1", mail);
        Assert.Contains(Uri.EscapeDataString(Application.persistentDataPath + "/"), mail);
    }

    [Fact]
    public void TheCommitDetailsAreLoggedAtStartup()
    {
        var log = new System.IO.StringWriter();
        System.IO.TextWriter before = Engine.LogWriter;
        Engine.LogWriter = log;
        try { Run.ToMenu(); }
        finally { Engine.LogWriter = before; }
        Assert.Contains("git commit hash: commit ", log.ToString());
    }

    static T Part<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

    [Fact]
    public void AppleGlobalsNamesTheDeviceAndGameCenterOnlyPartsHideThemselves()
    {
        Engine.Reset();
        SystemInfo.deviceModel = "iPhone12,1";
        try { Part<AppleGlobals>("AppleGlobals"); }
        finally { SystemInfo.deviceModel = "PC"; }
        Assert.Equal("iPhone 11", AppleGlobals.deviceName);
        Assert.False(Part<AppleGameCenterOnly>("GameCenter").gameObject.activeSelf);
    }

    [Fact]
    public void TheArcadeSplashPicksTheSpriteNearestTheScreensAspect()
    {
        Engine.Reset();
        Screen.width = 2532;
        Screen.height = 1170;
        GameObject go = new GameObject("Arcade");
        go.SetActive(false);
        AppleArcadeSplashScreen splash = go.AddComponent<AppleArcadeSplashScreen>();
        Type entry = typeof(AppleArcadeSplashScreen).GetNestedType("AspectRatioSprite", BindingFlags.NonPublic);
        Array sprites = Array.CreateInstance(entry, 2);
        Sprite wide = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        float[][] sizes = { new[] { 16f, 9f }, new[] { 19.5f, 9f } };
        for (int i = 0; i < 2; i++)
        {
            object e = Activator.CreateInstance(entry);
            entry.GetField("width").SetValue(e, sizes[i][0]);
            entry.GetField("height").SetValue(e, sizes[i][1]);
            entry.GetField("sprite").SetValue(e, i == 0 ? Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero) : wide);
            sprites.SetValue(e, i);
        }
        Image image = go.AddComponent<Image>();
        AspectRatioFitter fitter = go.AddComponent<AspectRatioFitter>();
        Set(splash, "aspectRatioSprites", sprites);
        Set(splash, "image", image);
        Set(splash, "aspectRatioFitter", fitter);
        go.SetActive(true);
        Assert.Same(wide, image.sprite);
        Assert.Equal(19.5f / 9f, fitter.aspectRatio, 4);
    }

    [Fact]
    public void PortraitIsAllowedOnABigEnoughScreenOrAnIPadOnly()
    {
        Engine.Reset();
        Screen.width = 1600;
        Screen.height = 900;
        Part<SetAutorotateToPortraitBasedOnDevice>("Rotate");
        Assert.True(Screen.autorotateToPortrait && Screen.autorotateToPortraitUpsideDown);
        Application.platform = RuntimePlatform.IPhonePlayer;
        SystemInfo.deviceModel = "iPhone12,1";
        try { Part<SetAutorotateToPortraitBasedOnDevice>("Rotate"); }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; SystemInfo.deviceModel = "PC"; }
        Assert.False(Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown);
    }

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    static AppleDebug DebugPanel()
    {
        GameObject go = new GameObject("AppleDebug");
        go.SetActive(false);
        AppleDebug panel = go.AddComponent<AppleDebug>();
        panel.debugText = go.AddComponent<Text>();
        panel.debugStuff = new GameObject("debugStuff");
        panel.errorPanel = new GameObject("errorPanel");
        panel.errorMessageText = panel.errorPanel.AddComponent<Text>();
        go.SetActive(true);
        return panel;
    }

    [Fact]
    public void AppleDebugKeepsOnePanelThatShowsErrorsAndLogs()
    {
        Engine.Reset();
        AppleDebug.instance = null;
        AppleDebug panel = DebugPanel();
        Assert.False(panel.errorPanel.activeSelf);
        DebugPanel();
        Engine.Step(Program.FrameTime);
        Assert.Same(panel, AppleDebug.instance);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<AppleDebug>());
        panel.ShowError("iCloud unavailable");
        panel.LogText("saved");
        Assert.True(panel.errorPanel.activeSelf);
        Assert.Equal("iCloud unavailable", panel.errorMessageText.text);
        Assert.Equal("saved\n", panel.debugText.text);
    }

    [Fact]
    public void TheCloudQueueDoesOneItemAtATimeInItsPriorityOrderAndCallsBackWhenEmpty()
    {
        Engine.Reset();
        Application.persistentDataPath = Run.NewFolder();
        AppleDebug.instance = null;
        DebugPanel();
        GameObject go = new GameObject("CloudKit");
        go.AddComponent<CloudKitQueue>();
        go.AddComponent<CloudKitBridge>();
        Engine.Step(Program.FrameTime);
        var done = new List<string>();
        CloudKitQueue.AddToDeleteQueue("a", ok => done.Add("delete " + ok));
        CloudKitQueue.AddToJsonReadQueue("a", (cloud, local) => done.Add("read " + cloud));
        CloudKitQueue.AddToJsonWriteQueue("a", "{}", ok => done.Add("write " + ok));
        CloudKitQueue.WaitForEmptyQueue(() => done.Add("empty"));
        Engine.Step(Program.FrameTime);
        Assert.Equal(new[] { "write True" }, done);
        for (int i = 0; i < 6; i++)
            Engine.Step(Program.FrameTime);
        Assert.Equal(new[] { "write True", "read {}", "delete True", "empty" }, done);
    }
}
