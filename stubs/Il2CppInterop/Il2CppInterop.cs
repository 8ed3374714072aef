// Stand-in for Il2CppInterop and the Il2CppSystem types it exposes: plain managed objects, arrays and
// delegates in place of the IL2CPP runtime's wrappers. Not the real Il2CppInterop.
using System.Collections;

namespace Il2CppInterop.Runtime
{
    public class Il2CppException : Exception
    {
        public Il2CppException(string message) : base(message) { }
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public abstract class Il2CppArrayBase<T> : IEnumerable<T>
    {
        protected readonly T[] items;
        protected Il2CppArrayBase(T[] items) { this.items = items; }
        public int Length => items.Length;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Il2CppReferenceArray<T> : Il2CppArrayBase<T> where T : Il2CppObjectBase
    {
        public Il2CppReferenceArray(long size) : base(new T[size]) { }
        public Il2CppReferenceArray(T[] items) : base(items) { }
    }

    public sealed class Il2CppStructArray<T> : Il2CppArrayBase<T> where T : unmanaged
    {
        public Il2CppStructArray(long size) : base(new T[size]) { }
        private Il2CppStructArray(T[] items) : base(items) { }
        public static implicit operator Il2CppStructArray<T>(T[] items) => new((T[])items.Clone());
        internal T[] Items => items;
    }
}

namespace Il2CppSystem
{
    /// <summary>An IL2CPP delegate: one or more managed callbacks that combine and remove like System.Action.</summary>
    public sealed class Action
    {
        private readonly System.Action callback;
        private Action(System.Action callback) { this.callback = callback; }
        public void Invoke() => callback();
        public static implicit operator Action(System.Action callback) => callback == null ? null : new Action(callback);
        public static Action operator +(Action left, Action right) => (System.Action)System.Delegate.Combine(left?.callback, right?.callback);
        public static Action operator -(Action left, Action right) => (System.Action)System.Delegate.Remove(left?.callback, right?.callback);
    }
}
