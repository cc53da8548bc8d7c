/*
 * Animates a log split from a parent log rolling from the parent's current offset back to its own
 * centred lying position. The constructor hides the log and `OnPlay` shows it. Before starting,
 * `OnPlay` moves the player to the floating platform if it was parented to the parent log, and
 * copies the parent's rotations. The clip is then chosen by comparing the heights of the two logs.
 */
using UnityEngine;

namespace Animations {
  public class RollSplitLogBackToCenter : PieceAnimationWithHelper {
    Log log;
    Log parentLog;
    
    public RollSplitLogBackToCenter(Log log, Log parentLog) : base(log, true, true) {
      this.log = log;
      this.parentLog = parentLog;
      // Hidden until `OnPlay` shows it.
      log.gameObject.SetActive(false);
    }

    protected override void OnPlay() {
      base.OnPlay();
      log.gameObject.SetActive(true);  
      
      if (Globals.simulator.player.transform.parent == parentLog.transform) {
        Globals.simulator.ParentPlayerToFloatingPlatform();
      }
      
      // How far the parent currently sits from its own lying position, horizontally only.
      var difference = parentLog.transform.position - parentLog.GetLogTransformPosition(parentLog.pieceState, Log.LogState.Lying);
      difference.y = 0;
      var finalPosition = log.GetLogTransformPosition(log.pieceState, Log.LogState.Lying);
      // Starts at the log's centre shifted by the parent's offset, at the parent's current height.
      // An offset of (0.5, 0, 0) from (2, 0, 3) starts at (2.5, y, 3).
      var initialPosition = finalPosition + difference;
      initialPosition.y = parentLog.transform.position.y;
      log.logTransform.localRotation = parentLog.logTransform.localRotation;
      log.transform.rotation = parentLog.transform.rotation;
      helper.log1.SetParameters(
        log,
        initialPosition,
        finalPosition,
        log.transform.rotation
      );

      var logHeight = log.position.y;
      var parentLogHeight = parentLog.position.y;
      // Height 0 with the parent above means it falls in and splashes. A lower log rolls onto a
      // platform. Otherwise it bounces back.
      if (logHeight == 0 && parentLogHeight > 0) {
        helper.animator.Play("Roll Into Water");

        onImpact += LogSplashed;
        shouldSplash = true;
      } else if (logHeight < parentLogHeight) {
        helper.animator.Play("Roll Onto Platform And Stop");
      } else {
        helper.animator.Play("Roll (Bounce Back)");

        var distance = (finalPosition - initialPosition).magnitude;
        if (distance != 0) {
          // Makes the clip length scale with distance; 0.25 units gives speed 2. A zero distance
          // keeps the default speed.
          helper.animator.speed = 0.5f / distance;
        }

        if (logHeight == 0) {
          // At height 0 both ends bob.
          helper.log1.initialPositionBobs = true;
          helper.log1.finalPositionBobs = true;
        }
      }
      
      sounds.rollLog.Play();
      Displacer.Register(log);
      helper.animator.Update(0);
      helper.animator.Update(startTime);
    }

    protected override void OnStop() {
      log.TweenToTransformFromState();
    }

    protected override void PreFinish() {
      base.PreFinish();
      sounds.rollLog.StopAtEndOfNextFrame();
      Displacer.Deregister(log);
    }

    void LogSplashed() => Events.logSplashed?.Invoke(log);
  }
}
