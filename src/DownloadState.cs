/// <summary>
/// Download stages; with no explicit values they count from zero, None being 0.
/// </summary>
public enum DownloadState
{
    None,
    Downloading,
    DownloadFinish,
    DownloadDecompress,
    StartUpdater,
}
