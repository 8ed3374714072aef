/*
 * Loads the English and Spanish string catalogs from embedded JSON resources the first time the
 * class is used, and keeps the active language as shared static state. Use switches the language
 * through Resolve, and T and the helpers read it on each call. T takes the active catalog's entry,
 * falls back to English when that entry is missing or blank, and then falls back to the key
 * itself. It formats arguments with a culture that changes only the group and decimal separators.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace FourHire.Core;

/// <summary>Immutable culture-owned UI catalog.</summary>
public static class L
{
    /// <summary>
    /// A missing or unreadable resource makes Read throw here, during type initialization, so the
    /// first use of L fails.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> English = Read("en");
    private static readonly IReadOnlyDictionary<string, string> Spanish = Read("es");
    private static readonly CultureInfo EnglishCulture = CreateCulture(false), SpanishCulture = CreateCulture(true);
    private static readonly Regex DayNames = new(@"\b(Monday|Tuesday|Wednesday|Thursday|Friday|Saturday|Sunday)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    public static string Language { get; private set; } = "en";
    public static CultureInfo Culture => Language == "es" ? SpanishCulture : EnglishCulture;

    public static string Resolve(string? value)
    {
        // Case, surrounding spaces and underscores are normalized, so " ES_mx " becomes "es-mx"
        // and resolves to "es"; anything unrecognized, including null, resolves to "en".
        string key = (value ?? "").Trim().ToLowerInvariant().Replace('_', '-');
        return key is "es" or "spanish" or "español" or "espanol" || key.StartsWith("es-", StringComparison.Ordinal) ? "es" : "en";
    }

    public static bool Use(string? value)
    {
        string next = Resolve(value);
        // Returns true only when the active language actually changed.
        if (Language == next) return false;
        Language = next;
        return true;
    }

    public static IReadOnlyDictionary<string, string> Catalog(string language) => Resolve(language) == "es" ? Spanish : English;

    public static string T(string key, params object[] values)
    {
        string format = ((Language == "es" ? Spanish : English).TryGetValue(key, out string? value) && !string.IsNullOrWhiteSpace(value)) ? value : English.TryGetValue(key, out string? fallback) ? fallback : key;
        if (values.Length == 0) return format;
        // If the chosen format throws FormatException, the English format is tried with the
        // English culture; if that also fails, the raw English format is returned, or the key when
        // English has no entry.
        try { return string.Format(Culture, format, values); }
        catch (FormatException)
        {
            if (!English.TryGetValue(key, out string? englishFormat)) return key;
            try { return string.Format(EnglishCulture, englishFormat, values); }
            catch (FormatException) { return englishFormat; }
        }
    }

    public static string Workers(int count) => T(count == 1 ? "workers.one" : "workers.many", count);
    public static string Properties(int count) => T(count == 1 ? "properties.one" : "properties.many", count);
    public static string Free(int count) => T(count == 1 ? "free.one" : "free.many", count);
    /// <summary>
    /// Only in Spanish, each English day name in any case is replaced by its status entry, so
    /// "Monday" looks up "status.monday".
    /// </summary>
    public static string PhoneStatus(string value) => Language == "es" ? DayNames.Replace(value, match => T("status." + match.Value.ToLowerInvariant())) : value;
    /// <summary>
    /// Whole amounts show no decimals and all others show two, so 1234.5 in Spanish gives
    /// "$1.234,50".
    /// </summary>
    public static string Money(float amount) => "$" + amount.ToString(amount == MathF.Truncate(amount) ? "N0" : "N2", Culture);

    public static string Source(string value) => PaymentPolicy.TrySource(value, out PaymentSource source) ? Source(source) : value.Trim();
    public static string Source(PaymentSource source) => T(source == PaymentSource.Bank ? "source.bank" : "source.cash");
    public static string Role(string value) => value.ToLowerInvariant() switch
    {
        "botanist" => T("role.botanist"),
        "handler" => T("role.handler"),
        "chemist" => T("role.chemist"),
        "cleaner" => T("role.cleaner"),
        _ => value
    };

    private static CultureInfo CreateCulture(bool spanish)
    {
        CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        // The clone keeps every invariant setting except these two separators, and ReadOnly then
        // freezes it for shared use.
        culture.NumberFormat.NumberGroupSeparator = spanish ? "." : ",";
        culture.NumberFormat.NumberDecimalSeparator = spanish ? "," : ".";
        return CultureInfo.ReadOnly(culture);
    }
    private static IReadOnlyDictionary<string, string> Read(string code)
    {
        using Stream stream = typeof(L).Assembly.GetManifestResourceStream($"FourHire.Languages.{code}.json") ?? throw new InvalidOperationException("Missing 4Hire language pack: " + code);
        return new ReadOnlyDictionary<string, string>(JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? throw new InvalidOperationException("Invalid 4Hire language pack: " + code));
    }
}
