/*
 * Pools Shadow components, keeping the base GameObjectPool behaviour unchanged.
 */
using System;

[Serializable]
public class ShadowPool : GameObjectPool<Shadow>
{
}
