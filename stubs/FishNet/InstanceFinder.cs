// Stand-in for FishNet's InstanceFinder as the game ships it: whether this machine hosts the session.
namespace Il2CppFishNet;

public static class InstanceFinder
{
    /// <summary>Set by the host; a session started here is the server.</summary>
    public static bool IsServer { get; set; } = true;
}
