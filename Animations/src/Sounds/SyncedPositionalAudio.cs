/*
 * Plays a Looping sound only while the listener is within MAX_DISTANCE and sounds are allowed, and
 * stops it otherwise. When it starts, the sound's timeline is aligned with the animator's current
 * loop. The distance is checked again on camera moves and when sounds become allowed. It is also
 * checked every camera update if updateEveryFrame is set.
 */
using UnityEngine;

namespace Sounds {
    // A simple component which can be used to play an existing sound with loopable animations.
    public class SyncedPositionalAudio : MonoBehaviour {
        /// <summary>
        /// World units between the listener and this object.
        /// </summary>
        const float MAX_DISTANCE = 30;
        
        public Animator animator;
        public Looping sound;
        public int loopLength;

        public bool updateEveryFrame;

        Transform listenerTransform;
        /// <summary>
        /// Tracks what this component last did, not FMOD's playback state.
        /// </summary>
        bool isPlaying;

        void OnEnable() {
            listenerTransform = Globals.listener.transform;
            Events.cameraUpdated += CameraUpdated;
            Events.cameraMoved += CameraMoved;
            Events.gameStateChanged += GameStateChanged;
        }

        void OnDisable() {
            listenerTransform = null;
            Events.cameraUpdated -= CameraUpdated;
            Events.cameraMoved -= CameraMoved;
            Events.gameStateChanged -= GameStateChanged;
        }

        void CameraUpdated() {
            if (updateEveryFrame) {
                PlayOrStopFromListenerDistance();
                if (isPlaying) {
                    sound.SetPosition(transform.position);
                }
            }
        }
        
        void CameraMoved(Vector3 offset) {
            PlayOrStopFromListenerDistance();
        }

        /// <summary>
        /// Reacts only to the change from sounds disallowed to allowed.
        /// </summary>
        void GameStateChanged() {
            if (GameState.Has(GameState.Capabilities.AllowsSounds) && !GameState.Previous.Has(GameState.Capabilities.AllowsSounds)) {
                PlayOrStopFromListenerDistance();
            }
        }

        void PlayOrStopFromListenerDistance() {
            var position = transform.position;
            var within = GameState.Has(GameState.Capabilities.AllowsSounds) && Vector3.Distance(listenerTransform.position, position) <= MAX_DISTANCE;
            if (within && !isPlaying) {
                sound.Play();
                sound.SetPosition(position);
                if (animator != null && loopLength != 0) {
                    var info = animator.GetCurrentAnimatorStateInfo(0);
                    // For example, a 2 second clip at normalizedTime 1.25 gives 2500 ms. With a
                    // loopLength of 2000, the timeline is set to 500. loopLength is taken in the
                    // same milliseconds.
                    var millisecondsInto = Mathf.FloorToInt(info.length * info.normalizedTime * 1000);
                    sound.SetTimelinePosition(millisecondsInto % loopLength);
                }

                isPlaying = true;
                return;
            }

            if (!within && isPlaying) {
                sound.Stop();
                isPlaying = false;
            }
        }
    }
}
