using System;
using FMOD.Studio;
using UnityEngine;

namespace Sounds {
    // NoOverlaps sounds do not allow the same sound to be played over the top of itself.
    // If the sound is playing when Play() is called again, it will restart from the beginning.
    [Serializable]
    public class NoOverlaps : Sound {
        /// <summary>
        /// Holds only the most recent instance; it is released right after starting, so the handle
        /// becomes invalid once playback ends.
        /// </summary>
        EventInstance instance;

        public override Type type => Type.NoOverlaps;

        public override void Play() {
            if (!GameState.Has(GameState.Capabilities.AllowsSounds)) {
                return;
            }

            var e = GetEvent();
            if (e == null) {
                return;
            }

            // A second Play while playing rewinds the running instance rather than layering a new
            // one.
            if (IsPlaying()) {
                instance.setTimelinePosition(0);
                return;
            }

            instance = FMODUnity.RuntimeManager.CreateInstance(e.path);
            SetSequenceParameters(instance);
            instance.start();
            // Releasing right after start lets FMOD free the instance when it finishes, while the
            // handle stays usable until then.
            instance.release();
            Sounds.played?.Invoke(this);
        }

        public override void Stop() {
            if (!instance.isValid()) {
                return;
            }

            instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            Sounds.stopped?.Invoke(this);
        }

        public bool IsPlaying() {
            if (!instance.isValid()) {
                return false;
            }

            instance.getPlaybackState(out var state);
            return state == PLAYBACK_STATE.PLAYING || state == PLAYBACK_STATE.STARTING;
        }
    }
}
