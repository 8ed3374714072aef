using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace FourHire.Example;

/// <summary>Reads the phone as a player sees it: its active texts in order, and its active buttons numbered.</summary>
public static class PhoneScreen
{
    public static List<Button> Buttons(Component phone) => phone.GetComponentsInChildren<Button>(false).ToList();

    /// <summary>The texts a button holds, joined.</summary>
    public static string Label(Button button)
    {
        string label = string.Join(" | ", button.GetComponentsInChildren<Text>(false).Select(Plain).Where(t => t.Length > 0));
        // A button with no text, such as a switch, is told by its art: a switch that is on is drawn as "action".
        return label.Length > 0 || button.targetGraphic is not Image { sprite: { } art } ? label : $"({art.texture.name.Split(' ').Last()})";
    }

    public static IEnumerable<string> Lines(Component phone)
    {
        var buttons = Buttons(phone);
        var inButtons = buttons.SelectMany(b => b.GetComponentsInChildren<Text>(false)).ToHashSet();
        foreach (var component in phone.GetComponentsInChildren<Component>(false))
            if (component is Button button)
                yield return $"[{buttons.IndexOf(button) + 1}] {Label(button)}{(button.IsInteractable() ? "" : " (off)")}";
            else if (component is Text text && !inButtons.Contains(text) && Plain(text).Length > 0)
                yield return Plain(text);
    }

    // Rich-text tags, such as <color=…>, are markup, not text.
    private static string Plain(Text text) => Regex.Replace(text.text ?? "", "<[^>]+>", "").Replace('\n', ' ').Trim();
}
