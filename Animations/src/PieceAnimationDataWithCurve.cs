/*
 * Three serializable variants of PieceAnimationData, each storing only the values it overrides in
 * public serialized fields: a curve, a curve plus a trigger time, or a trigger time alone.
 * Properties that are not overridden keep the base class behaviour.
 */
using System;
using UnityEngine;

[Serializable]
public class PieceAnimationDataWithCurve : PieceAnimationData
{
    [SerializeField]
    public AnimationCurve _curve;
    public override AnimationCurve curve { get { return _curve; } }
}

[Serializable]
public class PieceAnimationDataWithCurveTriggerTime : PieceAnimationData
{
    [SerializeField]
    public AnimationCurve _curve;
    public override AnimationCurve curve { get { return _curve; } }

    [SerializeField]
    public float _triggerTime;
    public override float triggerTime { get { return _triggerTime; } }
}

[Serializable]
public class PieceAnimationDataWithTriggerTime : PieceAnimationData
{
    [SerializeField]
    public float _triggerTime;
    public override float triggerTime { get { return _triggerTime; } }
}
