/*
 * Animates a log standing up from its cell to lie on top of a parallel log floating in the water.
 * helper.log1 moves the log to its lying position at the next state, while helper.log2 animates
 * the log beneath. Collisions with the listed obstacles call StutterAndTrigger, and impacts raise
 * logSplashed. Stopping early calls SetTransformFromState on the log, unlike the stand-up
 * animations that tween there.
 */
namespace Animations
{
	using System.Collections.Generic;

	public class StandUpLogOntoParallelLogInWater : PieceAnimationWithHelper
	{
		Log log;
		Log logUnderTarget;
		Piece.PieceState pieceState;
		Piece.PieceState nextPieceState;
		Vector3i direction;
		List<Piece> obstacles;

		public StandUpLogOntoParallelLogInWater(Log log, Piece.PieceState pieceState, Piece.PieceState nextPieceState, Vector3i direction, Log logUnderTarget, List<Piece> obstacles) : base(log, true, true)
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
			// log2 gets the same start and end position, so the log underneath moves in place,
			// with only the move direction passed along.
			helper.log2.SetParameters(logUnderTarget, logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying), logUnderTarget.GetLogTransformPosition(logUnderTarget.pieceState, Log.LogState.Lying), logUnderTarget.pieceState.ToTransformRotation(), direction.ToVector3());

			onImpact += LogSplashed;
			shouldSplash = true;

			helper.animator.Play("Stand Up Onto Parallel Log In Water");

			helper.log1.NotifyAboutCollisionWith<Piece>(obstacles, StutterAndTrigger);

			sounds.standUpLogOntoParallelLogInWater.Play();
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
