/// <summary>
/// Server addresses read from StreamingAssets/config.json, and the telemetry URL tails that
/// NetworkController appends to httpUrl.
/// </summary>
public static class ConstData
{
    public static string baseUrl;
    public static string baseUrl2;
    public static string remoteDownloaderUrl;
    public static string httpUrl;

    public const string launcherStart = "launcher/start";
    public const string launcherDownload = "launcher/download";
    public const string launcherInitialize = "launcher/initialize";
    public const string launcherPatch = "launcher/patch";
    public const string launcherPatchDownload = "launcher/patchDownload";

    // Set when the launcher quits, so a download that ends afterwards does not carry on.
    public static bool threadStop = false;
}
