using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The splash scene's platform parts as the scene held them: the Apple Arcade splash (its image, fitter and
/// one blank sprite per screen aspect) on the group behind AppleSplashScreenManager.appleArcadeSplashScreen,
/// the portrait rule, and the parts kept across scene loads: AppleGlobals, the AppleDebug panel (its log
/// text, debug and error panels) and the CloudKitQueue with the platform's bridge on its object.
/// </summary>
static class ScenePlatform
{
    public static void Build(GameObject canvas)
    {
        GameObject arcade = Wire.Child(canvas, "appleArcadeSplashScreen", typeof(CanvasGroup));
        Wire.Set(canvas.GetComponent<AppleSplashScreenManager>(), "appleArcadeSplashScreen", arcade.GetComponent<CanvasGroup>());
        AppleArcadeSplashScreen splash = arcade.AddComponent<AppleArcadeSplashScreen>();
        GameObject image = Wire.Child(arcade, "image", typeof(Image), typeof(AspectRatioFitter));
        Wire.Set(splash, "image", image.GetComponent<Image>());
        Wire.Set(splash, "aspectRatioFitter", image.GetComponent<AspectRatioFitter>());
        Type entry = typeof(AppleArcadeSplashScreen).GetNestedType("AspectRatioSprite", System.Reflection.BindingFlags.NonPublic);
        float[][] aspects = { new[] { 4f, 3f }, new[] { 16f, 10f }, new[] { 16f, 9f }, new[] { 19.5f, 9f } };
        Array sprites = Array.CreateInstance(entry, aspects.Length);
        for (int i = 0; i < aspects.Length; i++)
        {
            object e = Activator.CreateInstance(entry);
            entry.GetField("width").SetValue(e, aspects[i][0]);
            entry.GetField("height").SetValue(e, aspects[i][1]);
            entry.GetField("sprite").SetValue(e, Sprite.Create(new Texture2D(4, 4) { name = aspects[i][0] + ":" + aspects[i][1] }, new Rect(0, 0, 4, 4), Vector2.zero));
            sprites.SetValue(e, i);
        }
        Wire.Set(splash, "aspectRatioSprites", sprites);
        Wire.Child(canvas, "SetAutorotateToPortraitBasedOnDevice", typeof(SetAutorotateToPortraitBasedOnDevice));

        new GameObject("AppleGlobals", typeof(AppleGlobals));
        GameObject debug = new GameObject("AppleDebug", typeof(RectTransform), typeof(Canvas));
        AppleDebug panel = debug.AddComponent<AppleDebug>();
        panel.debugText = Wire.Child(debug, "debugText", typeof(Text)).GetComponent<Text>();
        panel.errorPanel = Wire.Child(debug, "errorPanel");
        panel.errorMessageText = Wire.Child(panel.errorPanel, "errorMessageText", typeof(Text)).GetComponent<Text>();
        Wire.Scene(debug);
        new GameObject("CloudKit", typeof(CloudKitQueue), typeof(CloudKitBridge));
    }

    /// <summary>For `show`: the screen, whether it turns to portrait, and the sprite the arcade splash chose (the splash keeps it hidden).</summary>
    public static string Line()
    {
        AppleArcadeSplashScreen splash = UnityEngine.Object.FindObjectOfType<AppleArcadeSplashScreen>();
        return $"screen {Screen.width}x{Screen.height}, portrait {(Screen.autorotateToPortrait ? "allowed" : "not allowed")}"
            + (splash != null ? ", arcade splash (hidden) sprite " + splash.GetComponentInChildren<Image>().sprite?.name : "") + "\n";
    }
}
