/*
 * Builds an ordered hiring quote after checking the quantity and every amount with
 * PaymentPolicy.ValidAmount. Each worker's fee rises from the current additional fee by one
 * increase per worker until it reaches cap. The quote sums these fees in double, so a total too
 * large for a float throws instead of being stored.
 */
using System;

namespace FourHire.Core;

/// <summary>
/// One shared quote for the free quantity and its exact sequential total. FirstFee is the first worker's exact fee.
/// </summary>
public static class HiringPricing
{
    public static HiringQuote Quote(float baseFee, float currentAdditionalFee, float dailyWage, int quantity, float increase, float cap)
    {
        if (quantity < 1) throw new ArgumentOutOfRangeException(nameof(quantity));
        foreach (float value in new[] { baseFee, currentAdditionalFee, dailyWage, increase, cap })
            if (!PaymentPolicy.ValidAmount(value)) throw new InvalidOperationException(L.T("error.price.invalid"));
        return new HiringQuote(baseFee, currentAdditionalFee, dailyWage, quantity, increase, cap);
    }
}

/// <summary>Exact ordered hiring quote: worker fees are sequential, payroll is always daily, and invalid totals fail before spending.</summary>
public sealed class HiringQuote
{
    private readonly float baseFee, additionalFee, increase, cap;

    internal HiringQuote(float baseFee, float additionalFee, float dailyWage, int quantity, float increase, float cap)
    {
        (this.baseFee, this.additionalFee, this.increase, this.cap) = (baseFee, additionalFee, increase, cap);
        Quantity = quantity;
        DailyWage = dailyWage;
        double total;
        // Up to 4096 workers, the total is summed fee by fee; larger counts use the closed forms
        // below, which give the same series without the loop.
        if (quantity <= 4096)
        {
            total = 0d;
            for (int index = 0; index < quantity; index++) total += FeeAt(index);
        }
        else if (additionalFee >= cap || increase == 0f) total = (double)quantity * FirstFee;
        else
        {
            // rising counts the workers whose fee is still below cap. For example, base 100,
            // additional 10, increase 5 and cap 20 give rising 2, so the total is 2×110 + 5 +
            // 2×120 = 465, matching the four fees 110, 115, 120 and 120.
            double rising = Math.Min(quantity, Math.Ceiling(((double)cap - additionalFee) / increase));
            total = rising * ((double)baseFee + additionalFee) + increase * rising * (rising - 1d) / 2d + (quantity - rising) * ((double)baseFee + cap);
        }
        if (total > float.MaxValue) throw new InvalidOperationException(L.T("error.hire.total"));
        Total = (float)total;
    }

    public int Quantity { get; }
    public float Total { get; }
    public float DailyWage { get; }
    public float FirstFee => FeeAt(0);
    public bool Varies => Quantity > 1 && FeeAt(Quantity - 1) != FirstFee;

    public float FeeAt(int index)
    {
        if (index < 0 || index >= Quantity) throw new ArgumentOutOfRangeException(nameof(index));
        // An additional fee already at or above cap is kept as it is for every worker rather than
        // being lowered to cap.
        double additional = additionalFee >= cap ? additionalFee : Math.Min(cap, additionalFee + (double)increase * index);
        double fee = baseFee + additional;
        if (fee > float.MaxValue) throw new InvalidOperationException(L.T("error.hire.fee"));
        return (float)fee;
    }
}
