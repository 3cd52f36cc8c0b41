/*
 * Checks the patch stage on a launcher folder that already holds the unpacked client and a version
 * file. The server's patch/versions.txt, its version-to-version patch zips and its api log decide
 * and record whether the launcher patches, starts the game, restarts itself or shows an error.
 * Installed builds such a folder by unpacking the site's client zip beside the launcher and
 * writing the wanted version, so each test starts past download and install.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

public class PatchTests
{
    /// <summary>
    /// A launcher folder that already holds the client, at the given version.
    /// </summary>
    static string Installed(StubServer server, string version)
    {
        string dir = LauncherRun.Install(server.Url);
        new FastZip().ExtractZip(server.ClientZip, dir, null);
        // The local version the launcher compares against the server's list; an empty string is
        // used for the failure case below.
        File.WriteAllText(Path.Combine(dir, "version"), version);
        return dir;
    }

    [Fact]
    public void PatchesFromLocalVersionToNewest()
    {
        using (StubServer server = StubServer.Start())
        {
            string dir = Installed(server, "1.0");
            using (LauncherRun launcher = new LauncherRun(dir))
            {
                // Patching 1.0 to 1.1 rewrites readme.txt and adds patchnotes.txt, and the version
                // file must then read 1.1.
                launcher.WaitForScreen("^patchTipText text=\"Applied patch 1.0 -> 1.1: readme.txt, patchnotes.txt\"");
                Assert.Equal("1.1", File.ReadAllText(Path.Combine(dir, "version")).Trim());
                Assert.Equal("Lanvevia 1.1\n", File.ReadAllText(Path.Combine(dir, "readme.txt")));
                Assert.True(File.Exists(Path.Combine(dir, "patchnotes.txt")));
            }
        }
    }

    [Fact]
    public void NewestClientStartsStraightAwayAndLaunchesTheGame()
    {
        using (StubServer server = StubServer.Start())
        using (LauncherRun launcher = new LauncherRun(Installed(server, "1.1")))
        {
            launcher.WaitFor("second over!!!");
            // Timed from the countdown's end: the game must start 4 to 10 seconds later, and the
            // launcher must then exit.
            Stopwatch watch = Stopwatch.StartNew();
            launcher.WaitFor("Game started with arguments: --LaunchArgs=default");
            Assert.InRange(watch.Elapsed.TotalSeconds, 4, 10);
            Assert.True(launcher.Exited());
            Assert.DoesNotContain("Begin Download", launcher.Output);
            // The server log must show no request for a patch zip.
            Assert.DoesNotContain("1.0_1.1.zip", server.Output);
        }
    }

    [Fact]
    public void PatchRunThatStopsHalfWayRestartsTheLauncher()
    {
        using (StubServer server = StubServer.Start(change: site => File.WriteAllText(Path.Combine(site, "patch/versions.txt"), "1.0\n1.1\n1.2")))
        {
            string dir = Installed(server, "1.0");
            using (LauncherRun launcher = new LauncherRun(dir))
            {
                // 1.0 -> 1.1 is applied, 1.1_1.2.zip is missing: the launcher quits and a new one starts on the same input and output.
                launcher.WaitFor("StartUpdate[\\s\\S]*OnApplicationQuit[\\s\\S]*StartUpdate", 60);
                launcher.WaitForScreen("^contentTxt text=\"Installation failed");
                // versions.txt is fetched once by each launcher run, so two fetches mean the
                // launcher restarted.
                Assert.Equal(2, Regex.Matches(server.Output, "GET /patch/versions.txt 200").Count);
                // The patch that succeeded before the restart stays applied.
                Assert.Equal("1.1", File.ReadAllText(Path.Combine(dir, "version")).Trim());
                launcher.Send("quit");
                // Closed waits until the output closes, which needs the restarted launcher to end
                // as well.
                Assert.True(launcher.Closed());
            }
        }
    }

    [Fact]
    public void NoLocalVersionShowsVersionCheckFail()
    {
        using (StubServer server = StubServer.Start())
        using (LauncherRun launcher = new LauncherRun(Installed(server, "")))
        {
            launcher.WaitForScreen("^contentTxt text=\"Version check failed");
        }
    }

    [Fact]
    public void MissingPatchShowsInstallFailAndReportsIt()
    {
        using (StubServer server = StubServer.Start(change: site => File.Delete(Path.Combine(site, "patch/1.0_1.1.zip"))))
        using (LauncherRun launcher = new LauncherRun(Installed(server, "1.0")))
        {
            launcher.WaitForScreen("^contentTxt text=\"Installation failed");
            // [\s\S]* spans lines, so two separate patchDownload reports must arrive.
            server.WaitFor("POST /api/launcher/patchDownload 200[\\s\\S]*POST /api/launcher/patchDownload 200");
            // The api log must record an error result with a download failure message.
            Assert.Matches("/api/launcher/patchDownload .*\"result\":\"error\".*Download failed", server.ApiLog);
        }
    }
}
