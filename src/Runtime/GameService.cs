/*
 * Connects hiring, wage payment and staff transfers to the game's native money and employee
 * managers, and only acts on a loaded game where this instance is the server. Sites() takes a
 * snapshot of owned properties and their non-fired employees as Site and Worker records, and Pay,
 * Hire and Transfer look these up by id. Hire and Transfer only store a pending batch in static
 * fields. Each call to TickWorkerChanges then closes a transfer, or moves a hire on by one
 * employee: debit the fee, send the native create request, and wait for the Harmony hooks or the
 * roster to confirm it. While a batch exists, WorkersBusy blocks new ones, and ResetWorkerChanges
 * drops both batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Il2CppFishNet;
using HarmonyLib;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Employees;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.NPCs.CharacterClasses;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Property;
using Il2CppScheduleOne.Variables;
using FourHire.Core;
using FourHire.UI;

namespace FourHire.Runtime;

static class GameService
{
    // Display names, paired by index with the native roles used to create
    // employees.
    internal static string[] Roles = { "Botanist", "Handler", "Chemist", "Cleaner" };
    /// <summary>
    /// Indexed by the same role integers as Roles, so the display name "Handler" creates a
    /// Packager; every role index is checked against this array's length.
    /// </summary>
    static readonly EEmployeeType[] NativeRoles = { EEmployeeType.Botanist, EEmployeeType.Packager, EEmployeeType.Chemist, EEmployeeType.Cleaner };
    /// <summary>
    /// Guards against a second payment starting while one is in progress; it is set only after the
    /// early returns and cleared in PayWages' finally block.
    /// </summary>
    static bool paying;
    /// <summary>
    /// True only while CreateNewEmployee runs, so the RPC prefix binds a guid to the receipt only
    /// for requests this class sends.
    /// </summary>
    static bool dispatchingHire;
    /// <summary>
    /// At most one hire batch exists at a time; null means no hire is in progress.
    /// </summary>
    static HiringBatch hiring;
    static TransferBatch transferring;

    /// <summary>
    /// Count is the number of confirmed hires, Spent is the sum of their fees, and Fee is the
    /// amount debited for the request in flight. Receipt is non-null only while a request is
    /// outstanding.
    /// </summary>
    sealed class HiringBatch
    {
        internal readonly Site Site;
        internal readonly int Role;
        internal readonly HiringQuote Quote;
        internal readonly PaymentSource Source;
        internal int Count;
        internal float Spent, Fee, RequestedAt;
        internal bool Warned;
        internal CreationReceipt Receipt;

        public HiringBatch(Site site, int role, HiringQuote quote, PaymentSource source)
        {
            Site = site; Role = role; Quote = quote; Source = source;
        }
    }

    sealed record TransferBatch(Site Destination, List<Worker> Workers, float RequestedAt);
    /// <summary>
    /// Adapts a payment source to IWallet so WagePayments can move money without knowing about bank
    /// or cash; Credit goes through Refund.
    /// </summary>
    sealed class NativeWallet : IWallet
    {
        PaymentSource source;
        public NativeWallet(PaymentSource source) { this.source = source; }
        public float Balance => GameService.Balance(source);
        public void Debit(float amount, string note) => GameService.Debit(source, amount, note);
        public void Credit(float amount, string note) => GameService.Refund(source, amount, note);
    }
    /// <summary>
    /// Adapts a Worker to IWage; a destroyed native employee counts as inactive and already paid,
    /// so it is not charged.
    /// </summary>
    sealed class NativeWage : IWage
    {
        Worker worker;
        public NativeWage(Worker worker) { this.worker = worker; }
        public string Name => worker.Name;
        public bool Active => worker.Native && !worker.Native.Fired;
        public bool Paid => !worker.Native || worker.Native.PaidForToday;
        public float Amount => worker.Native.DailyWage;
        public void MarkPaid() => worker.Native.PaidForToday = true;
    }

    // Records the identity the server will use for the requested employee.
    [HarmonyPatch(typeof(EmployeeManager), nameof(EmployeeManager.RpcWriter___Server_CreateEmployee_311954683))]
    static class CaptureHireRequest
    {
        [HarmonyPrefix]
        static void Prefix(string guid)
        {
            // The prefix sees the guid being sent to the server; the batch and receipt may be
            // null, hence the null-conditional calls.
            if (dispatchingHire) hiring?.Receipt?.Expect(guid);
        }
    }

    // Reports whether the server created the requested employee.
    [HarmonyPatch(typeof(EmployeeManager), nameof(EmployeeManager.CreateEmployee_Server))]
    static class ConfirmHireRequest
    {
        [HarmonyPostfix]
        static void Postfix(string guid, Employee __result) => hiring?.Receipt?.Observe(guid, __result);
    }

    /// <summary>
    /// New hires and transfers are refused while either batch is pending.
    /// </summary>
    internal static bool WorkersBusy => hiring != null || transferring != null;

    internal static bool IsRequestedTransfer(Employee employee, Property property)
    {
        return transferring != null && transferring.Destination.Native == property &&
            transferring.Workers.Any(w => w.Native == employee);
    }

    internal static bool Ready => LoadManager.InstanceExists && LoadManager.Instance.IsGameLoaded && !LoadManager.Instance.IsLoading &&
        NetworkSingleton<EmployeeManager>.InstanceExists;
    internal static bool Host => InstanceFinder.IsServer;
    internal static MoneyManager Money => NetworkSingleton<MoneyManager>.Instance;
    internal static float Balance(PaymentSource source)
    {
        // Any source other than Bank reads the cash balance.
        return source == PaymentSource.Bank ? Money.onlineBalance : Money.cashBalance;
    }

    internal static List<Site> Sites()
    {
        var sites = new List<Site>();
        if (!Ready) return sites;
        foreach (var property in Property.OwnedProperties)
        {
            // Unity's bool conversion skips destroyed property objects.
            if (!property) continue;
            var employees = new List<Worker>();
            foreach (var employee in property.Employees)
            {
                if (!employee || employee.Fired) continue;
                // The GUID string becomes the Worker id that selection sets and transfer requests
                // match against.
                employees.Add(new Worker(employee.GUID.ToString(), employee.FullName, Role(employee.Type),
                    employee.DailyWage, employee.PaidForToday, employee));
            }
            sites.Add(new Site(property.PropertyCode, property.PropertyName, property.EmployeeCapacity, employees,
                property));
        }
        // Sorted case-insensitively by display name.
        return sites.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Unknown types fall back to the enum name.
    /// </summary>
    internal static string Role(EEmployeeType role) => role switch
    {
        EEmployeeType.Botanist => "Botanist",
        EEmployeeType.Packager => "Handler",
        EEmployeeType.Chemist => "Chemist",
        EEmployeeType.Cleaner => "Cleaner",
        _ => role.ToString()
    };
    internal static Employee Prefab(int role) => NetworkSingleton<EmployeeManager>.Instance.GetEmployeePrefab(NativeRoles[role]);

    internal static HiringQuote HiringPrice(int role, int quantity)
    {
        if (role < 0 || role >= NativeRoles.Length) throw new ArgumentOutOfRangeException(nameof(role));
        var prefab = Prefab(role);
        // Rejects a prefab that is missing or whose type differs from the requested role, so the
        // quote is never built from the wrong employee's fees.
        if (!prefab || prefab.Type != NativeRoles[role])
            throw new InvalidOperationException(L.T("error.prefab"));
        return HiringPricing.Quote(prefab.SigningFee, Fixer.GetAdditionalSigningFee(), prefab.DailyWage,
            quantity, Fixer.ADDITIONAL_SIGNING_FEE_1, Fixer.MAX_SIGNING_FEE);
    }

    internal static string Cash(float amount) => L.Money(amount);
    internal static void RequireHost()
    {
        if (!Ready) throw new InvalidOperationException(L.T("error.load"));
        if (!Host) throw new InvalidOperationException(L.T("error.host"));
    }

    /// <summary>
    /// Affordability is checked before the zero-amount return; bank debits become an online
    /// transaction titled with the wages text unless a title is given, and cash debits change the
    /// cash balance directly.
    /// </summary>
    static void Debit(PaymentSource source, float amount, string note, string title = null)
    {
        if (!PaymentPolicy.CanAfford(Balance(source), amount))
            throw new InvalidOperationException(L.T("error.funds", L.Source(source)));
        if (amount == 0) return;
        if (source == PaymentSource.Bank)
            Money.CreateOnlineTransaction(title ?? L.T("transaction.wages"), -amount, 1f, note);
        else Money.ChangeCashBalance(-amount, true, false);
    }

    /// <summary>
    /// Credits the same source without any balance check; a zero amount does nothing.
    /// </summary>
    static void Refund(PaymentSource source, float amount, string note)
    {
        if (amount == 0) return;
        if (source == PaymentSource.Bank)
            Money.CreateOnlineTransaction(L.T("transaction.refund"), amount, 1f, note);
        else Money.ChangeCashBalance(amount, true, false);
    }

    /// <summary>
    /// A null selection means every worker not yet paid today.
    /// </summary>
    internal static string Pay() => PayWages(null, 0f);
    /// <summary>
    /// Copies the set so later changes by the caller cannot affect the payment.
    /// </summary>
    internal static string PaySelected(ISet<string> employees, float displayedTotal) =>
        PayWages(new HashSet<string>(employees), displayedTotal);

    static string PayWages(ISet<string> employees, float displayedTotal)
    {
        RequireHost();
        if (paying) return L.T("payment.busy");
        var source = Settings.Payment();
        var candidates = Sites().SelectMany(x => x.Workers).ToList();
        // An explicit selection is filtered only by id here; the paid state is not checked on this
        // path.
        candidates = employees is null
            ? candidates.Where(w => !w.Paid).ToList()
            : candidates.Where(w => employees.Contains(w.Id)).ToList();
        if (candidates.Count == 0) return L.T("payment.paid");
        paying = true;
        PaymentReceipt receipt;
        try
        {
            receipt = employees is null
                ? WagePayments.Pay(candidates.Select(w => new NativeWage(w)), new NativeWallet(source))
                : WagePayments.PaySelected(candidates.Select(w => (w.Id, (IWage)new NativeWage(w))), employees,
                    new NativeWallet(source), displayedTotal);
        }
        catch (Exception exception)
        {
            // Cash and wage changes are committed one by one. Stop automatic
            // retries on a fatal native failure; manual retry remains available.
            Settings.AutoPay.Value = false;
            Settings.Save();
            throw new InvalidOperationException(L.T("payment.interrupted", exception.Message), exception);
        }
        finally
        {
            paying = false;
            // Refreshes in finally so the phone shows any wages committed before a failure.
            PhoneView.Instance?.Refresh();
        }
        var result = L.T("payment.result", L.Workers(receipt.Count), Cash(receipt.Spent), L.Source(source));
        // A partial-payment error reported by the receipt is appended to the summary.
        return receipt.Error is null ? result : result + " " + receipt.Error;
    }

    internal static string Hire(string siteId, int role, int quantity, float displayedTotal)
    {
        RequireHost();
        if (WorkersBusy) throw new InvalidOperationException(L.T("error.employee.busy"));

        Site site = Sites().SingleOrDefault(x => x.Id == siteId) ??
            throw new InvalidOperationException(L.T("error.property"));
        // The quantity must fit the site's free slots in the snapshot; capacity is checked again
        // before each hire.
        if (role < 0 || role >= NativeRoles.Length || quantity < 1 || quantity > site.Free)
            throw new InvalidOperationException(L.T("error.quantity"));
        var quote = HiringPrice(role, quantity);
        // Exact comparison with the total the user saw, so a changed price must be confirmed
        // again.
        if (quote.Total != displayedTotal)
            throw new InvalidOperationException(L.T("error.price.changed"));
        var source = Settings.HiringPayment();
        // Funds are only checked for the whole batch here; each fee is debited later, one hire per
        // tick.
        if (!PaymentPolicy.CanAfford(Balance(source), quote.Total))
            throw new InvalidOperationException(L.T("error.hire.funds", Cash(quote.Total), L.Source(source)));
        // The batch starts with no receipt, so the next tick dispatches the first request.
        hiring = new HiringBatch(site, role, quote, source);
        PhoneView.Instance?.Refresh();
        return L.T("hire.pending", L.Workers(quantity), site.Name);
    }

    internal static void TickWorkerChanges()
    {
        if (!Ready || !Host) return;

        if (transferring is { } transfer)
        {
            int confirmed = transfer.Workers.Count(w => w.Native && w.Native.AssignedProperty == transfer.Destination.Native);
            // A transfer ends when every requested worker reports the destination, or after 10
            // seconds; for example, 2 of 3 confirmed after 10 seconds reports 2 with the
            // unconfirmed note.
            if (confirmed == transfer.Workers.Count || Time.realtimeSinceStartup - transfer.RequestedAt >= 10f)
            {
                transferring = null;
                Report(L.T("move.result", confirmed, L.Workers(transfer.Workers.Count),
                    transfer.Destination.Name) + (confirmed == transfer.Workers.Count
                    ? L.T("move.check") : L.T("move.unconfirmed")));
            }
        }

        // A local copy, because FinishHiring clears the static field while this method still uses
        // the batch.
        var batch = hiring;
        if (batch is null) return;

        try
        {
            if (batch.Receipt is { } receipt)
            {
                if (receipt.Outcome == CreationOutcome.Pending)
                {
                    // An employee with the expected identity on the property's
                    // roster also confirms the hire.
                    foreach (var employee in batch.Site.Native.Employees)
                        if (employee && employee.GUID.ToString().Equals(receipt.Id, StringComparison.OrdinalIgnoreCase))
                            receipt.Observe(receipt.Id, true);

                    if (receipt.Outcome == CreationOutcome.Pending)
                    {
                        // Warns once after 10 seconds but keeps waiting with no time limit, since
                        // the fee is already debited.
                        if (!batch.Warned && Time.realtimeSinceStartup - batch.RequestedAt >= 10f)
                        {
                            batch.Warned = true;
                            Report(L.T("hire.wait"));
                        }
                        return;
                    }
                }
                if (receipt.Outcome == CreationOutcome.Rejected)
                {
                    // Clears the receipt before refunding so the outer catch treats a refund
                    // failure as a request that was not sent.
                    batch.Receipt = null;
                    Refund(batch.Source, batch.Fee, L.T("transaction.hire.note", batch.Site.Name));
                    FinishHiring(batch, L.T("hire.rejected"));
                    return;
                }

                // Any outcome that is neither pending nor rejected counts as a completed hire for
                // the fee already debited.
                batch.Count++; batch.Spent += batch.Fee; batch.Receipt = null;
                if (NetworkSingleton<VariableDatabase>.InstanceExists)
                    NetworkSingleton<VariableDatabase>.Instance.SetVariableValue("ClipboardAcquired", "True", true);
            }

            // Completion is checked before capacity, so a full site after the last hire still
            // reports a normal finish.
            if (batch.Count == batch.Quote.Quantity) { FinishHiring(batch); return; }
            // Rechecked against the live roster because staff can change between ticks.
            if (!batch.Site.Native || batch.Site.Native.Employees.Count >= batch.Site.Native.EmployeeCapacity)
            {
                FinishHiring(batch, L.T("hire.full")); return;
            }
            if (!batch.Site.Native.NPCSpawnPoint)
            {
                FinishHiring(batch, L.T("hire.noarrival")); return;
            }

            // Quotes a single hire and compares it with the batch quote's fee for this position;
            // for example, after 2 confirmed hires it must equal FeeAt(2), otherwise the batch
            // stops rather than charge a different price.
            batch.Fee = HiringPrice(batch.Role, 1).FirstFee;
            if (batch.Fee != batch.Quote.FeeAt(batch.Count))
            {
                FinishHiring(batch, L.T("hire.prices")); return;
            }
            // The debit comes before the request; if funds run short, it throws with no receipt
            // set, and the outer catch ends the batch.
            Debit(batch.Source, batch.Fee, batch.Site.Name + " · " + L.Role(Roles[batch.Role]), L.T("transaction.hiring"));
            // A fresh receipt is created before dispatch so the RPC prefix has somewhere to record
            // the guid.
            batch.Receipt = new CreationReceipt();
            batch.RequestedAt = Time.realtimeSinceStartup;
            batch.Warned = false;
            dispatchingHire = true;
            try { NetworkSingleton<EmployeeManager>.Instance.CreateNewEmployee(batch.Site.Native, NativeRoles[batch.Role]); }
            catch
            {
                // Keep an already sent request pending. Its outcome is resolved
                // through either the server signal or the property's roster.
                if (batch.Receipt.Id.Length == 0) { batch.Receipt = null; Refund(batch.Source, batch.Fee, L.T("transaction.hire.note", batch.Site.Name)); }
                throw;
            }
            finally { dispatchingHire = false; }
        }
        catch (Exception exception)
        {
            // Once a request has gone out, the batch stays pending for later ticks to resolve
            // instead of ending.
            if (batch.Receipt?.Id.Length > 0)
            {
                batch.Warned = true;
                Report(L.T("hire.interrupted", exception.Message));
                return;
            }
            FinishHiring(batch, L.T("hire.stopped", exception.Message));
        }
    }

    /// <summary>
    /// Clears the batch first and appends the optional detail to the summary of confirmed hires and
    /// money spent.
    /// </summary>
    static void FinishHiring(HiringBatch batch, string detail = "")
    {
        hiring = null;
        Report(L.T("hire.result", L.Workers(batch.Count), L.Role(Roles[batch.Role]), batch.Site.Name, Cash(batch.Spent), L.Source(batch.Source)) + detail);
    }
    static void Report(string message)
    {
        PhoneView.Instance?.Notice(message);
        PhoneView.Instance?.Refresh();
    }

    /// <summary>
    /// Forgets both batches and the dispatch flag, and logs a warning if a hire request was still
    /// unresolved.
    /// </summary>
    internal static void ResetWorkerChanges()
    {
        if (hiring?.Receipt != null)
            Main.Log.Warning("Game unloaded with an unresolved hire. Check the saved employee list and account before retrying.");
        hiring = null; transferring = null; dispatchingHire = false;
    }

    internal static string Transfer(string fromId, string toId, ISet<string> selected)
    {
        RequireHost();
        if (WorkersBusy) throw new InvalidOperationException(L.T("error.employee.busy"));
        var sites = Sites();
        var source = sites.SingleOrDefault(x => x.Id == fromId) ?? throw new InvalidOperationException(L.T("error.source"));
        var destination = sites.SingleOrDefault(x => x.Id == toId) ?? throw new InvalidOperationException(L.T("error.destination"));
        var workers = source.Workers.Where(x => selected.Contains(x.Id)).ToList();
        // Checked against the snapshot counts; the live roster is checked again for each worker
        // below.
        if (!CapacityPolicy.TransferAllowed(source.Id, destination.Id, workers.Count, destination.Capacity, destination.Workers.Count))
            throw new InvalidOperationException(L.T("error.transfer"));

        // The native command rejects a request once the host's current staff
        // set reaches the destination cap.
        var requested = new List<Worker>();
        // Registered before any request is sent, and each worker is added to the list just before
        // its SendTransfer call, so IsRequestedTransfer already matches that worker while it is
        // being moved.
        transferring = new TransferBatch(destination, requested, Time.realtimeSinceStartup);
        foreach (var worker in workers)
        {
            var employee = worker.Native;
            // Skips destroyed workers and workers no longer assigned to the source.
            if (!employee || employee.AssignedProperty != source.Native) continue;
            if (destination.Native.Employees.Count >= destination.Native.EmployeeCapacity) break;
            requested.Add(worker);
            employee.SendTransfer(destination.Id);
        }
        // If nothing was sent, the empty batch is dropped so WorkersBusy clears immediately.
        if (requested.Count == 0) { transferring = null; return L.T("move.none"); }
        PhoneView.Instance?.Refresh();
        return L.T("move.pending", L.Workers(requested.Count), destination.Name);
    }
}
