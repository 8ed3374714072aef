/*
 * Defines the mod's MelonPreferences entries in 4Hire.cfg in the user data directory and keeps
 * them in step with the file and the phone view. Initialize must run first: it reads legacy
 * housing keys from the raw TOML, creates the entries, loads and resaves the file, records its
 * write time and subscribes each entry's change event. Changes reach the view two ways: the change
 * event raises an interlocked flag that Poll consumes each frame, and Poll rereads the file when
 * its write time differs from the last one seen, checking every two seconds. Save records its own
 * write time so Poll does not reload it. Payment and HiringPayment turn the source strings into a
 * PaymentSource or throw a localized error.
 */
using FourHire.UI;
using FourHire.Core;
using MelonLoader;
using Tomlet;
using Tomlet.Models;
using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace FourHire.Runtime;

/// <summary>
/// Every preference lives in UserData/4Hire.cfg so it is easy to edit outside the game.
/// </summary>
internal static class Settings
{
    internal static MelonPreferences_Category Category = null!;
    internal static MelonPreferences_Entry<string> WagePaymentSource = null!;
    internal static MelonPreferences_Entry<string> HirePaymentSource = null!;
    internal static MelonPreferences_Entry<string> Language = null!;
    internal static MelonPreferences_Entry<bool> AutoPay = null!;
    internal static MelonPreferences_Entry<bool> Housing = null!;
    internal static MelonPreferences_Entry<bool> Overnight = null!;
    internal static MelonPreferences_Entry<KeyCode> OpenKey = null!;
    internal static string FilePath = "";
    internal static bool HomeRequired => Housing.Value;
    /// <summary>
    /// Last write time seen for the file, from Initialize, Save or a successful reload.
    /// </summary>
    private static DateTime stamp;
    private static float nextCheck;
    /// <summary>
    /// An int for Interlocked: 1 means some entry changed since the last Poll.
    /// </summary>
    private static int refreshPending;
    /// <summary>
    /// Ignores the old and new values and only raises the flag; it is one shared instance, so
    /// Shutdown can unsubscribe the same delegate.
    /// </summary>
    private static readonly LemonAction<object, object> PreferenceChanged = (_, _) => Interlocked.Exchange(ref refreshPending, 1);

    internal static void Initialize()
    {
        // Must be set before ReadHousingUpgradeDefault, which reads this path.
        FilePath = Path.Combine(MelonLoader.Utils.MelonEnvironment.UserDataDirectory, "4Hire.cfg");
        // Read from the raw file before the category loads and rewrites it with the new key.
        bool housingRequirementsExisted = ReadHousingUpgradeDefault();
        Category = MelonPreferences.CreateCategory("4Hire", "4Hire");
        Category.SetFilePath(FilePath, false, false);
        WagePaymentSource = Category.CreateEntry("WagePaymentSource", "Bank", "Wage payment source (Cash / Bank)",
            "Cash or Bank. Applies to BOTH manual wage payments and automatic wages. Invalid values stop payments.");
        HirePaymentSource = Category.CreateEntry("HirePaymentSource", "Bank", "Hiring payment source (Cash / Bank)",
            "Cash or Bank for employee signing fees. Defaults to Bank, independently of wage payments. Invalid values stop hiring.");
        Language = Category.CreateEntry("Language", "English", "Language / Idioma (English / Español)",
            "English (en) or Spanish / Español (es). Both packs are included. Changes refresh the 4Hire interface without restarting; unknown values use English.", false, false);
        AutoPay = Category.CreateEntry("AutoPayWages", false, "Autopay wages",
            "Pay unpaid employees from WagePaymentSource after loading and after each normal wake-up routine.");
        Housing = Category.CreateEntry("RequireBedsAndLockers", true, "Beds & lockers required",
            "One shared requirement for employee housing. Disable to allow employees to work without an assigned bed or locker. Existing assignments are preserved.");
        Overnight = Category.CreateEntry("Enable24HourOperation", false, "24/7 operation",
            "Continue workers, plants and the clock past 4 AM. At the normal wake-up time run the game's normal sleep/new-day flow.");
        OpenKey = Category.CreateEntry("OpenKey", KeyCode.F8, "Open 4Hire",
            "Keyboard shortcut, in addition to the phone icon. Choose another Unity key name to avoid shared bindings, or None to disable the shortcut.");
        // Values stored in the file replace the defaults given above.
        Category.LoadFromFile(false);
        L.Use(Language.Value);
        // Only when the file had both legacy keys false and no new key; the file's value or the
        // default is kept otherwise.
        if (!housingRequirementsExisted) Housing.Value = false;
        // Writes every entry, including new ones, and the write time is taken right after so Poll
        // does not treat this save as an outside edit.
        Category.SaveToFile(false);
        stamp = File.GetLastWriteTimeUtc(FilePath);
        // Subscribed after the load and the housing adjustment, so those initial values raise no
        // refresh.
        foreach (MelonPreferences_Entry entry in Category.Entries)
            entry.OnEntryValueChangedUntyped.Subscribe(PreferenceChanged);
    }

    private static bool ReadHousingUpgradeDefault()
    {
        // No file yet: the requirement keeps its default.
        if (!File.Exists(FilePath)) return true;
        try
        {
            if (new TomlParser().Parse(File.ReadAllText(FilePath)).TryGetValue("4Hire", out TomlValue section)
                && section is TomlTable settings)
            {
                // The new key wins; its stored value comes from LoadFromFile later.
                if (settings.ContainsKey("RequireBedsAndLockers")) return true;
                // Example: RequireBeds = false and RequireLockers = false returns false; if either
                // is true, missing or not a boolean, it returns true.
                bool beds = settings.TryGetValue("RequireBeds", out TomlValue legacyBeds) && legacyBeds is TomlBoolean { Value: false };
                bool lockers = settings.TryGetValue("RequireLockers", out TomlValue legacyLockers) && legacyLockers is TomlBoolean { Value: false };
                return !(beds && lockers);
            }
        }
        catch (Exception exception)
        {
            Main.Log.Warning("Could not read legacy housing preferences; the housing requirement defaults on. " + exception.Message);
            return true;
        }
        // Reached when the file has no 4Hire table.
        return true;
    }

    internal static void Save()
    {
        Category.SaveToFile(false);
        stamp = File.GetLastWriteTimeUtc(FilePath);
        ApplyLanguage();
        PhoneView.Instance?.Refresh();
    }

    internal static void Poll()
    {
        // Reading and clearing happen in one step; a change after this line raises the flag again
        // for the next Poll.
        if (Interlocked.Exchange(ref refreshPending, 0) != 0)
        {
            ApplyLanguage();
            PhoneView.Instance?.Refresh();
        }
        // The file check is throttled to every two seconds, independently of the flag.
        if (Time.realtimeSinceStartup < nextCheck) return;
        nextCheck = Time.realtimeSinceStartup + 2f;
        if (!File.Exists(FilePath)) return;
        DateTime current = File.GetLastWriteTimeUtc(FilePath);
        // Any different time, earlier or later, triggers a reload.
        if (current == stamp) return;
        try
        {
            Category.LoadFromFile(false);
            // Updated only after a successful load; a failed load is tried again at the next
            // check.
            stamp = current;
            ApplyLanguage();
            PhoneView.Instance?.Refresh();
        }
        catch (Exception exception) { Main.Log.Warning("Could not reload 4Hire.cfg: " + exception.Message); }
    }

    internal static void Shutdown()
    {
        // Null when Initialize never ran.
        if (Category == null) return;
        foreach (MelonPreferences_Entry entry in Category.Entries)
            entry.OnEntryValueChangedUntyped.Unsubscribe(PreferenceChanged);
        Interlocked.Exchange(ref refreshPending, 0);
    }
    private static void ApplyLanguage()
    {
        // The view is only told about a language change when L.Use returns true.
        if (L.Use(Language.Value)) PhoneView.Instance?.LanguageChanged();
    }
    /// <summary>
    /// An invalid source throws here; Main turns payment exceptions into the notice shown to the
    /// player.
    /// </summary>
    internal static PaymentSource Payment() =>
        PaymentPolicy.TrySource(WagePaymentSource.Value, out PaymentSource source) ? source : throw new InvalidOperationException(L.T("error.wage.source"));
    internal static PaymentSource HiringPayment() =>
        PaymentPolicy.TrySource(HirePaymentSource.Value, out PaymentSource source) ? source : throw new InvalidOperationException(L.T("error.hire.source"));
}
