/*
 * Holds inspector references to a cup object and its particle system.
 */
using UnityEngine;

public class CoffeeHut : MonoBehaviour {
    public GameObject cup;
    public ParticleSystem cupParticle;
}
