namespace FourHire.Core;

/// <summary>Back policy: only a secondary exit from the working game may return Home.</summary>
public static class PhoneBackNavigation
{
    /// <summary>
    /// Every condition must hold; a single failure keeps Back from returning Home.
    /// </summary>
    public static bool ReturnHome(bool appOpen, bool phoneOpen, bool ownsScreen, bool secondaryExit, bool alreadyUsed, bool gameReady, bool sleeping)
        => appOpen && phoneOpen && ownsScreen && secondaryExit && !alreadyUsed && gameReady && !sleeping;
}
