/// <summary>
/// Main view states, numbered from zero in the order listed, None being 0.
/// </summary>
public enum MainViewType
{
    None,
    PauseDownload,
    StartDownload,
    WaitInstall,
    Installing,
    Patch,
    PatchFinish,
}
