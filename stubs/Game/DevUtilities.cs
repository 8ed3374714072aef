// Stand-in for the game's singletons and its exit (Escape) input: behaviours that register as the
// one instance on Awake, and exit listeners called highest priority first. Not the real game.
using Il2CppScheduleOne.DevUtilities;
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities
{
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T instance;
        public static T Instance => instance;
        public static bool InstanceExists => instance;
        protected override void Awake() => instance = (T)this;
    }

    public abstract class NetworkSingleton<T> : MonoBehaviour where T : NetworkSingleton<T>
    {
        private static T instance;
        public static T Instance => instance;
        public static bool InstanceExists => instance;
        protected override void Awake() => instance = (T)this;
    }

    public abstract class PlayerSingleton<T> : MonoBehaviour where T : PlayerSingleton<T>
    {
        private static T instance;
        public static T Instance => instance;
        public static bool InstanceExists => instance;
        protected override void Awake() => instance = (T)this;
    }

    public enum ExitType { Escape }

    public sealed class ExitAction
    {
        public ExitType Type { get; internal set; }
        public bool Used { get; set; }
    }
}

namespace Il2CppScheduleOne
{
    /// <summary>The game's input: when Escape goes down, one exit action passes through every listener.</summary>
    public sealed class GameInput : Singleton<GameInput>
    {
        public sealed class ExitDelegate
        {
            internal readonly Action<ExitAction> callback;
            private ExitDelegate(Action<ExitAction> callback) { this.callback = callback; }
            public static implicit operator ExitDelegate(Action<ExitAction> callback) => new(callback);
        }

        private static readonly List<(ExitDelegate Listener, int Priority)> Listeners = new();
        private bool escapeHeld;

        public static void RegisterExitListener(ExitDelegate listener, int priority = 0) => Listeners.Add((listener, priority));
        public static void DeregisterExitListener(ExitDelegate listener) => Listeners.RemoveAll(l => l.Listener == listener);

        protected override void Update()
        {
            bool held = Input.GetKey(KeyCode.Escape);
            if (held && !escapeHeld)
            {
                var action = new ExitAction { Type = ExitType.Escape };
                foreach (var (listener, _) in Listeners.OrderByDescending(l => l.Priority).ToList()) listener.callback(action);
            }
            escapeHeld = held;
        }
    }
}
