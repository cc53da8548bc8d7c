/*
 * Serializable animation settings: a clip and speed, with a linear curve and zero trigger time by
 * default.
 */
using System;
using UnityEngine;

[Serializable]
public class PieceAnimationData {
    public AnimationClip clip;

    public virtual AnimationCurve curve {
        get { return AnimationCurve.Linear(0, 0, 1, 1); }
    }

    public virtual float triggerTime {
        get { return 0; }
    }
    
    public float speed = 1;
}
