using System;
using UnityEngine;

/// <summary>
/// A pool of particle effects made from one prefab; an effect plays when it is taken from the
/// pool and made active.
/// </summary>
[Serializable]
public class ParticleSystemPool : GameObjectPool<ParticleSystem> {
    public ParticleSystemPool() {
    }

    public ParticleSystemPool(GameObject prefab) : base(prefab) {
    }
}
