/*
 * Animates a log standing up onto a log that lies perpendicular to it in the water. helper.log1
 * carries the moving log to its lying position at the next state, and helper.log2 animates the log
 * beneath in place. Obstacle collisions call StutterAndTrigger, impacts raise logSplashed, and the
 * log stays registered with Displacer until PreFinish.
 */
namespace Animations
{
	using System.Collections.Generic;

	public class StandUpLogOntoPerpendicularLogInWater : PieceAnimationWithHelper
	{
		Log log;
		Log logUnderTarget;
		Piece.PieceState pieceState;
		Piece.PieceState nextPieceState;
		Vector3i direction;
		List<Piece> obstacles;

		public StandUpLogOntoPerpendicularLogInWater(Log log, Piece.PieceState pieceState, Piece.PieceState nextPieceState, Vector3i direction, Log logUnderTarget, List<Piece> obstacles) : base(log, true, true)
		{
			this.log = log;
			this.pieceState = pieceState;
			this.nextPieceState = nextPieceState;
			this.logUnderTarget = logUnderTarget;
			this.direction = direction;
			this.obstacles = obstacles;
		}

		protected override void OnPlay()
		{
			base.OnPlay();

			helper.log1.SetParameters(log, log.GetLogTransformPosition(pieceState, Log.LogState.Lying), log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying), nextPieceState.ToTransformRotation());
			helper.log1.flipRotationDirection = log.direction == direction;
			helper.log2.SetParameters(logUnderTarget, logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying), logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying), logUnderTarget.pieceState.ToTransformRotation(), direction.ToVector3());
			// The under log's roll is flipped when the cell one counterclockwise turn from the
			// move direction, beside the landing water cell, lies within its flat bounds.
			helper.log2.flipRollDirection = logUnderTarget.bounds.ContainsFlat(nextPieceState.position.AtWater() + Vector3i.RotateCounterClockwise(direction));

			onImpact += LogSplashed;
			shouldSplash = true;

			helper.animator.Play("Stand Up Onto Perpendicular Log In Water");

			helper.log1.NotifyAboutCollisionWith<Piece>(obstacles, StutterAndTrigger);

			sounds.standUpLogOntoPerpendicularLogInWater.Play();
			Events.logLifted?.Invoke(log);
			Displacer.Register(log);

			helper.animator.Update(0);
			helper.animator.Update(startTime);
		}

		protected override void OnStop()
		{
			log.SetTransformFromState();
		}

		protected override void PreFinish()
		{
			base.PreFinish();
			Displacer.Deregister(log);
		}

		void LogSplashed()
		{
			Events.logSplashed?.Invoke(log);
		}
	}
}
