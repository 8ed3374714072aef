/*
 * Unit tests for the mod's pure decision rules in FourHire.Core: each test feeds plain numbers,
 * strings or flags and checks hand-worked results, and no session is started. The morning
 * transition tests drive MorningTransition through Surface, a fake that records each clipboard and
 * sleep call in order. Some expected strings come from L.T, so the class sits in the Mod
 * collection and does not run beside tests that switch the shared language.
 */
using FourHire.Core;
using Xunit;

namespace FourHire.Tests;

[Collection("Mod")]
public sealed class PolicyTests
{
    /// <summary>
    /// Parsing trims spaces and ignores case; an unknown or null value returns false and sets the
    /// out value to Bank.
    /// </summary>
    [Theory]
    [InlineData(" cash ", true, PaymentSource.Cash)]
    [InlineData("BANK", true, PaymentSource.Bank)]
    [InlineData("card", false, PaymentSource.Bank)]
    [InlineData(null, false, PaymentSource.Bank)]
    public void TrySourceRecognisesOnlyCashAndBank(string value, bool known, PaymentSource expected)
    {
        Assert.Equal(known, PaymentPolicy.TrySource(value, out var source));
        Assert.Equal(expected, source);
    }

    /// <summary>
    /// Equal cost is affordable; a cost just over the balance, a NaN balance or a negative cost is
    /// not.
    /// </summary>
    [Theory]
    [InlineData(10f, 10f, true)]
    [InlineData(10f, 10.01f, false)]
    [InlineData(float.NaN, 1f, false)]
    [InlineData(10f, -1f, false)]
    public void CanAffordNeedsValidAmountsWithinTheBalance(float balance, float cost, bool expected)
        => Assert.Equal(expected, PaymentPolicy.CanAfford(balance, cost));

    [Fact]
    public void DueSkipsOwnersAndResignedBeforeValidatingAndFailsOnBadWagesOrTotals()
    {
        // The entries with the second or third flag set are skipped before their wage is checked,
        // so their NaN and -1 don't throw; 5 + 2.5 = 7.5.
        Assert.Equal(7.5f, PaymentPolicy.Due([(float.NaN, true, false), (-1f, false, true), (5f, false, false), (2.5f, false, false)]));
        Assert.Equal(L.T("error.wage.invalid"), Assert.Throws<InvalidOperationException>(() => PaymentPolicy.Due([(1f, false, false), (float.NaN, false, false)])).Message);
        // Two float.MaxValue wages add up to infinity, which is reported as a bad total, not a bad
        // wage.
        Assert.Equal(L.T("error.wage.total"), Assert.Throws<InvalidOperationException>(() => PaymentPolicy.Due([(float.MaxValue, false, false), (float.MaxValue, false, false)])).Message);
    }

    /// <summary>
    /// 1260 fails because its minutes are 60; 2400 is past the day.
    /// </summary>
    [Theory]
    [InlineData(0, true)]
    [InlineData(2359, true)]
    [InlineData(2400, false)]
    [InlineData(1260, false)]
    [InlineData(-1, false)]
    public void ClockValidAcceptsOnlyHhmmTimesOfOneDay(int time, bool valid) => Assert.Equal(valid, ClockPolicy.Valid(time));

    /// <summary>
    /// 2359 wraps to 0, and 1259 carries the minute into the hour to give 1300.
    /// </summary>
    [Theory]
    [InlineData(2359, 0)]
    [InlineData(1259, 1300)]
    public void ClockNextAddsOneMinute(int time, int next) => Assert.Equal(next, ClockPolicy.Next(time));

    [Fact]
    public void ClockNextRejectsInvalidTimes() => Assert.Throws<ArgumentOutOfRangeException>(() => ClockPolicy.Next(1260));

    /// <summary>
    /// True from 400 up to, but not including, the wake time; a wake time that is not a valid hhmm
    /// time, such as 1260, gives false.
    /// </summary>
    [Theory]
    [InlineData(400, 700, true)]
    [InlineData(659, 700, true)]
    [InlineData(700, 700, false)]
    [InlineData(359, 700, false)]
    [InlineData(500, 1260, false)]
    public void ExtendedNightRunsFromFourUntilWake(int time, int wake, bool expected) => Assert.Equal(expected, ClockPolicy.ExtendedNight(time, wake));

    [Fact]
    public void MorningGateReportsEachArmedDawnCrossingOnce()
    {
        // 500 on day 1 arms the gate, and reaching 700 fires it. Later times on the same day,
        // before or after dawn, don't fire again. Day 2 needs a new pre-dawn observation (600)
        // before 701 fires.
        var gate = new MorningGate();
        Assert.False(gate.Observe(1, 500, 700, false));
        Assert.True(gate.Observe(1, 700, 700, false));
        Assert.False(gate.Observe(1, 600, 700, false));
        Assert.False(gate.Observe(1, 710, 700, false));
        Assert.False(gate.Observe(2, 600, 700, false));
        Assert.True(gate.Observe(2, 701, 700, false));
    }

    [Fact]
    public void MorningGateNeverFiresWhenLoadingIntoDaylight()
    {
        var gate = new MorningGate();
        // Loading at 900 leaves the gate unarmed. Arming on day 1 at 600 does not carry to day 2.
        // After Reset, a first observation made while sleeping does not arm, and Reset also clears
        // the arming at 600.
        Assert.False(gate.Observe(1, 900, 700, false));
        Assert.False(gate.Observe(1, 901, 700, false));
        gate.Observe(1, 600, 700, false);
        Assert.False(gate.Observe(2, 700, 700, false));
        gate.Reset();
        gate.Observe(3, 500, 700, true);
        Assert.False(gate.Observe(3, 700, 700, false));
        gate.Observe(3, 600, 700, false);
        gate.Reset();
        Assert.False(gate.Observe(1, 700, 700, false));
    }

    [Fact]
    public void MorningGateHonoursSleepingAndSlept()
    {
        var gate = new MorningGate();
        gate.Observe(1, 500, 700, false);
        // Sleeping after the gate is armed doesn't disarm it, so 700 still fires.
        Assert.False(gate.Observe(1, 600, 700, true));
        Assert.True(gate.Observe(1, 700, 700, false));
        gate.Observe(2, 500, 700, false);
        // A crossing made while asleep does not fire, and it is not reported later at 710.
        Assert.False(gate.Observe(2, 700, 700, true));
        Assert.False(gate.Observe(2, 710, 700, false));
        gate.Observe(3, 500, 700, false);
        // Slept for day 3 keeps that day's crossing from firing, even though the gate was armed.
        gate.Slept(3);
        gate.Observe(3, 600, 700, false);
        Assert.False(gate.Observe(3, 700, 700, false));
    }

    [Theory]
    [InlineData(0.5f, 0.55f)]
    [InlineData(5f, 2.05f)]
    [InlineData(-1f, 0.1f)]
    [InlineData(float.NaN, 0.1f)]
    public void MorningClosesAnOpenClipboardAndWaitsToSettle(float closeTime, float wait)
    {
        // The cases show the wait after closing: 0.5 s of close time gives 0.55 s, 5 s gives 2.05
        // s, and a negative or NaN close time gives 0.1 s.
        var surface = new Surface { Open = true, CloseTime = closeTime };
        var morning = new MorningTransition();
        morning.Begin();
        morning.Tick(10, surface);
        // Just before the wait is over, only the close has happened.
        morning.Tick(10 + wait - 0.01f, surface);
        Assert.Equal("close", string.Join(",", surface.Calls));
        morning.Tick(10 + wait + 0.01f, surface);
        Assert.Equal("close,sleep", string.Join(",", surface.Calls));
    }

    [Fact]
    public void MorningPutsAwayTheClipboardThenSleepsOnce()
    {
        var surface = new Surface { Open = true, Equipped = true, CloseTime = 0.5f };
        var morning = new MorningTransition();
        morning.Begin();
        // NaN and infinite times cause no calls at all.
        morning.Tick(float.NaN, surface);
        morning.Tick(float.PositiveInfinity, surface);
        Assert.Empty(surface.Calls);
        morning.Tick(0, surface);
        morning.Begin();
        morning.Tick(0.5f, surface);
        Assert.Equal(["close"], surface.Calls);
        morning.Tick(0.6f, surface);
        morning.Tick(1, surface);
        morning.Tick(1.2f, surface);
        morning.Tick(5, surface);
        // The order is close, then put the clipboard away because it is still equipped, then
        // sleep. Begin was called twice, yet sleep happens once and nothing is left pending.
        Assert.Equal("close,putaway,sleep", string.Join(",", surface.Calls));
        Assert.False(morning.Pending);
    }

    /// <summary>
    /// The free count is capacity minus count, held between 0 and capacity: 10 − 12 gives 0 and 10
    /// − (−3) gives 10. int.MinValue − 5 also gives 0.
    /// </summary>
    [Theory]
    [InlineData(10, 3, 7)]
    [InlineData(10, 12, 0)]
    [InlineData(10, -3, 10)]
    [InlineData(int.MinValue, 5, 0)]
    public void FreeIsClampedToTheSlotRange(int capacity, int count, int free) => Assert.Equal(free, CapacityPolicy.Free(capacity, count));

    [Theory]
    [InlineData("a", "b", 2, true)]
    [InlineData("a", "a", 1, false)]
    [InlineData("a", "b", 0, false)]
    [InlineData("a", "b", 3, false)]
    public void TransferNeedsAnotherPropertyAndRoom(string from, string to, int selected, bool allowed)
        => Assert.Equal(allowed, CapacityPolicy.TransferAllowed(from, to, selected, 10, 8));

    [Fact]
    public void ReceiptBindsOneIdAndKeepsTheFirstObservation()
    {
        var receipt = new CreationReceipt();
        // Observing before any id is expected reports nothing.
        Assert.False(receipt.Observe("REQ-1", true));
        receipt.Expect("REQ-1");
        // Expecting the same id again, in another case, is accepted; a different id throws.
        receipt.Expect("req-1");
        Assert.Throws<InvalidOperationException>(() => receipt.Expect("REQ-2"));
        Assert.False(receipt.Observe("REQ-2", true));
        // The first observation of the expected id reports true and sets the outcome; a later one
        // reports false and leaves Rejected in place.
        Assert.True(receipt.Observe("req-1", false));
        Assert.False(receipt.Observe("REQ-1", true));
        Assert.Equal(CreationOutcome.Rejected, receipt.Outcome);
    }

    [Fact]
    public void ReceiptRejectsABlankId() => Assert.Throws<InvalidOperationException>(() => new CreationReceipt().Expect(" "));

    [Theory]
    [InlineData(0, 5, 1)]
    [InlineData(7, 5, 5)]
    [InlineData(3, 0, 1)]
    public void QuantityClampsIntoTheFreeRange(int quantity, int free, int expected) => Assert.Equal(expected, HireQuantity.Clamp(quantity, free));

    [Theory]
    [InlineData(1, 1, 0, 1, false)]
    [InlineData(1, 1, 1, 1, false)]
    [InlineData(1, 1, 2, 2, true)]
    [InlineData(9, 1, 5, 5, false)]
    [InlineData(2, -1, 5, 1, true)]
    [InlineData(1, -1, 5, 1, true)]
    [InlineData(3, 0, 5, 3, true)]
    [InlineData(0, 1, 5, 2, false)]
    public void QuantityStepsWithinTheFreeRange(int quantity, int direction, int free, int expected, bool canIncrease)
    {
        Assert.Equal(expected, HireQuantity.Step(quantity, direction, free));
        Assert.Equal(canIncrease, HireQuantity.CanIncrease(quantity, free));
    }

    [Theory]
    [InlineData(0, "capacity.full")]
    [InlineData(-2, "capacity.full")]
    [InlineData(1, "capacity.one")]
    [InlineData(2, null)]
    public void QuantityHintOnlyForFullOrSingleSlot(int free, string key) => Assert.Equal(key == null ? "" : L.T(key), HireQuantity.Hint(free));

    [Fact]
    public void LatchReportsOneEdgePerPressOrKeyChange()
    {
        var latch = new KeyPressLatch();
        // A poll reports true when a flag is on that was not on at the last poll, or when the key
        // changes. Switching between the two flags (65: T,F then F,T) is no new edge. Key 0 never
        // reports, and it clears the held state, so 66 reports again after it.
        Assert.True(latch.Poll(65, true, true));
        Assert.False(latch.Poll(65, true, false));
        Assert.False(latch.Poll(65, false, true));
        Assert.True(latch.Poll(66, false, true));
        Assert.False(latch.Poll(66, false, false));
        Assert.True(latch.Poll(66, true, false));
        Assert.False(latch.Poll(0, true, true));
        Assert.True(latch.Poll(66, true, false));
    }

    [Fact]
    public void BackReturnsHomeOnlyWhenEveryConditionHolds()
    {
        // Only this pattern returns home; flipping any one flag blocks it, so the fifth and
        // seventh flags must be false.
        bool[] ok = [true, true, true, true, false, true, false];
        bool Home(bool[] f) => PhoneBackNavigation.ReturnHome(f[0], f[1], f[2], f[3], f[4], f[5], f[6]);
        Assert.True(Home(ok));
        for (int i = 0; i < ok.Length; i++)
            Assert.False(Home(ok.Select((v, j) => j == i ? !v : v).ToArray()), $"flag {i}");
    }

    /// <summary>
    /// A landscape and a portrait screen of the same size get the same scale; only the orientation
    /// flag differs. A zero width gives scale 0.
    /// </summary>
    [Theory]
    [InlineData(1920f, 1080f, 1.5f, true)]
    [InlineData(1080f, 1920f, 1.5f, false)]
    [InlineData(720f, 720f, 0.6f, false)]
    [InlineData(0f, 100f, 0f, false)]
    public void ViewportFitsTheDesignWithoutStretching(float width, float height, float scale, bool landscape)
        => Assert.Equal((scale, landscape), ViewportPolicy.Fit(width, height));

    [Theory]
    [InlineData("Sweat-Shop", null, "sweatshop")]
    [InlineData("warehouse storage", null, "warehouse")]
    [InlineData("docks", "Barn", "warehouse")]
    [InlineData("Dockside", null, "property")]
    [InlineData("RV", null, "rv")]
    [InlineData("Motor Home", null, "rv")]
    [InlineData("Harvest", null, "property")]
    [InlineData("Homestead", null, "property")]
    [InlineData("x1", "Bungalow", "house")]
    public void PropertyIconUsesKeywordOrderAndExactShortKeys(string code, string name, string icon) => Assert.Equal(icon, PropertyIconPolicy.For(code, name));

    [Fact]
    public void HoverScaleRestartsClampsCapsAndSnaps()
    {
        // A NaN scale restarts from 1; a scale above the cap, here 2, comes back as MaximumScale
        // even with a NaN time step.
        Assert.Equal(RoundHoverPolicy.Next(1, true, 0.016f), RoundHoverPolicy.Next(float.NaN, true, 0.016f));
        Assert.Equal(RoundHoverPolicy.MaximumScale, RoundHoverPolicy.Next(2, false, float.NaN));
        Assert.Equal(1f, RoundHoverPolicy.Next(0.5f, true, 0));
        // A 10 s step grows the scale no more than a 0.1 s step. From 1.0599 the scale snaps to
        // the cap, and 1.00003 shrinking snaps to 1.
        float capped = RoundHoverPolicy.Next(1, true, 10);
        Assert.Equal(RoundHoverPolicy.Next(1, true, 0.1f), capped);
        Assert.InRange(capped, 1.05f, 1.0599f);
        Assert.Equal(RoundHoverPolicy.MaximumScale, RoundHoverPolicy.Next(1.0599f, true, 0.1f));
        Assert.Equal(1f, RoundHoverPolicy.Next(1.00003f, false, 0.016f));
    }

    [Theory]
    [InlineData(50f, 10f, 0f, 0f)]
    [InlineData(108f, 10f, 0f, 0f)]
    [InlineData(109f, 10f, 0f, 0.5f)]
    [InlineData(110f, 10f, 0f, 1f)]
    [InlineData(-3.435f, -3.435f, 0f, 0f)]
    [InlineData(-3.435f, -3.435f, 100f, 0.5f)]
    [InlineData(50f, -9f, 100f, 0.5f)]
    public void ObstacleFadesOutsideTheGapAroundARoundedBox(float x, float y, float radius, float visibility)
        => Assert.Equal(visibility, new DecorationObstacle(0, 0, 100, 20, radius).Visibility(x, y), 0.01f);

    [Theory]
    [InlineData("disc", 0f, 0f, 1f)]
    [InlineData("disc", 1.5f, 0f, 0f)]
    [InlineData("orb-lime", 0f, 0f, 1f)]
    [InlineData("house", 0f, 0.5f, 1f)]
    [InlineData("house", 0f, -0.5f, 0f)]
    [InlineData("unknown", 0f, 0f, 0f)]
    public void RasterCoverage(string kind, float x, float y, float alpha) => Assert.Equal(alpha, PhoneRaster.Sample(kind, x, y).A, 0.001f);

    private sealed class Surface : IMorningSurface
    {
        public bool Open, Equipped;
        public float CloseTime;
        public readonly List<string> Calls = [];
        public bool ClipboardOpen => Open;
        public bool ClipboardEquipped => Equipped;
        public float ClipboardCloseTime => CloseTime;
        /// <summary>
        /// Closing clears Open and putting away clears Equipped, so the transition sees each step
        /// take effect and doesn't repeat it.
        /// </summary>
        public void CloseClipboard() { Calls.Add("close"); Open = false; }
        public void PutAwayClipboard() { Calls.Add("putaway"); Equipped = false; }
        public void StartSleep() => Calls.Add("sleep");
    }
}
