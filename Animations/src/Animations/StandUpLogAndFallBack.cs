/*
 * Animates a log that tries to stand up one step along a direction and falls back to lie in its
 * original state, with a separate dip-down clip. The log is registered with Displacer in OnPlay
 * and deregistered in PreFinish, and stopping early tweens it to the transform of its state.
 */
namespace Animations
{

	public class StandUpLogAndFallBack : PieceAnimationWithHelper
	{
		Log log;
		Piece.PieceState pieceState;
		Vector3i direction;
		bool dipDown;

		public StandUpLogAndFallBack(Log log, Piece.PieceState pieceState, Vector3i direction, bool dipDown) : base(log, true, true)
		{
			this.log = log;
			this.pieceState = pieceState;
			this.direction = direction;
			this.dipDown = dipDown;
		}

		protected override void OnPlay()
		{
			base.OnPlay();
			helper.log1.SetParameters(log, log.GetLogTransformPosition(pieceState, Log.LogState.Lying), log.GetLogTransformPosition(pieceState, Log.LogState.Standing) + direction.ToVector3(), pieceState.ToTransformRotation());
			helper.log1.flipRotationDirection = log.direction == direction;

			if (dipDown)
			{
				helper.animator.Play("Stand Up And Fall Back (Dip Down)");
			}
			else
			{
				helper.animator.Play("Stand Up And Fall Back");
				// In OnPlay, logLifted is raised only for the plain clip; the dip-down branch
				// skips it.
				LogLifted();
			}

			sounds.failToStandUpLog.Play();
			Displacer.Register(log);

			helper.animator.Update(0);
			helper.animator.Update(startTime);
		}

		void LogLifted()
		{
			Events.logLifted?.Invoke(log);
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
