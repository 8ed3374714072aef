/*
 * Builds the phone screen's UI out of uGUI objects and keeps the shared state for three jobs:
 * caching sprites, animating hover on round buttons and hover-inspect groups, and masking
 * decorative line art so it stays clear of content. Layout helpers place rects from a top-left
 * origin with y growing downward. Between BeginDecoration and FinishDecoration, Image and Text
 * record obstacle boxes and collect line images. FinishDecoration then fades line pixels near
 * those obstacles into per-shape masked textures. TickHover must run every frame to drive the
 * hover state that Button, WorkerFace and InspectOnHover register, and ResetHover or
 * BeginDecoration clears it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using FourHire.Core;

namespace FourHire.UI;

internal static class PhoneArt
{
    internal static readonly Color Ink = new(.018f, .055f, .050f, 1f), Panel = new(.045f, .12f, .105f, 1f);
    internal static readonly Color White = new(.94f, .98f, .91f, 1f), Mint = new(.706f, .91f, .77f, 1f), Lime = new(.792f, 1f, .392f, 1f);
    internal static readonly Color Peach = new(1f, .745f, .490f, 1f), Muted = new(.52f, .66f, .62f, 1f);
    /// <summary>
    /// Caches sprites by shape name; Sprite rebuilds an entry whose Unity object has been
    /// destroyed.
    /// </summary>
    private static readonly Dictionary<string, Sprite> Sprites = new();
    /// <summary>
    /// Holds each line shape's unmasked pixels, read once, so every masking pass starts from clean
    /// art.
    /// </summary>
    private static readonly Dictionary<string, Color32[]> LinePixels = new();
    /// <summary>
    /// Holds the masked copy of each line shape, plus the fingerprint of the bounds and obstacles
    /// it was masked against, so an unchanged layout reuses it without repainting.
    /// </summary>
    private static readonly Dictionary<string, (Texture2D Texture, Sprite Sprite, string Fingerprint)> MaskedLines = new();
    /// <summary>
    /// Boxes that line art must fade away from, in decoration-root space with y growing downward.
    /// </summary>
    private static readonly List<DecorationObstacle> Obstacles = new();
    private static readonly List<(Image Image, string Shape)> LineImages = new();
    private static readonly List<RoundButton> RoundButtons = new();
    private static readonly List<HoverGroup> HoverGroups = new();
    /// <summary>
    /// Non-null only between BeginDecoration and FinishDecoration; while it is set, Image and Text
    /// record obstacles and line images.
    /// </summary>
    private static Transform decorationRoot;
    internal static Font Font;
    /// <summary>
    /// Each entry pairs a hoverable button with the content it reveals; Fallback shows when no
    /// entry is hovered.
    /// </summary>
    private sealed record HoverGroup(GameObject Fallback, IReadOnlyList<(Button Button, GameObject Content)> Entries);

    private sealed class RoundButton
    {
        internal readonly Button Button;
        internal readonly RectTransform Rect;
        internal Image Portrait;
        internal float Scale = 1;
        internal bool Hovered;

        public RoundButton(Button button, RectTransform rect)
        {
            Button = button;
            Rect = rect;
        }
    }

    /// <summary>
    /// Runs each frame. The round-button loop walks backward so RemoveAt on destroyed buttons skips
    /// nothing. A button that is inactive or not interactable counts as unhovered and snaps back to
    /// scale 1.
    /// </summary>
    internal static void TickHover(float unscaledDeltaTime)
    {
        for (var index = RoundButtons.Count - 1; index >= 0; index--)
        {
            var item = RoundButtons[index];
            if (!item.Button || !item.Rect) { RoundButtons.RemoveAt(index); continue; }
            var active = item.Button.gameObject.activeInHierarchy && item.Button.IsInteractable();
            var hovered = active && item.Button.isPointerInside;
            if (hovered != item.Hovered)
            {
                var colors = item.Button.colors;
                colors.selectedColor = hovered ? colors.highlightedColor : colors.normalColor;
                item.Button.colors = colors;
                if (item.Portrait) item.Portrait.CrossFadeColor(hovered ? colors.highlightedColor : Color.white, colors.fadeDuration, true, true);
                item.Hovered = hovered;
            }
            var target = active ? RoundHoverPolicy.Next(item.Scale, hovered, unscaledDeltaTime) : 1;
            // localScale is written only when the value changes, so idle buttons cost nothing.
            if (target != item.Scale) { item.Scale = target; item.Rect.localScale = Vector3.one * target; }
        }
        // In each group the first hovered entry wins: its content shows, every other entry's
        // content hides, and the fallback shows only when nothing is hovered. SetActive is called
        // only on a real change.
        foreach (var group in HoverGroups)
        {
            if (!group.Fallback) continue;
            GameObject active = null;
            foreach (var entry in group.Entries)
                if (entry.Button && entry.Button.gameObject.activeInHierarchy && entry.Button.IsInteractable() && entry.Button.isPointerInside) { active = entry.Content; break; }
            foreach (var entry in group.Entries)
                if (entry.Content && entry.Content.activeSelf != (entry.Content == active)) entry.Content.SetActive(entry.Content == active);
            if (group.Fallback.activeSelf != (active == null)) group.Fallback.SetActive(active == null);
        }
    }

    /// <summary>
    /// Hides every entry's content at once, so the fallback is all that shows until TickHover sees
    /// a hover. Each entry's Content must be non-null here.
    /// </summary>
    internal static void InspectOnHover(GameObject fallback, IReadOnlyList<(Button Button, GameObject Content)> entries)
    {
        foreach (var entry in entries) entry.Content.SetActive(false);
        HoverGroups.Add(new HoverGroup(fallback, entries));
    }

    /// <summary>
    /// Puts every group and round button back to its resting look (content hidden, fallback shown,
    /// scale 1, portrait white at once) before both lists are dropped.
    /// </summary>
    internal static void ResetHover()
    {
        foreach (var group in HoverGroups)
        {
            foreach (var entry in group.Entries) if (entry.Content) entry.Content.SetActive(false);
            if (group.Fallback) group.Fallback.SetActive(true);
        }
        HoverGroups.Clear();
        foreach (var item in RoundButtons)
        {
            if (item.Rect) item.Rect.localScale = Vector3.one;
            if (item.Portrait) item.Portrait.CrossFadeColor(Color.white, 0, true, true);
            if (item.Button && item.Hovered) { var colors = item.Button.colors; colors.selectedColor = colors.normalColor; item.Button.colors = colors; }
        }
        RoundButtons.Clear();
    }

    /// <summary>
    /// Anchors and pivots at the top-left of the parent and negates y, so (x=10, y=20) becomes
    /// anchoredPosition (10, -20). The object stays inactive until it is parented, placed and
    /// sized.
    /// </summary>
    internal static RectTransform Group(Transform parent, string name, float x, float y, float w, float h)
    {
        var hidden = new GameObject(name);
        hidden.SetActive(false);
        var rect = hidden.AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
        rect.pivot = new Vector2(0, 1);
        rect.anchoredPosition = new Vector2(x, -y);
        rect.sizeDelta = new Vector2(w, h);
        hidden.SetActive(true);
        return rect;
    }

    /// <summary>
    /// Images never block raycasts unless a caller turns raycastTarget back on, as Button does.
    /// </summary>
    internal static Image Image(Transform parent, string shape, float x, float y, float w, float h, Color? color = null)
    {
        var rect = Group(parent, shape, x, y, w, h); var image = rect.gameObject.AddComponent<Image>();
        image.sprite = Sprite(shape); image.color = color ?? Color.white; image.raycastTarget = false;
        // Capsule art is nine-sliced, and its pixel density is set from the sprite height and the
        // target height.
        if (shape == "pill" || shape == "pill-active" || shape == "action")
        {
            image.type = UnityEngine.UI.Image.Type.Sliced;
            image.pixelsPerUnitMultiplier = PhoneImagePolicy.CapsuleDensity(image.sprite.rect.height, h, image.pixelsPerUnit);
        }
        else if (!shape.StartsWith("nav") && shape != "backdrop" && shape != "night-arc" && shape != "transfer-arrow")
        {
            image.preserveAspect = true;
            var placement = PhoneImagePolicy.Centered(x, y, w, h);
            rect.pivot = new Vector2(placement.PivotX, placement.PivotY);
            rect.anchoredPosition = new Vector2(placement.X, placement.Y);
        }
        // The null test catches an unset root and the Unity bool test catches a destroyed one.
        if (decorationRoot != null && decorationRoot)
        {
            if (shape.StartsWith("orb-") || shape == "pill" || shape == "pill-active" || shape == "action" || shape == "donut")
            {
                var bounds = DecorationBounds(image.rectTransform);
                if (shape.StartsWith("orb-"))
                {
                    const float visual = .954f;
                    bounds = bounds with { X = bounds.X + bounds.Width * (1 - visual) / 2, Y = bounds.Y + bounds.Height * (1 - visual) / 2, Width = bounds.Width * visual, Height = bounds.Height * visual };
                }
                // A radius of half the shorter side turns the box into a capsule or circle for
                // Visibility.
                Obstacles.Add(bounds with { Radius = Math.Min(bounds.Width, bounds.Height) / 2 });
            }
            if (shape == "hire-ring" || shape == "night-arc" || shape == "transfer-arrow")
                LineImages.Add((image, shape));
        }
        return image;
    }

    /// <summary>
    /// With no portrait, the initials are drawn in place of a face at 38% of the diameter (a
    /// diameter of 100 gives size 38).
    /// </summary>
    internal static void WorkerFace(Transform parent, Sprite portrait, string initials, float x, float y, float diameter, Button owner = null)
    {
        if (!portrait)
        {
            Text(parent, initials, x, y, diameter, diameter, (int)(diameter * .38f), Mint, true);
            return;
        }
        var disc = Image(parent, "disc", x, y, diameter, diameter, Color.white);
        // The disc becomes an invisible mask, so the portrait is clipped to a circle.
        disc.gameObject.AddComponent<Mask>().showMaskGraphic = false;
        var facePlacement = PhoneImagePolicy.Centered(0, 0, diameter, diameter);
        var rect = Group(disc.transform, "Worker face", 0, 0, diameter, diameter);
        rect.pivot = new Vector2(facePlacement.PivotX, facePlacement.PivotY);
        rect.anchoredPosition = new Vector2(facePlacement.X, facePlacement.Y);
        var image = rect.gameObject.AddComponent<Image>();
        image.sprite = portrait; image.color = Color.white; image.preserveAspect = true; image.raycastTarget = false;
        // Links the portrait to an owner button that is already registered, so TickHover tints it
        // on hover; an owner that is not registered is ignored.
        if (owner != null) { var button = RoundButtons.FirstOrDefault(r => r.Button == owner); if (button != null) button.Portrait = image; }
    }

    /// <summary>
    /// ResetHover drops the previous screen's hover registrations before the new decoration pass
    /// starts.
    /// </summary>
    internal static void BeginDecoration(Transform parent)
    {
        ResetHover();
        decorationRoot = parent;
        Obstacles.Clear();
        LineImages.Clear();
        // This fixed obstacle keeps the line art clear of the navigation band at the bottom of the
        // screen.
        Obstacles.Add(new DecorationObstacle(0, PhoneLayout.NavigationY, PhoneLayout.Width, PhoneLayout.NavigationHeight));
    }

    /// <summary>
    /// Maps the rect's centre into decorationRoot space and returns a top-left box with y flipped
    /// downward. The size comes from the rect's own units, so any scale between the two transforms
    /// is not applied.
    /// </summary>
    private static DecorationObstacle DecorationBounds(RectTransform rect)
    {
        var center = rect.rect.center;
        var point = decorationRoot.InverseTransformPoint(rect.TransformPoint(new Vector3(center.x, center.y)));
        return new DecorationObstacle(point.x - rect.rect.width / 2, -point.y - rect.rect.height / 2, rect.rect.width, rect.rect.height);
    }

    /// <summary>
    /// The background goes first as the "backdrop-lines" shape, so it is masked like the collected
    /// line images.
    /// </summary>
    internal static void FinishDecoration(Image background)
    {
        LineImages.Insert(0, (background, "backdrop-lines"));
        try
        {
            foreach (var line in LineImages)
            {
                var image = line.Image; var shape = line.Shape;
                // Sprite(shape) still returns the original art from the Sprites cache, not the
                // masked sprite that an earlier pass set on the image.
                var texture = Sprite(shape).texture; int width = texture.width, height = texture.height;
                var bounds = DecorationBounds(image.rectTransform);
                var fingerprint = $"{bounds}|{string.Join("|", Obstacles)}";
                if (MaskedLines.TryGetValue(shape, out var cached) && cached.Fingerprint == fingerprint) { image.sprite = cached.Sprite; continue; }
                // The source texture must still be readable, which Sprite keeps for these line
                // shapes. The pixels are cloned on every pass so the cached source stays unmasked.
                if (!LinePixels.TryGetValue(shape, out var source)) LinePixels[shape] = source = texture.GetPixels32(0).ToArray();
                var pixels = (Color32[])source.Clone();
                foreach (var obstacle in Obstacles)
                {
                    // Each obstacle grows by a 10-unit margin and is converted to a pixel range.
                    // With bounds X=0, Width=400 and an 800-pixel texture, an obstacle at X=100,
                    // Width=50 covers columns floor(90/400*800)=180 to ceil(160/400*800)=320.
                    int left = Math.Clamp((int)Math.Floor((obstacle.X - 10 - bounds.X) / bounds.Width * width), 0, width);
                    int right = Math.Clamp((int)Math.Ceiling((obstacle.X + obstacle.Width + 10 - bounds.X) / bounds.Width * width), 0, width);
                    // Rows are flipped because texture row 0 is the bottom while obstacle y grows
                    // downward.
                    int lower = Math.Clamp((int)Math.Floor((1 - (obstacle.Y + obstacle.Height + 10 - bounds.Y) / bounds.Height) * height), 0, height);
                    int upper = Math.Clamp((int)Math.Ceiling((1 - (obstacle.Y - 10 - bounds.Y) / bounds.Height) * height), 0, height);
                    for (int y = lower; y < upper; y++) for (int x = left; x < right; x++)
                    {
                        // Fully transparent pixels are skipped. Every other pixel samples
                        // Visibility at its centre, and its alpha is scaled by the result.
                        int index = y * width + x; if (pixels[index].a == 0) continue;
                        float worldX = bounds.X + (x + .5f) / width * bounds.Width;
                        float worldY = bounds.Y + (1 - (y + .5f) / height) * bounds.Height;
                        pixels[index].a = (byte)(pixels[index].a * obstacle.Visibility(worldX, worldY));
                    }
                }
                // A texture and sprite are created once per shape; later passes overwrite the same
                // texture's pixels.
                if (!MaskedLines.TryGetValue(shape, out var item))
                {
                    var texture2D = new Texture2D(width, height, TextureFormat.RGBA32, true) { name = $"4Hire spaced decoration {shape}" };
                    texture2D.wrapMode = TextureWrapMode.Clamp; texture2D.filterMode = FilterMode.Bilinear;
                    var sprite = UnityEngine.Sprite.Create(texture2D, new Rect(0, 0, width, height), new Vector2(.5f, .5f));
                    item = (texture2D, sprite, fingerprint);
                }
                item.Texture.SetPixels32(pixels); item.Texture.Apply();
                MaskedLines[shape] = (item.Texture, item.Sprite, fingerprint);
                image.sprite = item.Sprite;
            }
        }
        finally { decorationRoot = null; }
    }
    /// <summary>
    /// Destroys only the masked textures and sprites; the Sprites cache of original art is kept.
    /// </summary>
    internal static void ReleaseDecoration()
    {
        ResetHover();
        foreach (var item in MaskedLines.Values) { UnityEngine.Object.Destroy(item.Sprite); UnityEngine.Object.Destroy(item.Texture); }
        MaskedLines.Clear(); LinePixels.Clear(); Obstacles.Clear(); LineImages.Clear(); decorationRoot = null;
    }

    internal static Text Text(Transform parent, string value, float x, float y, float w, float h, int size = 24, Color? color = null, bool bold = false, TextAnchor align = TextAnchor.MiddleCenter)
    {
        var rect = Group(parent, "Text", x, y, w, h); var text = rect.gameObject.AddComponent<Text>();
        text.font = Font; text.text = value; text.fontSize = size; text.color = color ?? White; text.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
        text.alignment = align; text.horizontalOverflow = HorizontalWrapMode.Wrap; text.verticalOverflow = VerticalWrapMode.Truncate;
        // Best fit shrinks text down to max(13, size-6): size 24 fits between 18 and 24, and size
        // 15 between 13 and 15.
        text.resizeTextForBestFit = true; text.resizeTextMinSize = Math.Max(13, size - 6); text.resizeTextMaxSize = size; text.raycastTarget = false; text.supportRichText = true;
        // Only non-blank text placed directly on the decoration root becomes an obstacle, with
        // corners rounded up to 12 units or half the height.
        if (decorationRoot != null && decorationRoot && parent == decorationRoot && !string.IsNullOrWhiteSpace(value))
        {
            Obstacles.Add(DecorationBounds(rect) with { Radius = Math.Min(12, h / 2) });
        }
        return text;
    }

    internal static Button Button(Transform parent, string label, float x, float y, float w, float h, Action action, Color? color = null, int fontSize = 24, bool enabled = true, string shape = "pill")
    {
        // A Lime pill swaps to the "action" art; capsule art carries its own colour and is tinted
        // white, while other shapes take the given colour or Panel.
        if (shape == "pill" && color == Lime) shape = "action";
        var colorValue = shape is "pill" or "pill-active" or "action" ? Color.white : color ?? Panel;
        // raycastTarget is turned back on so the button can receive clicks.
        var image = Image(parent, shape, x, y, w, h, colorValue); image.raycastTarget = true;
        var button = image.gameObject.AddComponent<Button>(); button.targetGraphic = image; button.interactable = enabled; button.onClick.AddListener(action);
        var colors = button.colors; colors.normalColor = Color.white; colors.highlightedColor = new Color(.58f, .65f, .58f, 1f);
        colors.pressedColor = new Color(.35f, .45f, .35f, 1f); colors.selectedColor = Color.white;
        colors.disabledColor = new Color(.55f, .60f, .58f, .65f); colors.fadeDuration = .08f; button.colors = colors;
        if (RoundHoverPolicy.AppliesTo(shape)) RoundButtons.Add(new RoundButton(button, image.rectTransform));
        // Clicks on nearly transparent nav pixels are ignored; this reads texture alpha, so Sprite
        // keeps nav textures readable.
        if (shape.StartsWith("nav")) image.alphaHitTestMinimumThreshold = .2f;
        // The label is inset 5 units left and right and 1 unit top and bottom. A disabled label
        // keeps 35% of its alpha, and its colour contrasts with the shape: Ink on action, Lime on
        // pill-active, otherwise White.
        if (!string.IsNullOrEmpty(label)) { var textColor = shape == "action" ? Ink : shape == "pill-active" ? Lime : White; if (!enabled) textColor.a *= .35f; Text(image.transform, label, 5, 1, w - 10, h - 2, fontSize, textColor, true); }
        return button;
    }

    /// <summary>
    /// The glow is 1.2 times the diameter and centred on the ring: a diameter of 100 puts it at
    /// (cx-60, cy-60), 120 wide, at 27% alpha.
    /// </summary>
    internal static void Ring(Transform parent, float cx, float cy, float diameter, Color color, bool glow = false)
    {
        if (glow) Image(parent, "glow", cx - diameter * .6f, cy - diameter * .6f, diameter * 1.2f, diameter * 1.2f, new Color(color.r, color.g, color.b, .27f));
        Image(parent, "ring", cx - diameter / 2, cy - diameter / 2, diameter, diameter, color);
    }

    /// <summary>
    /// Lays out a round orb button: icon, name, count and an optional detail, each placed and sized
    /// as a fraction of the diameter. A diameter of 200 gives name size 20, count 30 and detail 15.
    /// </summary>
    internal static Button Node(Transform parent, float cx, float cy, float diameter, string icon, string name, string count, string detail, bool selected, Action action)
    {
        var fill = selected ? Peach : Mint;
        var button = Button(parent, "", cx - diameter / 2, cy - diameter / 2, diameter, diameter, action, Color.white, 24, true, selected ? "orb-peach" : "orb-mint");
        Image(button.transform, icon, diameter * .34f, diameter * .15f, diameter * .32f, diameter * .25f, fill);
        Text(button.transform, name, diameter * .08f, diameter * .42f, diameter * .84f, diameter * .16f, (int)(diameter * .10f), White, true);
        Text(button.transform, count, diameter * .08f, diameter * .57f, diameter * .84f, diameter * .20f, (int)(diameter * .15f), Lime, true);
        if (!string.IsNullOrWhiteSpace(detail)) Text(button.transform, detail, diameter * .08f, diameter * .77f, diameter * .84f, diameter * .12f, (int)(diameter * .075f), Mint, true);
        return button;
    }

    /// <summary>
    /// Passing Lime when on makes Button use the "action" art. The 98x50 track is centred under the
    /// label, and its 36-unit knob sits right when on and left when off.
    /// </summary>
    internal static void Toggle(Transform parent, string label, float x, float y, float w, bool on, Action change, bool enabled = true)
    {
        Text(parent, label, x, y, w, 38, 23, White, true);
        var shell = Button(parent, "", x + w / 2 - 49, y + 48, 98, 50, change, on ? Lime : new Color(.16f, .20f, .19f), 24, enabled, "pill");
        Image(shell.transform, "disc", on ? 52 : 7, 7, 36, 36, on ? White : Muted);
        Text(parent, on ? "ON" : "OFF", x, y + 103, w, 25, 15, on ? Lime : Muted, true);
    }

    /// <summary>
    /// The rect starts at from, with length equal to the distance and the pivot on its left middle.
    /// The angle is negated because y grows downward here. There is no sprite, so it draws as a
    /// plain coloured bar.
    /// </summary>
    internal static void Line(Transform parent, Vector2 from, Vector2 to, Color color, float thickness = 2)
    {
        var delta = to - from;
        var rect = Group(parent, "Route", from.x, from.y, delta.magnitude, thickness);
        rect.pivot = new Vector2(0, .5f);
        rect.localRotation = Quaternion.Euler(0, 0, -Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
        var image = rect.gameObject.AddComponent<Image>(); image.color = color; image.raycastTarget = false;
    }

    internal static Sprite Sprite(string kind)
    {
        // The bool test on the cached sprite makes a destroyed sprite reload.
        if (Sprites.TryGetValue(kind, out var existing) && existing) return existing;
        using var png = typeof(PhoneArt).Assembly.GetManifestResourceStream($"FourHire.PhoneArt.{kind}.png");
        if (png != null)
        {
            using var buffer = new MemoryStream(); png.CopyTo(buffer);
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            if (!ImageConversion.LoadImage(texture, buffer.ToArray())) throw new InvalidOperationException("Could not decode embedded 4Hire artwork: " + kind);
            texture.name = "4Hire PNG " + kind; texture.wrapMode = TextureWrapMode.Clamp; texture.filterMode = FilterMode.Bilinear;
            // Textures whose pixels are read later (nav hit testing and the masked line shapes)
            // stay readable; all others drop their CPU copy once uploaded.
            bool keepReadable = kind.StartsWith("nav") || kind == "backdrop-lines" || kind == "hire-ring" || kind == "night-arc" || kind == "transfer-arrow";
            texture.Apply(true, !keepReadable);
            bool capsule = kind == "pill" || kind == "pill-active" || kind == "action";
            // A border of half the height on every side keeps the rounded caps intact when the
            // capsule is sliced.
            var capsuleBorder = capsule ? new Vector4(texture.height / 2f, texture.height / 2f, texture.height / 2f, texture.height / 2f) : Vector4.zero;
            var pngSprite = UnityEngine.Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f), 100, 0, SpriteMeshType.FullRect, capsuleBorder);
            Sprites[kind] = pngSprite; return pngSprite;
        }

        // With no embedded PNG, a 384x384 texture is rasterised. Each pixel centre is mapped to
        // [-1, 1], so x=0 samples about -0.997 and x=383 about 0.997.
        const int size = 384; var pixels = new Color32[size * size];
        for (int y = 0; y < size; y++) for (int x = 0; x < size; x++)
        {
            float sampleX = (x + .5f) / size * 2 - 1;
            float sampleY = (y + .5f) / size * 2 - 1;
            var pixel = PhoneRaster.Sample(kind, sampleX, sampleY);
            pixels[y * size + x] = new Color32((byte)(pixel.R * 255), (byte)(pixel.G * 255), (byte)(pixel.B * 255), (byte)(pixel.A * 255));
        }
        var generated = new Texture2D(size, size, TextureFormat.RGBA32, true) { name = "4Hire " + kind, hideFlags = HideFlags.DontUnloadUnusedAsset };
        generated.wrapMode = TextureWrapMode.Clamp; generated.filterMode = FilterMode.Bilinear;
        generated.SetPixels32(pixels);
        generated.Apply(true, !kind.StartsWith("nav"));
        bool generatedCapsule = kind == "pill" || kind == "action";
        // Generated capsules use a quarter of the texture size, 96 pixels, as the slice border.
        var border = generatedCapsule ? new Vector4(size / 4, size / 4, size / 4, size / 4) : Vector4.zero;
        var sprite = UnityEngine.Sprite.Create(generated, new Rect(0, 0, size, size), new Vector2(.5f, .5f), 100, 0, SpriteMeshType.FullRect, border);
        sprite.name = "4Hire " + kind; sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
        Sprites[kind] = sprite;
        return sprite;
    }
}
