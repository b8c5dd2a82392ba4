// Stand-in for the platform SDK: the script that reports whether the platform client is running (none here).
/// <summary>
/// Reports no platform client, so the game keeps its stats, achievements and surname locally.
/// Only a test may make it answer as signed in.
/// </summary>
public class SteamManager
{
    public static bool Initialized { get; private set; }

    /// <summary>
    /// Test hook: answer as signed in (true) or not (false). Either way the stats and
    /// achievements the platform holds start empty again.
    /// </summary>
    public static void SetInitializedForTest(bool initialized)
    {
        Initialized = initialized;
        Steamworks.SteamUserStats.Clear();
    }
}
