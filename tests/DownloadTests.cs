/*
 * Drives the launcher's download stage end to end: each test starts the stub server on a fresh
 * copy of the sample site, sometimes altered through the change callback, installs a copy of the
 * build pointed at it, runs the launcher as a child process and checks its screen, its log and the
 * server's log. Timing depends on the server's rate, which sets how long a download lasts. Several
 * tests plant a partial or whole zip before the launcher starts, under the md5-named path that
 * DownloadedZip gives.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

public class DownloadTests
{
    [Fact]
    public void DownloadShowsProgressChecksMd5ThenOffersInstall()
    {
        // A rate below the default 4000000 keeps the download running long enough to catch the
        // speed, size and time texts mid-way.
        using (StubServer server = StubServer.Start(1000000))
        using (LauncherRun launcher = new LauncherRun(LauncherRun.Install(server.Url)))
        {
            // The speed ends in "/s" and the time left is shown as hh:mm:ss.
            string screen = launcher.WaitForScreen(@"^speedAndLeftTimeText text=""\S+/s \d\d:\d\d:\d\d""");
            // The part already fetched is shown in KB or MB, over the total of 2.86MB.
            Assert.Matches(@"curDownloadSizeRateText text="".*[\d.]+[KM]B.*/2\.86MB", screen);
            // The backreference \1 makes the line match only when the local md5 equals the remote
            // one.
            launcher.WaitFor(@"download Completed File CHECK remote md5(\w+)  local  md5\1");
            launcher.WaitForScreen("^installBtText text=\"Install\"");
        }
    }

    [Fact]
    public void PauseStopsTheFileAndContinueGoesOn()
    {
        // A slower rate than the first test, so the download is still running through the pause
        // and continue below.
        using (StubServer server = StubServer.Start(300000))
        {
            string dir = LauncherRun.Install(server.Url);
            // The file that grows during the download; its size shows whether bytes are still
            // arriving.
            string zip = server.DownloadedZip(dir);
            using (LauncherRun launcher = new LauncherRun(dir))
            {
                launcher.WaitFor("Begin Download");
                Thread.Sleep(1500);
                launcher.Send("click closeBtn");
                Assert.Contains("contentTxt text=\"A download is running. Exit anyway?\"", launcher.Screen());
                // The test then pauses the same download, so rightBt has to leave the launcher
                // running.
                launcher.Send("click rightBt");
                launcher.Send("click pauseBtn");
                Assert.Contains("startBtn ", launcher.Screen());
                // Waits for writes already in flight to land, then requires the size to stay the
                // same for 1.5 seconds.
                Thread.Sleep(500);
                long paused = new FileInfo(zip).Length;
                Thread.Sleep(1500);
                Assert.Equal(paused, new FileInfo(zip).Length);

                launcher.Send("click startBtn");
                // Continuing swaps the buttons back, and the file must grow beyond its paused
                // size.
                Assert.Contains("pauseBtn ", launcher.Screen());
                Thread.Sleep(1500);
                Assert.True(new FileInfo(zip).Length > paused);
                launcher.WaitForScreen("^installBtn ");
            }
        }
    }

    [Fact]
    public void PartialZipOfEarlierRunIsResumedFromItsSize()
    {
        using (StubServer server = StubServer.Start())
        {
            string dir = LauncherRun.Install(server.Url);
            // Plants the first 1,000,000 bytes of the client zip as if an earlier run had stopped
            // there.
            File.WriteAllBytes(server.DownloadedZip(dir), File.ReadAllBytes(server.ClientZip).Take(1000000).ToArray());
            using (LauncherRun launcher = new LauncherRun(dir))
            {
                // With a partial zip present, the launcher waits at the start button instead of
                // downloading straight away.
                string screen = launcher.WaitForScreen("^startBtn ");
                // 1,000,000 / 1024 = 976.5625, shown as 976.56KB, so sizes are given in units of
                // 1024.
                Assert.Contains("curDownloadSizeRateText text=\"976.56KB/2.86MB\"", screen);
                launcher.Send("click startBtn");
                launcher.WaitForScreen("^installBtn ");
                // Partial Content answers show that Range requests fetched the rest; the test
                // requires exactly two of them.
                Assert.Equal(2, Regex.Matches(server.Output, "GET /download/Lanvevia.zip 206").Count);
            }
        }
    }

    [Fact]
    public void InstallUnpacksBesideTheLauncherThenPatches()
    {
        using (StubServer server = StubServer.Start())
        {
            string dir = LauncherRun.Install(server.Url);
            // A complete zip under the md5 name lets the launcher skip the download and offer
            // install at once.
            File.Copy(server.ClientZip, server.DownloadedZip(dir));
            using (LauncherRun launcher = new LauncherRun(dir))
            {
                launcher.WaitForScreen("^installBtn ");
                launcher.Send("click installBtn");
                string screen = launcher.Screen();
                // The text is matched exactly, trailing spaces included.
                Assert.Contains("installText text=\"Lanvevia Version 1.0 Installing  \"", screen);
                Assert.Contains("installPreText text=\"", screen);
                launcher.WaitFor("FreshView----: Patch");
                Assert.True(File.Exists(Path.Combine(dir, "lanvevia.exe")));
                Assert.True(File.Exists(Path.Combine(dir, "Lanvevia_Data/data.bin")));
                // After unpacking, the download folder is removed.
                Assert.False(Directory.Exists(Path.Combine(dir, "download")));
            }
        }
    }

    [Fact]
    public void FailedUnpackShowsRestartAndStartsNothing()
    {
        using (StubServer server = StubServer.Start(change: site =>
        {
            string zip = Path.Combine(site, "download/Lanvevia.zip");
            File.WriteAllText(zip, "not a zip");
            // hash.txt holds md5,file,version; writing the md5 of the bad file lets the check
            // pass, so the failure comes only at unpacking.
            File.WriteAllText(Path.Combine(site, "download/hash.txt"), Util.Md5SumOfFile(zip) + ",Lanvevia.zip,1.0");
        }))
        using (LauncherRun launcher = new LauncherRun(LauncherRun.Install(server.Url)))
        {
            launcher.WaitForScreen("^installBtn ");
            launcher.Send("click installBtn");
            launcher.WaitForScreen("^contentTxt text=\"Something went wrong");
            // The launcher still posts to initialize; waiting for that answer makes sure the api
            // log holds its line before it is read.
            server.WaitFor("POST /api/launcher/initialize 200");
            Assert.DoesNotContain("copy start", launcher.Output);
            Assert.DoesNotContain("StartUpdate", launcher.Output);
            // Single throws unless exactly one initialize line is logged, and that line must not
            // report success.
            Assert.DoesNotContain("\"success\"", server.ApiLog.Split('\n').Single(line => line.StartsWith("/api/launcher/initialize")));
        }
    }

    [Fact]
    public void ServerThatIgnoresRangeStillDownloads()
    {
        // The port is assigned by the system and released at once, so the Python server can bind
        // it.
        int port = StubServer.FreePort();
        using (StubServer server = StubServer.Start())
        using (Child plain = new Child("python3", "-u -m http.server --bind 127.0.0.1 " + port, server.Site))
        {
            // Python's own file server answers a Range request with the whole file.
            plain.WaitFor("Serving HTTP");
            using (LauncherRun launcher = new LauncherRun(LauncherRun.Install("http://127.0.0.1:" + port + "/")))
            {
                // Reaching install shows that a whole-file answer to a Range request is accepted.
                launcher.WaitForScreen("^installBtn ");
            }
        }
    }

    [Fact]
    public void UnreachableServerShowsBadNetAndRetryGoesOn()
    {
        // Nothing listens on this port yet, so the first attempt fails.
        int port = StubServer.FreePort();
        using (LauncherRun launcher = new LauncherRun(LauncherRun.Install("http://127.0.0.1:" + port + "/")))
        {
            launcher.WaitForScreen("^contentTxt text=\"Cannot reach the server");
            // The server comes up on the same port only after the error is shown, so the retry
            // clicked next finds it and goes on to hash.txt.
            using (StubServer server = StubServer.Start(port: port))
            {
                launcher.Send("click rightBt");
                server.WaitFor("GET /download/hash.txt 200");
                launcher.WaitFor("Begin Download");
            }
        }
    }

    [Fact]
    public void MissingHashShowsServerMaintain()
    {
        using (StubServer server = StubServer.Start(change: site => File.Delete(Path.Combine(site, "download/hash.txt"))))
        using (LauncherRun launcher = new LauncherRun(LauncherRun.Install(server.Url)))
        {
            launcher.WaitForScreen("^contentTxt text=\"The server is under maintenance");
        }
    }

    [Fact]
    public void WrongMd5ShowsRestartAndDownloadsAfresh()
    {
        using (StubServer server = StubServer.Start(change: site => File.WriteAllText(Path.Combine(site, "download/hash.txt"), "00000000000000000000000000000000,Lanvevia.zip,1.0")))
        using (LauncherRun launcher = new LauncherRun(LauncherRun.Install(server.Url)))
        {
            launcher.WaitForScreen("^contentTxt text=\"Something went wrong");
            // (?m) lets ^ and $ match at line ends; two separate Begin Download lines mean a new
            // download starts after the error.
            launcher.WaitFor(@"(?m)^Begin Download$[\s\S]*^Begin Download$");
        }
    }

    [Fact]
    public void UnwritableFolderShowsDownloadRightErr()
    {
        using (StubServer server = StubServer.Start())
        {
            string dir = LauncherRun.Install(server.Url);
            // Root may write anywhere: a folder where the launcher's test file goes refuses the write.
            Directory.CreateDirectory(Path.Combine(dir, "write.test"));
            using (LauncherRun launcher = new LauncherRun(dir))
            {
                launcher.WaitForScreen("^contentTxt text=\"No permission to write");
                // When the write test fails, no download is begun.
                Assert.DoesNotContain("Begin Download", launcher.Output);
            }
        }
    }
}
