/*
 * Keeps a hire quantity between 1 and the free slot count and moves it one step at a time,
 * clamping before each move.
 */
using System;

namespace FourHire.Core;

/// <summary>Quantity remains inside the exact free-slot range and is non-actionable when capacity is already full.</summary>
public static class HireQuantity
{
    public static int Clamp(int quantity, int free) => Math.Clamp(quantity, 1, Math.Max(1, free));
    public static bool CanIncrease(int quantity, int free) => quantity >= 1 && quantity < free;
    public static bool CanDecrease(int quantity) => quantity > 1;
    public static int Step(int quantity, int direction, int free)
    {
        // With quantity 5 and free 3, the quantity clamps to 3, and a step up then stays at 3
        // because 3 < 3 fails.
        quantity = Clamp(quantity, free);
        return direction > 0 && CanIncrease(quantity, free) ? quantity + 1 : direction < 0 && CanDecrease(quantity) ? quantity - 1 : quantity;
    }
    public static string Hint(int free) => free <= 0 ? L.T("capacity.full") : free == 1 ? L.T("capacity.one") : "";
}
