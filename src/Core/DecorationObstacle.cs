using System;

namespace FourHire.Core;

/// <summary>A scene obstacle expressed in the phone's native viewport coordinates.</summary>
public readonly record struct DecorationObstacle(float X, float Y, float Width, float Height, float Radius = 0)
{
    /// <summary>Antialiased fade of width feather beyond the gap; configured gap is the only user-visible spacing control.</summary>
    public float Visibility(float x, float y, float gap = 8f, float feather = 2f)
    {
        // The corner radius is limited to half the shorter side.
        float radius = Math.Min(Radius, Math.Min(Width, Height) / 2f);
        float dx = Math.Abs(x - X - Width / 2f) - (Width / 2f - radius), dy = Math.Abs(y - Y - Height / 2f) - (Height / 2f - radius);
        float outsideX = Math.Max(dx, 0f), outsideY = Math.Max(dy, 0f);
        // Signed distance to the rounded box minus gap, over feather: zero up to the gap, one at
        // gap plus feather.
        return Math.Clamp((MathF.Sqrt(outsideX * outsideX + outsideY * outsideY) + Math.Min(Math.Max(dx, dy), 0f) - radius - gap) / feather, 0f, 1f);
    }
}
