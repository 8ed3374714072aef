// Stand-in for MelonLoader's mod API: the MelonInfo registration, the mod base class and its hooks,
// the console logger, events and the UserData folder. Not the real MelonLoader.
namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        { SystemType = type; Name = name; Version = version; Author = author; }
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    public abstract class MelonBase
    {
        public MelonLogger.Instance LoggerInstance { get; internal set; }
    }

    public abstract class MelonMod : MelonBase
    {
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnSceneWasUnloaded(int buildIndex, string sceneName) { }
        public virtual void OnDeinitializeMelon() { }
    }

    public static class MelonLogger
    {
        /// <summary>A mod's logger: one console line a message, with the mod's name and the level.</summary>
        public sealed class Instance
        {
            private readonly string name;
            public Instance(string name) { this.name = name; }
            public void Warning(string txt) => Write("Warning", txt);
            public void Error(string txt) => Write("Error", txt);
            private void Write(string level, string txt) => Console.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] [{name}] [{level}] {txt}");
        }
    }

    public delegate void LemonAction<T1, T2>(T1 arg1, T2 arg2);

    public sealed class MelonEvent<T1, T2>
    {
        private readonly List<(LemonAction<T1, T2> Action, int Priority, bool Once)> subscribers = new();
        /// <summary>Lower priorities run first; equal ones in the order subscribed.</summary>
        public void Subscribe(LemonAction<T1, T2> action, int priority = 0, bool unsubscribeOnFirstInvocation = false)
        {
            int at = subscribers.FindIndex(s => s.Priority > priority);
            subscribers.Insert(at < 0 ? subscribers.Count : at, (action, priority, unsubscribeOnFirstInvocation));
        }
        public void Unsubscribe(LemonAction<T1, T2> action) => subscribers.RemoveAll(s => s.Action == action);
        internal void Invoke(T1 arg1, T2 arg2)
        {
            foreach (var subscriber in subscribers.ToList())
            {
                if (subscriber.Once) subscribers.Remove(subscriber);
                subscriber.Action(arg1, arg2);
            }
        }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        /// <summary>The loader's UserData folder under the working directory; a host or test may point it elsewhere.</summary>
        public static string UserDataDirectory { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "UserData");
    }
}
