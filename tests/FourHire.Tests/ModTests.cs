/*
 * Runs the mod end to end against a hosted game session. Each test builds a Mod: it points the
 * loader's UserData folder at a new temp folder, can write a 4Hire.cfg there, starts a GameSession
 * and loads the mod's assembly through MelonHost. The test then advances fixed 1/20 s frames with
 * Run and Press, reads the phone's buttons and text through PhoneScreen, and clicks buttons by
 * label. Disposing unloads the mod and resets the static state the tests touch: clock speed,
 * language and the folder. Because that state is shared, parallel test runs are turned off for the
 * whole assembly.
 */
using FourHire.Core;
using FourHire.Example;
using FourHire.Runtime;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Employees;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Management;
using Il2CppScheduleOne.UI.Phone;
using MelonLoader;
using MelonLoader.Utils;
using Tomlet;
using Tomlet.Models;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Property = Il2CppScheduleOne.Property.Property;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FourHire.Tests;

/// <summary>The mod's jobs end to end: loaded by the loader's steps into a hosted session, driven frame by frame.</summary>
[Collection("Mod")]
public sealed class ModTests
{
    /// <summary>A session with the mod loaded against a fresh UserData folder (and an optional 4Hire.cfg).</summary>
    private sealed class Mod : IDisposable
    {
        /// <summary>
        /// One frame is 1/20 s, so Run(1.1f) covers about 22 frames and Run(Step) exactly one.
        /// </summary>
        public const float Step = 1 / 20f;
        public readonly GameSession Session;
        public readonly MelonHost Host;
        private readonly string folder;

        /// <summary>
        /// time is the session clock's start in the hhmm form the clock tests use, for example 350
        /// for 3:50.
        /// </summary>
        public Mod(int time = 2100, string cfg = null)
        {
            folder = Directory.CreateTempSubdirectory("4hire-").FullName;
            // The folder must be set before the mod loads, so its settings are read from and
            // written to this test's own file and no config leaks between tests.
            MelonEnvironment.UserDataDirectory = folder;
            // The given lines are placed under a [4Hire] table, which is the table Saved reads
            // back.
            if (cfg != null) File.WriteAllText(Cfg, "[4Hire]\n" + cfg + "\n");
            Session = new GameSession(time);
            // If loading throws, the constructor never returns, so using never calls Dispose; the
            // session is closed here before the error is passed on.
            try { Host = MelonHost.Load(typeof(Main).Assembly); }
            catch { Session.Dispose(); throw; }
        }

        public string Cfg => Path.Combine(folder, "4Hire.cfg");
        /// <summary>
        /// Parses the file again on each read, so it shows what the mod last wrote.
        /// </summary>
        public TomlTable Saved => new TomlParser().Parse(File.ReadAllText(Cfg)).GetSubTable("4Hire");

        /// <summary>
        /// Steps whole frames until at least seconds have passed; float sums of 0.05 are inexact,
        /// so frame counts for longer spans are approximate.
        /// </summary>
        public void Run(float seconds) { for (float done = 0; done < seconds; done += Step) PlayerLoop.RunFrame(Step); }

        public void Press(KeyCode key)
        {
            // The key is held for one frame and released for one, so the mod sees a single press,
            // and a second Press of the same key counts as a new one.
            Input.Held.Add(key);
            Run(Step);
            Input.Held.Remove(key);
            Run(Step);
        }

        /// <summary>Waits out the view's start, takes the phone out and opens 4Hire by its key.</summary>
        public void OpenApp()
        {
            Run(1.1f);
            Press(KeyCode.Tab);
            // F8 is the OpenKey the mod writes by default; see
            // WritesDefaultsAndUpgradesLegacyHousingKeys.
            Press(KeyCode.F8);
        }

        /// <summary>
        /// Built anew on each read, so it lists the buttons the view shows right now.
        /// </summary>
        public List<string> Labels => PhoneScreen.Buttons(Session.Phone).Select(PhoneScreen.Label).ToList();
        public List<string> Lines => PhoneScreen.Lines(Session.Phone).ToList();

        /// <summary>Clicks the active button with this label, or else the first whose label starts with it.</summary>
        public void Click(string label)
        {
            // Invokes the listeners directly instead of simulating a pointer, then runs one frame
            // so the rebuilt view can be read.
            Find(label).onClick.Invoke();
            Run(Step);
        }

        public Button Find(string label)
        {
            var buttons = PhoneScreen.Buttons(Session.Phone);
            // An exact label wins. Otherwise a prefix is enough, so "Hire 1 for $800" finds a
            // label that goes on to name the payment source, and "RV" finds a worker's initials
            // button.
            var button = buttons.FirstOrDefault(b => PhoneScreen.Label(b) == label) ?? buttons.FirstOrDefault(b => PhoneScreen.Label(b).StartsWith(label));
            // Fails when no button matches or the match is not interactable, and the message lists
            // the labels that are shown.
            Assert.True(button != null && button.IsInteractable(), $"No button \"{label}\" in: {string.Join(", ", Labels)}");
            return button;
        }

        public Property Place(string name, int capacity, params (string Name, EEmployeeType Role)[] staff)
        {
            // The property's code is its lowercased name.
            var property = Session.AddProperty(name.ToLowerInvariant(), name, capacity);
            foreach (var (worker, role) in staff) Session.AddEmployee(property, role, worker, false);
            return property;
        }

        public void Dispose()
        {
            // Unloading sits in a try so the session, clock speed, language and temp folder are
            // still reset if it throws. The clock test changes MinuteDuration and the config test
            // switches to Spanish.
            try { Host.Unload(); }
            finally
            {
                Session.Dispose();
                TimeManager.MinuteDuration = 1;
                L.Use("en");
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>
    /// Two botanists and a cleaner. The wage tests show their daily pay: $400 for the two botanists
    /// and $100 for the cleaner, $500 in all.
    /// </summary>
    private static readonly (string, EEmployeeType)[] Crew =
        [("Rosa Vega", EEmployeeType.Botanist), ("Tom Hale", EEmployeeType.Botanist), ("Ines Roca", EEmployeeType.Cleaner)];

    /// <summary>
    /// Single throws if the name is missing or appears twice.
    /// </summary>
    private static Employee Worker(Property property, string name) => property.Employees.Single(e => e.FullName == name);

    [Fact]
    public void OpensByKeyAndByIconAndEscapeReturnsHome()
    {
        using var mod = new Mod();
        var canvas = mod.Session.Home.canvas.gameObject;
        GameObject app = null;
        void InApp()
        {
            app = Phone.ActiveApp;
            // The open app is the object named 4Hire.Phone, and the phone's home canvas is hidden
            // behind it.
            Assert.Equal("4Hire.Phone", app?.name);
            Assert.True(app.activeInHierarchy);
            Assert.False(canvas.activeSelf);
        }
        void AtHome()
        {
            Assert.False(app.activeSelf);
            Assert.Null(Phone.ActiveApp);
            Assert.True(canvas.activeInHierarchy);
            // Escape leaves the app for the home screen but keeps the phone open.
            Assert.True(mod.Session.Phone.IsOpen);
        }
        mod.OpenApp();
        InApp();
        mod.Press(KeyCode.Escape);
        AtHome();
        // The second opening uses the 4Hire icon on the home screen instead of the key.
        mod.Click("4Hire");
        InApp();
        mod.Press(KeyCode.Escape);
        AtHome();
    }

    [Fact]
    public void NetworkShowsStaffAndCapacityThreePropertiesAPage()
    {
        using var mod = new Mod();
        // Barn holds the three Crew workers, so it shows 3 / 6.
        mod.Place("Barn", 6, Crew);
        mod.Place("Bungalow", 3, ("Walt Brenner", EEmployeeType.Chemist));
        mod.Place("Docks Warehouse", 8, ("Lena Park", EEmployeeType.Packager), ("Omar Reyes", EEmployeeType.Packager));
        var motel = mod.Place("Motel Room", 2);
        mod.OpenApp();
        var labels = mod.Labels;
        Assert.Contains("Barn | 3 / 6 | 3 slots free", labels);
        Assert.Contains("Bungalow | 1 / 3", labels);
        Assert.Contains("Docks Warehouse | 2 / 8", labels);
        Assert.DoesNotContain(labels, l => l.StartsWith("Motel Room"));
        // The › button turns to the next page, where Motel Room is shown alone as the fourth
        // property.
        mod.Click("›");
        labels = mod.Labels;
        Assert.Contains("Motel Room | 0 / 2 | 2 slots free", labels);
        Assert.DoesNotContain(labels, l => l.StartsWith("Barn") || l.StartsWith("Bungalow") || l.StartsWith("Docks"));
        // With the second page gone the view returns to the first instead of staying blank.
        Property.OwnedProperties.Remove(motel);
        mod.Run(1.1f);
        Assert.Contains("Barn | 3 / 6 | 3 slots free", mod.Labels);
    }

    [Fact]
    public void HiresTwoWorkersForTheSequentialFeesFromTheBank()
    {
        using var mod = new Mod();
        mod.Session.Money.onlineBalance = 6000;
        mod.Session.Money.cashBalance = 1500;
        var barn = mod.Place("Barn", 6, ("Rosa Vega", EEmployeeType.Botanist));
        var before = barn.Employees.ToList();
        mod.OpenApp();
        mod.Click("Hire");
        // + raises the quantity from 1 to 2.
        mod.Click("+");
        // Botanist signing fee 800, plus the Fixer's 0 for the first and 100 for the second.
        mod.Find("Hire 2 for $1,700 · Bank").onClick.Invoke();
        // One fee is taken a frame, each only once the previous hire is confirmed.
        var balances = new List<float> { 6000 };
        // Records each new bank balance over 20 frames, which shows whether both fees leave
        // together or one at a time.
        for (int frame = 0; frame < 20; frame++)
        {
            mod.Run(Mod.Step);
            if (balances[^1] != mod.Session.Money.onlineBalance) balances.Add(mod.Session.Money.onlineBalance);
        }
        // 6000 − 800 = 5200 for the first hire, then 5200 − 900 = 4300 for the second, which
        // carries the extra 100.
        Assert.Equal([6000f, 5200f, 4300f], balances);
        // Cash is untouched because the hire source is Bank.
        Assert.Equal(1500, mod.Session.Money.cashBalance);
        var hired = barn.Employees.Except(before).ToList();
        Assert.Equal(2, hired.Count);
        Assert.Equal(3, barn.Employees.Count);
        Assert.All(hired, e => Assert.True(e.AssignedProperty == barn && e.Type == EEmployeeType.Botanist));
        // Two distinct GUIDs show that two separate workers were created, not one worker added
        // twice.
        Assert.Equal(2, hired.Select(e => e.GUID).Distinct().Count());
        // The expected line is built with the same L helpers, so it matches whatever text the
        // catalog holds.
        Assert.Contains(L.T("hire.result", L.Workers(2), L.Role("Botanist"), "Barn", L.Money(1700), L.Source(PaymentSource.Bank)), mod.Lines);
    }

    [Fact]
    public void HireShortOfFundsIsRefused()
    {
        using var mod = new Mod();
        mod.Session.Money.onlineBalance = 500;
        var barn = mod.Place("Barn", 6);
        mod.OpenApp();
        mod.Click("Hire");
        // The $800 fee is over the $500 bank balance.
        mod.Click("Hire 1 for $800");
        mod.Run(1);
        Assert.Contains(L.T("error.hire.funds", L.Money(800), L.Source(PaymentSource.Bank)), mod.Lines);
        Assert.Empty(barn.Employees);
        // After the refusal no worker is added and the balance is unchanged.
        Assert.Equal(500, mod.Session.Money.onlineBalance);
    }

    [Fact]
    public void MovesTwoWorkersWhoArriveAtGrownIdlePoints()
    {
        using var mod = new Mod();
        var barn = mod.Place("Barn", 6, Crew);
        var bungalow = mod.Place("Bungalow", 3, ("Walt Brenner", EEmployeeType.Chemist));
        Employee rosa = Worker(barn, "Rosa Vega"), tom = Worker(barn, "Tom Hale");
        // Bungalow starts with one idle point for its one chemist; after the move it has three,
        // one for each worker.
        Assert.Single(bungalow.EmployeeIdlePoints);
        mod.OpenApp();
        mod.Click("Move");
        // Worker buttons carry initials; each click selects one worker.
        mod.Click("RV");
        mod.Click("TH");
        mod.Click("Move 2 workers");
        mod.Run(.5f);
        Assert.Equal(3, bungalow.EmployeeIdlePoints.Length);
        foreach (var mover in new[] { rosa, tom })
        {
            Assert.True(mover.AssignedProperty == bungalow);
            Assert.Contains(mover, bungalow.Employees);
            Assert.DoesNotContain(mover, barn.Employees);
            // Each mover stands on the idle point whose index equals its place in the property's
            // employee list.
            Assert.Equal(bungalow.EmployeeIdlePoints[bungalow.Employees.IndexOf(mover)].position, mover.transform.position);
        }
    }

    [Fact]
    public void PaysSelectedWorkersThenAllUnpaid()
    {
        using var mod = new Mod();
        mod.Session.Money.onlineBalance = 6000;
        var barn = mod.Place("Barn", 6, Crew);
        mod.OpenApp();
        mod.Click("Wages");
        mod.Click("Choose workers");
        mod.Click("Rosa Vega");
        mod.Click("Tom Hale");
        // The review label shows the selection's count and total: 2 botanists, $400.
        mod.Click("Review selection (2) · $400");
        mod.Click("Pay 2 workers · $400");
        // 6000 − 400 = 5600; Ines is still unpaid.
        Assert.Equal(5600, mod.Session.Money.onlineBalance);
        Assert.True(Worker(barn, "Rosa Vega").PaidForToday && Worker(barn, "Tom Hale").PaidForToday);
        Assert.False(Worker(barn, "Ines Roca").PaidForToday);
        mod.Click("Auto · Bank");
        // Auto mode then pays only the remaining unpaid worker: Ines's $100 leaves 5500.
        mod.Click("Pay $100");
        Assert.Equal(5500, mod.Session.Money.onlineBalance);
        Assert.All(barn.Employees, e => Assert.True(e.PaidForToday));
    }

    [Fact]
    public void AutopayPaysUnpaidStaffAfterLoad()
    {
        using var mod = new Mod(cfg: "AutoPayWages = true");
        mod.Session.Money.onlineBalance = 6000;
        var barn = mod.Place("Barn", 6, Crew);
        // The config turns autopay on, and five seconds are enough for the mod to pay the crew
        // with no app open.
        mod.Run(5);
        Assert.All(barn.Employees, e => Assert.True(e.PaidForToday));
        // 6000 − 500 for the whole crew.
        Assert.Equal(5500, mod.Session.Money.onlineBalance);
    }

    [Fact]
    public void UpdateErrorsAreStillLoggedAfterAPaymentNotice()
    {
        using var mod = new Mod(cfg: "AutoPayWages = true");
        mod.Session.Money.onlineBalance = 6000;
        var barn = mod.Place("Barn", 6, Crew);
        // Without the apps canvas every attempt to build the view fails.
        AppsCanvas.Instance.canvas = null;
        // Console output is captured, and the original writer is put back in finally, so later
        // tests still print normally.
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { mod.Run(15); }
        finally { Console.SetOut(console); }
        Assert.All(barn.Employees, e => Assert.True(e.PaidForToday));
        // The payment notice at 4 s holds back no error: failures at 1 s and 13 s are both logged.
        Assert.Equal(2, log.ToString().Split("4Hire update").Length - 1);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DayEndsAtFourUnlessTwentyFourSevenRunsOnToTheWakeTime(bool allDay)
    {
        // The clock starts at 3:50, ten game minutes before 4:00.
        using var mod = new Mod(350, allDay ? "Enable24HourOperation = true" : null);
        // One game minute a frame.
        TimeManager.MinuteDuration = Mod.Step;
        int fellAsleepAt = -1;
        // Stops once a day has passed and sleep is over, capped at 400 frames, which is 400 game
        // minutes.
        for (int frame = 0; frame < 400 && !(mod.Session.Clock.ElapsedDays == 1 && !mod.Session.Sleep.IsSleepInProgress); frame++)
        {
            mod.Run(Mod.Step);
            // Records the time at which sleep first starts.
            if (fellAsleepAt < 0 && mod.Session.Sleep.IsSleepInProgress) fellAsleepAt = mod.Session.Clock.CurrentTime;
        }
        // Without 24-hour operation sleep starts at 400. With it, the day runs on and sleep starts
        // at 700, the wake time.
        Assert.Equal(allDay ? 700 : 400, fellAsleepAt);
        Assert.Equal(1, mod.Session.Clock.ElapsedDays);
        // Either way the session wakes at 700 on the next day.
        Assert.Equal(700, mod.Session.Clock.CurrentTime);
        Assert.False(mod.Session.Sleep.IsSleepInProgress);
    }

    [Fact]
    public void WithoutTheBedsRequirementUnhomedWorkersGetAHome()
    {
        using var mod = new Mod();
        var barn = mod.Place("Barn", 6, Crew);
        // Rosa gets a real bed; Tom has none, so he starts with no home.
        mod.Session.AddBed(Worker(barn, "Rosa Vega"));
        var tom = (Botanist)Worker(barn, "Tom Hale");
        mod.OpenApp();
        Assert.Null(tom.GetHome());
        mod.Click("Rules");
        // Of the two switches only beds and lockers is on, drawn as "action".
        mod.Click("(action)");
        Assert.NotNull(tom.GetHome());
        // Tom now has a home but no pay offered.
        Assert.False(tom.IsPayAvailable());
        // The configuration still saves once the home is given.
        Assert.True(new BotanistConfiguration(tom).ShouldSave());
        // A real bed given later wins over the virtual home, and pay is offered there.
        var bed = mod.Session.AddBed(tom);
        Assert.True(tom.GetHome() == bed);
        Assert.True(tom.IsPayAvailable());
    }

    [Fact]
    public void LeavingTheSessionDisposesTheViewAndTheSleepHandler()
    {
        using var mod = new Mod();
        // Waits out the view's start, when the 4Hire icon appears on the home screen.
        mod.Run(1.1f);
        Assert.Contains(mod.Session.Home.appIcons, b => PhoneScreen.Label(b) == "4Hire");
        Assert.NotNull(mod.Session.Sleep.OnSleepEnd);
        // Marking the game as not loaded is how the session is left.
        mod.Session.Loading.IsGameLoaded = false;
        mod.Run(Mod.Step);
        // The b check passes over icons that are already destroyed.
        Assert.DoesNotContain(mod.Session.Home.appIcons, b => b && PhoneScreen.Label(b) == "4Hire");
        // Only the three other icons remain.
        Assert.Equal(3, mod.Session.Home.appIcons.Count);
        Assert.Null(mod.Session.Sleep.OnSleepEnd);
    }

    [Fact]
    public void WritesDefaultsAndUpgradesLegacyHousingKeys()
    {
        // With no config file, the mod writes its default settings.
        using (var mod = new Mod())
        {
            var saved = mod.Saved;
            Assert.Equal("Bank", saved.GetString("WagePaymentSource"));
            Assert.Equal("Bank", saved.GetString("HirePaymentSource"));
            Assert.Equal("English", saved.GetString("Language"));
            Assert.False(saved.GetBoolean("AutoPayWages"));
            Assert.True(saved.GetBoolean("RequireBedsAndLockers"));
            Assert.False(saved.GetBoolean("Enable24HourOperation"));
            Assert.Equal("F8", saved.GetString("OpenKey"));
        }
        // The legacy keys RequireBeds and RequireLockers, both false, become RequireBedsAndLockers
        // = false, in the live setting and in the rewritten file.
        using (var mod = new Mod(cfg: "RequireBeds = false\nRequireLockers = false"))
        {
            Assert.False(Settings.Housing.Value);
            Assert.False(mod.Saved.GetBoolean("RequireBedsAndLockers"));
        }
    }

    [Fact]
    public void AnEditedFileIsTakenUpAtTheNextCheck()
    {
        using var mod = new Mod();
        // One frame first lets the mod load and write its file before the test replaces it.
        mod.Run(Mod.Step);
        File.WriteAllText(mod.Cfg, "[4Hire]\nLanguage = \"Español\"\nAutoPayWages = true\n");
        // 2.1 s passes the next check of the file; the language name Español maps to code es.
        mod.Run(2.1f);
        Assert.True(Settings.AutoPay.Value);
        Assert.Equal("es", L.Language);
    }

    [Fact]
    public void AnUnknownWageSourceStopsPayment()
    {
        // Card is not a known source, and autopay is on as well.
        using var mod = new Mod(cfg: "WagePaymentSource = \"Card\"\nAutoPayWages = true");
        mod.Session.Money.onlineBalance = 6000;
        mod.Session.Money.cashBalance = 1500;
        var barn = mod.Place("Barn", 6, Crew);
        mod.OpenApp();
        mod.Click("Wages");
        // $500 is the whole crew's wages; nothing is paid, from the bank or from cash.
        mod.Click("Pay $500");
        Assert.Contains(L.T("error.wage.source"), mod.Lines);
        Assert.Equal(6000, mod.Session.Money.onlineBalance);
        Assert.Equal(1500, mod.Session.Money.cashBalance);
        Assert.All(barn.Employees, e => Assert.False(e.PaidForToday));
    }
}
