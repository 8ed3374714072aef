// Stand-in for UnityEngine's textures, sprites, fonts and PNG loading: textures are plain pixel
// buffers (row 0 at the bottom, as in Unity) and nothing is uploaded to a GPU. Not the real engine.
using System.IO.Compression;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

public class Texture : Object
{
    public int width { get; internal set; }
    public int height { get; internal set; }
    public FilterMode filterMode { get; set; }
    public TextureWrapMode wrapMode { get; set; }
}

public sealed class Texture2D : Texture
{
    private Color32[] pixels;
    /// <summary>
    /// The format and mipChain are ignored: the texture always holds one level of Color32 pixels,
    /// where Unity allocates the given format and mip chain.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Resize(width, height);
    internal void Resize(int width, int height) { this.width = width; this.height = height; pixels = new Color32[width * height]; }
    public Il2CppStructArray<Color32> GetPixels32(int miplevel) => pixels;
    public void SetPixels32(Il2CppStructArray<Color32> colors) => colors.Items.CopyTo(pixels, 0);
    /// <summary>The pixel buffer is the texture here; there is no GPU copy to update.</summary>
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    internal override Object Copy(Transform parent) { var copy = (Texture2D)base.Copy(parent); copy.pixels = (Color32[])pixels.Clone(); return copy; }
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    internal float pixelsPerUnit = 100;
    internal Vector4 border;
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100, 0, SpriteMeshType.FullRect, Vector4.zero);
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        => new() { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, border = border };
}

public sealed class Font : Object
{
    private static Font builtin;
    /// <summary>The engine's built-in font.</summary>
    public static Font GetDefault() => builtin ? builtin : builtin = new Font { name = "Default" };
}

public static class ImageConversion
{
    /// <summary>Decodes an 8-bit RGB or RGBA PNG into the texture; other data returns false and leaves it as it was.</summary>
    public static bool LoadImage(Texture2D tex, Il2CppStructArray<byte> data)
    {
        byte[] png = data.Items;
        if (png.Length < 8 || !png.AsSpan(0, 8).SequenceEqual(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 })) return false;
        int width = 0, height = 0, channels = 0;
        using var compressed = new MemoryStream();
        for (int at = 8; at + 8 <= png.Length;)
        {
            int length = png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
            string type = System.Text.Encoding.ASCII.GetString(png, at + 4, 4);
            if (length < 0 || at + 12 + length > png.Length) return false;
            if (type == "IHDR")
            {
                width = png[at + 8] << 24 | png[at + 9] << 16 | png[at + 10] << 8 | png[at + 11];
                height = png[at + 12] << 24 | png[at + 13] << 16 | png[at + 14] << 8 | png[at + 15];
                channels = png[at + 17] switch { 2 => 3, 6 => 4, _ => 0 };
                if (png[at + 16] != 8 || png[at + 20] != 0) channels = 0;
            }
            else if (type == "IDAT") compressed.Write(png, at + 8, length);
            at += 12 + length;
        }
        if (channels == 0 || width <= 0 || height <= 0) return false;
        int stride = width * channels;
        var raw = new byte[(stride + 1) * height];
        compressed.Position = 0;
        using (var inflate = new ZLibStream(compressed, CompressionMode.Decompress))
            try { for (int read = 0, got; read < raw.Length; read += got) if ((got = inflate.Read(raw, read, raw.Length - read)) == 0) return false; }
            catch (InvalidDataException) { return false; }
        var rows = new byte[stride * height];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < stride; x++)
            {
                int filter = raw[y * (stride + 1)], value = raw[y * (stride + 1) + 1 + x];
                int left = x >= channels ? rows[y * stride + x - channels] : 0, up = y > 0 ? rows[(y - 1) * stride + x] : 0;
                int corner = x >= channels && y > 0 ? rows[(y - 1) * stride + x - channels] : 0;
                int p = left + up - corner, pa = Math.Abs(p - left), pb = Math.Abs(p - up), pc = Math.Abs(p - corner);
                rows[y * stride + x] = (byte)(value + filter switch
                {
                    1 => left, 2 => up, 3 => (left + up) / 2,
                    4 => pa <= pb && pa <= pc ? left : pb <= pc ? up : corner,
                    _ => 0
                });
            }
        tex.Resize(width, height);
        var pixels = new Color32[width * height];
        // PNG rows run top-down; texture rows run bottom-up.
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                int at = y * stride + x * channels;
                pixels[(height - 1 - y) * width + x] = new Color32(rows[at], rows[at + 1], rows[at + 2], channels == 4 ? rows[at + 3] : (byte)255);
            }
        tex.SetPixels32(pixels);
        return true;
    }
}
