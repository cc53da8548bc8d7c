/*
 * Pools animation helpers and calls Reset on each one as it is released, clearing its events,
 * tweeners and animator speed.
 */
using System;
using UnityEngine;

[Serializable]
public class PieceAnimationHelperPool : GameObjectPool<PieceAnimationHelper> {
  protected override void OnRelease(PieceAnimationHelper helper) {
    helper.Reset();
  }
}
