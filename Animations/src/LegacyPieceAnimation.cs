using System.Collections.Generic;

/// <summary>
/// Plays a code-driven PieceAnimations coroutine: it runs up to its first Continue when played,
/// then one step each PieceAnimator update, and finishes when the coroutine ends.
/// </summary>
public class LegacyPieceAnimation : PieceAnimation {
    private IEnumerator<PieceAnimationInstruction> instructions;

    public LegacyPieceAnimation(Piece piece, IEnumerator<PieceAnimationInstruction> instructions) : base(piece) {
        this.instructions = instructions;
    }

    protected override void OnPlay() {
        PieceAnimator.onUpdate += Step;

        Step();
    }

    private void Step() {
        // Setup and Trigger go on in the same frame; only Continue waits for the next update.
        while (instructions.MoveNext()) {
            switch (instructions.Current) {
                case PieceAnimationInstruction.Continue:
                    return;
                case PieceAnimationInstruction.Trigger:
                    Trigger();
                    break;
            }

            if (state != State.Playing) {
                return;
            }
        }

        PieceAnimator.onUpdate -= Step;

        Finish();
    }

    protected override void OnStop() {
        PieceAnimator.onUpdate -= Step;

        piece.TweenToTransformFromState();
    }
}
