// Stand-in for the engine's scene management (UnityEngine.SceneManagement); the host builds scenes via Engine.SceneBuilder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene : IEquatable<Scene>
	{
		internal int handle;
		internal string sceneName;
		public string name { get { return sceneName; } }
		public int buildIndex { get { return Engine.BuildScenes.IndexOf(sceneName); } }
		public string path { get { return "Assets/Scenes/" + sceneName + ".unity"; } }
		public bool IsValid() { return handle != 0; }
		public bool Equals(Scene other) { return handle == other.handle; }
		public override bool Equals(object o) { return o is Scene s && Equals(s); }
		public override int GetHashCode() { return handle; }
		public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
		public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
	}

	public static class SceneManager
	{
		class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; public int frame; public bool async; }
		static readonly List<Pending> pending = new List<Pending>();
		static Scene active;
		static int nextHandle;
		internal static int activeHandle { get { return active.handle; } }

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(Engine.BuildScenes[sceneBuildIndex], LoadSceneMode.Single); }
		/// <summary>
		/// Calls made during a frame are queued and loaded at the end of that frame by
		/// ProcessPending, rather than at once as in Unity.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(Engine.BuildScenes[sceneBuildIndex], LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { Pending p = Queue(sceneName, mode);
			p.async = true;
			return p.op;
		}

		static Pending Queue(string name, LoadSceneMode mode)
		{
			var p = new Pending { name = name, mode = mode, op = new AsyncOperation(), frame = Time.frameCount };
			pending.Add(p);
			return p;
		}

		/// <summary>Runs at the end of a frame: loads the scenes asked for in an earlier frame (or this one, for LoadScene).</summary>
		internal static void ProcessPending()
		{
			foreach (Pending p in pending.ToArray())
			{
				p.op.progress = 0.9f;
				if (!p.op.allowSceneActivation || (p.async && p.frame >= Time.frameCount)) continue;
				pending.Remove(p);
				Load(p.name, p.mode);
				p.op.Complete();
			}
		}

		/// <summary>Loads a scene at once: destroys the objects not kept by DontDestroyOnLoad, then lets the host build it.</summary>
		internal static void Load(string name, LoadSceneMode mode)
		{
			Scene old = active;
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject g in Engine.RootObjects())
					if (!g.dontDestroyOnLoad) Engine.DestroyNow(g);
				if (old.handle != 0) sceneUnloaded?.Invoke(old);
				active = new Scene { handle = ++nextHandle, sceneName = name };
				Time.LevelLoaded();
			}
			if (Engine.SceneBuilder != null) Engine.Build(() => Engine.SceneBuilder(name));
			// An additive load gets a fresh handle but is not recorded anywhere, while Unity adds
			// the scene to its list of loaded scenes.
			sceneLoaded?.Invoke(mode == LoadSceneMode.Single ? active : new Scene { handle = ++nextHandle, sceneName = name }, mode);
			if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, active);
		}

		internal static void Reset()
		{
			pending.Clear();
			active = default(Scene);
		}
	}
}
