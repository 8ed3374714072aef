namespace FourHire.Core;

/// <summary>Classic and modern Input are independent; simultaneous true readings produce one edge.</summary>
public sealed class KeyPressLatch
{
    private int previousKey = -1;
    private bool wasHeld;

    public bool Poll(int key, bool classicHeld, bool modernHeld)
    {
        // Key zero never counts as held, whichever input reports it.
        bool held = key != 0 && (classicHeld || modernHeld);
        // A press is a rising edge, or a change to another key while holding.
        bool pressed = held && (previousKey != key || !wasHeld);
        previousKey = key;
        wasHeld = held;
        return pressed;
    }
}
