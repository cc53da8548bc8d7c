using System;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using Malee;
using UnityEngine;

namespace Sounds {
    [Serializable]
    public abstract class Sound : ScriptableObject {
        public enum Type {
            Looping,
            NoOverlaps,
            OneShot,
        }

        [Serializable]
        public class Event {
            [EventRef]
            public string path;

            // Biome(s) for which this sounds is available.
            // Specific will always override Global if a Biome's sound matches what a Global sound already exists for.
            public List<Biome> biomes;

            // Set for which this sound is available.
            // Set for null should be used for 'environment' sounds, such as exploring, if any.
            // Specific will always override Global if a Set's sound matches what a Global sound already exists for.
            public Set set;
            
            // Sequences below are the set of sequences this sound is permitted to play for.

            [EnumFlags]
            public Sounds.SequenceType sequences;

            /// <summary>
            /// An empty biome list, Set.Any or zero sequence flags each match anything. Otherwise
            /// the current sequence's bits must all be included in the flags.
            /// </summary>
            public bool MatchesCurrentState() {
                if (biomes.Count != 0 && !biomes.Contains(Biomes.Current)) return false;
                
                if (set != Set.Any && Biomes.Current.soundSet != set) return false;
                
                if (sequences != 0 && (sequences & Sounds.sequence.type) != Sounds.sequence.type) return false;
                
                return true;
            }

            public bool IsValid() {
                try {
                    // Events whose path is not in the loaded banks are treated as unavailable
                    // instead of throwing.
                    RuntimeManager.PathToGUID(path);
                    return true;
                } catch (EventNotFoundException e) {
                    return false;
                }
            }
        }

        [Serializable]
        public class EventList : ReorderableArray<Event> { }

        [SerializeField][Reorderable]
        protected EventList events;

        public bool extraLogging;
        public abstract Type type { get; }
        public abstract void Play();
        public abstract void Stop();

        public void CopyFrom(Sound sound) {
            events = new EventList();
            foreach (var e in sound.events) {
                events.Add(e);
            }
        }

        /// <summary>
        /// The first matching event in list order wins, so more specific entries must be placed
        /// above general ones.
        /// </summary>
        protected Event GetEvent() {
            foreach (var e in events) {
                if (e.MatchesCurrentState() && e.IsValid()) {
                    return e;
                }
            }

            return null;
        }

        protected void SetSequenceParameters(EventInstance instance) {
            // Each sequence name becomes an FMOD parameter, set to 1 for the current sequence and
            // 0 for all the others.
            var names = Enum.GetNames(typeof(Sounds.SequenceType));
            var sequences = Enum.GetValues(typeof(Sounds.SequenceType));
            for (var j = 0; j < names.Length; j++) {
                instance.setParameterValue(names[j], Sounds.sequence.type == (Sounds.SequenceType)sequences.GetValue(j) ? 1 : 0);
            }
        }
    }
}
