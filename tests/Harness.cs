using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The launcher quits by killing its own process, so every test that runs the scene runs it as a
// child process, from a copy of the build, against the stub server on a free loopback port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Repo
{
    public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

    static string FindRoot(string dir)
    {
        return File.Exists(Path.Combine(dir, "Launcher.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
    }

    // The folders of the last run are removed as this one starts.
    static readonly string scratch = Fresh(Path.Combine(Path.GetTempPath(), "launcher-tests"));

    static string Fresh(string dir)
    {
        if (Directory.Exists(dir))
        {
            Directory.Delete(dir, true);
        }
        return dir;
    }

    public static string NewFolder()
    {
        string dir = Path.Combine(scratch, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}

class Child : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new List<string>();
    readonly ManualResetEvent closed = new ManualResetEvent(false);

    public Child(string file, string args, string dir)
    {
        process = new Process();
        process.StartInfo = new ProcessStartInfo(file, args)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = dir,
        };
        DataReceivedEventHandler keep = (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.OutputDataReceived += keep;
        process.ErrorDataReceived += keep;
        process.OutputDataReceived += (sender, e) => { if (e.Data == null) closed.Set(); };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string Output
    {
        get { lock (lines) return string.Join("\n", lines); }
    }

    public Match WaitFor(string pattern, int seconds = 30)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.Elapsed.TotalSeconds < seconds)
        {
            Match match = Regex.Match(Output, pattern);
            if (match.Success)
            {
                return match;
            }
            Thread.Sleep(100);
        }
        throw new TimeoutException("No '" + pattern + "' in:\n" + Output);
    }

    public void Send(string command)
    {
        process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
    }

    public bool Exited(int seconds = 15)
    {
        return process.WaitForExit(seconds * 1000);
    }

    /// <summary>
    /// Whether every process that holds the output, this one and those it started, has ended.
    /// </summary>
    public bool Closed(int seconds = 15)
    {
        return closed.WaitOne(seconds * 1000);
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}

class StubServer : Child
{
    static readonly Lazy<string> template = new Lazy<string>(() =>
    {
        string dir = Repo.NewFolder();
        Process make = Process.Start("python3", "\"" + Path.Combine(Repo.Root, "stubs/Server/makesite.py") + "\" \"" + dir + "\" \"" + Path.Combine(Repo.Root, "build/game/lanvevia.exe") + "\"");
        make.WaitForExit();
        if (make.ExitCode != 0)
        {
            throw new InvalidOperationException("makesite.py failed");
        }
        return dir;
    });

    public readonly string Site;
    public readonly int Port;

    StubServer(string site, int rate, int port)
        : base("python3", "\"" + Path.Combine(Repo.Root, "stubs/Server/server.py") + "\" --root \"" + site + "\" --rate " + rate + " --port " + port, site)
    {
        Site = site;
        Port = int.Parse(WaitFor(@"listening on 127\.0\.0\.1:(\d+)").Groups[1].Value);
    }

    /// <summary>
    /// A fresh copy of the sample site, served at the given rate.
    /// </summary>
    public static StubServer Start(int rate = 4000000, int port = 0, Action<string> change = null)
    {
        string site = Repo.NewFolder();
        Util.CopyDirectory(template.Value, site);
        if (change != null)
        {
            change(site);
        }
        return new StubServer(site, rate, port);
    }

    public static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public string ClientZip
    {
        get { return Path.Combine(Site, "download/Lanvevia.zip"); }
    }

    /// <summary>
    /// Where the launcher in dir keeps the client zip it downloads: named after its md5.
    /// </summary>
    public string DownloadedZip(string dir)
    {
        Directory.CreateDirectory(Path.Combine(dir, "download"));
        return Path.Combine(dir, "download", File.ReadAllText(Path.Combine(Site, "download/hash.txt")).Split(',')[0] + ".zip");
    }

    public string Url
    {
        get { return "http://127.0.0.1:" + Port + "/"; }
    }

    public string ApiLog
    {
        get { string log = Path.Combine(Site, "api.log"); return File.Exists(log) ? File.ReadAllText(log) : string.Empty; }
    }
}

class LauncherRun : Child
{
    public readonly string Dir;

    // Started as users start it: ./Launcher, the stand-in player that hosts Mono.
    public LauncherRun(string dir)
        : base(Path.Combine(dir, "Launcher"), "", dir)
    {
        Dir = dir;
    }

    // A closed loopback port: the download server does not answer.
    public const string NoServer = "http://127.0.0.1:1/";

    /// <summary>
    /// A copy of the build in a folder of its own, its config.json pointing at the server (none
    /// when url is null).
    /// </summary>
    public static string Install(string url)
    {
        string dir = Repo.NewFolder();
        string build = Path.Combine(Repo.Root, "build");
        foreach (string file in Directory.GetFiles(build))
        {
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        }
        Util.CopyDirectory(Path.Combine(build, "Launcher_Data"), Path.Combine(dir, "Launcher_Data"));
        string config = Path.Combine(dir, "Launcher_Data/StreamingAssets/config.json");
        if (url == null)
        {
            File.Delete(config);
        }
        else
        {
            File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8080/", url));
        }
        return dir;
    }

    /// <summary>
    /// What `screen` shows now: one line an active object.
    /// </summary>
    public string Screen()
    {
        int shown = Regex.Matches(Output, "--- end ---").Count;
        Send("screen");
        Stopwatch watch = Stopwatch.StartNew();
        while (Regex.Matches(Output, "--- end ---").Count <= shown && watch.Elapsed.TotalSeconds < 10)
        {
            Thread.Sleep(50);
        }
        string output = Output;
        int start = output.LastIndexOf("--- screen ---");
        return output.Substring(start, output.LastIndexOf("--- end ---") - start);
    }

    /// <summary>
    /// Polls the screen until the pattern shows.
    /// </summary>
    public string WaitForScreen(string pattern, int seconds = 30)
    {
        Stopwatch watch = Stopwatch.StartNew();
        string screen = Screen();
        while (!Regex.IsMatch(screen, pattern, RegexOptions.Multiline))
        {
            if (watch.Elapsed.TotalSeconds > seconds)
            {
                throw new TimeoutException("No '" + pattern + "' on screen:\n" + screen + "\nOutput:\n" + Output);
            }
            Thread.Sleep(200);
            screen = Screen();
        }
        return screen;
    }
}
