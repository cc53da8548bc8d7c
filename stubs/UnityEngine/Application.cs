// Stand-in for the engine's Application, Debug, PlayerPrefs, Screen, Cursor, SystemInfo and Resources (UnityEngine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, GameCoreXboxOne = 37, PS5 = 38 }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void LowMemoryCallback();

		static string dataPath_;
		/// <summary>Host-settable: the folder for saves and PlayerPrefs.</summary>
		public static string persistentDataPath
		{
			get
			{
				// With no path set by the host, data goes to a fixed folder under the system temp
				// path; Unity derives this path from the company and product name.
				if (dataPath_ == null) persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin");
				return dataPath_;
			}
			set { dataPath_ = value; Directory.CreateDirectory(value); }
		}
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static string temporaryCachePath { get { return Path.GetTempPath(); } }
		public static string consoleLogPath { get { return Path.Combine(persistentDataPath, "Player.log"); } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get; set; }
		public static bool isConsolePlatform { get; set; }
		public static bool isFocused { get; set; } = true;
		public static bool runInBackground { get; set; }
		public static string version { get; set; } = "1.0";
		/// <summary>
		/// A fixed string, where Unity reports the version of the running engine.
		/// </summary>
		public static string unityVersion { get { return "2019.4.0f1"; } }
		public static string productName { get; set; } = "Game";
		public static string companyName { get; set; } = "Studio";
		public static string identifier { get; set; } = "com.studio.game";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>URLs the game asked to open, for the host to print.</summary>
		public static readonly List<string> openedURLs = new List<string>();

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event LowMemoryCallback lowMemory;
		public static event Action quitting;
		public static event Action<bool> focusChanged;

		/// <summary>
		/// The URL is only recorded; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { openedURLs.Add(url); }
		public static void Quit() { Quit(0); }
		/// <summary>
		/// The exit code is ignored and the process keeps running; Unity ends the player.
		/// </summary>
		public static void Quit(int exitCode)
		{
			if (Engine.QuitRequested) return;
			Engine.QuitRequested = true;
			Engine.SendApplicationQuit();
			quitting?.Invoke();
			PlayerPrefs.Save();
		}
		/// <summary>Host side: the system reports low memory.</summary>
		public static void RaiseLowMemory() { lowMemory?.Invoke(); }
		public static void RaiseFocus(bool focus) { isFocused = focus; focusChanged?.Invoke(focus); Engine.SendApplicationFocus(focus); }
		internal static void RaiseLog(string condition, string stack, LogType type)
		{
			logMessageReceived?.Invoke(condition, stack, type);
			logMessageReceivedThreaded?.Invoke(condition, stack, type);
		}
	}

	public interface ILogger
	{
		bool logEnabled { get; set; }
		LogType filterLogType { get; set; }
	}
	public class Logger : ILogger
	{
		public bool logEnabled { get; set; } = true;
		public LogType filterLogType { get; set; } = LogType.Log;
	}

	public static class Debug
	{
		public static ILogger unityLogger { get; } = new Logger();
		public static bool isDebugBuild { get; set; }

		internal static void Write(LogType type, object message, string stack = "")
		{
			if (!unityLogger.logEnabled || type > unityLogger.filterLogType && type != LogType.Exception) return;
			string text = message?.ToString() ?? "Null";
			WriteLine("[" + type + "] " + text);
			Application.RaiseLog(text, stack, type);
		}

		static StreamWriter logFile;
		/// <summary>
		/// Each log line goes to the host's writer and to Application.consoleLogPath; the first line of a run
		/// in a folder moves the log left there to Player-prev.log, as the engine does at start.
		/// </summary>
		static void WriteLine(string line)
		{
			Engine.LogWriter?.WriteLine(line);
			lock (unityLogger)
			{
				string path = Application.consoleLogPath;
				if (logFile == null || ((FileStream)logFile.BaseStream).Name != path)
				{
					logFile?.Dispose();
					if (File.Exists(path)) File.Move(path, path.Replace(".log", "-prev.log"), true);
					logFile = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
				}
				logFile.WriteLine(line);
			}
		}
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception?.GetType().Name + ": " + exception?.Message, exception?.StackTrace ?? ""); WriteLine(exception?.StackTrace); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return new System.Diagnostics.StackTrace(1, true).ToString(); }
	}

	/// <summary>Preferences kept as JSON in persistentDataPath/PlayerPrefs.json.</summary>
	public static class PlayerPrefs
	{
		class Store { public Dictionary<string, int> ints = new(); public Dictionary<string, float> floats = new(); public Dictionary<string, string> strings = new(); }
		static Store store;
		static string loadedFrom;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Store S
		{
			get
			{
				if (store == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					store = File.Exists(loadedFrom) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(loadedFrom)) ?? new Store() : new Store();
				}
				return store;
			}
		}
		static void Remove(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }
		public static void SetInt(string key, int value) { Remove(key); S.ints[key] = value; }
		public static void SetFloat(string key, float value) { Remove(key); S.floats[key] = value; }
		public static void SetString(string key, string value) { Remove(key); S.strings[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return S.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return S.floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return S.strings.TryGetValue(key, out string v) ? v : defaultValue; }
		public static bool HasKey(string key) { return S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key); }
		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(S, Formatting.Indented));
		}
		internal static void Forget() { store = null; }
	}

	public struct Resolution
	{
		public int width, height;
		public int refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}
	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

	/// <summary>
	/// Screen size and mode; the host sets width/height (SetResolution or the setters). As the engine's player does, a
	/// chosen mode and size are kept in its own preferences (the "Screen Manager" keys) and Restore brings them back at
	/// the next start. Full screen, the display runs at the size set; windowed, it stays at the desktop's.
	/// </summary>
	public static class Screen
	{
		const string WidthKey = "Screen Manager Resolution Width", HeightKey = "Screen Manager Resolution Height", ModeKey = "Screen Manager Fullscreen mode";
		/// <summary>
		/// The desktop is a fixed 1920 x 1080 at 60 Hz rather than read from the display.
		/// </summary>
		static readonly Resolution desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		static Resolution fullScreenResolution = desktop;
		static FullScreenMode mode = FullScreenMode.FullScreenWindow;
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static float dpi { get; set; } = 96f;
		public static bool fullScreen { get { return fullScreenMode != FullScreenMode.Windowed; } set { fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; } }
		public static FullScreenMode fullScreenMode { get { return mode; } set { mode = value; PlayerPrefs.SetInt(ModeKey, (int)value); } }
		public static Resolution currentResolution { get { return fullScreen ? fullScreenResolution : desktop; } }
		public static Resolution[] resolutions { get; set; } =
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};
		public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; }
		public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed); }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, preferredRefreshRate); }
		public static void SetResolution(int width, int height, FullScreenMode mode, int preferredRefreshRate = 0)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreenMode = mode;
			if (mode != FullScreenMode.Windowed)
				fullScreenResolution = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : desktop.refreshRate };
			PlayerPrefs.SetInt(WidthKey, width);
			PlayerPrefs.SetInt(HeightKey, height);
		}

		/// <summary>Host side, at the start: applies the kept mode and size, or with none kept the desktop full screen; false when none was kept.</summary>
		public static bool Restore()
		{
			bool kept = PlayerPrefs.HasKey(WidthKey);
			fullScreenResolution = desktop;
			mode = (FullScreenMode)PlayerPrefs.GetInt(ModeKey, (int)FullScreenMode.FullScreenWindow);
			if (kept)
				SetResolution(PlayerPrefs.GetInt(WidthKey), PlayerPrefs.GetInt(HeightKey), mode);
			return kept;
		}
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "PC";
		public static string deviceName { get; set; } = "stand-in";
	}

	/// <summary>Reads text assets from Resources/ beside the program; the host may add other assets by path.</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> added = new Dictionary<string, Object>();
		/// <summary>Host side: makes an asset loadable by Resources.Load(path).</summary>
		public static void Add(string path, Object asset) { added[path] = asset; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			if (added.TryGetValue(path, out Object o) && type.IsInstanceOfType(o)) return o;
			// Only text assets are read from disk; any other type not added by the host gives
			// null, where Unity loads assets of any type under Resources.
			if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f).FirstOrDefault();
			if (file == null) return null;
			// A new TextAsset is built on every call, so two loads of one path give distinct
			// objects; Unity returns the same loaded asset.
			return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
		}
		/// <summary>
		/// Only host-added assets whose key starts with the path are seen, never files on disk;
		/// Unity also loads the assets in that Resources folder.
		/// </summary>
		public static T[] LoadAll<T>(string path) where T : Object { return added.Where(kv => kv.Key.StartsWith(path)).Select(kv => kv.Value).OfType<T>().ToArray(); }
		/// <summary>
		/// Does nothing; Unity unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object asset) { }
		/// <summary>
		/// Completes at once and frees nothing; Unity's call unloads assets that are no longer
		/// referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
	}
}

namespace UnityEngine.Assertions { internal static class Marker { } }
