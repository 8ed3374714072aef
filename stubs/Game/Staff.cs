// Stand-in for the game's staff: NPCs, the four employee roles with their homes and configurations,
// the employee manager's hiring request, and the Fixer's signing fee. Not the real game.
using System.Runtime.CompilerServices;
using Il2CppFishNet;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Employees;
using Il2CppScheduleOne.NPCs.CharacterClasses;
using Il2CppScheduleOne.Employees;
using UnityEngine;

namespace Il2CppScheduleOne.NPCs
{
    public class NPC : MonoBehaviour
    {
        public Guid GUID { get; set; }
        public string FullName { get; set; } = "";
        public bool HasNPCData { get; set; } = true;
        public Sprite MugshotSprite { get; set; }
    }
}

namespace Il2CppScheduleOne.NPCs.CharacterClasses
{
    public sealed class Fixer : NPC
    {
        public const float ADDITIONAL_SIGNING_FEE_1 = 100, MAX_SIGNING_FEE = 500;
        internal static int Recruits;
        /// <summary>Each recruit so far adds to the next signing fee, up to the maximum.</summary>
        public static float GetAdditionalSigningFee() => Math.Min(ADDITIONAL_SIGNING_FEE_1 * Recruits, MAX_SIGNING_FEE);
    }
}

namespace Il2CppScheduleOne.Employees
{
    using Property = Il2CppScheduleOne.Property.Property;

    public enum EEmployeeType { Botanist, Packager, Chemist, Cleaner }

    public abstract class Employee : NPCs.NPC
    {
        public EEmployeeType Type { get; set; }
        public float SigningFee { get; set; }
        public float DailyWage { get; set; }
        public bool PaidForToday { get; set; }
        public bool Fired { get; set; }
        public Property AssignedProperty { get; private set; }

        public abstract EmployeeHome GetHome();
        [MethodImpl(MethodImplOptions.NoInlining)] public bool IsPayAvailable() => GetHome();
        [MethodImpl(MethodImplOptions.NoInlining)] public bool CanConsumeProduct() => GetHome();

        /// <summary>Joins the property's staff and goes to the idle point of its slot; warp places it there at once.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AssignProperty(Property prop, bool warp)
        {
            if (AssignedProperty) AssignedProperty.Employees.Remove(this);
            if (!prop.Employees.Contains(this)) prop.Employees.Add(this);
            AssignedProperty = prop;
            var point = prop.EmployeeIdlePoints[prop.Employees.IndexOf(this)];
            if (warp) transform.position = point.position;
        }

        /// <summary>The transfer command: refused once the destination's staff reach its capacity.</summary>
        public void SendTransfer(string propertyCode)
        {
            var destination = Property.OwnedProperties.Find(p => p && p.PropertyCode == propertyCode);
            if (destination && destination.Employees.Count < destination.EmployeeCapacity) AssignProperty(destination, false);
        }
    }

    public sealed class Botanist : Employee { [MethodImpl(MethodImplOptions.NoInlining)] public override EmployeeHome GetHome() => EmployeeHome.Of(this); }
    public sealed class Packager : Employee { [MethodImpl(MethodImplOptions.NoInlining)] public override EmployeeHome GetHome() => EmployeeHome.Of(this); }
    public sealed class Chemist : Employee { [MethodImpl(MethodImplOptions.NoInlining)] public override EmployeeHome GetHome() => EmployeeHome.Of(this); }
    public sealed class Cleaner : Employee { [MethodImpl(MethodImplOptions.NoInlining)] public override EmployeeHome GetHome() => EmployeeHome.Of(this); }

    /// <summary>A bed with a locker. Only homes that have woken in the world count as assigned.</summary>
    public sealed class EmployeeHome : MonoBehaviour
    {
        private static readonly List<EmployeeHome> Placed = new();
        public Employee _AssignedEmployee_k__BackingField;
        protected override void Awake() => Placed.Add(this);
        protected override void OnDestroy() => Placed.Remove(this);
        internal static EmployeeHome Of(Employee employee) => Placed.Find(h => h && h._AssignedEmployee_k__BackingField == employee);
    }

    public sealed class EmployeeManager : NetworkSingleton<EmployeeManager>
    {
        private static readonly string[] FirstNames = { "Ana", "Ben", "Carla", "Dev", "Elena", "Femi", "Gus", "Hana" };
        private static readonly string[] LastNames = { "Diaz", "Okafor", "Berg", "Moreau", "Singh", "Ito", "Costa", "Lund" };
        private readonly System.Random random = new(7);
        internal readonly Dictionary<EEmployeeType, Employee> Prefabs = new();

        public Employee GetEmployeePrefab(EEmployeeType type) => Prefabs.TryGetValue(type, out var prefab) ? prefab : null;

        /// <summary>Picks a name and a new identity and sends the creation request to the server.</summary>
        public void CreateNewEmployee(Property property, EEmployeeType type)
        {
            string first = FirstNames[random.Next(FirstNames.Length)], last = LastNames[random.Next(LastNames.Length)];
            var spawn = property.NPCSpawnPoint;
            RpcWriter___Server_CreateEmployee_311954683(property, type, first, last, (first + "_" + last).ToLowerInvariant(), random.Next(2) == 0,
                random.Next(8), spawn ? spawn.position : default, spawn ? spawn.rotation : Quaternion.identity, Guid.NewGuid().ToString());
        }

        /// <summary>The client's request; on the host it reaches the server at once.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RpcWriter___Server_CreateEmployee_311954683(Property property, EEmployeeType type, string firstName, string lastName, string id, bool male, int appearanceIndex, Vector3 position, Quaternion rotation, string guid)
        {
            if (InstanceFinder.IsServer) CreateEmployee_Server(property, type, firstName, lastName, id, male, appearanceIndex, position, rotation, guid);
        }

        /// <summary>Creates the employee from its role's prefab, or returns null when the property is full.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Employee CreateEmployee_Server(Property property, EEmployeeType type, string firstName, string lastName, string id, bool male, int appearanceIndex, Vector3 position, Quaternion rotation, string guid)
        {
            var prefab = GetEmployeePrefab(type);
            if (!property || !prefab || property.Employees.Count >= property.EmployeeCapacity) return null;
            var employee = UnityEngine.Object.Instantiate(prefab, property.transform);
            employee.GUID = Guid.Parse(guid);
            employee.FullName = firstName + " " + lastName;
            employee.name = employee.FullName;
            employee.transform.position = position;
            employee.AssignProperty(property, false);
            Fixer.Recruits++;
            return employee;
        }
    }
}

namespace Il2CppScheduleOne.Management
{
    /// <summary>An employee's saved configuration; each role's is kept only while a bed is assigned to its employee.</summary>
    public abstract class EmployeeConfiguration<T> where T : Employee
    {
        private protected readonly T employee;
        private protected EmployeeConfiguration(T employee) { this.employee = employee; }
    }

    public sealed class BotanistConfiguration : EmployeeConfiguration<Botanist>
    {
        public BotanistConfiguration(Botanist employee) : base(employee) { }
        [MethodImpl(MethodImplOptions.NoInlining)] public bool ShouldSave() => EmployeeHome.Of(employee);
    }

    public sealed class PackagerConfiguration : EmployeeConfiguration<Packager>
    {
        public PackagerConfiguration(Packager employee) : base(employee) { }
        [MethodImpl(MethodImplOptions.NoInlining)] public bool ShouldSave() => EmployeeHome.Of(employee);
    }

    public sealed class ChemistConfiguration : EmployeeConfiguration<Chemist>
    {
        public ChemistConfiguration(Chemist employee) : base(employee) { }
        [MethodImpl(MethodImplOptions.NoInlining)] public bool ShouldSave() => EmployeeHome.Of(employee);
    }

    public sealed class CleanerConfiguration : EmployeeConfiguration<Cleaner>
    {
        public CleanerConfiguration(Cleaner employee) : base(employee) { }
        [MethodImpl(MethodImplOptions.NoInlining)] public bool ShouldSave() => EmployeeHome.Of(employee);
    }
}
