using System.Collections;
using UnityEngine;

public static class TimeScaleIndependentCoroutine
{
    // Waits in real time, so it also ends while Time.timeScale is 0
    public static IEnumerator WaitForRealSeconds(float time)
    {
        float endTime = Time.realtimeSinceStartup + time;

        while (Time.realtimeSinceStartup < endTime)
        {
            yield return null;
        }
    }
}
