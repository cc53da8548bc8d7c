/*
 * Holds scene references to a bag object and its particle system, with no logic of its own.
 */
using UnityEngine;

public class PopcornHut : MonoBehaviour
{
    public GameObject bag;
    public ParticleSystem bagParticle;
}
