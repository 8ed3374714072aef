// Stand-in for UnityEngine's value types, enums and Mathf: plain 2D math (nothing renders, so
// vectors carry x and y only). Not the real Unity engine.
namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new(0, 0);
    public static Vector2 one => new(1, 1);
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
}

public struct Vector3
{
    public float x, y;
    public Vector3(float x, float y) { this.x = x; this.y = y; }
    public static Vector3 one => new(1, 1);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d);
}

public struct Vector4
{
    internal float x, y, z, w;
    public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Vector4 zero => new(0, 0, 0, 0);
}

public struct Quaternion
{
    internal float x, y, z;
    /// <summary>
    /// identity is all zeros here, and Euler keeps the three angles as given. Unity builds a unit
    /// quaternion: identity has w = 1, and Euler computes a rotation.
    /// </summary>
    public static Quaternion identity => new();
    public static Quaternion Euler(float x, float y, float z) => new() { x = x, y = y, z = z };
}

public struct Rect
{
    internal float x, y;
    public float width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public float xMin => x;
    public float yMin => y;
    public Vector2 center => new(x + width / 2, y + height / 2);
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1) { }
    public static Color white => new(1, 1, 1, 1);
    /// <summary>
    /// Equality is exact per channel here. Unity's Color == compares as a Vector4 and allows tiny
    /// differences.
    /// </summary>
    public static bool operator ==(Color left, Color right) => left.r == right.r && left.g == right.g && left.b == right.b && left.a == right.a;
    public static bool operator !=(Color left, Color right) => !(left == right);
    public override bool Equals(object other) => other is Color color && this == color;
    public override int GetHashCode() => HashCode.Combine(r, g, b, a);
}

public struct Color32
{
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

public static class Mathf
{
    public const float Rad2Deg = 180f / MathF.PI;
    public static float Abs(float f) => Math.Abs(f);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Max(float a, float b) => Math.Max(a, b);
}

[Flags] public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32, DontSave = 52 }
public enum KeyCode { None = 0, Tab = 9, Escape = 27, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }
public enum FontStyle { Normal, Bold }
public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4 }
public enum HorizontalWrapMode { Wrap }
public enum VerticalWrapMode { Truncate }
public enum FilterMode { Bilinear = 1 }
public enum TextureWrapMode { Clamp = 1 }
public enum TextureFormat { RGBA32 = 4 }
public enum SpriteMeshType { FullRect }
