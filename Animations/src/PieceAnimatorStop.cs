using System.Collections.Generic;

public partial class PieceAnimator {
	/// <summary>
	/// Fast-forwards the given animations to their end: the playing ancestor of each one is
	/// stopped, which starts its followers, and those are stopped on the next pass, until nothing
	/// in the chains is left playing. Sounds are muted meanwhile through finishing.
	/// </summary>
	public void Stop(List<PieceAnimation> animations) {
		// Copied, because stopping unbinds animations from piece.animations, which callers pass in.
		List<PieceAnimation> animationsToStop = new List<PieceAnimation>(animations);
		bool wasFinishing = finishing;

		finishing = true;

		for (int i = 0; i < maximumFinishIterations; i++) {
			animationAncestorsToStop.Clear();

			foreach (PieceAnimation animation in animationsToStop) {
				AddAnimationOrAncestorsToList(animation, animationAncestorsToStop);
			}

			if (animationAncestorsToStop.Count == 0) {
				break;
			}

			foreach (PieceAnimation animation in animationAncestorsToStop.ToArray()) {
				Stop(animation);
			}
		}

		animationAncestorsToStop.Clear();

		finishing = wasFinishing;
	}
}
