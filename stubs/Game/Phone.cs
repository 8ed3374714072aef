// Stand-in for the game's phone: the phone that the player takes out with Tab and puts away with
// Escape, its home screen with the status bar and app icons, the canvas that apps draw on, and the
// gameplay menu. Not the real game.
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using UnityEngine;
using UnityEngine.UI;

namespace Il2CppScheduleOne.UI
{
    public sealed class GameplayMenuInterface : Singleton<GameplayMenuInterface>
    {
        internal bool IsOpen;
        public void Open() => IsOpen = true;
        public void Close() => IsOpen = false;
    }
}

namespace Il2CppScheduleOne.UI.Phone
{
    public sealed class Phone : PlayerSingleton<Phone>
    {
        public static GameObject ActiveApp { get; set; }
        public Il2CppSystem.Action closeApps, onPhoneOpened, onPhoneClosed;
        public bool isOpenable = true;
        private GameInput.ExitDelegate exit;
        private bool tabHeld;
        internal bool Horizontal;
        internal float LookOffsetMultiplier = 1;
        public bool IsOpen { get; private set; }

        public void SetIsOpen(bool o)
        {
            IsOpen = o;
            (o ? onPhoneOpened : onPhoneClosed)?.Invoke();
        }
        public void RequestCloseApp() => closeApps?.Invoke();
        public void SetIsHorizontal(bool h) => Horizontal = h;
        public void SetLookOffsetMultiplier(float multiplier) => LookOffsetMultiplier = multiplier;

        protected override void Awake()
        {
            base.Awake();
            // Escape puts the phone away unless an earlier listener used it.
            exit = (Action<DevUtilities.ExitAction>)(action => { if (action.Used || !IsOpen) return; action.Used = true; SetIsOpen(false); });
            GameInput.RegisterExitListener(exit, 0);
        }
        protected override void OnDestroy() => GameInput.DeregisterExitListener(exit);

        protected override void Update()
        {
            bool held = Input.GetKey(KeyCode.Tab);
            if (held && !tabHeld && (IsOpen || isOpenable)) SetIsOpen(!IsOpen);
            tabHeld = held;
        }
    }

    public sealed class HomeScreen : PlayerSingleton<HomeScreen>
    {
        public Canvas canvas;
        public Text timeText;
        public GameObject appIconPrefab;
        public RectTransform appIconContainer;
        public List<Button> appIcons = new();
        public void SetIsOpen(bool o) => canvas.gameObject.SetActive(o);

        /// <summary>The status bar shows the weekday and the clock, such as "Tuesday 9:00 PM".</summary>
        protected override void Update()
        {
            if (!timeText || !NetworkSingleton<TimeManager>.InstanceExists) return;
            var clock = NetworkSingleton<TimeManager>.Instance;
            int hour = clock.CurrentTime / 100;
            timeText.text = $"{(DayOfWeek)((clock.ElapsedDays + 1) % 7)} {(hour + 11) % 12 + 1}:{clock.CurrentTime % 100:00} {(hour < 12 ? "AM" : "PM")}";
        }
    }

    public sealed class AppsCanvas : PlayerSingleton<AppsCanvas>
    {
        public Canvas canvas;
        public void SetIsOpen(bool o) => canvas.gameObject.SetActive(o);
    }
}
