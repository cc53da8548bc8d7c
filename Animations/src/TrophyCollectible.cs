using UnityEngine;
using DotNetUtils;

/// <summary>
/// A prefab that appears when you complete a Chest level - atop the podium, or where the chest initially was.
/// </summary>
public class TrophyCollectible : MonoBehaviour
{
    public GameObject trophy;
    public GameObject plinth;

    public Animator animator;

    //technically these could be single instances and not an array but it's more convenient this way and we could put a ui canvas above instead of showing it like this (though it looks cooler).

    public ParticleSystem[] fireworkParticleSystems;

    void Awake()
    {
        // The fireworks are stopped on Awake so they only play when Fire is called.
        foreach (ParticleSystem particleSystem in fireworkParticleSystems)
        {
            particleSystem.Stop();
        }
    }

    /// <summary>
    /// Fires the fireworks.
    /// </summary>
    public void Fire()
    {
        foreach (ParticleSystem particleSystem in fireworkParticleSystems)
        {
            particleSystem.Play();
        }
    }

    /// <summary>
    /// Called when the fireworks are going to burst - anigra camera attempts to sync with this
    /// by flashing the camera.
    /// </summary>
    public void FireworksBurst()
    {
        // This is meant to be called from an animation event, so the timing follows the clip.
        Events.fireworksBurst?.Invoke();
    }
}
