/*
 * Checks what the launcher reports to the server: the full set of events one install posts, and
 * how SmartHTTP chooses its callback and files an error report. The first test runs the launcher
 * end to end and compares the stub's api.log. The others drive SmartHTTP inside the test process,
 * pointing ConstData.httpUrl at the stub beforehand so that reports land there.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class TelemetryTests
{
    [Fact]
    public void EveryStepPostsItsEvent()
    {
        using (StubServer server = StubServer.Start())
        using (LauncherRun launcher = new LauncherRun(LauncherRun.Install(server.Url)))
        {
            launcher.WaitForScreen("^installBtn ");
            launcher.Send("click installBtn");
            Assert.True(launcher.Exited(30));
            string[] expected =
            {
                "/api/launcher/start null",
                "/api/launcher/download {\"result\":\"start\",\"code\":\"200\",\"error\":\"\"}",
                "/api/launcher/download {\"result\":\"success\",\"code\":\"200\",\"error\":\"\"}",
                "/api/launcher/initialize {\"result\":\"success\",\"code\":\"200\",\"error\":\"\"}",
                "/api/launcher/patchDownload {\"result\":\"start\",\"code\":\"200\",\"error\":\"\"}",
                "/api/launcher/patchDownload {\"result\":\"success\",\"code\":\"200\",\"error\":\"\"}",
                "/api/launcher/patch {\"result\":\"success\",\"code\":\"200\",\"error\":\"\"}",
            };
            // Both sides are sorted, so the order of the posts is not checked, only the exact
            // lines and how often each occurs.
            Assert.Equal(expected.OrderBy(line => line), File.ReadAllLines(Path.Combine(server.Site, "api.log")).OrderBy(line => line));
        }
    }

    /// <summary>
    /// Drives a GET as the player drives a coroutine, and tells which callback got what.
    /// </summary>
    static string Get(string url)
    {
        // The LanguageMgr instance lives in a static field, so it is created once and shared by
        // later calls.
        if (LanguageMgr.manager == null)
        {
            LanguageMgr.manager = new GameObject("languageMgr").AddComponent<LanguageMgr>();
        }
        // "neither" is returned if the coroutine ends without calling either callback.
        string called = "neither";
        SmartHTTP.SmartHTTP http = SmartHTTP.SmartHTTP.GET(url, "", data => called = "on_succ " + data, code => called = "on_fail " + code);
        // Each MoveNext advances the request one step until it ends, with the 10 ms sleep letting
        // it progress between steps.
        while (http.MoveNext())
        {
            Thread.Sleep(10);
        }
        return called;
    }

    [Fact]
    public void HttpErrorCallsOnFailAndSendsReport()
    {
        using (StubServer server = StubServer.Start())
        {
            // This is set before the request so that the error report is posted under the stub's
            // api path.
            ConstData.httpUrl = server.Url + "api/";
            Assert.Equal("on_fail 404", Get(server.Url + "missing"));
            server.WaitFor("POST /api/launcher/errorReport 200");
            string line = server.ApiLog;
            // An ApiLog line is the path, a space, and then the body, so the JSON begins after the
            // first space.
            JObject report = JObject.Parse(line.Substring(line.IndexOf(' ') + 1));
            Assert.Equal(server.Url + "missing", (string)report["url"]);
            Assert.Equal("GET", (string)report["method"]);
            Assert.Equal("Response is Error or response code is non-200", (string)report["exception"]);
            Assert.Equal("", (string)report["body"]);
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)report["uid"]);
            Assert.Equal(SystemInfo.operatingSystem, (string)report["os"]);
        }
    }

    [Fact]
    public void JsonCodeDecidesTheCallback()
    {
        // The change hook writes extra files into the site before it is served.
        using (StubServer server = StubServer.Start(change: site =>
        {
            File.WriteAllText(Path.Combine(site, "data.json"), "{\"code\":200,\"data\":\"news\"}");
            File.WriteAllText(Path.Combine(site, "nodata.json"), "{\"code\":200}");
            File.WriteAllText(Path.Combine(site, "other.json"), "{\"code\":500,\"data\":\"news\"}");
            File.WriteAllText(Path.Combine(site, "text.txt"), "not json");
        }))
        {
            ConstData.httpUrl = server.Url + "api/";
            // The body's code, not the HTTP status, decides: 200 with data gives that data, and
            // 200 without data gives an empty string.
            Assert.Equal("on_succ news", Get(server.Url + "data.json"));
            Assert.Equal("on_succ ", Get(server.Url + "nodata.json"));
            // A 500 in the JSON goes to on_fail with that code, while a body that is not JSON
            // gives -1.
            Assert.Equal("on_fail 500", Get(server.Url + "other.json"));
            Assert.Equal("on_fail -1", Get(server.Url + "text.txt"));
        }
    }
}
