// Stand-in for the game's world state: properties, money, variables, loading, the clock, sleep, the
// management clipboard and the player's inventory. Not the real game.
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Employees;
using UnityEngine;

namespace Il2CppScheduleOne.Property
{
    public sealed class Property : MonoBehaviour
    {
        public static List<Property> OwnedProperties { get; } = new();
        public string PropertyCode { get; set; } = "";
        public string PropertyName { get; set; } = "";
        public int EmployeeCapacity { get; set; }
        public List<Employee> Employees { get; } = new();
        public Transform NPCSpawnPoint { get; set; }
        public Il2CppReferenceArray<Transform> EmployeeIdlePoints { get; set; } = new(0);
    }
}

namespace Il2CppScheduleOne.Money
{
    public sealed class MoneyManager : NetworkSingleton<MoneyManager>
    {
        internal readonly List<(string Name, float Amount, string Note)> Transactions = new();
        public float onlineBalance { get; set; }
        public float cashBalance { get; set; }
        public void CreateOnlineTransaction(string _transaction_Name, float _unit_Amount, float _quantity, string _transaction_Note)
        {
            onlineBalance += _unit_Amount * _quantity;
            Transactions.Add((_transaction_Name, _unit_Amount * _quantity, _transaction_Note));
        }
        public void ChangeCashBalance(float change, bool visualizeChange = true, bool playCashSound = false) => cashBalance += change;
    }
}

namespace Il2CppScheduleOne.Variables
{
    public sealed class VariableDatabase : NetworkSingleton<VariableDatabase>
    {
        internal readonly Dictionary<string, string> Values = new();
        public void SetVariableValue(string variableName, string value, bool network = true) => Values[variableName] = value;
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public sealed class LoadManager : Singleton<LoadManager>
    {
        public bool IsGameLoaded { get; set; }
        public bool IsLoading { get; set; }
    }
}

namespace Il2CppScheduleOne.GameTime
{
    /// <summary>Callbacks run once a game minute.</summary>
    public sealed class ActionList
    {
        internal readonly List<Action> Callbacks = new();
        /// <summary>The game spreads the callbacks over staggerTime; here they run in turn at once.</summary>
        public void InvokeAllStaggered(float staggerTime) { foreach (var callback in Callbacks.ToList()) callback(); }
    }

    /// <summary>The clock, in HHMM: one minute every MinuteDuration seconds, standing at 4 AM when the day ends.</summary>
    public sealed class TimeManager : NetworkSingleton<TimeManager>
    {
        public static float MinuteDuration { get; set; } = 1;
        public float _secondsOnCurrentMinute;
        public int CurrentTime { get; set; }
        public int DailyMinSum { get; set; }
        public int DefaultTime { get; } = 700;
        public int ElapsedDays { get; set; }
        public bool HasChanged { get; set; }
        public Il2CppSystem.Action onHourPass, onTimeChanged;
        public ActionList onMinutePass = new(), onUncappedMinutePass = new();

        public bool IsEndOfDay { [MethodImpl(MethodImplOptions.NoInlining)] get => CurrentTime == 400; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RpcLogic___PassMinute_Client_3316948804(int oldTime)
        {
            if (oldTime == 400) return;
            int minutes = (oldTime / 100 * 60 + oldTime % 100 + 1) % 1440;
            SetTime(minutes / 60 * 100 + minutes % 60);
            if (CurrentTime % 100 == 0) onHourPass?.Invoke();
            onMinutePass.InvokeAllStaggered(MinuteDuration);
            onUncappedMinutePass.InvokeAllStaggered(MinuteDuration);
            onTimeChanged?.Invoke();
        }

        /// <summary>Sets the clock (HHMM) and the minutes of the day that go with it.</summary>
        internal void SetTime(int time)
        {
            CurrentTime = time;
            DailyMinSum = time / 100 * 60 + time % 100;
            HasChanged = true;
        }

        protected override void Update()
        {
            var sleep = NetworkSingleton<SleepController>.InstanceExists ? NetworkSingleton<SleepController>.Instance : null;
            // The clock holds while the player sleeps; sleep sets the morning time itself.
            if (sleep && sleep.IsSleepInProgress) return;
            for (_secondsOnCurrentMinute += Time.deltaTime; _secondsOnCurrentMinute >= MinuteDuration;)
            {
                _secondsOnCurrentMinute -= MinuteDuration;
                RpcLogic___PassMinute_Client_3316948804(CurrentTime);
            }
            // At the end of the day a player still awake passes out.
            if (IsEndOfDay && sleep) sleep.StartSleep();
        }
    }

    /// <summary>Sleep lasts a few seconds, then a new day starts at the wake time.</summary>
    public sealed class SleepController : NetworkSingleton<SleepController>
    {
        internal const float Duration = 3;
        public static int WakeTime { get; set; } = 700;
        private float asleep;
        public bool IsSleepInProgress { get; private set; }
        public Il2CppSystem.Action OnSleepEnd;

        [MethodImpl(MethodImplOptions.NoInlining)] public int GetWakeTime() => WakeTime;

        public void StartSleep()
        {
            if (IsSleepInProgress) return;
            IsSleepInProgress = true;
            asleep = 0;
        }

        protected override void Update()
        {
            if (!IsSleepInProgress || (asleep += Time.deltaTime) < Duration) return;
            var clock = NetworkSingleton<TimeManager>.Instance;
            clock.SetTime(GetWakeTime());
            clock._secondsOnCurrentMinute = 0;
            clock.ElapsedDays++;
            foreach (var employee in Resources.FindObjectsOfTypeAll<Employee>()) employee.PaidForToday = false;
            IsSleepInProgress = false;
            OnSleepEnd?.Invoke();
        }
    }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    /// <summary>Something the player holds in hand.</summary>
    public class Equippable : MonoBehaviour { }

    public sealed class PlayerInventory : PlayerSingleton<PlayerInventory>
    {
        private int slot;
        public Equippable Equippable { get; set; }
        /// <summary>Slot -1 puts away what is held.</summary>
        public int EquippedSlotIndex { get => slot; set { slot = value; if (value < 0) Equippable = null; } }
    }
}

namespace Il2CppScheduleOne.Tools
{
    public sealed class ManagementClipboard_Equippable : PlayerScripts.Equippable { }

    public sealed class ManagementClipboard : Singleton<ManagementClipboard>
    {
        /// <summary>Seconds the clipboard takes to open or close.</summary>
        public static float OpenTime { get; set; } = .15f;
        public bool IsOpen { get; set; }
        public void Close(bool preserveState = false) => IsOpen = false;
    }
}
