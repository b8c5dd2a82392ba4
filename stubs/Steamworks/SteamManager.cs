// Stand-in for the platform SDK: the script that reports whether the platform client is running (none here).
/// <summary>
/// Reports no platform client, so the game keeps its stats, achievements and surname locally.
/// </summary>
public class SteamManager
{
    public static bool Initialized
    {
        get { return false; }
    }
}
