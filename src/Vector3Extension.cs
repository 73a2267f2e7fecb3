/*
 * Taken by ref, so SetY changes the caller's own Vector3 variable in place.
 */
using UnityEngine;

public static class Vector3Extension
{
    public static void SetY(ref this Vector3 vector3, float y)
    {
        vector3.Set(vector3.x, y, vector3.z);
    }
}
