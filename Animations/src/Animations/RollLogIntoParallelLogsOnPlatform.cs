/*
 * Rolls a log toward parallel logs on a platform, bounces it back, and lets it settle while each
 * log it struck rolls and bounces on its own. The main helper goes from "Roll Onto Platform" to
 * `BounceBack` when the clip finishes or `log` touches a log under the target. `BounceBack` gives
 * each struck log a helper from `helpers`, which rolls it one unit along `direction` and bounces
 * it when it finishes or hits its own obstacles. The main log then goes to `Settle` when it
 * finishes or touches `platforms`. Every log reports to `LogFinish`, and `Finish` runs once all of
 * them have reported.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

namespace Animations {
  public class RollLogIntoParallelLogsOnPlatform : PieceAnimationWithHelper {
    Log log;
    Piece.PieceState pieceState;
    Piece.PieceState nextPieceState;
    Vector3i direction;
    List<Log> logsUnderTarget;
    List<Piece> platforms;

    /// <summary>
    /// Per struck log: the log, the pieces that stop its roll, and the pooled helper that animates
    /// it (null until `BounceBack`).
    /// </summary>
    class LogInfo {
      public Log log;
      public List<Piece> obstacles;
      public PieceAnimationHelper helper;
    }
    
    /// <summary>
    /// Built in the constructor in the same order as `logsUnderTarget`.
    /// </summary>
    List<LogInfo> logsUnderTargetInfo;
    /// <summary>
    /// Logs whose last clip has finished. A set, so a log reporting twice still counts once.
    /// </summary>
    HashSet<Log> finishedLogs;

    /// <summary>
    /// `obstaclesForLogsUnderTarget` is indexed in parallel with `logsUnderTarget`, so it needs at
    /// least as many entries.
    /// </summary>
    public RollLogIntoParallelLogsOnPlatform(Log log, Piece.PieceState pieceState, Piece.PieceState nextPieceState, Vector3i direction, List<Log> logsUnderTarget, List<List<Piece>> obstaclesForLogsUnderTarget, List<Piece> platforms) : base(log, false, true) {
      this.log = log;
      this.pieceState = pieceState;
      this.nextPieceState = nextPieceState;
      this.direction = direction;
      this.logsUnderTarget = logsUnderTarget;
      this.platforms = platforms;

      logsUnderTargetInfo = new List<LogInfo>(logsUnderTarget.Count);
      for (var i = 0; i < logsUnderTarget.Count; i++) {
        logsUnderTargetInfo.Add(new LogInfo {
          log = logsUnderTarget[i],
          obstacles = obstaclesForLogsUnderTarget[i],
        });
      }

      finishedLogs = new HashSet<Log>();
    }

    protected override void OnPlay() {
      base.OnPlay();

      // Moves from the current lying position to the next one while keeping the current rotation.
      helper.log1.SetParameters(
        log,
        log.GetLogTransformPosition(pieceState, Log.LogState.Lying),
        log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying),
        pieceState.ToTransformRotation()
      );

      helper.animator.Play("Roll Onto Platform");
      helper.onFinish += FinishedBeforeCollision;
      // Contact with any log under the target cuts the roll short and starts the bounce.
      helper.log1.NotifyAboutCollisionWith(logsUnderTarget, Collided);
      sounds.rollLog.Play();
      Displacer.Register(log);
      helper.animator.Update(0);
      helper.animator.Update(startTime);
    }

    void FinishedBeforeCollision() {
      helper.animator.Update(0);
      helper.log1.UpdateLogTransforms();
      if (helper.log1.IsColliding(out _)) {
        // If the roll ended overlapping something, rewinds to the pose just before contact.
        RewindToPreCollision(helper.log1);
      }
      helper.log1.InvokeHitEvents();
      BounceBack();
    }

    void Collided() {
      RewindToPreCollision(helper.log1);
      BounceBack();
    }

    void BounceBack() {
      Impact();
      Trigger(log);
      
      helper.Reset();

      var v = log.GetLogTransformPosition(pieceState, Log.LogState.Lying);
      // Bounce target: the starting cell's horizontal position at the next state's height.
      v.y = log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying).y;
      helper.log1.SetParameters(
        log,
        log.transform.position,
        v,
        pieceState.ToTransformRotation()
      );

      // Clip speed is the inverse of the twist multiplier, so a multiplier of 2 plays at half
      // speed.
      helper.animator.speed = 1 / helper.log1.twistMultiplier;
      helper.animator.Play("Roll (Bounce Back)");
      helper.animator.Update(0);
      helper.onFinish += Settle;
      // Reaching the end of the bounce or touching a platform both lead to `Settle`.
      helper.log1.NotifyAboutCollisionWith(platforms, Settle);
      sounds.rollLogAndBounceImpact.Play();

      // Log under target
      foreach (var info in logsUnderTargetInfo) {
        // Each struck log gets its own helper so its clips run alongside the main log's.
        info.helper = helpers.Get();
        info.helper.log1.SetParameters(
          info.log,
          info.log.GetLogTransformPosition(info.log.pieceState, Log.LogState.Lying),
          info.log.GetLogTransformPosition(info.log.pieceState, Log.LogState.Lying) + direction.ToVector3(),
          info.log.pieceState.ToTransformRotation()
        );

        info.helper.animator.Play("Roll");
        info.helper.animator.Update(0);
        
        // Shared by the roll's finish and the obstacle collision. It bounces the struck log to a
        // quarter unit past its starting lying position.
        Events.VoidEvent LogBounce = delegate {
          Trigger(info.log);
          
          info.helper.Reset();
          info.helper.log1.SetParameters(
            info.log,
            info.log.transform.position,
            info.log.GetLogTransformPosition(info.log.pieceState, Log.LogState.Lying) + direction.ToVector3() * 0.25f,
            info.log.pieceState.ToTransformRotation()
          );
      
          info.helper.animator.speed = 1 / info.helper.log1.twistMultiplier;
          // Layer -1 with normalized time 0 restarts "Roll (Bounce Back)" from its beginning.
          info.helper.animator.Play("Roll (Bounce Back)", -1, 0);
          info.helper.animator.Update(0);
          info.helper.onFinish += () => LogFinish(info.log);
        };
        
        info.helper.log1.NotifyAboutCollisionWith(info.obstacles, LogBounce);
        info.helper.onFinish += LogBounce;
      }
    }

    void Settle() {
      helper.Reset();
      // The final settle goes from where the bounce left the log to a quarter unit short of the
      // next lying position, restarting the bounce clip.
      helper.log1.SetParameters(
        log,
        log.transform.position,
        log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying) - direction.ToVector3() * 0.25f,
        pieceState.ToTransformRotation()
      );

      helper.animator.speed = 1 / helper.log1.twistMultiplier;
      helper.animator.Play("Roll (Bounce Back)",-1,0);
      helper.animator.Update(0);
      helper.onFinish += () => LogFinish(log);
      sounds.rollLogAndBounceImpact.Play();
    }
    
    void LogFinish(Log finishedLog) {
      finishedLogs.Add(finishedLog);
      // The main log plus each log under the target must report. With two logs under the target,
      // `Finish` runs on the third distinct log.
      if (finishedLogs.Count == logsUnderTarget.Count + 1) {
        Finish();
      }
    }

    protected override void OnStop() {
      log.SetTransformFromState();
    }

    protected override void PreFinish() {
      base.PreFinish();
      sounds.rollLog.StopAtEndOfNextFrame();
      Displacer.Deregister(log);
    }

    /// <summary>
    /// Returns each per-log helper taken in `BounceBack` to the `helpers` pool.
    /// </summary>
    protected override void PostFinish() {
      base.PostFinish();
      foreach (var info in logsUnderTargetInfo) {
        helpers.Release(info.helper);
      }
    }
  }
}
