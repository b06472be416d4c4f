/* Stand-in of the UnityEngine types the mod calls. */
using System;

namespace UnityEngine;

public struct Rect
{
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);
}

public static class Mathf
{
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
}
