/*
 * Drives the lifecycle of an animation bound to one piece or a list of pieces. Bind adds the
 * animation to each piece's animations list and raises its level's animationCount, and Unbind
 * reverses this; the bound flag keeps the count balanced under repeated calls. State moves only
 * forward, from Setup to Playing, optionally through Stopping, to Finished, and each public step
 * checks the state so that it takes effect at most once. PieceAnimationWithHelper takes a helper
 * from a pool on Play, wires its finish, trigger and impact events, returns it on finish, and can
 * play its animator backwards until a log or raft no longer collides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PieceAnimation {
    public enum Mode { Single, Multiple }
    protected enum State { Setup, Playing, Stopping, Finished }

    public delegate void PieceAnimationEvent(PieceAnimation animation);
    public delegate void PieceAnimationPieceEvent(PieceAnimation animation, Piece piece);
	
    public PieceAnimationHelperPool helpers;
    public SoundLibrary sounds;

    public float startTime = 0;

    public bool fromPlayer;
    public bool shouldSplash { get; protected set; }

    public Events.VoidEvent onImpact;
    public PieceAnimationEvent onFinish;
    public PieceAnimationPieceEvent onTrigger;

    public virtual float leftOverTime {
        get { return 0; }
    }

    /// <summary>
    /// Set only in Single mode; pieces is set only in Multiple mode, and the other field is null.
    /// </summary>
    public readonly Piece piece;
    public readonly List<Piece> pieces;
    public readonly Mode mode;

    protected State state;

    bool bound = false;

    public PieceAnimation(Piece piece) {
        this.piece = piece;
        this.pieces = null;
        this.mode = Mode.Single;
        this.state = State.Setup;
    }

    public PieceAnimation(List<Piece> pieces) {
        this.piece = null;
        this.pieces = pieces;
        this.mode = Mode.Multiple;
        this.state = State.Setup;
    }

    public void Bind() {
        if (bound) {
            return;
        }

        bound = true;

        switch (mode) {
            case Mode.Single:
                BindTo(piece);
                break;
            case Mode.Multiple:
                BindTo(pieces);
                break;
        }
    }
    
    public void Unbind() {
        if (!bound) {
            return;
        }

        bound = false;

        switch (mode) {
            case Mode.Single:
                UnbindFrom(piece);
                break;
            case Mode.Multiple:
                UnbindFrom(pieces);
                break;
        }
    }

    private void BindTo(Piece piece) {
        piece.animations.Add(this);

        // The counter counts bindings, not animations: a Multiple animation over three pieces on
        // one level adds 3, and Unbind takes the same 3 away.
        if (piece.island?.level) {
            piece.island.level.animationCount++;
        }
    }

    private void BindTo(List<Piece> pieces) {
        foreach (var p in pieces) {
            BindTo(p);
        }
    }

    private void UnbindFrom(Piece piece) {
        piece.animations.Remove(this);

        if (piece.island?.level) {
            piece.island.level.animationCount--;
        }
    }

    private void UnbindFrom(List<Piece> pieces) {
        foreach (var p in pieces) {
            UnbindFrom(p);
        }
    }

    public override string ToString() {
        switch (mode) {
            case Mode.Single:
                return $"Piece: {piece}, Type: {this.GetType()}";
            case Mode.Multiple:
                return $"Pieces: {pieces}, Type: {this.GetType()}";
        }
        return base.ToString();
    }

    /// <summary>
    /// Only an animation still in Setup can start, so a second Play or a Play after finishing does
    /// nothing.
    /// </summary>
    public void Play() {
        if (state != State.Setup) {
            return;
        } else {
            state = State.Playing;

            OnPlay();
        }
    }

    public void Stop() {
        if (state != State.Playing) {
            return;
        }

        // The Stopping state lets PreFinish tell a stop from a natural end; Finish then runs at
        // once.
        state = State.Stopping;

        OnStop();

        Finish();
    }

    protected virtual void OnPlay() {
    }

    protected virtual void OnStop() {
    }

    protected void Impact() {
        if (onImpact != null)
            onImpact();

        if (Events.impact != null)
            Events.impact();
    }

    /// <summary>
    /// Passes the animation's own piece, which is null in Multiple mode; the overload below reports
    /// a chosen piece.
    /// </summary>
    protected void Trigger() {
        PreTrigger();

        if (onTrigger != null)
            onTrigger(this, piece);

        PostTrigger();
    }

    protected void Trigger(Piece piece) {
        PreTrigger();

        if (onTrigger != null)
            onTrigger(this, piece);

        PostTrigger();
    }

    protected virtual void PreTrigger() {
    }

    protected virtual void PostTrigger() {
    }

    /// <summary>
    /// Ignored unless Playing or Stopping, so a late helper finish after Stop does nothing. State
    /// becomes Finished before onFinish runs, and onImpact is cleared afterwards so later impacts
    /// don't reach it.
    /// </summary>
    protected void Finish() {
        if (state != State.Playing && state != State.Stopping) {
            return;
        }

        PreFinish();

        state = State.Finished;

        if (onFinish != null)
            onFinish(this);

        PostFinish();

        this.onImpact = null;
    }

    protected virtual void PreFinish() {
    }

    protected virtual void PostFinish() {
    }
}

public class PieceAnimationWithHelper : PieceAnimation {
    /// <summary>
    /// About 0.0167 s per rewind step (0.1 / 6).
    /// </summary>
    private const float defaultRewindStepTime = 0.02f * 5/6;

    protected PieceAnimationHelper helper;

    bool autoFinish;
    bool autoTrigger;

    /// <summary>
    /// Seconds past the end of the current state on animator layer 0: normalizedTime 1.25 with
    /// length 0.8 gives 0.2, and the value is negative before the end.
    /// </summary>
    public override float leftOverTime {
        get {
            if (helper.animator == null)
                return 0;

            var stateInfo = helper.animator.GetCurrentAnimatorStateInfo(0);
            return (stateInfo.normalizedTime - 1) * stateInfo.length;
        }
    }

    public PieceAnimationWithHelper(Piece piece, bool autoFinish = true, bool autoTrigger = true) : base(piece) {
        this.autoFinish = autoFinish;
        this.autoTrigger = autoTrigger;
    }

    public PieceAnimationWithHelper(List<Piece> pieces, bool autoFinish = true, bool autoTrigger = true) : base(pieces) {
        this.autoFinish = autoFinish;
        this.autoTrigger = autoTrigger;
    }

    protected void Stutter() {
        helper.Stutter();

        // The player stutters with the helper only for animations started by the player.
        if (fromPlayer) {
            Globals.simulator.player.Stutter();
        }
    }

    protected void ImpactStutterAndTrigger() {
        Impact();
        Stutter();
        this.Trigger();
    }

    protected void StutterAndTrigger() {
        Stutter();
        this.Trigger();
    }

    /// <summary>
    /// Plays the animator backwards in fixed steps covering at most this frame's deltaTime, and
    /// stops early once the log no longer collides. A deltaTime of 0.04 gives ceil(2.4) = 3 steps.
    /// The log transforms are refreshed after each step so the collision test sees the rewound
    /// pose.
    /// </summary>
    protected void RewindToPreCollision(LogTweener log, float stepTime = defaultRewindStepTime) {
        var stepCount = Mathf.CeilToInt(Time.deltaTime / stepTime);

        helper.animator.SetFloat(AKEY.speed, -1);
        
        for (var i = 0; i < stepCount; i++) {
            helper.animator.Update(stepTime);
            log.UpdateLogTransforms();

            Vector3 pushVector;
            if (!log.IsColliding(out pushVector)) {
                break;
            }
        }

        // Forward speed is restored after the rewind; the raft overload restores it the same way.
        helper.animator.SetFloat(AKEY.speed, 1);
    }

    protected void RewindToPreCollision(RaftTweener raft, float stepTime = defaultRewindStepTime) {
        var stepCount = Mathf.CeilToInt(Time.deltaTime / stepTime);

        helper.animator.SetFloat(AKEY.speed, -1);
        
        for (var i = 0; i < stepCount; i++) {
            helper.animator.Update(stepTime);
            raft.UpdateRaftTransforms();

            if (!raft.IsColliding()) {
                break;
            }
        }

        helper.animator.SetFloat(AKEY.speed, 1);
    }

    /// <summary>
    /// helpers must be set before Play. Finish and Trigger are wired only when their auto flags
    /// allow it, and impact is always wired.
    /// </summary>
    protected override void OnPlay() {
        helper = helpers.Get();

        if (autoFinish)
            helper.onFinish += Finish;

        if (autoTrigger)
            helper.onTrigger += this.Trigger;

        helper.onImpact += Impact;
    }

    /// <summary>
    /// On a natural finish, Update(0) re-evaluates the animator at its current time and pushes the
    /// result to the transforms, so the final pose is in place before onFinish runs; a Stop skips
    /// this.
    /// </summary>
    protected override void PreFinish() {
        if (helper.animator != null && state != State.Stopping) {
            helper.animator.Update(0);
            helper.UpdateTransforms();
        }
    }

    /// <summary>
    /// Returns the helper to its pool after onFinish has run.
    /// </summary>
    protected override void PostFinish() {
        helpers.Release(helper);
    }
}
