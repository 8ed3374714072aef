/*
 * Fixed positions on a 720 by 1200 phone canvas, given as areas and as nodes with a center and a
 * diameter. Each array property builds a new array on every read, so callers may change the result
 * freely.
 */
using System;
using System.Linq;

namespace FourHire.Core;

/// <summary>Phone-frame coordinates, independent of Unity classes.</summary>
public static class PhoneLayout
{
    /// <summary>Phone canvas size and the fixed navigation and action bands.</summary>
    public const int Width = 720, Height = 1200, NavigationY = 990, NavigationHeight = 220, ActionY = 906, ActionHeight = 76;
    public const int PickerActionY = 914, PickerActionHeight = 64;
    public static PhoneLayout.Area HireProperty => new(70, 186, 580, 88);
    public static PhoneLayout.Node[] HireRoles => [new(360, 370, 176), new(567, 523, 176), new(360, 731, 176), new(153, 523, 176)];
    /// <summary>
    /// Any other count, whether three or more or negative, uses the same three nodes.
    /// </summary>
    public static PhoneLayout.Node[] Network(int count) => count switch
    {
        0 => [],
        1 => [new(360, 535, 390)],
        2 => [new(245, 605, 370), new(555, 345, 250)],
        _ => [new(360, 655, 365), new(145, 330, 245), new(575, 350, 245)]
    };
    public static PhoneLayout.Node[] Navigation => [new(86, 1122, 0), new(269, 1081, 0), new(451, 1081, 0), new(634, 1122, 0)];
    public static PhoneLayout.Node[] WageWorkers => [new(135, 390, 120), new(135, 520, 120), new(135, 650, 120), new(135, 780, 120)];
    public static PhoneLayout.Node[] WageProperties => [new(135, 707, 90), new(285, 707, 90), new(435, 707, 90), new(585, 707, 90)];
    public static PhoneLayout.Node[] WorkerBadges(PhoneLayout.Node property, int count)
    {
        // Badges sit on a ring around the property whose radius grows with
        // RoundHoverPolicy.MaximumScale. The count is limited to 0 to 4, and badge i sits at 145 +
        // 70·i degrees, giving 145, 215, 285 and 355.
        float orbit = (property.Diameter + 68f) * .45f * RoundHoverPolicy.MaximumScale + 8f;
        return Enumerable.Range(0, Math.Clamp(count, 0, 4)).Select(i =>
        {
            float a = (145 + i * 70) * MathF.PI / 180f;
            return new PhoneLayout.Node(property.X + MathF.Cos(a) * orbit, property.Y + MathF.Sin(a) * orbit, 68);
        }).ToArray();
    }
    public readonly record struct Area(float X, float Y, float Width, float Height);
    public readonly record struct Node(float X, float Y, float Diameter);
}
