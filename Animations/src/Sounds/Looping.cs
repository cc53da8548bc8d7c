/*
 * Plays looping FMOD events and keeps one instance per Event in a dictionary, created on demand by
 * GetInstance and reused until it becomes invalid. Play starts the first event that matches the
 * current state, and Stop stops every instance, then releases them from lateUpdate once FMOD
 * reports them stopped. Parameter changes and volume fades are queued in lists and advanced each
 * lateUpdate. Each handler subscribes when its list goes from empty to non-empty and unsubscribes
 * when the list empties again. Every collection is created in OnEnable, which has to run before
 * any other method. When the biome or sequence changes, CrossFadeEventIfChanged fades the old
 * event out and the new one in.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;
using STOP_MODE = FMOD.Studio.STOP_MODE;

namespace Sounds {
    // Looping sounds play until explicitly stopped by calling Stop().
    //
    // There is one instance per event, which simplifies crossfading between events.
    [Serializable]
    public class Looping : Sound {
        // This dictionary should contain the instance of any event in the array that has been played.
        Dictionary<Event, EventInstance> instances;
        /// <summary>
        /// A cached instance is reused only while FMOD still reports it valid. After
        /// ReleaseWhenStopped releases it, the next call creates a fresh instance and overwrites
        /// the dictionary entry.
        /// </summary>
        FMOD.Studio.EventInstance GetInstance(Event e) {
            if (instances.TryGetValue(e, out var instance) && instance.isValid()) {
                return instance;
            }

            var newInstance = FMODUnity.RuntimeManager.CreateInstance(e.path);
            instances[e] = newInstance;
            return newInstance;
        }

        /// <summary>
        /// Stays IMMEDIATE except inside StopAndFadeOut, which switches it only for the length of
        /// its Stop call.
        /// </summary>
        [NonSerialized]
        FMOD.Studio.STOP_MODE stopMode = FMOD.Studio.STOP_MODE.IMMEDIATE;

        /// <summary>
        /// The event chosen by the last Play or crossfade. IsPlaying and the parameter getters read
        /// only this event's instance.
        /// </summary>
        [NonSerialized]
        Event activeEvent;
        [NonSerialized]
        int stopOnFrame;
        [NonSerialized]
        float startTime;

        /// <summary>
        /// Holds the last value applied for each parameter name, so that CrossFadeEventIfChanged
        /// can give a newly started instance the same settings.
        /// </summary>
        Dictionary<string, float> parameterCache;
        List<ParameterTransition> parameterTransitions;
        List<EventVolumeTransition> volumeTransitions;

        void OnEnable() {
            instances = new Dictionary<Event, EventInstance>();
            parameterCache = new Dictionary<string, float>();
            parameterTransitions = new List<ParameterTransition>();
            volumeTransitions = new List<EventVolumeTransition>();
        }

        public override Type type => Type.Looping;

        public bool crossFadeWhilePlaying;

        public AnimationCurve fadeCurve;

        public float fadeTime;

        /// <summary>
        /// Measured in unscaled seconds from the last Play that actually started the instance. A
        /// crossfade does not reset it.
        /// </summary>
        public float playingTime => IsPlaying() ? Time.unscaledTime - startTime : 0;

        // Start playing the sound.
        public override void Play() {
            if (!GameState.Has(GameState.Capabilities.AllowsSounds)) {
                return;
            }

            var e = GetEvent();
            if (e == null) {
                return;
            }

            // activeEvent is updated even when the instance is already playing, so a later Stop or
            // IsPlaying refers to this event.
            activeEvent = e;
            var instance = GetInstance(e);
            SetSequenceParameters(instance);

            instance.getPlaybackState(out var state);
            // If we were stopping, but didn't finish.
            if (state == PLAYBACK_STATE.STARTING || state == PLAYBACK_STATE.PLAYING) {
                // An instance that is already running is not restarted. Dropping StopOnFrameCheck
                // cancels any stop scheduled by StopAtEndOfNextFrame.
                Events.lateUpdate -= StopOnFrameCheck;
            }
            else if (state == PLAYBACK_STATE.STOPPED || state == PLAYBACK_STATE.STOPPING) {
                // Unsubscribes the release handler before starting, so the handler cannot release
                // the instance that is about to play.
                Events.lateUpdate -= ReleaseWhenStopped;
                instance.start();
                startTime = Time.unscaledTime;
                Sounds.played?.Invoke(this);
            }
        }

        /// <summary>
        /// Rewinds every instance, including ones still fading out after a crossfade, not only the
        /// active one.
        /// </summary>
        public void Rewind() {
            foreach (var instance in instances.Values) {
                instance.setTimelinePosition(0);
            }
        }

        public void SetTimelinePosition(int position) {
            foreach (var instance in instances.Values) {
                instance.setTimelinePosition(position);
            }
        }

        public override void Stop() {
            // Stays true if the active event's instance was already stopping or stopped. In that
            // case the stopped event is not raised, so listeners hear about a stop only when the
            // active sound was really running.
            var isUniform = true;
            foreach (var pair in instances) {
                var e = pair.Key;
                var instance = pair.Value;
                instance.getPlaybackState(out var state);
                if (state != PLAYBACK_STATE.STOPPING && state != PLAYBACK_STATE.STOPPED) {
                    if (e == activeEvent) {
                        isUniform = false;
                    }

                    instance.stop(stopMode);
                }
            }

            // Cancels a pending end-of-frame stop, then releases the stopped instances on later
            // frames.
            Events.lateUpdate -= StopOnFrameCheck;
            Events.lateUpdate += ReleaseWhenStopped;

            if (!isUniform) {
                Sounds.stopped?.Invoke(this);
            }
        }

        public void StopAtEndOfNextFrame() {
            // Called on frame 100, this makes StopOnFrameCheck call Stop in the lateUpdate of
            // frame 101. Stop then removes the check.
            stopOnFrame = Time.frameCount + 1;
            Events.lateUpdate += StopOnFrameCheck;
        }

        public void StopAndFadeOut() {
            stopMode = STOP_MODE.ALLOWFADEOUT;
            Stop();
            // Restoring IMMEDIATE means later plain Stop calls cut the sound off at once.
            stopMode = STOP_MODE.IMMEDIATE;
        }

        void StopOnFrameCheck() {
            if (Time.frameCount == stopOnFrame) {
                Stop();
            }
        }

        /// <summary>
        /// Releases each instance that has reached STOPPED. Released instances become invalid and
        /// are skipped on later passes. The handler stays subscribed while any valid instance is
        /// still playing or stopping. The dictionary entries stay in place, and GetInstance
        /// replaces them when needed.
        /// </summary>
        void ReleaseWhenStopped() {
            var allStopped = true;
            foreach (var instance in instances.Values) {
                if (instance.isValid()) {
                    instance.getPlaybackState(out var state);
                    if (state != PLAYBACK_STATE.STOPPED) {
                        allStopped = false;
                    }
                    else {
                        instance.release();
                    }
                }
            }

            if (allStopped) {
                Events.lateUpdate -= ReleaseWhenStopped;
            }
        }

        /// <summary>
        /// Applies the value to every instance, so an event that is fading in or out tracks the
        /// same parameter as the active one.
        /// </summary>
        void SetParameterInternal(string name, float value) {
            if (extraLogging) {
                Debug.Log($"{this.name}: Setting parameter {name} to {value}");
            }

            parameterCache[name] = value;
            foreach (var instance in instances.Values) {
                instance.setParameterValue(name, value);
            }
        }

        public float? GetParameter(string name) {
            if (activeEvent == null) {
                return null;
            }

            var instance = instances[activeEvent];
            // Returns the value last set on the instance. GetFinalParameter returns FMOD's final
            // value instead. Both return null only when no event has been activated yet.
            instance.getParameterValue(name, out var value, out var finalValue);
            return value;
        }

        public float? GetFinalParameter(string name) {
            if (activeEvent == null) {
                return null;
            }

            var instance = instances[activeEvent];
            instance.getParameterValue(name, out var value, out var finalValue);
            return finalValue;
        }

        public void SetParameter(string name, float value) {
            // Removes any running transition for this name first; otherwise the next lateUpdate
            // would overwrite the value set here.
            CancelParameterTransitions(name);
            SetParameterInternal(name, value);
        }

        public bool IsPlaying() {
            if (activeEvent == null) {
                return false;
            }

            var instance = instances[activeEvent];
            instance.getPlaybackState(out var state);
            return state == PLAYBACK_STATE.STARTING || state == PLAYBACK_STATE.PLAYING;
        }

        // Seek to a parameter value at a measured speed, starting from the initial value.
        // For example a 20 DPS gyro would seek to a new value at 20 degrees per second.
        public void SeekParameter(string name, float finalValue, float valuePerSecond, Events.VoidEvent onFinish = null) {
            // A zero or negative speed is ignored, which also avoids dividing by zero below.
            if (valuePerSecond <= 0) {
                return;
            }

            // Without an active event there is no starting value, so nothing is queued.
            var initialValue = GetParameter(name);
            if (!initialValue.HasValue) {
                return;
            }

            // For example, moving from 10 to 70 at 20 per second gives a distance of 60 and a
            // transition lasting 3 seconds.
            var distance = Mathf.Abs(finalValue - initialValue.Value);
            TransitionParameter(name, initialValue.Value, finalValue, distance / valuePerSecond, 0, onFinish);
        }

        // Ease from an initial to final parameter value over a set amount of time.
        // Only one transition per parameter name is allowed at a time.
        public void TransitionParameter(
            string name, float initialValue, float finalValue, float seconds, float delay = 0,
            Events.VoidEvent onFinish = null) {
            // Subscribes only on the empty-to-non-empty step, paired with the unsubscribe in
            // UpdateParameterTransitions when the list empties.
            if (parameterTransitions.Count == 0) {
                Events.lateUpdate += UpdateParameterTransitions;
            }

            CancelParameterTransitions(name);

            // elapsed is the fraction of the initial-to-final range that the current value already
            // covers, clamped to 0..1 by InverseLerp. For example, with initial 0, final 10, 4
            // seconds and current 5, elapsed is 0.5. The transition then starts at 5 and finishes
            // 2 seconds after the delay. A current value past the final value gives elapsed 1, so
            // the transition ends on the next update.
            var elapsed = 0f;
            var current = GetParameter(name);
            if (current.HasValue) {
                elapsed = Mathf.InverseLerp(initialValue, finalValue, current.Value);
            }

            parameterTransitions.Add(
                new ParameterTransition () {
                name = name,
                initialValue = Mathf.Lerp(initialValue, finalValue, elapsed),
                finalValue = finalValue,
                startTime = Time.time + delay,
                finishTime = Time.time + delay + seconds - Mathf.Lerp(0, seconds, elapsed),
                onFinish = onFinish
            });
        }

        /// <summary>
        /// Removes every transition with this name. Stepping i back revisits the slot that the
        /// removal shifted into. onFinish is not called for cancelled transitions.
        /// </summary>
        void CancelParameterTransitions(string name) {
            for (var i = 0; i < parameterTransitions.Count; i++) {
                if (parameterTransitions[i].name == name) {
                    parameterTransitions.RemoveAt(i);
                    --i;
                }
            }
        }

        /// <summary>
        /// startTime and finishTime are in scaled Time.time seconds, so transitions pause while the
        /// time scale is zero.
        /// </summary>
        class ParameterTransition {
            public string name;
            public float initialValue;
            public float finalValue;
            public float startTime;
            public float finishTime;
            public Events.VoidEvent onFinish;
        }

        void UpdateParameterTransitions() {
            // With no instances there is nothing to apply values to, so all pending transitions
            // are dropped without calling onFinish.
            if (instances.Count == 0) {
                parameterTransitions.Clear();
                Events.lateUpdate -= UpdateParameterTransitions;
                return;
            }

            for (var i = 0; i < parameterTransitions.Count; i++) {
                var transition = parameterTransitions[i];

                // Finished.
                if (Time.time >= transition.finishTime) {
                    // The exact final value is set, so rounding in the interpolation never leaves
                    // the parameter short. The callback runs only after the entry has been removed
                    // from the list.
                    SetParameterInternal(transition.name, transition.finalValue);
                    parameterTransitions.RemoveAt(i);
                    --i;

                    transition.onFinish?.Invoke();
                }
                else {
                    // During a delay, Time.time is before startTime, so t clamps to 0 and the
                    // parameter is held at initialValue.
                    var t = Mathf.InverseLerp(transition.startTime, transition.finishTime, Time.time);
                    var value = Mathf.Lerp(transition.initialValue, transition.finalValue, t);
                    SetParameterInternal(transition.name, value);
                }
            }

            if (parameterTransitions.Count == 0) {
                Events.lateUpdate -= UpdateParameterTransitions;
            }
        }

        /// <summary>
        /// Values are instance volumes. Fades go from the current volume to 0 when stopping and to
        /// 1 when starting.
        /// </summary>
        class EventVolumeTransition {
            public Event e;
            public float initialValue;
            public float finalValue;
            public float startTime;
            public float finishTime;

            // If set to true, the transition will stop the sound when finished.
            public bool stopOnFinish;
        }

        public void CrossFadeEventIfChanged() {
            // Runs only for sounds that opt in and are currently playing. Play is responsible for
            // choosing the event when the sound starts.
            if (!crossFadeWhilePlaying || !IsPlaying()) {
                return;
            }

            var e = GetEvent();
            if (e == null || e == activeEvent) {
                return;
            }

            var oldEvent = activeEvent;
            // If no event matches any more, the current event keeps playing.
            activeEvent = e;
            // The old event fades to silence and is then stopped by UpdateEventVolumeTransitions.
            TransitionEventVolume(oldEvent, 0, true);
            // Makes sure the new event has a dictionary entry. GetInstance then also replaces that
            // entry if its instance has become invalid.
            if (!instances.ContainsKey(activeEvent)) {
                instances.Add(activeEvent, FMODUnity.RuntimeManager.CreateInstance(activeEvent.path));
            }

            var instance = GetInstance(activeEvent);
            instance.getPlaybackState(out var state);
            // If was stopped, then start.  (Usually for the first time)
            if (state == PLAYBACK_STATE.STOPPED || state == PLAYBACK_STATE.STOPPING) {
                instance.start();
            }

            // Must come before TransitionEventVolume, which reads the current volume as its start,
            // so the fade runs from 0 to 1. If this event was still fading out, its fade-out is
            // cancelled and replaced by this fade-in, so it is not stopped.
            instance.setVolume(0);
            TransitionEventVolume(activeEvent, 1, false);

            // Copies the cached parameter values so the incoming instance matches the outgoing
            // one.
            foreach (var pair in parameterCache) {
                instance.setParameterValue(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// The fade is linear over fadeTime seconds from the instance's present volume. A fadeTime
        /// of 0 completes on the next update.
        /// </summary>
        void TransitionEventVolume(Event e, float finalVolume, bool stopOnFinish) {
            if (volumeTransitions.Count == 0) {
                Events.lateUpdate += UpdateEventVolumeTransitions;
            }

            CancelEventVolumeTransitions(e);

            var instance = instances[e];
            instance.getVolume(out var initial);

            volumeTransitions.Add(
                new EventVolumeTransition () {
                    e = e,
                    initialValue = initial,
                    finalValue = finalVolume,
                    startTime = Time.time,
                    finishTime = Time.time + fadeTime,
                    stopOnFinish = stopOnFinish
                }
            );
        }

        void CancelEventVolumeTransitions(Event e) {
            for (var i = 0; i < volumeTransitions.Count; i++) {
                if (volumeTransitions[i].e == e) {
                    volumeTransitions.RemoveAt(i);
                    --i;
                }
            }
        }

        void UpdateEventVolumeTransitions() {
            if (instances.Count == 0) {
                volumeTransitions.Clear();
                Events.lateUpdate -= UpdateEventVolumeTransitions;
                return;
            }

            for (var i = 0; i < volumeTransitions.Count; i++) {
                var transition = volumeTransitions[i];
                var instance = instances[transition.e];
                
                // Finished.
                if (Time.time >= transition.finishTime) {
                    instance.setVolume(transition.finalValue);
                    volumeTransitions.RemoveAt(i);
                    --i;

                    if (transition.stopOnFinish) {
                        instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                    }
                }
                else {
                    var t = Mathf.InverseLerp(transition.startTime, transition.finishTime, Time.time);
                    var value = Mathf.Lerp(transition.initialValue, transition.finalValue, t);
                    instance.setVolume(value);
                }
            }

            if (volumeTransitions.Count == 0) {
                Events.lateUpdate -= UpdateEventVolumeTransitions;
            }
        }

        /// <summary>
        /// Every instance is moved, with zero velocity and a fixed orientation facing +z with +y
        /// up.
        /// </summary>
        public void SetPosition(Vector3 position) {
            foreach (var instance in instances.Values) {
                instance.set3DAttributes(
                    new FMOD.ATTRIBUTES_3D {
                        position = new FMOD.VECTOR {x = position.x, y = position.y, z = position.z},
                        velocity = new FMOD.VECTOR {x = 0, y = 0, z = 0},
                        forward = new FMOD.VECTOR {x = 0, y = 0, z = 1},
                        up = new FMOD.VECTOR {x = 0, y = 1, z = 0},
                    }
                );
            }
        }
    }
}
