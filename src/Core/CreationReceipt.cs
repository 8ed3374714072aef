using System;

namespace FourHire.Core;

/// <summary>
/// The game decides a hire's money transaction when its NPC is spawned later. This small receipt
/// lets the live creation token say whether that spawn actually happened.
/// </summary>
public sealed class CreationReceipt
{
    public string Id { get; private set; } = "";
    public CreationOutcome Outcome { get; private set; } = CreationOutcome.Pending;
    /// <summary>
    /// Binds the receipt to one request id, compared case-insensitively. Repeating the same id is
    /// allowed; a different id throws.
    /// </summary>
    public void Expect(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) throw new InvalidOperationException("The game's hiring request has no identifier.");
        if (Id.Length > 0 && !string.Equals(Id, id, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("A hiring receipt cannot be reused for another request.");
        Id = id;
    }
    /// <summary>
    /// Only the first matching observation counts; later or mismatched calls return false and leave
    /// Outcome unchanged.
    /// </summary>
    public bool Observe(string id, bool created)
    {
        if (Id.Length == 0 || Outcome != CreationOutcome.Pending || !string.Equals(Id, id, StringComparison.OrdinalIgnoreCase)) return false;
        Outcome = created ? CreationOutcome.Completed : CreationOutcome.Rejected; return true;
    }
}
