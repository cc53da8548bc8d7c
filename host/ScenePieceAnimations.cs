using UnityEngine;

/// <summary>
/// The piece-animation helper prefab that the scene held: a PieceAnimationHelper with its animator
/// (Resources/Animators/PieceAnimationHelper.json) and the tweeners its clips drive ("Log 1".."Log 3",
/// "Raft 1"), handed to the pools of PieceAnimator and PieceAnimations.
/// </summary>
static class ScenePieceAnimations
{
    public static void Build(PieceAnimator pieceAnimator)
    {
        GameObject prefab = Engine.CreatePrefab("PieceAnimationHelper");
        Animator animator = prefab.AddComponent<Animator>();
        animator.runtimeAnimatorController = RuntimeAnimatorController.Load("PieceAnimationHelper");
        PieceAnimationHelper helper = prefab.AddComponent<PieceAnimationHelper>();
        helper.animator = animator;
        helper.log1 = Wire.Child(prefab, "Log 1").AddComponent<LogTweener>();
        helper.log2 = Wire.Child(prefab, "Log 2").AddComponent<LogTweener>();
        helper.log3 = Wire.Child(prefab, "Log 3").AddComponent<LogTweener>();
        helper.raft1 = Wire.Child(prefab, "Raft 1").AddComponent<RaftTweener>();
        // A stutter slows the helper's clip to a stop and back over a fifth of a second.
        AnimationCurve stutter = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.1f, 0f), new Keyframe(0.2f, 1f));
        Wire.Set(helper, "stutterer", new Stutterer(animator, stutter));
        foreach (object owner in new object[] { pieceAnimator, Assets.PieceAnimations })
        {
            PieceAnimationHelperPool pool = new PieceAnimationHelperPool { prefab = prefab };
            Wire.Set(owner, owner is PieceAnimator ? "helpers" : "pieceAnimationHelperPool", pool);
        }
    }
}
