// Stand-in for the MelonLoader host's own work, shared by the example start and the tests: load a
// mod from its assembly as the loader does, then drive its hooks. Not the real MelonLoader.
using System.Reflection;
using HarmonyLib;

namespace MelonLoader;

public sealed class MelonHost
{
    private readonly Harmony harmony;
    public MelonMod Mod { get; }

    private MelonHost(MelonMod mod, Harmony harmony) { Mod = mod; this.harmony = harmony; }

    /// <summary>Reads MelonInfo, creates the mod and its logger, applies its Harmony patches, then initializes it.</summary>
    public static MelonHost Load(Assembly assembly)
    {
        var info = assembly.GetCustomAttribute<MelonInfoAttribute>() ?? throw new InvalidOperationException(assembly.GetName().Name + " has no MelonInfo.");
        var mod = (MelonMod)Activator.CreateInstance(info.SystemType)!;
        mod.LoggerInstance = new MelonLogger.Instance(info.Name);
        var harmony = new Harmony(info.Name);
        harmony.PatchAll(assembly);
        Console.WriteLine($"[MelonLoader] {info.Name} {info.Version} by {info.Author} loaded.");
        mod.OnInitializeMelon();
        var host = new MelonHost(mod, harmony);
        UnityEngine.PlayerLoop.AfterUpdate += host.Update;
        return host;
    }

    /// <summary>The mod's update, once a frame.</summary>
    private void Update() => Mod.OnUpdate();

    /// <summary>The main scene unloads, the mod deinitializes and its patches are removed.</summary>
    public void Unload()
    {
        UnityEngine.PlayerLoop.AfterUpdate -= Update;
        Mod.OnSceneWasUnloaded(1, "Main");
        Mod.OnDeinitializeMelon();
        harmony.UnpatchAll(harmony.Id);
    }
}
