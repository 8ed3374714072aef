/*
 * Checks the localisation catalogs against the code that formats them. For English and Spanish,
 * every key in Keys must have non-blank text that string.Format accepts with as many values as its
 * call sites pass, and every value must show in the result. A second test switches to Spanish to
 * check money and weekday text, then switches back; the language lives in the shared L state,
 * which is why the class sits in the Mod collection.
 */
using FourHire.Core;
using Xunit;

namespace FourHire.Tests;

[Collection("Mod")]
public class LanguageTests
{
    // Keys by how many values their call sites pass (index = value count).
    private static readonly string[] Keys =
    [
        "back capacity.full capacity.one change destination.choose done error.debit error.destination error.employee.busy " +
        "error.hire.fee error.hire.source error.hire.total error.host error.insufficient error.load error.prefab " +
        "error.price.changed error.price.invalid error.property error.quantity error.source error.transfer error.wage.invalid " +
        "error.wage.source error.wage.total error.wage.unconfirmed hire.full hire.noarrival hire.prices hire.rejected " +
        "hire.title hire.wait home move.check move.from move.none move.title move.unconfirmed nav.hire nav.move nav.rules " +
        "network network.empty network.empty.detail payment.busy payment.paid payment.selection.changed picker.property " +
        "properties.all role.botanist role.chemist role.cleaner role.handler rules.active rules.housing rules.morning " +
        "rules.night rules.operation rules.past4 rules.wake source.bank source.cash transaction.hiring transaction.refund " +
        "transaction.wages wages wages.caption wages.caption.selected wages.chart.small wages.choose wages.clear wages.empty " +
        "wages.paid.today wages.select.unpaid status.monday status.tuesday status.wednesday status.thursday status.friday " +
        "status.saturday status.sunday",
        "daily error.funds free.one free.many hire.interrupted hire.price.each hire.price.from hire.stopped move.action " +
        "payment.interrupted picker.due properties.one properties.many transaction.hire.note wages.auto wages.chart.share " +
        "wages.chart.share.selected wages.daily wages.filter wages.manual wages.pay wages.selected wages.unpaid workers.one workers.many",
        "error.hire.funds hire.pending hire.summary move.pending network.summary wages.pay.selected wages.review",
        "hire.action move.result payment.result",
        "",
        "hire.result",
    ];

    [Theory]
    [InlineData("en")]
    [InlineData("es")]
    public void EveryKeyHasAFormatForItsValues(string language)
    {
        var catalog = L.Catalog(language);
        // The array index is the value count, so count runs from 0 to 5; entry 4 is empty, and
        // RemoveEmptyEntries turns it into no keys rather than one blank key that would fail the
        // lookup.
        for (int count = 0; count < Keys.Length; count++)
            foreach (string key in Keys[count].Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                Assert.True(catalog.TryGetValue(key, out string text) && !string.IsNullOrWhiteSpace(text), language + ": " + key);
                // Each value is a marker such as <0>. A text naming an index at or past count
                // makes string.Format throw, and a text that drops an index fails the Contains
                // below; hire.result, for example, gets <0> to <4>, and all five must appear.
                string formatted = string.Format(text, Enumerable.Range(0, count).Select(i => (object)$"<{i}>").ToArray());
                for (int i = 0; i < count; i++) Assert.Contains($"<{i}>", formatted);
            }
    }

    [Fact]
    public void SpanishFormatsMoneyAndWeekdays()
    {
        try
        {
            L.Use("es");
            // Spanish groups thousands with a period and puts a comma before the decimals, so
            // 1234.5 becomes $1.234,50.
            Assert.Equal("$1.234,50", L.Money(1234.5f));
            Assert.Equal("Lunes 9:00 PM", L.PhoneStatus("Monday 9:00 PM"));
        }
        finally { L.Use("en"); }
    }
}
