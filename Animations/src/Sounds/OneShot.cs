/*
 * Plays FMOD events that may overlap themselves by creating a new instance on each Play or PlayAt
 * call. Each instance is released right after it starts, so FMOD destroys it when it finishes. The
 * handle is kept in a list so Stop can cut off all overlapping plays. CleanUp prunes handles that
 * FMOD has already destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sounds {
    // OneShot sounds happen after a key frame or other explicit event.
    // They have a single timeline type.
    // 
    // The same event may play more than once over itself, such as footsteps on concrete.
    [Serializable]
    public class OneShot : Sound {
        /// <summary>
        /// Handles of started instances. Entries become invalid once FMOD destroys the finished
        /// instance. OnEnable creates the list.
        /// </summary>
        List<FMOD.Studio.EventInstance> instances;

        public override Type type => Type.OneShot;

        void OnEnable() {
            instances = new List<FMOD.Studio.EventInstance>();
        }

        void CleanUp() {
            // Walks backwards so that removing an entry does not shift an unvisited one into the
            // current index.
            for (var i = instances.Count - 1; i >= 0; i--) {
                if (!instances[i].isValid()) {
                    instances.RemoveAt(i);
                }
            }
        }

        public override void Play() {
            if (!GameState.Has(GameState.Capabilities.AllowsSounds)) {
                return;
            }
            CleanUp();

            var e = GetEvent();
            if (e == null) {
                return;
            }

            PlayInternal(e);
        }

        /// <summary>
        /// Same as Play, but positions the new instance in 3D, facing -y with +y up and no
        /// velocity.
        /// </summary>
        public void PlayAt(Vector3 position) {
            if (!GameState.Has(GameState.Capabilities.AllowsSounds)) {
                return;
            }
            CleanUp();

            var e = GetEvent();
            if (e == null) {
                return;
            }

            var instance = PlayInternal(e);

            instance.set3DAttributes(
                new FMOD.ATTRIBUTES_3D {
                    position = new FMOD.VECTOR {x = position.x, y = position.y, z = position.z},
                    velocity = new FMOD.VECTOR {x = 0, y = 0, z = 0},
                    forward = new FMOD.VECTOR {x = 0, y = -1, z = 0},
                    up = new FMOD.VECTOR {x = 0, y = 1, z = 0},
                }
            );
        }

        FMOD.Studio.EventInstance PlayInternal(Event e) {
            var instance = FMODUnity.RuntimeManager.CreateInstance(e.path);
            SetSequenceParameters(instance);
            instance.start();
            // Releasing straight after start lets FMOD destroy the instance when it stops, without
            // further calls from this class.
            instance.release();
            instances.Add(instance);
            Sounds.played?.Invoke(this);
            return instance;
        }

        /// <summary>
        /// Raises stopped even when nothing was playing, and clears the list after stopping all
        /// live instances.
        /// </summary>
        public override void Stop() {
            foreach (var instance in instances) {
                if (!instance.isValid()) {
                    continue;
                }
                instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }

            instances.Clear();
            Sounds.stopped?.Invoke(this);
        }
    }
}
