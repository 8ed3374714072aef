// Stand-in for MelonLoader's preferences: categories of typed entries kept in a TOML file through
// Tomlet, with value-change events. Not the real MelonLoader.
using MelonLoader.Utils;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader;

public static class MelonPreferences
{
    /// <summary>
    /// Each call makes a new category and ignores display_name, is_hidden and is_inlined, whereas
    /// MelonLoader hands back the existing category when the identifier is already registered.
    /// </summary>
    public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null, bool is_hidden = false, bool is_inlined = false)
        => new(identifier);
}

public sealed class MelonPreferences_Category
{
    private readonly string identifier;
    private string filePath = Path.Combine(MelonEnvironment.UserDataDirectory, "MelonPreferences.cfg");
    internal MelonPreferences_Category(string identifier) { this.identifier = identifier; }
    public List<MelonPreferences_Entry> Entries { get; } = new();

    /// <summary>
    /// is_hidden and dont_save_default are ignored here, so every entry is saved with its value; in
    /// MelonLoader dont_save_default keeps an entry out of the file while it holds its default.
    /// </summary>
    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null, bool is_hidden = false, bool dont_save_default = false)
    {
        if (Entries.Find(e => e.Identifier == identifier) is MelonPreferences_Entry<T> existing) return existing;
        var entry = new MelonPreferences_Entry<T>(identifier, default_value, display_name ?? identifier, description);
        Entries.Add(entry);
        return entry;
    }

    public void SetFilePath(string filepath, bool autoload = true, bool printmsg = true)
    {
        filePath = filepath;
        if (autoload) LoadFromFile(printmsg);
    }

    /// <summary>Values in the file replace the current ones; keys the file lacks keep theirs. A malformed file throws.</summary>
    public void LoadFromFile(bool printmsg = true)
    {
        if (!File.Exists(filePath)) return;
        if (!new TomlParser().Parse(File.ReadAllText(filePath)).TryGetValue(identifier, out TomlValue section) || section is not TomlTable table) return;
        foreach (var entry in Entries)
            if (table.TryGetValue(entry.Identifier, out TomlValue value)) entry.Load(value);
    }

    /// <summary>
    /// The file is rewritten holding only this category's table, whereas MelonLoader writes every
    /// category that shares the file.
    /// </summary>
    public void SaveToFile(bool printmsg = true)
    {
        var table = new TomlTable();
        foreach (var entry in Entries)
        {
            TomlValue value = entry.Save();
            value.Comments.PrecedingComment = entry.DisplayName + (string.IsNullOrEmpty(entry.Description) ? "" : "\n" + entry.Description);
            table.PutValue(entry.Identifier, value);
        }
        var document = TomlDocument.CreateEmpty();
        document.PutValue(identifier, table);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
        File.WriteAllText(filePath, document.SerializedValue);
    }
}

public abstract class MelonPreferences_Entry
{
    internal MelonPreferences_Entry(string identifier, string displayName, string description)
    { Identifier = identifier; DisplayName = displayName; Description = description; }
    internal string Identifier { get; }
    internal string DisplayName { get; }
    internal string Description { get; }
    public MelonEvent<object, object> OnEntryValueChangedUntyped { get; } = new();
    internal abstract TomlValue Save();
    internal abstract void Load(TomlValue value);
}

public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
{
    private T value;
    internal MelonPreferences_Entry(string identifier, T value, string displayName, string description) : base(identifier, displayName, description) { this.value = value; }

    public T Value
    {
        get => value;
        set
        {
            if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
            T old = this.value;
            this.value = value;
            OnEntryValueChangedUntyped.Invoke(old, value);
        }
    }

    // Enums, such as a KeyCode, are written and read by name.
    internal override TomlValue Save() => typeof(T).IsEnum ? new TomlString(value!.ToString()!) : TomletMain.ValueFrom(typeof(T), value!);

    internal override void Load(TomlValue stored)
    {
        try { Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), stored.StringValue, true) : TomletMain.To<T>(stored); }
        catch (Exception exception) when (exception is ArgumentException or Tomlet.Exceptions.TomlException)
        { Console.WriteLine($"[MelonLoader] [Warning] {Identifier} = {stored.SerializedValue} is not a {typeof(T).Name}; keeping {value}."); }
    }
}
