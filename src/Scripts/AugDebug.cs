/*
 * Forwards messages to Unity's log only while the static enabled flag is set.
 */
using UnityEngine;
using UnityEngine.UI;

public static class AugDebug
{
    public static bool enabled;
    public static void Log(string message)
    {
        if (enabled)
            Debug.Log(message);
    }
}
