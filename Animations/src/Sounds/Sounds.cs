/*
 * Keeps the current sequence for the sound system and tells listeners when it changes. The
 * instance is found on demand and reached through static members. On load, the sequence index
 * comes from the profile's visited-island count. AdvanceSequence cycles it and raises
 * sequenceChanged. Sequence and biome changes ask every Looping sound in the library to crossfade
 * to its newly matching event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sounds {
    public class Sounds : MonoBehaviour {
        public static Events.SoundEvent played;
        public static Events.SoundEvent stopped;
        public static Events.VoidEvent sequenceChanged;

        [SerializeField]
        SoundLibrary library;

        [Serializable]
        public class Sequence {
            public string parameter;
            public SequenceType type;
        }

        /// <summary>
        /// Each value is a single bit, so Sound.Event can combine several in its sequences flags.
        /// </summary>
        public enum SequenceType {
            A = 1 << 0,
            B = 1 << 1,
            C = 1 << 2,
            D = 1 << 3,
        }

        [SerializeField]
        List<Sequence> sequences;

        int sequenceIndex;

        /// <summary>
        /// Indexing the list throws if it is empty.
        /// </summary>
        public static Sequence sequence => instance.sequences[instance.sequenceIndex];

        static Sounds _instance;

        static Sounds instance {
            // Unity's boolean check also treats a destroyed component as missing, so the lookup
            // runs again.
            get => _instance ? _instance : _instance = FindObjectOfType<Sounds>();
        }

        void OnEnable() {
            sequenceChanged += OnEventVariablesChanged;
            Events.biomeChanged += OnEventVariablesChanged;
            Events.load += OnLoad;
        }

        void OnDisable() {
            sequenceChanged -= OnEventVariablesChanged;
            Events.biomeChanged -= OnEventVariablesChanged;
            Events.load -= OnLoad;
        }

        void OnEventVariablesChanged() {
            foreach (var l in instance.library.Looping) {
                l.CrossFadeEventIfChanged();
            }
        }

        void OnLoad() {
            if (sequences.Count != 0) {
                // We always want 0 on the first island, so minus one, then mod by the sequence count.
                sequenceIndex = (Globals.simulator.progress.profile.islandsVisited.Count - 1) % sequences.Count;
            }
        }

        public static void AdvanceSequence() {
            // Wraps around. For example, with 3 sequences, index 2 advances to 0.
            instance.sequenceIndex = (instance.sequenceIndex + 1) % instance.sequences.Count;
            sequenceChanged?.Invoke();
        }

        public static void StopAll() {
            foreach (var looping in instance.library.Looping) {
                looping.Stop();
            }

            foreach (var noOverlaps in instance.library.NoOverlaps) {
                noOverlaps.Stop();
            }

            foreach (var oneShot in instance.library.OneShot) {
                oneShot.Stop();
            }
        }
    }
}
