namespace FourHire.Core;

/// <summary>Locale/column-independent UI math: preserve icon aspect and make constant DB heights appear the same height.</summary>
public static class PhoneImagePolicy
{
    public readonly record struct Placement(float X, float Y, float PivotX, float PivotY);

    /// <summary>
    /// Converts a top-left box with downward y into a centre point with negated y and centred
    /// pivot.
    /// </summary>
    public static Placement Centered(float x, float y, float width, float height) => new(x + width / 2f, -y - height / 2f, .5f, .5f);

    /// <summary>
    /// Source height divided by control height and canvas density: 128 over 64 at density 2 gives
    /// 1.
    /// </summary>
    public static float CapsuleDensity(float sourceHeight, float controlHeight, float canvasRelativeDensity)
        => sourceHeight / controlHeight / canvasRelativeDensity;
}
