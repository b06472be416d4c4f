/* Stand-in of the UnityEngine types the mod calls. */
using System;

namespace UnityEngine;

public struct Rect
{
    public Rect(float x, float y, float width, float height)
    {
    }
}

public static class Mathf
{
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
}
