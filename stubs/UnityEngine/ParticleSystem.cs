// Stand-in for the engine's ParticleSystem (UnityEngine): keeps its playing state over time and draws nothing.
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[SerializeField] float duration = 5f, startLifetime = 5f;
		[SerializeField] bool looping = true, playOnAwake = true;

		[NonSerialized] bool playing;
		[NonSerialized] float playedAt, stoppedAt = float.NegativeInfinity;
		[NonSerialized] int emitted;

		public struct MainModule
		{
			readonly ParticleSystem system;
			internal MainModule(ParticleSystem system) { this.system = system; }

			public float duration { get { return system.duration; } set { system.duration = value; } }
			public bool loop { get { return system.looping; } set { system.looping = value; } }
			public bool playOnAwake { get { return system.playOnAwake; } set { system.playOnAwake = value; } }
			/// <summary>
			/// A plain float here; Unity's startLifetime is a MinMaxCurve.
			/// </summary>
			public float startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
		}

		public MainModule main { get { return new MainModule(this); } }

		/// <summary>Playing while it emits (for ever when looping, else for duration) and then while its last particles live.</summary>
		public bool isPlaying
		{
			get
			{
				if (playing && (looping || Time.time < playedAt + duration)) return true;
				float lastEmission = playing ? playedAt + duration : stoppedAt;
				return Time.time < lastEmission + startLifetime && emitted > 0;
			}
		}

		void OnEnable()
		{
			if (playOnAwake) Play();
		}

		void OnDisable()
		{
			playing = false;
			stoppedAt = float.NegativeInfinity;
		}

		public void Play()
		{
			if (playing && (looping || Time.time < playedAt + duration)) return;
			playing = true;
			playedAt = Time.time;
			emitted = Math.Max(emitted, 1);
		}

		public void Stop()
		{
			if (playing) stoppedAt = Math.Min(Time.time, looping ? Time.time : playedAt + duration);
			playing = false;
		}

		public void Emit(int count)
		{
			// Only adds to a count that gates isPlaying, and the count never falls; Unity spawns
			// real particles, each of which expires.
			emitted += count;
		}
	}
}
