using System;

namespace FourHire.Core;

/// <summary>Morning belongs to the intentional phone action, not passive queue/payday discovery. It settles its own clipboard close before sleep owns the lifecycle.</summary>
public sealed class MorningTransition
{
    private float notBefore = float.NegativeInfinity;
    public bool Pending { get; private set; }

    /// <summary>
    /// Begin while pending keeps the current wait.
    /// </summary>
    public void Begin() { if (!Pending) { Pending = true; notBefore = float.NegativeInfinity; } }
    public void Reset() { Pending = false; notBefore = float.NegativeInfinity; }

    public void Tick(float now, IMorningSurface surface)
    {
        // Non-finite times and ticks before the settle deadline do nothing.
        if (!Pending || !float.IsFinite(now) || now < notBefore) return;
        // An open clipboard is closed first; sleep waits for it to settle.
        if (surface.ClipboardOpen) { surface.CloseClipboard(); notBefore = now + SettleTime(surface.ClipboardCloseTime); return; }
        if (surface.ClipboardEquipped) { surface.PutAwayClipboard(); notBefore = now + SettleTime(surface.ClipboardCloseTime); return; }
        // Pending is cleared before sleep starts so a later tick cannot start it twice.
        Pending = false;
        surface.StartSleep();
    }

    /// <summary>
    /// Wait is the close time capped to 0..2 plus 0.05, at least 0.1; non-finite times use 0.1.
    /// </summary>
    private static float SettleTime(float duration) => float.IsFinite(duration) ? Math.Max(.1f, Math.Clamp(duration, 0f, 2f) + .05f) : .1f;
}
