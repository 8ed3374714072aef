/*
 * Turns wage entries into chart slices: each daily wage becomes a fraction of the total, a
 * cumulative start offset and a share in tenths of a percent.
 */
namespace FourHire.Core;

public sealed record WageChartSlice(string Id, string Name, double Daily, double Start, double Fraction, int PercentTenths);

public sealed record WageChart(double Total, IReadOnlyList<WageChartSlice> Slices)
{
    // Largest remainder rounding keeps the tenths summing to 1000;
    // skipped zeros cannot absorb a remainder.
    public static WageChart Create(IEnumerable<WageChartEntry> properties)
    {
        // NaN, infinite or negative wages count as zero, so they neither distort the total nor get
        // a share.
        var items = properties.Select(p => p with { Daily = double.IsFinite(p.Daily) && p.Daily > 0 ? p.Daily : 0 }).ToArray();
        var total = items.Sum(p => p.Daily);
        if (!double.IsFinite(total)) throw new ArgumentOutOfRangeException(nameof(properties), "Daily wage total is too large.");
        var fractions = items.Select(p => total > 0 ? p.Daily / total : 0).ToArray();
        var tenths = fractions.Select(f => (int)Math.Floor(f * 1000)).ToArray();
        var remainder = total > 0 ? 1000 - tenths.Sum() : 0;
        // Example: three equal wages floor to 333 each, leaving 1; ties keep input order, so the
        // first becomes 334.
        foreach (var i in Enumerable.Range(0, items.Length).Where(i => fractions[i] > 0).OrderByDescending(i => fractions[i] * 1000 - tenths[i]).Take(remainder)) tenths[i]++;
        double start = 0; var slices = new WageChartSlice[items.Length];
        for (var i = 0; i < items.Length; i++) { var p = items[i]; slices[i] = new(p.Id, p.Name, p.Daily, start, fractions[i], tenths[i]); start += fractions[i]; }
        return new(total, slices);
    }
}
