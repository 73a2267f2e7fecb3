/*
 * Declared in the global namespace, this Debug class takes precedence over UnityEngine.Debug for
 * global-namespace code even under "using UnityEngine". Calls such as Debug.Log or Debug.LogError
 * there resolve to these methods, whose empty bodies discard the message and draw nothing.
 */
using System;

public static class Debug
{
    public static void Break()
    {
    }
    public static void Log(object message)
    {
    }
    public static void Log(object message, UnityEngine.Object context)
    {
    }
    public static void LogWarning(object message)
    {
    }
    public static void LogWarning(object message, UnityEngine.Object context)
    {
    }
    public static void LogError(object message)
    {
    }
    public static void LogError(object message, UnityEngine.Object context)
    {
    }
    public static void LogException(Exception e)
    {
    }
    public static void DrawRay(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color)
    {
    }
    public static void DrawRay(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color, float duration)
    {
    }
    public static void DrawRay(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color, float duration, bool depthTest)
    {
    }
    public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color)
    {
        // Forwards to the full overload with duration 0 and depth testing on, and that overload
        // also does nothing.
        DrawLine(start, end, color, 0.0f, true);
    }
    public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color, float duration)
    {
        // Forwards the same way, keeping the caller's duration.
        DrawLine(start, end, color, duration, true);
    }
    public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color, float duration, bool depthTest)
    {
    }
}
