/// <summary>
/// Static debug flags read by the debugging components; both getters return false, so features
/// gated on them stay off.
/// </summary>
public static class DebugManager
{
    public static bool IsDebugBuild
    {
        get
        { return false; }
    }

    public static bool IsDebugMode
    {
        get
        {
            return false;
        }
        set
        {
            isDebugMode = value;
        }
    }

    static bool isDebugMode = false;
}
