// Stand-in for the FMOD Studio runtime and its Unity integration (FMOD, FMOD.Studio, FMODUnity): no sound; it keeps event instances with their parameters, volume and playback state, and logs what started and stopped (RuntimeManager.Log).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FMOD
{
	public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_EVENT_NOTFOUND, ERR_INVALID_PARAM }

	public struct VECTOR { public float x, y, z; }

	public struct ATTRIBUTES_3D { public VECTOR position, velocity, forward, up; }

	public struct GUID : IEquatable<GUID>
	{
		public int Data1, Data2, Data3, Data4;
		public bool Equals(GUID o) { return Data1 == o.Data1 && Data2 == o.Data2 && Data3 == o.Data3 && Data4 == o.Data4; }
		public override bool Equals(object o) { return o is GUID g && Equals(g); }
		public override int GetHashCode() { return Data1 ^ Data2 ^ Data3 ^ Data4; }
		public override string ToString() { return $"{{{Data1:x8}-{Data2:x8}-{Data3:x8}-{Data4:x8}}}"; }
	}
}

namespace FMOD.Studio
{
	public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

	public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

	/// <summary>What the stand-in keeps for one event instance.</summary>
	internal sealed class InstanceState
	{
		public string path;
		public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
		public bool released, destroyed;
		public float startTime, stopAt, volume = 1f;
		public int timelineOffsetMs;
		public ATTRIBUTES_3D attributes;
		public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		float Length()
		{
			if (FMODUnity.RuntimeManager.EventLengths.TryGetValue(path, out float l)) return l;
			return released ? FMODUnity.RuntimeManager.DefaultReleasedLength : 0f;
		}

		/// <summary>Brings the state up to now: a fade-out ends, a timeline reaches its length, a released stopped instance goes.</summary>
		public void Advance()
		{
			if (destroyed) return;
			float now = UnityEngine.Time.unscaledTime;
			if (state == PLAYBACK_STATE.STOPPING && now >= stopAt) state = PLAYBACK_STATE.STOPPED;
			float length = Length();
			if (state == PLAYBACK_STATE.PLAYING && length > 0f && now - startTime + timelineOffsetMs / 1000f >= length)
			{
				state = PLAYBACK_STATE.STOPPED;
				FMODUnity.RuntimeManager.Record("end", path);
			}
			if (released && state == PLAYBACK_STATE.STOPPED) destroyed = true;
		}
	}

	public struct EventInstance
	{
		internal InstanceState s;

		InstanceState Live() { s?.Advance(); return s != null && !s.destroyed ? s : null; }

		public bool isValid() { return Live() != null; }

		public RESULT start()
		{
			var i = Live(); if (i == null) return RESULT.ERR_INVALID_HANDLE;
			i.state = PLAYBACK_STATE.PLAYING;
			i.startTime = UnityEngine.Time.unscaledTime;
			i.timelineOffsetMs = 0;
			FMODUnity.RuntimeManager.Record("start", i.path);
			return RESULT.OK;
		}

		public RESULT stop(STOP_MODE mode)
		{
			var i = Live(); if (i == null) return RESULT.ERR_INVALID_HANDLE;
			if (i.state == PLAYBACK_STATE.PLAYING || i.state == PLAYBACK_STATE.STARTING || (i.state == PLAYBACK_STATE.STOPPING && mode == STOP_MODE.IMMEDIATE))
			{
				bool fade = mode == STOP_MODE.ALLOWFADEOUT && i.state != PLAYBACK_STATE.STOPPING;
				i.state = fade ? PLAYBACK_STATE.STOPPING : PLAYBACK_STATE.STOPPED;
				i.stopAt = UnityEngine.Time.unscaledTime + FMODUnity.RuntimeManager.FadeOutTime;
				FMODUnity.RuntimeManager.Record(fade ? "fadeout" : "stop", i.path);
			}
			i.Advance();
			return RESULT.OK;
		}

		public RESULT release()
		{
			var i = Live(); if (i == null) return RESULT.ERR_INVALID_HANDLE;
			i.released = true;
			i.Advance();
			return RESULT.OK;
		}

		public RESULT getPlaybackState(out PLAYBACK_STATE state)
		{
			var i = Live();
			state = i == null ? PLAYBACK_STATE.STOPPED : i.state;
			return i == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT setParameterValue(string name, float value)
		{
			var i = Live(); if (i == null) return RESULT.ERR_INVALID_HANDLE;
			if (i.state != PLAYBACK_STATE.STOPPED && (!i.parameters.TryGetValue(name, out float old) || old != value)) FMODUnity.RuntimeManager.Record("param", i.path + "#" + name + "=" + value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
			i.parameters[name] = value;
			return RESULT.OK;
		}

		public RESULT getParameterValue(string name, out float value, out float finalvalue)
		{
			var i = Live();
			value = 0f;
			if (i != null) i.parameters.TryGetValue(name, out value);
			finalvalue = value;
			return i == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT getParameterByName(string name, out float value) { return getParameterValue(name, out value, out _); }

		public RESULT getParameterByName(string name, out float value, out float finalvalue) { return getParameterValue(name, out value, out finalvalue); }

		public RESULT setVolume(float volume)
		{
			var i = Live(); if (i == null) return RESULT.ERR_INVALID_HANDLE;
			i.volume = volume;
			return RESULT.OK;
		}

		public RESULT getVolume(out float volume) { return getVolume(out volume, out _); }

		public RESULT getVolume(out float volume, out float finalvolume)
		{
			var i = Live();
			volume = i == null ? 0f : i.volume;
			finalvolume = volume;
			return i == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
		{
			var i = Live(); if (i == null) return RESULT.ERR_INVALID_HANDLE;
			i.attributes = attributes;
			return RESULT.OK;
		}

		/// <summary>Moves the timeline: the instance then plays on from positionMs.</summary>
		public RESULT setTimelinePosition(int positionMs)
		{
			var i = Live(); if (i == null) return RESULT.ERR_INVALID_HANDLE;
			i.startTime = UnityEngine.Time.unscaledTime;
			i.timelineOffsetMs = positionMs;
			if (positionMs == 0 && i.state == PLAYBACK_STATE.PLAYING) FMODUnity.RuntimeManager.Record("rewind", i.path);
			return RESULT.OK;
		}

		/// <summary>The event path of the instance (a stand-in helper; FMOD reads it through the description).</summary>
		public string path { get { return s?.path; } }
	}

	/// <summary>A volume control group, kept by path.</summary>
	public struct VCA
	{
		internal string path;

		public bool isValid() { return path != null; }

		public RESULT setVolume(float volume)
		{
			if (path == null) return RESULT.ERR_INVALID_HANDLE;
			FMODUnity.RuntimeManager.VcaVolumes[path] = volume;
			return RESULT.OK;
		}

		public RESULT getVolume(out float volume) { return getVolume(out volume, out _); }

		public RESULT getVolume(out float volume, out float finalvolume)
		{
			volume = 1f;
			if (path != null && !FMODUnity.RuntimeManager.VcaVolumes.TryGetValue(path, out volume)) volume = 1f;
			finalvolume = volume;
			return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}
	}
}

namespace FMODUnity
{
	using FMOD.Studio;

	/// <summary>Marks a string field as an FMOD event path.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class EventRefAttribute : Attribute { }

	public class EventNotFoundException : Exception
	{
		public string Path;
		public EventNotFoundException(string path) : base("[FMOD] Event not found '" + path + "'") { Path = path; }
	}

	/// <summary>
	/// Creates event instances and keeps the VCA volumes. Any "event:/..." path is an event; lengths (seconds)
	/// can be given in Resources/FMODEvents.json as {"events":[{"path":"event:/x","length":1.5}]}. An event with
	/// no length given plays until it is stopped, or for DefaultReleasedLength once it has been released.
	/// </summary>
	public static class RuntimeManager
	{
		/// <summary>What happened, in order: "start event:/x", "stop ...", "fadeout ...", "end ..." (reached its length), "rewind ...", "param event:/x#Name=0.5" (a parameter of a started instance changed). The host drains it.</summary>
		public static readonly List<string> Log = new List<string>();
		public static readonly Dictionary<string, float> VcaVolumes = new Dictionary<string, float>();
		public static float FadeOutTime = 0.3f;
		public static float DefaultReleasedLength = 1f;
		static Dictionary<string, float> lengths;
		static readonly List<InstanceState> instances = new List<InstanceState>();

		public static Dictionary<string, float> EventLengths
		{
			get
			{
				if (lengths == null)
				{
					lengths = new Dictionary<string, float>();
					string file = Path.Combine(AppContext.BaseDirectory, "Resources", "FMODEvents.json");
					if (File.Exists(file))
						foreach (var e in Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file))["events"])
							lengths[(string)e["path"]] = (float?)e["length"] ?? 0f;
				}
				return lengths;
			}
		}

		internal static void Record(string what, string path) { Log.Add(what + " " + path); }

		/// <summary>Returns the log entries since the last drain and empties the log.</summary>
		public static List<string> DrainLog()
		{
			Update();
			var copy = new List<string>(Log);
			Log.Clear();
			return copy;
		}

		/// <summary>Brings every instance up to the current time (ends, fades) and forgets the destroyed ones.</summary>
		public static void Update()
		{
			foreach (var i in instances) i.Advance();
			instances.RemoveAll(i => i.destroyed);
		}

		/// <summary>Paths of the instances playing now.</summary>
		public static List<string> PlayingEvents()
		{
			Update();
			return instances.Where(i => i.state == PLAYBACK_STATE.PLAYING || i.state == PLAYBACK_STATE.STARTING).Select(i => i.path).ToList();
		}

		/// <summary>Forgets every instance, volume and log entry (for tests).</summary>
		public static void Reset()
		{
			instances.Clear();
			Log.Clear();
			VcaVolumes.Clear();
			lengths = null;
		}

		public static FMOD.GUID PathToGUID(string path)
		{
			if (string.IsNullOrEmpty(path) || !path.StartsWith("event:/", StringComparison.Ordinal) && !path.StartsWith("snapshot:/", StringComparison.Ordinal))
				throw new EventNotFoundException(path);
			byte[] h = MD5.HashData(Encoding.UTF8.GetBytes(path));
			return new FMOD.GUID { Data1 = BitConverter.ToInt32(h, 0), Data2 = BitConverter.ToInt32(h, 4), Data3 = BitConverter.ToInt32(h, 8), Data4 = BitConverter.ToInt32(h, 12) };
		}

		public static EventInstance CreateInstance(string path)
		{
			PathToGUID(path);
			Update();
			var s = new InstanceState { path = path };
			instances.Add(s);
			return new EventInstance { s = s };
		}

		public static VCA GetVCA(string path)
		{
			if (string.IsNullOrEmpty(path) || !path.StartsWith("vca:/", StringComparison.Ordinal)) throw new Exception("[FMOD] VCA not found '" + path + "'");
			return new VCA { path = path };
		}
	}
}

namespace FMODUnity
{
	/// <summary>The listener component; the stand-in keeps only its object (its transform is where the listener is).</summary>
	public class StudioListener : UnityEngine.MonoBehaviour
	{
	}
}
