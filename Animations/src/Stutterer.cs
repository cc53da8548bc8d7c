/*
 * Plays an Animator by hand at a speed taken from a curve. Start disables the Animator so it stops
 * advancing on its own. Each Update then adds deltaTime, writes the curve's value at the elapsed
 * time to the speed parameter and steps the Animator by deltaTime. Once the elapsed time reaches
 * the last key's time, Finish sets speed back to 1 and re-enables the Animator. While it is
 * running, only calls to Update advance it.
 */
using System;
using UnityEngine;

[Serializable]
public class Stutterer
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private AnimationCurve curve;

    private float time;
    private float length;

    private enum State
    {
        Stopped,
        Running
    }
    private State state = State.Stopped;

    public bool running { get { return state == State.Running; } }

    public float speed { get; private set; }

    public Stutterer(Animator animator, AnimationCurve curve)
    {
        this.animator = animator;
        this.curve = curve;
    }

    public void Reset()
    {
        speed = 0f;
        time = 0f;
    }

    public void Start()
    {
        if (state == State.Running)
        {
            return;
        }

        Reset();

        state = State.Running;

        // With no keys, length keeps its previous value, which is 0 at first, so the first Update
        // ends the run.
        if (curve.length > 0)
        {
            length = curve.keys[curve.length - 1].time;
        }

        animator.enabled = false;
    }

    public void Stop()
    {
        if (state == State.Stopped)
        {
            return;
        }

        Finish();
    }

    public void Restart()
    {
        // Stop comes first because Start returns at once while the Stutterer is running.
        Stop();
        Start();
    }

    public void Update(float deltaTime)
    {
        if (state != State.Running)
        {
            return;
        }

        time += deltaTime;
        speed = curve.Evaluate(time);
        animator.SetFloat(AKEY.speed, speed);
        animator.Update(deltaTime);

        // Example: with the last key at 1.0 and a deltaTime of 0.25, time reaches 1.0 on the
        // fourth Update, which finishes the run.
        if (time >= length)
        {
            Finish();
        }
    }

    private void Finish()
    {
        animator.SetFloat(AKEY.speed, 1f);
        animator.enabled = true;
        state = State.Stopped;
    }
}
