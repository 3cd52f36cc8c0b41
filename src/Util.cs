/*
 * Static helpers for the rest of the launcher: one shared message hub, the language code kept in
 * PlayerPrefs, a TCP probe of the download server, text fetched over HTTP, file hashes, sizes and
 * copies, free disk space, and the texts for byte counts, speeds and remaining time. IsNetOk and
 * GetRemoteData catch every exception and answer false or string.Empty, so a missing or malformed
 * ConstData.remoteDownloaderUrl gives false rather than a throw. The file and disk helpers catch
 * nothing, so their IO errors reach the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using TinyMessenger;
using UnityEngine;

/// <summary>
/// Shared helpers: the message hub, the stored language, network probes, file and disk helpers and
/// the texts shown for sizes, speeds and times.
/// </summary>
public static class Util
{
    public delegate void NoneParamFunction();

    /// <summary>
    /// Publishers and subscribers must use this same instance to reach each other.
    /// </summary>
    public static ITinyMessengerHub tinyMsgHub = new TinyMessengerHub();

    // Indexed by LanguageMgr.LanguageType: a flag is the stored code and its sprite's name.
    public static string[] flags = { Language.langType.zh.ToString(), Language.langType.en.ToString() };
    public static string[] languages = { "中文", "English" };

    private const string languageKey = "language";
    /// <summary>
    /// Made once per process, so every GetSessionUUID call in a run returns the same value.
    /// </summary>
    private static readonly string sessionId = Guid.NewGuid().ToString();

    public static string GetCurLanguage()
    {
        // English when no code is stored under this key.
        return PlayerPrefs.GetString(languageKey, Language.langType.en.ToString());
    }

    public static void SetCurLanguage(string flag)
    {
        PlayerPrefs.SetString(languageKey, flag);
    }

    /// <summary>
    /// Whether the download server answers: a short TCP connect to its host and port.
    /// </summary>
    public static bool IsNetOk()
    {
        try
        {
            Uri uri = new Uri(ConstData.remoteDownloaderUrl);
            using (TcpClient client = new TcpClient())
            {
                // Connect gets two seconds; a timeout makes Wait return false, while a refused or
                // unresolved host faults the task, so Wait throws and the catch returns false.
                // Without an explicit port the Uri gives the scheme's default, e.g. 80 for http.
                return client.ConnectAsync(uri.Host, uri.Port).Wait(2000) && client.Connected;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The body as text, or string.Empty when it can't be had (an error status included).
    /// </summary>
    public static string GetRemoteData(string url)
    {
        try
        {
            // An error status makes GetResponse throw a WebException, which the catch turns into
            // string.Empty.
            using (WebResponse response = GetRequest(url).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    public static WebRequest GetRequest(string uri)
    {
        WebRequest request = WebRequest.Create(uri);
        // Milliseconds; it bounds GetResponse for every caller of GetRequest.
        request.Timeout = 10000;
        return request;
    }

    public static long GetFileLength(string path)
    {
        // Throws when the file is missing, whereas GetDirectoryLength gives 0 for a missing
        // folder.
        return new FileInfo(path).Length;
    }

    public static string Md5SumOfFile(string path)
    {
        using (MD5 md5 = MD5.Create())
        using (FileStream stream = File.OpenRead(path))
        {
            // BitConverter gives dash-separated pairs; removing the dashes leaves 32 uppercase hex
            // digits.
            return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
        }
    }

    public static long GetDirectoryLength(string path)
    {
        if (!Directory.Exists(path))
        {
            return 0;
        }
        return new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
    }

    public static void CopyDirectory(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
        {
            // Overwrites same-named files and keeps files in the target that the source lacks; the
            // recursion below copies subfolders depth-first.
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
        }
        foreach (string dir in Directory.GetDirectories(from))
        {
            CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }

    /// <summary>
    /// Makes the folder anew: whatever was in it is deleted.
    /// </summary>
    public static void CreateDirectory(string path)
    {
        if (Directory.Exists(path))
        {
            // Recursive; throws an IOException if something inside is in use.
            Directory.Delete(path, true);
        }
        Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Free megabytes (1,000,000 bytes) on the drive that holds the launcher.
    /// </summary>
    public static ulong GetDiskSpace()
    {
        string appPath = Directory.GetParent(Application.dataPath).FullName;
        // Of all the drive roots that prefix the path, the longest wins, e.g. roots / and
        // /mnt/data for a path under /mnt/data give /mnt/data. First throws
        // InvalidOperationException when none matches.
        DriveInfo drive = DriveInfo.GetDrives()
            .Where(d => appPath.StartsWith(d.RootDirectory.FullName))
            .OrderByDescending(d => d.RootDirectory.FullName.Length)
            .First();
        // Integer division truncates: 2,500,400,000 free bytes give 2500.
        return (ulong)drive.AvailableFreeSpace / 1000000;
    }

    public static ulong SubTwoUlong(ulong a, ulong b)
    {
        // A ulong subtraction would wrap when b > a, so the result is clamped: 3 minus 5 gives 0.
        return b > a ? 0 : a - b;
    }

    public static string GetSpeedTipString(int bytesPerSecond)
    {
        // Reuses the size text, so 2048 B/s shows 2KB/s.
        return GetFileLengthTipString(bytesPerSecond) + "/s";
    }

    public static string GetLefttimeStirng(long bytesLeft, int bytesPerSecond)
    {
        if (bytesPerSecond <= 0)
        {
            return "--:--:--";
        }
        // Integer division drops the fraction: 5,000,000 bytes left at 300,000 B/s gives 16 s,
        // shown as 00:00:16.
        TimeSpan left = TimeSpan.FromSeconds(bytesLeft / bytesPerSecond);
        // TotalHours keeps whole days in the hour field, so 90,000 s shows 25:00:00 rather than
        // wrapping.
        return string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
    }

    public static string GetFileLengthTipString(long length)
    {
        string[] units = { "B", "KB", "MB", "GB" };
        double size = length;
        int unit = 0;
        // Divides by 1024 until the value is below 1024 or the unit is GB: 1,536 gives 1.5KB, 1024
        // gives 1KB since 0.## drops zeros, and 5,000,000,000,000 stays in GB as 4656.61GB.
        // Negative lengths skip the loop and show in B.
        while (size >= 1024 && unit < units.Length - 1)
        {
            size /= 1024;
            unit++;
        }
        return size.ToString("0.##") + units[unit];
    }

    public static string GetPlatformID()
    {
        return Environment.OSVersion.Platform.ToString();
    }

    public static string GetDeviceUUID()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    public static string GetSessionUUID()
    {
        return sessionId;
    }
}
