/*
 * Runs 4Hire in a console against a hosted game session with four properties, six staff and one
 * bed, loading the mod as MelonLoader would. Each command becomes a click, a pointer hover, a key
 * press or passing time. Time moves only through Run, in frames of one twentieth of a second, so
 * the game and the mod update only inside commands.
 */
using FourHire.Example;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Employees;
using MelonLoader;
using UnityEngine;

// The game's part: a loaded session hosted here, an evening in which the player owns four properties.
const float Step = 1 / 20f;
var session = new GameSession(2100);
session.Money.onlineBalance = 6000;
session.Money.cashBalance = 1500;
var barn = session.AddProperty("barn", "Barn", 6);
var bungalow = session.AddProperty("bungalow", "Bungalow", 3);
var docks = session.AddProperty("docks", "Docks Warehouse", 8);
session.AddProperty("motel", "Motel Room", 2);
var botanist = session.AddEmployee(barn, EEmployeeType.Botanist, "Rosa Vega", false);
session.AddEmployee(barn, EEmployeeType.Botanist, "Tom Hale", true);
session.AddEmployee(barn, EEmployeeType.Cleaner, "Ines Roca", false);
session.AddEmployee(bungalow, EEmployeeType.Chemist, "Walt Brenner", false);
session.AddEmployee(docks, EEmployeeType.Packager, "Lena Park", true);
session.AddEmployee(docks, EEmployeeType.Packager, "Omar Reyes", false);
// Only Rosa Vega gets a bed, so the other five staff start without a home.
session.AddBed(botanist);

// The mod loader's part: load 4Hire as MelonLoader does, then run frames.
var mod = MelonHost.Load(typeof(FourHire.Runtime.Main).Assembly);
// One second of frames runs before the first prompt, so the game and the newly loaded mod update
// before any command.
Run(1);
Console.WriteLine("4Hire example: Tab takes the phone out; commands: show, click N, hover N, key NAME, wait S, sleep, quit.");

for (string line; (line = Prompt()) != null;)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    // The buttons are read again for each command, since clicks change the screen. Their order
    // matches the [N] numbers that PhoneScreen.Lines prints.
    var buttons = PhoneScreen.Buttons(session.Phone);
    // A missing or non-numeric second word leaves number at 0. That fails the click and hover
    // guards, so the command falls to the usage message.
    int.TryParse(words.ElementAtOrDefault(1), out int number);
    switch (words[0].ToLowerInvariant())
    {
        case "show":
            Show();
            break;
        case "click" when number >= 1 && number <= buttons.Count:
            if (buttons[number - 1].IsInteractable()) buttons[number - 1].onClick.Invoke();
            else Console.WriteLine($"Button {number} is off.");
            Run(Step);
            break;
        case "hover" when number >= 1 && number <= buttons.Count:
            for (int i = 0; i < buttons.Count; i++) buttons[i].isPointerInside = i == number - 1;
            Run(Step);
            break;
        // The key is held for one frame and released on the next. Edge-triggered checks such as
        // those for Tab and Escape then see one press, and repeating the command presses the key
        // again.
        case "key" when Enum.TryParse(words.ElementAtOrDefault(1), true, out KeyCode key):
            Input.Held.Add(key);
            Run(Step);
            Input.Held.Remove(key);
            Run(Step);
            break;
        case "wait" when float.TryParse(words.ElementAtOrDefault(1), System.Globalization.CultureInfo.InvariantCulture, out float seconds):
            Run(seconds);
            break;
        case "sleep":
            // Sleep ends only after SleepController.Duration seconds of frames, so a wait of about
            // three seconds is needed to reach the morning.
            session.Sleep.StartSleep();
            Run(Step);
            break;
        case "quit":
            goto End;
        default:
            Console.WriteLine("Commands: show, click N, hover N, key NAME (F8, Escape, Tab), wait SECONDS, sleep, quit.");
            break;
    }
}
End:
mod.Unload();
session.Dispose();

string Prompt()
{
    // The prompt is left out when input is piped in.
    if (!Console.IsInputRedirected) Console.Write("> ");
    return Console.ReadLine();
}

void Run(float seconds)
{
    // Only whole frames run: wait 0.01 still runs one frame, and wait 0 or a negative time runs
    // none.
    for (float done = 0; done < seconds; done += Step) PlayerLoop.RunFrame(Step);
}

void Show()
{
    var clock = session.Clock;
    int unhomed = Il2CppScheduleOne.Property.Property.OwnedProperties.SelectMany(p => p.Employees).Count(e => !e.GetHome());
    Console.WriteLine($"Day {clock.ElapsedDays + 1}, {clock.CurrentTime / 100:00}:{clock.CurrentTime % 100:00}, cash {session.Money.cashBalance:0.##}, " +
        $"bank {session.Money.onlineBalance:0.##}, {(session.Sleep.IsSleepInProgress ? "asleep" : "awake")}, staff without a home: {unhomed}");
    if (!session.Phone.IsOpen) { Console.WriteLine("(the phone is put away: key Tab takes it out)"); return; }
    foreach (var text in PhoneScreen.Lines(session.Phone)) Console.WriteLine(text);
}
