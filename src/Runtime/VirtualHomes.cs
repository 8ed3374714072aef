/*
 * When housing is not required, gives each unfired botanist, packager, chemist or cleaner without
 * a home a clone of an existing EmployeeHome, kept disabled under an inactive root that is not
 * saved. Clones are cached by GUID string and recreated if destroyed. Further patches make
 * IsPayAvailable and CanConsumeProduct false for workers whose GetHome returns their clone, and
 * force those four configuration types to save. Clear drops the cache and destroys the root, which
 * Main does on unload.
 */
using HarmonyLib;
using Il2CppScheduleOne.Employees;
using Il2CppScheduleOne.Management;
using Il2CppScheduleOne.NPCs;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace FourHire.Runtime;

/// <summary>
/// Rather than enlarging the game's list, give every unhomed worker an ordinary,
/// disabled employee-home component that is never attached to geometry. Workers with
/// such a home are not offered pay or product, and their configuration is always saved.
/// </summary>
internal static class VirtualHomes
{
    private static readonly Dictionary<string, EmployeeHome> Homes = new();
    private static GameObject inactiveRoot = null!;
    /// <summary>
    /// All patches here do nothing unless the game is ready and housing is not required.
    /// </summary>
    internal static bool Bypass => GameService.Ready && !Settings.HomeRequired;

    private static EmployeeHome? Get(Employee employee)
    {
        string id = employee.GUID.ToString();
        // Unity's bool test replaces a cached clone that has been destroyed.
        if (Homes.TryGetValue(id, out EmployeeHome home) && home) return home;
        // Any loaded EmployeeHome, inactive ones included, serves as the template; with none,
        // GetHome keeps returning null.
        var source = Resources.FindObjectsOfTypeAll<EmployeeHome>();
        if (source.Length == 0) return null;
        // Created once, inactive and DontSave, so clones parented under it stay inactive and out
        // of saves.
        if (!inactiveRoot)
        {
            inactiveRoot = new GameObject("4Hire · transient homes");
            inactiveRoot.hideFlags = HideFlags.DontSave;
            inactiveRoot.SetActive(false);
        }
        GameObject instance = UnityEngine.Object.Instantiate(source[0].gameObject, inactiveRoot.transform);
        instance.name = "4Hire transient home " + id;
        instance.hideFlags = HideFlags.DontSave;
        instance.SetActive(false);
        // Placed at the assigned property's spawn point when there is one; otherwise it keeps the
        // template's position.
        if (employee.AssignedProperty && employee.AssignedProperty.NPCSpawnPoint)
            instance.transform.position = employee.AssignedProperty.NPCSpawnPoint.position;
        EmployeeHome created = instance.GetComponent<EmployeeHome>();
        // A clone without the component is destroyed and no home is given.
        if (!created) { UnityEngine.Object.Destroy(instance); return null; }
        // Setting the backing field ties the clone to this worker.
        created._AssignedEmployee_k__BackingField = employee;
        Homes[id] = created;
        return created;
    }
    /// <summary>
    /// A cached home counts only while the worker has no real one; GetHome returns a real home first.
    /// </summary>
    internal static bool HasVirtual(Employee employee) => Homes.TryGetValue(employee.GUID.ToString(), out EmployeeHome home) && home && employee.GetHome() == home;
    internal static void Clear()
    {
        Homes.Clear();
        // Destroying the root also destroys every clone under it.
        if (inactiveRoot) UnityEngine.Object.Destroy(inactiveRoot);
        inactiveRoot = null!;
    }

    [HarmonyPatch]
    private static class MissingHome
    {
        private static IEnumerable<MethodBase> TargetMethods() =>
        [
            AccessTools.DeclaredMethod(typeof(Botanist), nameof(Botanist.GetHome)),
            AccessTools.DeclaredMethod(typeof(Packager), nameof(Packager.GetHome)),
            AccessTools.DeclaredMethod(typeof(Chemist), nameof(Chemist.GetHome)),
            AccessTools.DeclaredMethod(typeof(Cleaner), nameof(Cleaner.GetHome))
        ];
        /// <summary>
        /// Only a missing result is replaced; a real home is returned unchanged.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(Employee __instance, ref EmployeeHome? __result)
        { if (Bypass && !__result && !__instance.Fired) __result = Get(__instance); }
    }

    /// <summary>
    /// Returning false skips the original, so only workers on a virtual home get false.
    /// </summary>
    [HarmonyPatch(typeof(Employee), nameof(Employee.IsPayAvailable))]
    private static class VirtualPayment
    { [HarmonyPrefix] private static bool Prefix(Employee __instance, ref bool __result)
        { if (!Bypass || !HasVirtual(__instance)) return true; __result = false; return false; } }

    [HarmonyPatch(typeof(Employee), nameof(Employee.CanConsumeProduct))]
    private static class VirtualProducts
    { [HarmonyPrefix] private static bool Prefix(Employee __instance, ref bool __result)
        { if (!Bypass || !HasVirtual(__instance)) return true; __result = false; return false; } }

    [HarmonyPatch]
    private static class SaveUnhomedConfiguration
    {
        private static IEnumerable<MethodBase> TargetMethods() =>
        [
            AccessTools.DeclaredMethod(typeof(BotanistConfiguration), nameof(BotanistConfiguration.ShouldSave)),
            AccessTools.DeclaredMethod(typeof(ChemistConfiguration), nameof(ChemistConfiguration.ShouldSave)),
            AccessTools.DeclaredMethod(typeof(PackagerConfiguration), nameof(PackagerConfiguration.ShouldSave)),
            AccessTools.DeclaredMethod(typeof(CleanerConfiguration), nameof(CleanerConfiguration.ShouldSave))
        ];
        /// <summary>
        /// While Bypass holds, every configuration of these four types saves, homed or not.
        /// </summary>
        [HarmonyPostfix] private static void Postfix(ref bool __result)
            { if (Bypass) __result = true; }
    }
}
