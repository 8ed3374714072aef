/*
 * Pays wages from a wallet one at a time. PaySelected keeps only selected, active, unpaid wages
 * and refuses if their due sum no longer matches the total shown to the user. It then delegates to
 * Pay, which debits each wage, marks it paid and credits the amount back when the wage cannot be
 * settled.
 */
namespace FourHire.Core;

public enum CreationOutcome { Pending, Completed, Rejected }
public interface IMorningSurface { bool ClipboardOpen { get; } bool ClipboardEquipped { get; } float ClipboardCloseTime { get; } void CloseClipboard(); void PutAwayClipboard(); void StartSleep(); }
public interface IWallet { float Balance { get; } void Debit(float amount, string note); void Credit(float amount, string note); }
public interface IWage { string Name { get; } bool Active { get; } bool Paid { get; } float Amount { get; } void MarkPaid(); }
public enum PaymentSource { Cash, Bank }
public sealed record PaymentReceipt(int Count, float Spent, string? Error = null);

public static class WagePayments
{
    public static PaymentReceipt PaySelected(IEnumerable<(string PropertyId, IWage Wage)> candidates, ISet<string> selectedIds, IWallet wallet, float displayedTotal)
    {
        // A property listed twice contributes only its first wage, so it cannot be paid twice.
        var eligible = candidates.Where(x => selectedIds.Contains(x.PropertyId)).GroupBy(x => x.PropertyId).Select(g => g.First().Wage).Where(w => w.Active && !w.Paid).ToArray();
        float due;
        try { due = PaymentPolicy.Due(eligible.Select(w => (w.Amount, w.Paid, !w.Active))); }
        catch (Exception e) { return new(0, 0, e.Message); }
        // A tolerance under one cent absorbs float rounding; any larger gap means the selection
        // changed after it was displayed.
        if (!float.IsFinite(displayedTotal) || Math.Abs(due - displayedTotal) > 0.009f) return new(0, 0, L.T("payment.selection.changed"));
        return Pay(eligible, wallet);
    }

    public static PaymentReceipt Pay(IEnumerable<IWage> candidates, IWallet wallet)
    {
        var eligible = candidates.Where(w => w.Active && !w.Paid).ToArray();
        float due;
        try { due = PaymentPolicy.Due(eligible.Select(w => (w.Amount, w.Paid, !w.Active))); }
        catch (Exception e) { return new(0, 0, e.Message); }
        // An unaffordable total fails up front, so no wage is paid.
        if (!PaymentPolicy.CanAfford(wallet.Balance, due)) return new(0, 0, L.T("error.insufficient"));
        var paid = 0; float total = 0;
        foreach (var wage in eligible)
        {
            if (!wage.Active || wage.Paid) continue;
            var amount = wage.Amount;
            if (!PaymentPolicy.CanAfford(wallet.Balance, amount)) return new(paid, total, L.T("error.insufficient"));
            try { wallet.Debit(amount, wage.Name); } catch (Exception e) { throw new InvalidOperationException(L.T("error.debit"), e); }
            // The wage may have changed during the debit, so the money is returned and the wage
            // skipped.
            if (!wage.Active || wage.Paid) { wallet.Credit(amount, wage.Name); continue; }
            try { wage.MarkPaid(); if (!wage.Paid) throw new InvalidOperationException(L.T("error.wage.unconfirmed")); }
            catch (Exception e) { if (wage.Paid) { paid++; total += amount; } else wallet.Credit(amount, wage.Name); return new(paid, total, e.Message); }
            paid++; total += amount;
        }
        return new(paid, total);
    }
}
