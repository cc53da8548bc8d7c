using UnityEngine;
using Xunit;

/// <summary>Quitting from the start: the scene is unloaded once the quit begins, its panels play no sound on the way out, and an open support form enables nothing again.</summary>
[Collection("Engine")]
public class QuitTests
{
    [Fact]
    public void QuittingUnloadsTheSceneWithoutThePanelsOnDisableSound()
    {
        Run.ToMenu();
        // A panel that plays the select sound when it opens and when it closes, as the menus' panels did.
        GameObject panel = new GameObject("panel", typeof(CanvasGroup), typeof(PlaySoundsOnEnableDisable));
        Program.Run("wait 1");
        Assert.Contains("start event:/UI/Forward Select", FMODUnity.RuntimeManager.DrainLog());
        Program.Run("click mainMenu_settingsButton");
        Program.Run("wait 1s");
        Program.Run("click general_emailsupport");
        Program.Run("wait 3");
        FMODUnity.RuntimeManager.DrainLog();
        Program.Run("quit");
        Assert.Equal(0, Engine.ExceptionCount);
        Assert.True(Globals.quitting);
        Assert.True(panel == null);
        Assert.DoesNotContain("start event:/UI/Forward Select", FMODUnity.RuntimeManager.DrainLog());
    }
}
