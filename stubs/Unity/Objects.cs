// Stand-in for UnityEngine's object model: objects that test false once destroyed, GameObjects that
// hold components and children, transforms that compose translation and scale, and a player loop
// that the host steps frame by frame. Nothing renders. Not the real Unity engine.
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

public class Object : Il2CppObjectBase
{
    private static readonly SortedDictionary<int, Object> Live = new();
    private static int lastId;
    private int id;
    private bool destroyed;
    private string objectName = "";

    public Object() => Register();
    internal void Register() { id = ++lastId; destroyed = false; Live.Add(id, this); }
    public virtual string name { get => objectName; set => objectName = value; }
    public HideFlags hideFlags { get; set; }
    public int GetInstanceID() => id;

    // Unity's object test: a destroyed object equals null and tests false.
    public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;
    public static bool operator ==(Object left, Object right) => !left || !right ? !left && !right : ReferenceEquals(left, right);
    public static bool operator !=(Object left, Object right) => !(left == right);
    public override bool Equals(object other) => other is Object obj && this == obj;
    public override int GetHashCode() => id;

    /// <summary>
    /// This stub destroys at once, so the object tests false on the very next line; Unity waits
    /// until after the current Update loop before it destroys the object.
    /// </summary>
    public static void Destroy(Object obj) { if (obj) obj.Release(); }
    internal virtual void Release() { destroyed = true; Live.Remove(id); }

    /// <summary>
    /// The copy keeps the original's name, while Unity adds "(Clone)" to the name of each
    /// instantiated object.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)original.Copy(parent);
    internal virtual Object Copy(Transform parent) { var copy = (Object)MemberwiseClone(); copy.Register(); return copy; }

    /// <summary>Every live object of a type, in creation order.</summary>
    internal static List<T> All<T>() => Live.Values.OfType<T>().ToList();
}

public class Component : Object
{
    internal GameObject owner;
    public GameObject gameObject => owner;
    public Transform transform => owner.transform;
    public override string name { get => owner.name; set => owner.name = value; }
    public T GetComponent<T>() => owner.GetComponent<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.ComponentsInChildren<T>(includeInactive).ToArray();
    internal override Object Copy(Transform parent) => owner.Copy(parent) is GameObject copy ? copy.components[owner.components.IndexOf(this)] : null;
    internal Component CopyFor(GameObject copy)
    {
        var component = (Component)MemberwiseClone();
        component.Register();
        component.owner = copy;
        component.Copied();
        return component;
    }
    /// <summary>Gives a copy its own state where a shallow copy would share it.</summary>
    internal virtual void Copied() { }
    /// <summary>Points a copy's references into the copied hierarchy, as Instantiate does.</summary>
    internal virtual void Remap(Dictionary<Object, Object> copies) { }
}

public class MonoBehaviour : Component
{
    internal bool awake;
    internal override void Copied() => awake = false;
    /// <summary>Runs once, when the object is first active in the hierarchy.</summary>
    protected virtual void Awake() { }
    /// <summary>Runs each frame while the object is active in the hierarchy.</summary>
    protected virtual void Update() { }
    /// <summary>Runs when the object is destroyed.</summary>
    protected virtual void OnDestroy() { }
    /// <summary>
    /// OnDestroy runs here for every behaviour, even one that was never awakened, whereas Unity
    /// only calls OnDestroy on objects that were active at some point.
    /// </summary>
    internal override void Release() { base.Release(); OnDestroy(); }
    internal void Wake() { if (awake) return; awake = true; Awake(); }
    internal void Tick() => Update();
}

public sealed class Canvas : MonoBehaviour { }

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    private bool active = true;

    public GameObject(string name) : this(name, new Transform()) { }
    private GameObject(string name, Transform transform) { this.name = name; Attach(transform); }

    public Transform transform => (Transform)components[0];
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parentTransform is not { } parent || parent.owner.activeInHierarchy);
    public void SetActive(bool value) { active = value; Wake(); }

    public T AddComponent<T>() where T : Component
    {
        var component = Activator.CreateInstance<T>();
        if (component is Transform replacement)
        {
            // A RectTransform takes the place of the plain Transform, keeping its place in the hierarchy.
            var old = transform;
            replacement.parentTransform = old.parentTransform;
            replacement.children.AddRange(old.children);
            foreach (var child in old.children) child.parentTransform = replacement;
            if (old.parentTransform is { } parent) parent.children[parent.children.IndexOf(old)] = replacement;
            components[0] = replacement;
            replacement.owner = this;
            Destroy(old);
            return component;
        }
        Attach(component);
        if (activeInHierarchy && component is MonoBehaviour behaviour) behaviour.Wake();
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T GetComponentInChildren<T>(bool includeInactive) => ComponentsInChildren<T>(includeInactive).FirstOrDefault();

    internal IEnumerable<T> ComponentsInChildren<T>(bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) yield break;
        foreach (var component in components.OfType<T>()) yield return component;
        foreach (var child in transform.children.ToList())
            foreach (var component in child.owner.ComponentsInChildren<T>(includeInactive)) yield return component;
    }

    private void Attach(Component component) { component.owner = this; components.Add(component); }

    /// <summary>Awakens every behaviour that has just become active in the hierarchy.</summary>
    internal void Wake()
    {
        if (!activeInHierarchy) return;
        foreach (var behaviour in components.OfType<MonoBehaviour>().ToList()) behaviour.Wake();
        foreach (var child in transform.children.ToList()) child.owner.Wake();
    }

    internal override void Release()
    {
        foreach (var child in transform.children.ToList()) Destroy(child.owner);
        transform.Detach();
        foreach (var component in components) Destroy(component);
        base.Release();
    }

    internal override Object Copy(Transform parent)
    {
        var copies = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        var copy = CopyTree(copies);
        copy.transform.SetParent(parent, false);
        foreach (Component component in copies.Values.OfType<Component>()) component.Remap(copies);
        copy.Wake();
        return copy;
    }

    private GameObject CopyTree(Dictionary<Object, Object> copies)
    {
        var copy = new GameObject(name, (Transform)transform.CopyFor(this)) { active = active, hideFlags = hideFlags };
        copies[this] = copy;
        copies[transform] = copy.transform;
        foreach (var component in components.Skip(1))
        {
            var clone = component.CopyFor(copy);
            copy.components.Add(clone);
            copies[component] = clone;
        }
        foreach (var child in transform.children) child.owner.CopyTree(copies).transform.Reparent(copy.transform);
        return copy;
    }
}

public class Transform : Component
{
    internal Transform parentTransform;
    internal List<Transform> children = new();
    private Vector3 local;

    public Quaternion localRotation { get; set; } = Quaternion.identity;
    // Rotation is kept but not composed: translation and scale are enough where nothing renders.
    public Quaternion rotation { get => localRotation; set => localRotation = value; }
    public Vector3 localScale { get; set; } = Vector3.one;
    /// <summary>
    /// Only x and y are composed here, in lossyScale and in TransformPoint alike; Unity carries z
    /// and rotation through the whole hierarchy.
    /// </summary>
    public Vector3 lossyScale => parentTransform is { } parent ? new(parent.lossyScale.x * localScale.x, parent.lossyScale.y * localScale.y) : localScale;
    internal virtual Vector3 LocalPosition { get => local; set => local = value; }
    public Vector3 position
    {
        get => parentTransform is { } parent ? parent.TransformPoint(LocalPosition) : LocalPosition;
        set => LocalPosition = parentTransform is { } parent ? parent.InverseTransformPoint(value) : value;
    }

    public Vector3 TransformPoint(Vector3 point) { var origin = position; var scale = lossyScale; return new(origin.x + point.x * scale.x, origin.y + point.y * scale.y); }
    public Vector3 InverseTransformPoint(Vector3 point) { var origin = position; var scale = lossyScale; return new((point.x - origin.x) / scale.x, (point.y - origin.y) / scale.y); }

    /// <summary>Follows a path of child names such as "Mask/Image".</summary>
    public Transform Find(string n)
    {
        Transform current = this;
        foreach (var part in n.Split('/'))
            if ((current = current.children.FirstOrDefault(c => c.owner.name == part)) == null) return null;
        return current;
    }

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        var world = position;
        Reparent(parent);
        if (worldPositionStays) position = world;
        owner.Wake();
    }

    internal void Reparent(Transform parent) { Detach(); parentTransform = parent; parent?.children.Add(this); }

    public void SetAsLastSibling() { if (parentTransform is { } parent) { parent.children.Remove(this); parent.children.Add(this); } }
    internal void Detach() { parentTransform?.children.Remove(this); parentTransform = null; }
    internal override void Copied() { parentTransform = null; children = new(); }
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new(.5f, .5f);
    public Vector2 anchorMax { get; set; } = new(.5f, .5f);
    public Vector2 pivot { get; set; } = new(.5f, .5f);
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; } = new(100, 100);

    private Rect ParentRect => parentTransform is RectTransform parent ? parent.rect : new Rect(0, 0, 0, 0);
    public Rect rect
    {
        get
        {
            var area = ParentRect;
            float width = sizeDelta.x + (anchorMax.x - anchorMin.x) * area.width, height = sizeDelta.y + (anchorMax.y - anchorMin.y) * area.height;
            return new Rect(-pivot.x * width, -pivot.y * height, width, height);
        }
    }

    // The anchor point inside the parent's rect, plus anchoredPosition, gives the local position.
    private Vector2 Anchor
    {
        get
        {
            var area = ParentRect;
            return new(area.x + area.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                area.y + area.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
        }
    }
    internal override Vector3 LocalPosition
    {
        get { var anchor = Anchor; return new(anchor.x + anchoredPosition.x, anchor.y + anchoredPosition.y); }
        set { var anchor = Anchor; anchoredPosition = new(value.x - anchor.x, value.y - anchor.y); }
    }

    public Vector2 offsetMin
    {
        get => new(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
        set
        {
            var offset = value - offsetMin;
            sizeDelta = new(sizeDelta.x - offset.x, sizeDelta.y - offset.y);
            anchoredPosition = new(anchoredPosition.x + offset.x * (1 - pivot.x), anchoredPosition.y + offset.y * (1 - pivot.y));
        }
    }
    public Vector2 offsetMax
    {
        get => new(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y));
        set
        {
            var offset = value - offsetMax;
            sizeDelta = new(sizeDelta.x + offset.x, sizeDelta.y + offset.y);
            anchoredPosition = new(anchoredPosition.x + offset.x * pivot.x, anchoredPosition.y + offset.y * pivot.y);
        }
    }

    public void GetWorldCorners(Il2CppStructArray<Vector3> fourCornersArray)
    {
        var area = rect;
        fourCornersArray[0] = TransformPoint(new(area.x, area.y));
        fourCornersArray[1] = TransformPoint(new(area.x, area.y + area.height));
        fourCornersArray[2] = TransformPoint(new(area.x + area.width, area.y + area.height));
        fourCornersArray[3] = TransformPoint(new(area.x + area.width, area.y));
    }
}

public static class Resources
{
    public static Il2CppReferenceArray<T> FindObjectsOfTypeAll<T>() where T : Object => new(Object.All<T>().ToArray());
}

public static class Time
{
    // Set by the host's player loop.
    public static float realtimeSinceStartup { get; set; }
    public static float time { get; set; }
    public static float timeScale { get; set; } = 1;
    public static float unscaledDeltaTime { get; set; }
    /// <summary>
    /// This value is the unscaled step times timeScale with no upper limit, while Unity caps
    /// Time.deltaTime at Time.maximumDeltaTime.
    /// </summary>
    internal static float deltaTime => unscaledDeltaTime * timeScale;
}

public static class Input
{
    /// <summary>The keys the host holds down this frame.</summary>
    public static readonly HashSet<KeyCode> Held = new();
    public static bool GetKey(KeyCode key) => Held.Contains(key);
}

/// <summary>The host's side of the engine: one frame advances the clocks and updates every active behaviour.</summary>
public static class PlayerLoop
{
    /// <summary>Runs after the behaviours each frame, where a mod loader hooks its mods' updates.</summary>
    public static event Action AfterUpdate;

    public static void RunFrame(float deltaTime)
    {
        Time.unscaledDeltaTime = deltaTime;
        Time.realtimeSinceStartup += deltaTime;
        Time.time += Time.deltaTime;
        foreach (var behaviour in Object.All<MonoBehaviour>())
            if (behaviour && behaviour.awake && behaviour.gameObject.activeInHierarchy) behaviour.Tick();
        AfterUpdate?.Invoke();
    }
}
