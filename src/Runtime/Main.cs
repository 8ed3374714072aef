/*
 * A MelonLoader mod entry that drives everything from OnUpdate once per frame. Each frame it polls
 * settings, and while GameService reports ready it runs a one-time load step, subscribes once to
 * the sleep controller's sleep-end event, retries creating the phone view until one exists, and
 * ticks the view, worker changes and overnight logic. On the host it also pays due wages on a
 * five-second interval outside sleep. Losing readiness, unloading the scene named "Main" or
 * deinitializing runs Unload, which detaches the sleep handler and clears the view, virtual homes
 * and overnight state.
 */
using HarmonyLib;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppInterop.Runtime;
using MelonLoader;
using System;
using System.Linq;
using UnityEngine;

[assembly: MelonInfo(typeof(FourHire.Runtime.Main), "4Hire", "1.0.0", "4Hire developers")]

namespace FourHire.Runtime;

public sealed class Main : MelonMod
{
    internal static MelonLogger.Instance Log = null!;
    /// <summary>
    /// Each next* field holds a Time.realtimeSinceStartup moment; the matching action is skipped
    /// until that moment is reached.
    /// </summary>
    private float nextInit;
    private float nextPay;
    private float nextPaymentNotice;
    private float nextError;
    private bool loaded;
    /// <summary>
    /// Log is assigned before Settings.Initialize because reading the legacy housing values can
    /// already log a warning through Main.Log.
    /// </summary>
    public override void OnInitializeMelon() { Log = LoggerInstance; Settings.Initialize(); }
    public override void OnUpdate()
    {
        try
        {
            // Polled before the readiness check, so preference and file changes are handled on
            // menus as well.
            Settings.Poll();
            if (!GameService.Ready)
            {
                if (loaded) Unload();
                return;
            }
            if (!loaded)
            {
                // First ready frame: for example, ready at 100 s means the phone view is first
                // tried at 101 s and the first autopay at 104 s.
                loaded = true;
                Overnight.Reset();
                nextInit = Time.realtimeSinceStartup + 1f;
                nextPay = Time.realtimeSinceStartup + 4f;
            }
            // The null check keeps the handler subscribed once; Unload sets it back to null so a
            // new SleepController after a reload gets subscribed again.
            if (subscribedSleep == null && NetworkSingleton<SleepController>.InstanceExists)
            {
                subscribedSleep = NetworkSingleton<SleepController>.Instance;
                // After a sleep the gate is told a day was slept, and autopay waits three seconds
                // before paying.
                sleepEnded = new Action(() => { Overnight.Slept(); nextPay = Time.realtimeSinceStartup + 3f; UI.PhoneView.Instance?.Refresh(); });
                subscribedSleep.OnSleepEnd += sleepEnded;
            }
            if (UI.PhoneView.Instance == null && Time.realtimeSinceStartup >= nextInit)
            {
                nextInit = Time.realtimeSinceStartup + 3f;
                UI.PhoneView.TryCreate();
            }
            UI.PhoneView.Instance?.Tick();
            GameService.TickWorkerChanges();
            Overnight.Tick();
            if (Settings.AutoPay.Value && GameService.Host && Time.realtimeSinceStartup >= nextPay)
            {
                nextPay = Time.realtimeSinceStartup + 5f;
                // No payment while a sleep is in progress, and only when the sites' total Due is
                // above zero.
                if (!NetworkSingleton<SleepController>.InstanceExists || !NetworkSingleton<SleepController>.Instance.IsSleepInProgress)
                    if (GameService.Sites().Sum(s => s.Due) > 0)
                    {
                        string message;
                        // A thrown error becomes the notice text, so it is shown like a normal
                        // result.
                        try { message = GameService.Pay(); }
                        catch (Exception exception) { message = exception.Message; }
                        // The same message is shown at most once a minute, while a different one
                        // is shown at once; "Paid" at 10 s and again at 15 s shows only the first.
                        if (message != lastPaymentMessage || Time.realtimeSinceStartup >= nextPaymentNotice)
                        {
                            lastPaymentMessage = message;
                            nextPaymentNotice = Time.realtimeSinceStartup + 60f;
                            UI.PhoneView.Instance?.Notice(message);
                        }
                    }
            }
        }
        catch (Exception exception)
        {
            if (Time.realtimeSinceStartup >= nextError)
            {
                nextError = Time.realtimeSinceStartup + 10f;
                Log.Error("4Hire update: " + exception);
            }
        }
    }
    private string lastPaymentMessage = "";
    private void Unload()
    {
        GameService.ResetWorkerChanges();
        // The second check is Unity's destroyed-object test, so a handler is not removed from a
        // destroyed controller.
        if (subscribedSleep != null && subscribedSleep && sleepEnded != null)
            subscribedSleep.OnSleepEnd -= sleepEnded;
        subscribedSleep = null!;
        sleepEnded = null!;
        UI.PhoneView.Instance?.Dispose();
        VirtualHomes.Clear();
        Overnight.Reset();
        loaded = false;
    }
    /// <summary>
    /// &amp;&amp; binds tighter than ||: any scene unload also unloads if the mod is loaded but the
    /// game is no longer ready.
    /// </summary>
    public override void OnSceneWasUnloaded(int buildIndex, string sceneName) { if (sceneName == "Main" || loaded && !GameService.Ready) Unload(); }
    public override void OnDeinitializeMelon() { Settings.Shutdown(); Unload(); }
    private Il2CppSystem.Action sleepEnded = null!;
    private SleepController subscribedSleep = null!;
}
