/*
 * Lets the clock run past the game's end of day when 24/7 operation is enabled, then triggers the
 * game's own sleep at the wake time. Harmony patches make IsEndOfDay false, replace the client
 * minute pass inside ClockPolicy's extended night with a minute step done here, and make
 * GetWakeTime return the current time during a sleep this class started. On the host, Tick feeds
 * the day, time and wake time to a MorningGate; a true result begins a MorningTransition, which is
 * ticked against NativeMorningSurface and its clipboard and sleep operations. automaticMorning is
 * shared by StartSleep, Tick and the wake-time patch.
 */
using FourHire.Core;
using HarmonyLib;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Management;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Tools;
using UnityEngine;

namespace FourHire.Runtime;

internal static class Overnight
{
    internal static bool Enabled => GameService.Ready && Settings.Overnight.Value;
    internal static void Reset() { Gate.Reset(); Morning.Reset(); automaticMorning = false; }
    internal static void Slept() { if (NetworkSingleton<TimeManager>.InstanceExists) Gate.Slept(NetworkSingleton<TimeManager>.Instance.ElapsedDays); Morning.Reset(); automaticMorning = false; }
    internal static int Wake
    {
        get
        {
            // A WakeTime of 300, or one ClockPolicy rejects, falls back to DefaultTime; 700 is
            // used as is.
            int wake = SleepController.WakeTime;
            return !ClockPolicy.Valid(wake) || wake <= 400
                ? NetworkSingleton<TimeManager>.Instance.DefaultTime
                : wake;
        }
    }
    internal static void Tick()
    {
        // When disabled, not host or without managers, a transition in progress is dropped rather
        // than resumed later.
        if (!Enabled || !GameService.Host || !NetworkSingleton<TimeManager>.InstanceExists || !NetworkSingleton<SleepController>.InstanceExists)
        { Morning.Reset(); return; }
        var time = NetworkSingleton<TimeManager>.Instance; var sleep = NetworkSingleton<SleepController>.Instance;
        // During any sleep the gate still sees the time, flagged as sleeping, and no transition
        // runs.
        if (sleep.IsSleepInProgress) { Morning.Reset(); Gate.Observe(time.ElapsedDays, time.CurrentTime, Wake, true); return; }
        // After StartSleep here, the gate and transition stay idle until more than one real second
        // has passed with no sleep in progress.
        if (automaticMorning)
        {
            if (!sleep.IsSleepInProgress && Time.realtimeSinceStartup - startedAt > 1f)
                automaticMorning = false;
            return;
        }
        // The gate is only asked while no transition is pending, so a second morning cannot start
        // on top of one.
        if (!Morning.Pending && Gate.Observe(time.ElapsedDays, time.CurrentTime, Wake, false)) Morning.Begin();
        // Ticked with scaled game time, unlike the real-time checks elsewhere.
        Morning.Tick(Time.time, Surface);
    }
    private static readonly MorningGate Gate = new();
    private static readonly MorningTransition Morning = new();
    private static readonly NativeMorningSurface Surface = new();
    private sealed class NativeMorningSurface : IMorningSurface
    {
        private static ManagementClipboard? Clipboard =>
            Singleton<ManagementClipboard>.InstanceExists ? Singleton<ManagementClipboard>.Instance : null;
        private static PlayerInventory? Inventory =>
            PlayerSingleton<PlayerInventory>.InstanceExists ? PlayerSingleton<PlayerInventory>.Instance : null;
        public bool ClipboardOpen { get { var c = Clipboard; return c != null && c && c.IsOpen; } }
        public bool ClipboardEquipped
        {
            get { var i = Inventory; return i != null && i && i.Equippable && i.Equippable.TryCast<ManagementClipboard_Equippable>() != null; }
        }
        public float ClipboardCloseTime => ManagementClipboard.OpenTime;
        public void CloseClipboard() { var c = Clipboard; if (c != null && c && c.IsOpen) c.Close(); }
        public void PutAwayClipboard() { if (ClipboardEquipped && Inventory is { } inventory) inventory.EquippedSlotIndex = -1; }
        public void StartSleep()
        {
            // The flag is set before the call, so MorningTarget already applies; on failure it is
            // cleared and the error rethrown to Tick's caller.
            automaticMorning = true; startedAt = Time.realtimeSinceStartup;
            try { NetworkSingleton<SleepController>.Instance.StartSleep(); }
            catch { automaticMorning = false; throw; }
        }
    }
    private static bool automaticMorning;
    private static float startedAt;

    /// <summary>
    /// While enabled the game never sees an end of day.
    /// </summary>
    [HarmonyPatch(typeof(TimeManager), nameof(TimeManager.IsEndOfDay), MethodType.Getter)]
    private static class EndOfDay
    { [HarmonyPostfix] private static void Postfix(ref bool __result) { if (Enabled) __result = false; } }

    [HarmonyPatch(typeof(TimeManager), nameof(TimeManager.RpcLogic___PassMinute_Client_3316948804))]
    private static class ExtendedMinute
    {
        /// <summary>
        /// Runs the original minute pass when disabled, outside the extended night or during sleep;
        /// otherwise advances the minute here and skips it.
        /// </summary>
        [HarmonyPrefix] private static bool Prefix(TimeManager __instance, int oldTime)
        {
            if (!Enabled || !ClockPolicy.ExtendedNight(oldTime, Wake)) return true;
            if (NetworkSingleton<SleepController>.InstanceExists && NetworkSingleton<SleepController>.Instance.IsSleepInProgress)
                return true;
            int current = ClockPolicy.Next(oldTime);
            __instance.CurrentTime = current;
            // Resets progress within the minute, and DailyMinSum is derived from the new clock
            // value.
            __instance._secondsOnCurrentMinute = 0f;
            __instance.DailyMinSum = ClockPolicy.Minutes(current);
            __instance.HasChanged = true;
            // The hour event fires only on whole hours, such as 500.
            if (current % 100 == 0) __instance.onHourPass?.Invoke();
            // Stagger spread: a MinuteDuration of 1 at timeScale 1 gives about 1.11; the .01 floor
            // keeps timeScale 0 finite.
            float minuteSpeed = TimeManager.MinuteDuration / Mathf.Max(.01f, Time.timeScale * .9f);
            __instance.onMinutePass?.InvokeAllStaggered(minuteSpeed);
            __instance.onUncappedMinutePass?.InvokeAllStaggered(minuteSpeed);
            __instance.onTimeChanged?.Invoke();
            return false;
        }
    }

    [HarmonyPatch(typeof(SleepController), nameof(SleepController.GetWakeTime))]
    private static class MorningTarget
    { [HarmonyPrefix] private static bool Prefix(ref int __result) {
        // Only for a sleep started by StartSleep: the game is told to wake at the clock's current
        // time.
        if (!automaticMorning || !Enabled) return true;
        __result = NetworkSingleton<TimeManager>.Instance.CurrentTime; return false; } }
}
