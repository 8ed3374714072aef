/*
 * Checks hire pricing, the wage pie chart and wage payment through their public entry points,
 * using two in-memory fakes that let each test change state in the middle of a payment. Quote
 * tests cover the rising fee sequence, its total, large quantities and input validation. Chart
 * tests cover rounding to tenths of a percent and which wages are left out. Payment tests trace
 * which wages get debited, when a batch is refused or stopped, and when money is credited back.
 */
using FourHire.Core;
using Xunit;

namespace FourHire.Tests;

/// <summary>
/// xUnit runs tests that share the "Mod" collection one at a time rather than in parallel.
/// </summary>
[Collection("Mod")]
public sealed class PricingAndWageTests
{
    [Fact]
    public void QuoteRaisesEachFeeByTheIncreaseUntilTheCap()
    {
        // Fees start at 100+20=120 and rise by 7 each time. The sixth fee would be 155 but is held
        // at 150, which is the base plus the cap of 50. The wage of 50 does not appear in any fee.
        var quote = HiringPricing.Quote(100, 20, 50, 6, 7, 50);
        Assert.Equal(new[] { 120f, 127f, 134f, 141f, 148f, 150f }, Enumerable.Range(0, 6).Select(quote.FeeAt));
        Assert.Equal(820f, quote.Total);
        Assert.True(quote.Varies);
        // FeeAt accepts indexes from 0 to quantity-1 only.
        Assert.Throws<ArgumentOutOfRangeException>(() => quote.FeeAt(6));
    }

    [Theory]
    [InlineData(80f, 7f, 50f, 3, 180f)]
    [InlineData(20f, 0f, 50f, 3, 120f)]
    public void QuoteKeepsOneFeeWhenNothingRises(float additional, float increase, float cap, int quantity, float fee)
    {
        // In the first row, the added 80 is already above the cap of 50, so the fee stays at 180
        // and is not cut to 150. In the second row, a zero increase keeps every fee at 120.
        var quote = HiringPricing.Quote(100, additional, 0, quantity, increase, cap);
        Assert.False(quote.Varies);
        Assert.All(Enumerable.Range(0, quantity), i => Assert.Equal(fee, quote.FeeAt(i)));
        Assert.Equal(fee * quantity, quote.Total);
    }

    [Theory]
    [InlineData(20f, 7f, 50f)]
    [InlineData(20f, 0.1f, 1000f)]
    [InlineData(80f, 7f, 50f)]
    [InlineData(20f, 0f, 50f)]
    public void QuoteBeyond4096MatchesTheSequentialSum(float additional, float increase, float cap)
    {
        // A quantity of 5000 is past the 4096 in the test name. Total must still agree with a
        // double-precision sum of every FeeAt value to within a relative error of 1e-6.
        var quote = HiringPricing.Quote(100, additional, 0, 5000, increase, cap);
        double sum = Enumerable.Range(0, 5000).Sum(i => (double)quote.FeeAt(i));
        Assert.InRange(Math.Abs(quote.Total - sum) / sum, 0, 1e-6);
    }

    [Theory]
    [InlineData(float.NaN, 0f, 0f, 0f, 0f)]
    [InlineData(0f, -1f, 0f, 0f, 0f)]
    [InlineData(0f, 0f, float.PositiveInfinity, 0f, 0f)]
    [InlineData(0f, 0f, 0f, -0.5f, 0f)]
    [InlineData(0f, 0f, 0f, 0f, float.NaN)]
    public void QuoteRejectsAnyInvalidAmount(float baseFee, float additional, float wage, float increase, float cap)
    {
        // Each row sets exactly one amount to NaN, infinity or a negative number, and each must
        // fail with the same localized message.
        var error = Assert.Throws<InvalidOperationException>(() => HiringPricing.Quote(baseFee, additional, wage, 1, increase, cap));
        Assert.Equal(L.T("error.price.invalid"), error.Message);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(-3)]
    public void QuoteRejectsQuantityBelowOneBeforeAmounts(int quantity)
        => Assert.Throws<ArgumentOutOfRangeException>(() => HiringPricing.Quote(float.NaN, 0, 0, quantity, 0, 0));

    [Theory]
    [InlineData(3)]
    [InlineData(5000)]
    public void QuoteRejectsATotalBeyondFloatRange(int quantity)
    {
        // Three fees of float.MaxValue/2 already overflow a float total, so both quantities must
        // be refused.
        var error = Assert.Throws<InvalidOperationException>(() => HiringPricing.Quote(float.MaxValue / 2, 0, 0, quantity, 0, 0));
        Assert.Equal(L.T("error.hire.total"), error.Message);
    }

    [Fact]
    public void ChartGivesLeftoverTenthsToTheLargestRemaindersAndPlacesSlicesByExactShare()
    {
        // The wages add up to 7. Their exact shares are 142.86, 285.71 and 571.43 tenths, which
        // floor to 142, 285 and 571, a sum of 998. The two leftover tenths go to the two largest
        // remainders, .86 and .71.
        var chart = WageChart.Create([new("a", "A", 1), new("b", "B", 2), new("c", "C", 4)]);
        Assert.Equal(new[] { 143, 286, 571 }, chart.Slices.Select(s => s.PercentTenths));
        // Each slice starts at the running exact share, not at its rounded percentage.
        Assert.Equal(new[] { 0d, 1d / 7, 3d / 7 }, chart.Slices.Select(s => s.Start));
        // Three equal wages give 333.3 each, so one of them receives the single leftover tenth.
        // The test sorts the results because it does not depend on which slice that is.
        Assert.Equal(new[] { 334, 333, 333 }, WageChart.Create([new("a", "A", 5), new("b", "B", 5), new("c", "C", 5)]).Slices.Select(s => s.PercentTenths).OrderDescending());
    }

    [Theory]
    [InlineData(1d)]
    [InlineData(0d)]
    public void ChartSkipsZeroNegativeAndNonFiniteWages(double valid)
    {
        // The entries z, n, x and i stay in the list as empty slices instead of being removed.
        // When valid is 0, the total is 0, so the percentages must add up to 0 and not to 1000.
        var chart = WageChart.Create([new("a", "A", valid), new("z", "Z", 0), new("n", "N", -5), new("x", "X", double.NaN), new("i", "I", double.PositiveInfinity), new("b", "B", valid), new("c", "C", valid)]);
        Assert.Equal(3 * valid, chart.Total);
        Assert.All(chart.Slices.Skip(1).Take(4), s => { Assert.Equal(0, s.PercentTenths); Assert.Equal(0d, s.Daily); });
        Assert.Equal(valid > 0 ? 1000 : 0, chart.Slices.Sum(s => s.PercentTenths));
    }

    [Fact]
    public void ChartRejectsWagesSummingToInfinity()
        => Assert.Throws<ArgumentOutOfRangeException>(() => WageChart.Create([new("a", "A", double.MaxValue), new("b", "B", double.MaxValue)]));

    [Fact]
    public void PaySelectedPaysOnlyTheFirstUnpaidActiveEntryOfEachSelectedProperty()
    {
        Wage first = new(10), duplicate = new(99), paid = new(5) { Paid = true }, inactive = new(7) { Active = false }, unselected = new(20), other = new(3);
        var wallet = new Wallet(100);
        // For property a, only the first entry is paid and the duplicate is skipped. Property b
        // has no unpaid entry and c has no active entry. Property d is not selected. That leaves
        // 10 + 3 = 13, which matches the displayed total of 13.
        var receipt = WagePayments.PaySelected([("a", first), ("a", duplicate), ("b", paid), ("c", inactive), ("d", unselected), ("e", other)],
            new HashSet<string> { "a", "b", "c", "e" }, wallet, 13);
        Assert.Equal(new PaymentReceipt(2, 13), receipt);
        Assert.True(first.Paid && other.Paid);
        Assert.False(duplicate.Paid || unselected.Paid || inactive.Paid);
        Assert.Equal(87, wallet.Balance);
    }

    [Theory]
    [InlineData(10.005f, true)]
    [InlineData(10.01f, false)]
    [InlineData(9.99f, false)]
    [InlineData(float.NaN, false)]
    public void PaySelectedRefusesWhenTheDueTotalDriftedFromTheDisplay(float displayed, bool pays)
    {
        var wallet = new Wallet(100);
        // A gap of 0.005 from the due total of 10 is accepted, a gap of 0.01 in either direction
        // is refused, and NaN never matches. A refusal leaves the wallet untouched.
        var receipt = WagePayments.PaySelected([("a", new Wage(10))], new HashSet<string> { "a" }, wallet, displayed);
        Assert.Equal(pays ? new PaymentReceipt(1, 10) : new PaymentReceipt(0, 0, L.T("payment.selection.changed")), receipt);
        Assert.Equal(pays ? 90 : 100, wallet.Balance);
    }

    [Fact]
    public void PayRefusesTheWholeBatchWhenFundsFallShort()
    {
        var wallet = new Wallet(10);
        // The 12 due is more than the balance of 10. No debit is made, so the funds check happens
        // before any wage is paid.
        Assert.Equal(new PaymentReceipt(0, 0, L.T("error.insufficient")), WagePayments.Pay([new Wage(6), new Wage(6)], wallet));
        Assert.Equal(0, wallet.Debits);
    }

    [Fact]
    public void PayStopsWhenTheBalanceDropsDuringPayment()
    {
        var wallet = new Wallet(12);
        // After the first debit the balance is 6, and the hook takes it down to 1. The second wage
        // of 6 then fails, so the balance is checked again before each debit.
        wallet.OnDebit = () => wallet.Balance -= 5;
        Assert.Equal(new PaymentReceipt(1, 6, L.T("error.insufficient")), WagePayments.Pay([new Wage(6), new Wage(6)], wallet));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PayRefundsAWageSettledDuringTheDebit(bool paidElsewhere)
    {
        Wage flipped = new(10), next = new(4);
        var wallet = new Wallet(100);
        // The hook clears itself so that only the first debit is disturbed. Pay must then credit
        // back that wage's 10 and still pay the next wage of 4.
        wallet.OnDebit = () => { if (paidElsewhere) flipped.Paid = true; else flipped.Active = false; wallet.OnDebit = null; };
        Assert.Equal(new PaymentReceipt(1, 4), WagePayments.Pay([flipped, next], wallet));
        Assert.Equal(96, wallet.Balance);
        Assert.Equal(1, wallet.Credits);
    }

    [Fact]
    public void PayCreditsBackAndStopsWhenPaymentIsNotConfirmed()
    {
        // With Sticks set to false, MarkPaid leaves Paid false. Pay then credits the debit back
        // and stops before reaching the next wage.
        Wage unconfirmed = new(10) { Sticks = false }, next = new(4);
        var wallet = new Wallet(100);
        Assert.Equal(new PaymentReceipt(0, 0, L.T("error.wage.unconfirmed")), WagePayments.Pay([unconfirmed, next], wallet));
        Assert.Equal(100, wallet.Balance);
        Assert.False(next.Paid);
    }

    [Theory]
    [InlineData(float.NaN)]
    [InlineData(-1f)]
    public void PayReportsAnInvalidWageWithoutDebiting(float amount)
    {
        var wallet = new Wallet(100);
        // The invalid wage comes second, yet nothing is debited, so every wage is validated before
        // any money moves.
        Assert.Equal(new PaymentReceipt(0, 0, L.T("error.wage.invalid")), WagePayments.Pay([new Wage(1), new Wage(amount)], wallet));
        Assert.Equal(0, wallet.Debits);
    }

    [Fact]
    public void PayWrapsAFailedDebit()
    {
        // The IOException thrown by Debit must come out as an InvalidOperationException with a
        // localized message.
        var wallet = new Wallet(100) { OnDebit = () => throw new IOException() };
        var error = Assert.Throws<InvalidOperationException>(() => WagePayments.Pay([new Wage(1)], wallet));
        Assert.Equal(L.T("error.debit"), error.Message);
    }

    /// <summary>
    /// A fake wallet that counts debits and credits. OnDebit runs after the balance changes, which
    /// lets a test alter wallet or wage state while a payment is in progress.
    /// </summary>
    private sealed class Wallet(float balance) : IWallet
    {
        public float Balance { get; set; } = balance;
        public int Debits, Credits;
        public Action OnDebit;
        public void Debit(float amount, string note) { Debits++; Balance -= amount; OnDebit?.Invoke(); }
        public void Credit(float amount, string note) { Credits++; Balance += amount; }
    }

    /// <summary>
    /// A fake wage whose Sticks field decides whether MarkPaid actually records the payment.
    /// </summary>
    private sealed class Wage(float amount) : IWage
    {
        public string Name => "worker";
        public bool Active { get; set; } = true;
        public bool Paid { get; set; }
        public bool Sticks = true;
        public float Amount => amount;
        public void MarkPaid() => Paid = Sticks;
    }
}
