/*
 * Animates a lying log moving from its cell into the water at the next state's position. A
 * length-one log plays the stand-up clip and longer logs play the slide clip. Hitting an obstacle
 * calls StutterAndTrigger, and each impact raises the splash and fell-into-water events.
 */
namespace Animations
{
	using System.Collections.Generic;

	public class StandUpLogIntoWater : PieceAnimationWithHelper
	{
		Log log;
		Piece.PieceState pieceState;
		Piece.PieceState nextPieceState;
		List<Piece> obstacles;

		public StandUpLogIntoWater(Log log, Piece.PieceState pieceState, Piece.PieceState nextPieceState, List<Piece> obstacles) : base(log, true, true)
		{
			this.log = log;
			this.pieceState = pieceState;
			this.nextPieceState = nextPieceState;
			this.obstacles = obstacles;
		}

		protected override void OnPlay()
		{
			base.OnPlay();
			helper.log1.SetParameters(log, log.GetLogTransformPosition(pieceState, Log.LogState.Lying), log.GetLogTransformPosition(nextPieceState, Log.LogState.Lying), nextPieceState.ToTransformRotation());
			// Rotation is flipped when the log's direction equals the water-level offset from the
			// current cell to the next.
			helper.log1.flipRotationDirection = log.direction == nextPieceState.position.AtWater() - pieceState.position.AtWater();

			if (log.length == 1)
			{
				helper.animator.Play("Stand Up Into Water");
			}
			else
			{
				helper.animator.Play("Slide Into Water");
			}

			// LogSplashed runs on each onImpact invocation, raising logSplashed with the log and
			// the parameterless logFellIntoWater.
			onImpact += LogSplashed;
			shouldSplash = true;

			helper.log1.NotifyAboutCollisionWith<Piece>(obstacles, StutterAndTrigger);

			sounds.standUpLogIntoWater.Play();
			Events.logLifted?.Invoke(log);
			Displacer.Register(log);

			helper.animator.Update(0);
			helper.animator.Update(startTime);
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


		void LogSplashed()
		{
			Events.logSplashed?.Invoke(log);
			Events.logFellIntoWater?.Invoke();
		}
	}
}
