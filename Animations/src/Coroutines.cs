using System.Collections;
using UnityEngine;

public static class Coroutines
{
    /// <summary>
    /// Runs a routine until it's finished but takes no more than the given amount of time per frame.
    /// </summary>
    public static IEnumerator RunForTimePerFrame(IEnumerator routine, float seconds)
    {
        float lastYieldTime = Time.realtimeSinceStartup;

        while (routine.MoveNext())
        {
            var currentYield = routine.Current;
            // Non-null yields, such as waits, are passed through and restart the time budget; null
            // yields only give up the frame once the budget is used.
            if (currentYield != null)
            {
                yield return currentYield;
                lastYieldTime = Time.realtimeSinceStartup;
            }
            else
            {
                if (Time.realtimeSinceStartup - lastYieldTime > seconds)
                {
                    yield return null;
                    lastYieldTime = Time.realtimeSinceStartup;
                }
            }
        }
    }

    /// <summary>
    /// Runs a routine to completion in a single call, giving up after the given number of steps.
    /// </summary>
    public static bool RunUntilFinish(IEnumerator routine, int maxSteps = 10000)
    {
        // Runs the routine as plain steps and ignores whatever it yields, waits included.
        for (int i = 0; i < maxSteps; i++)
        {
            if (!routine.MoveNext())
                return true;
        }

        Debug.LogError(string.Format("Routine didn't finish before {0} steps", maxSteps));
        return false;
    }
}
