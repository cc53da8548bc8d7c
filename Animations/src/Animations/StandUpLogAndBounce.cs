/*
 * Animates a log standing up toward its next cell and then falling back to lie where it started,
 * either after hitting one of the obstacles partway or after the stand-up clip runs to its end.
 * Both outcomes reach BounceBack through a callback: Collided on collision,
 * FinishedBeforeCollision on onFinish. BounceBack rebuilds helper.log1's parameters for a return
 * clip and hands completion to Finish. The log stays registered with Displacer from OnPlay until
 * PreFinish.
 */
namespace Animations
{
	using System.Collections.Generic;

	public class StandUpLogAndBounce : PieceAnimationWithHelper
	{
		Log log;
		Piece.PieceState pieceState;
		Piece.PieceState nextPieceState;
		Vector3i direction;
		List<Piece> obstacles;

		public StandUpLogAndBounce(Log log, Piece.PieceState pieceState, Piece.PieceState nextPieceState, Vector3i direction, List<Piece> obstacles) : base(log, false, false)
		{
			this.log = log;
			this.pieceState = pieceState;
			this.nextPieceState = nextPieceState;
			this.direction = direction;
			this.obstacles = obstacles;
		}

		protected override void OnPlay()
		{
			base.OnPlay();
			helper.log1.SetParameters(log, log.GetLogTransformPosition(pieceState, Log.LogState.Lying), log.GetLogTransformPosition(nextPieceState, Log.LogState.Standing), pieceState.ToTransformRotation(), direction.ToVector3());
			helper.log1.flipRotationDirection = log.direction == direction;

			// The dropping clip is chosen when the next state is lower than the current one.
			if (nextPieceState.position.y < pieceState.position.y)
			{
				helper.animator.Play("Stand Up And Continue (Dropping)");
			}
			else
			{
				helper.animator.Play("Stand Up And Continue");
			}

			helper.log1.NotifyAboutCollisionWith<Piece>(obstacles, Collided);
			helper.onFinish += FinishedBeforeCollision;

			sounds.standUpLog.Play();
			Events.logLifted?.Invoke(log);
			Displacer.Register(log);

			// Update(0) applies the pose at the clip's start, then Update(startTime) advances
			// playback by startTime seconds.
			helper.animator.Update(0);
			helper.animator.Update(startTime);
		}

		void FinishedBeforeCollision()
		{
			helper.animator.Update(0);
			helper.log1.UpdateLogTransforms();
			// If the final pose overlaps an obstacle, it is rewound before the hit events fire,
			// and the log then bounces back anyway.
			if (helper.log1.IsColliding(out _))
			{
				RewindToPreCollision(helper.log1);
			}
			helper.log1.InvokeHitEvents();

			BounceBack();
		}

		void Collided()
		{
			RewindToPreCollision(helper.log1);

			BounceBack();
		}

		void BounceBack()
		{
			var state = helper.animator.GetCurrentAnimatorStateInfo(0);
			var time = state.normalizedTime;
			// A normalized time of zero means no progress was made before the bounce, so a full
			// stand-up-and-fall-back toward the blocked cell is played instead of reversing a
			// partial move.
			if (time == 0)
			{
				helper.Reset();
				helper.log1.SetParameters(log, log.GetLogTransformPosition(pieceState, Log.LogState.Lying), log.GetLogTransformPosition(pieceState, Log.LogState.Standing) + direction.ToVector3(), pieceState.ToTransformRotation());
				helper.log1.flipRotationDirection = log.direction == direction;
				helper.animator.Play("Stand Up And Fall Back");
				helper.animator.Update(0);
				helper.onFinish += Finish;
			}
			else
			{
				Impact();
				Trigger();

				if (!PieceAnimator.finishing)
				{
					sounds.standUpLogAndBounceImpact.Play();
				}

				// The fall starts from the mirrored log-state progress, e.g. a tLogState of 0.3
				// starts the fall at 0.7.
				var startValue = 1 - helper.log1.tLogState;

				helper.Reset();
				helper.log1.SetParameters(log, log.transform.position, log.GetLogTransformPosition(pieceState, Log.LogState.Lying), pieceState.ToTransformRotation(), direction.ToVector3());
				helper.log1.initialLogStateValue = startValue;
				helper.log1.flipRotationDirection = log.direction == direction;

				// The same height test as in OnPlay picks the matching fall clip.
				if (nextPieceState.position.y < pieceState.position.y)
				{
					helper.animator.Play("Fall Over (Rising)");
				}
				else
				{
					helper.animator.Play("Fall Over");
				}
				helper.animator.Update(0);

				// Speed varies inversely with how far the stand-up got: a bounce at normalized
				// time 0.5 gives speed 1.5, and one at 0.25 gives 3.
				helper.animator.speed = 0.75f / time;

				helper.onFinish += Finish;
			}
		}

		protected override void OnStop()
		{
			log.TweenToTransformFromState();
		}

		protected override void PreFinish()
		{
			base.PreFinish();
			Displacer.Deregister(log);
		}
	}
}
