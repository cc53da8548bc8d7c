/// <summary>
/// Scene-wide references and flags that scripts reach without wiring. The start of the program
/// sets them before the scene's scripts run.
/// </summary>
public static class Globals
{
    public static Simulator simulator;
    public static Rewired.Player rewired;
    public static SoundLibrary sounds;
    public static Localization.Strings strings;
    public static Localization.Languages languages;
    public static Localization.Sprites sprites;
    public static FMODUnity.StudioListener listener;
    public static Decorator decorator;

    /// <summary>
    /// True once the application has begun to quit, so that objects being torn down skip work.
    /// </summary>
    public static bool quitting;

    /// <summary>Clears the flag at each start and sets it when the engine raises Application.quitting.</summary>
    [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void WatchForQuit()
    {
        quitting = false;
        UnityEngine.Application.quitting -= OnQuitting;
        UnityEngine.Application.quitting += OnQuitting;
    }

    private static void OnQuitting()
    {
        quitting = true;
    }
}
