// Stand-in for a loaded game session hosted on this machine: the game's managers, owned properties,
// staff, beds and the player's phone, built the way the example start and the tests need them.
// Not the real game.
using Il2CppFishNet;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.Employees;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.NPCs.CharacterClasses;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Tools;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.Variables;
using UnityEngine;
using UnityEngine.UI;
namespace Il2CppScheduleOne;

public sealed class GameSession : IDisposable
{
    private readonly GameObject world = new("Game");
    private readonly List<GameObject> assets = new();
    public LoadManager Loading { get; }
    public MoneyManager Money { get; }
    public TimeManager Clock { get; }
    public SleepController Sleep { get; }
    public EmployeeManager Staff { get; }
    public ManagementClipboard Clipboard { get; }
    public PlayerInventory Inventory { get; }
    public Phone Phone { get; }
    public HomeScreen Home { get; }

    /// <summary>A loaded session at the given time (HHMM) with four hireable roles (signing fee, daily wage).</summary>
    public GameSession(int time)
    {
        Property.Property.OwnedProperties.Clear();
        Fixer.Recruits = 0;
        SleepController.WakeTime = 700;
        Phone.ActiveApp = null;
        InstanceFinder.IsServer = true;
        Input.Held.Clear();
        Loading = Manager<LoadManager>();
        Manager<GameInput>();
        Manager<VariableDatabase>();
        Manager<GameplayMenuInterface>();
        Money = Manager<MoneyManager>();
        Clock = Manager<TimeManager>();
        Clock.SetTime(time);
        Sleep = Manager<SleepController>();
        Staff = Manager<EmployeeManager>();
        Clipboard = Manager<ManagementClipboard>();
        Inventory = Manager<PlayerInventory>();
        Prefab<Botanist>(EEmployeeType.Botanist, 800, 200);
        Prefab<Packager>(EEmployeeType.Packager, 600, 150);
        Prefab<Chemist>(EEmployeeType.Chemist, 1000, 250);
        Prefab<Cleaner>(EEmployeeType.Cleaner, 400, 100);
        Phone = Manager<Phone>();
        Home = BuildHomeScreen(Phone.transform);
        var apps = Child(Phone.transform, "AppsCanvas").AddComponent<AppsCanvas>();
        apps.canvas = Panel(apps.transform, "Canvas", 0, 0, 720, 1200).gameObject.AddComponent<Canvas>();
        apps.canvas.gameObject.SetActive(false);
        Loading.IsGameLoaded = true;
    }

    public Property.Property AddProperty(string code, string name, int capacity)
    {
        var property = Child(world.transform, name).AddComponent<Property.Property>();
        property.PropertyCode = code;
        property.PropertyName = name;
        property.EmployeeCapacity = capacity;
        property.transform.position = new Vector3(Property.Property.OwnedProperties.Count * 100, 0);
        property.NPCSpawnPoint = Child(property.transform, "Spawn").transform;
        Property.Property.OwnedProperties.Add(property);
        return property;
    }

    /// <summary>Staff already at a property, each with the idle point of its slot.</summary>
    public Employee AddEmployee(Property.Property property, EEmployeeType type, string name, bool paidToday)
    {
        var employee = UnityEngine.Object.Instantiate(Staff.GetEmployeePrefab(type), property.transform);
        employee.GUID = Guid.NewGuid();
        employee.FullName = employee.name = name;
        employee.PaidForToday = paidToday;
        var points = new Il2CppReferenceArray<Transform>(property.EmployeeIdlePoints.Length + 1);
        for (int i = 0; i < property.EmployeeIdlePoints.Length; i++) points[i] = property.EmployeeIdlePoints[i];
        points[points.Length - 1] = Child(property.transform, "Idle point").transform;
        points[points.Length - 1].position = new Vector3(property.transform.position.x + points.Length * 2, 10);
        property.EmployeeIdlePoints = points;
        employee.AssignProperty(property, true);
        return employee;
    }

    public EmployeeHome AddBed(Employee employee)
    {
        var bed = Child(employee.AssignedProperty.transform, "Bed").AddComponent<EmployeeHome>();
        bed._AssignedEmployee_k__BackingField = employee;
        return bed;
    }

    /// <summary>The game leaves the session: every object of it is destroyed.</summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(world);
        foreach (var asset in assets) UnityEngine.Object.Destroy(asset);
        Property.Property.OwnedProperties.Clear();
        Phone.ActiveApp = null;
    }

    private T Manager<T>() where T : MonoBehaviour => Child(world.transform, typeof(T).Name).AddComponent<T>();

    private void Prefab<T>(EEmployeeType type, float signingFee, float dailyWage) where T : Employee
    {
        var prefab = new GameObject(type + " prefab");
        assets.Add(prefab);
        var employee = prefab.AddComponent<T>();
        employee.Type = type;
        employee.SigningFee = signingFee;
        employee.DailyWage = dailyWage;
        Staff.Prefabs[type] = employee;
    }

    private HomeScreen BuildHomeScreen(Transform phone)
    {
        var home = Child(phone, "HomeScreen").AddComponent<HomeScreen>();
        home.canvas = Panel(home.transform, "Canvas", 0, 0, 720, 1200).gameObject.AddComponent<Canvas>();
        var canvas = home.canvas.transform;
        home.timeText = Label(canvas, "Time", "", 20, 4, 320, 34);
        Label(canvas, "Signal", "5G", 620, 4, 80, 34);
        home.appIconContainer = Panel(canvas, "AppIcons", 40, 120, 640, 900);
        // The app icon prefab: a button with a label, a masked image and a notification badge.
        var prefab = Panel(null, "AppIcon", 0, 0, 140, 170).gameObject;
        assets.Add(prefab);
        prefab.AddComponent<Button>().targetGraphic = prefab.AddComponent<Image>();
        Label(prefab.transform, "Label", "App", 0, 130, 140, 40);
        Panel(Panel(prefab.transform, "Mask", 10, 0, 120, 120).transform, "Image", 0, 0, 120, 120).gameObject.AddComponent<Image>();
        Panel(prefab.transform, "Notifications", 100, 0, 40, 40).gameObject.AddComponent<Image>();
        home.appIconPrefab = prefab;
        foreach (var app in new[] { "Messages", "Contacts", "Map" })
        {
            var icon = UnityEngine.Object.Instantiate(prefab, home.appIconContainer);
            icon.name = app;
            icon.transform.Find("Label").GetComponent<Text>().text = app;
            ((RectTransform)icon.transform).anchoredPosition = new Vector2(home.appIcons.Count * 160, 0);
            home.appIcons.Add(icon.GetComponent<Button>());
        }
        return home;
    }

    private static GameObject Child(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent, false);
        return child;
    }

    // A rect placed from the parent's top-left corner, y measured downward.
    private static RectTransform Panel(Transform parent, string name, float x, float y, float width, float height)
    {
        var rect = new GameObject(name).AddComponent<RectTransform>();
        if (parent) rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0, 1);
        rect.anchoredPosition = new Vector2(x, -y);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    private static Text Label(Transform parent, string name, string value, float x, float y, float width, float height)
    {
        var text = Panel(parent, name, x, y, width, height).gameObject.AddComponent<Text>();
        text.text = value;
        text.fontSize = 24;
        text.font = Font.GetDefault();
        return text;
    }
}
