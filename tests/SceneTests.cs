/*
 * Drives the launcher as a separate run, either against a stub server or with none, and checks
 * what it requests, logs and draws. Each test sends pointer and click commands by object name and
 * asserts on the text screen dump, whose lines read like "name attr=value". The tests that click
 * buttons first wait for the network-failure dialog, so the controls they click are on screen
 * before any command is sent.
 */
using Xunit;

public class SceneTests
{
    /// <summary>
    /// The pattern is anchored at line start and leaves the quote open, so any message that begins
    /// with this text matches.
    /// </summary>
    const string BadNet = "^contentTxt text=\"Cannot reach the server";

    [Fact]
    public void AsksTheUrlsOfConfigJson()
    {
        using (StubServer server = StubServer.Start())
        using (LauncherRun launcher = new LauncherRun(LauncherRun.Install(server.Url)))
        {
            server.WaitFor("GET /download/hash.txt 200");
            server.WaitFor("POST /api/launcher/start 200");
        }
    }

    [Fact]
    public void WithoutConfigLogsItAndStartsNetworkCheckDialog()
    {
        // Install(null), unlike NoServer used elsewhere, is the case this test treats as having no
        // config, as the log line it waits for shows.
        using (LauncherRun launcher = new LauncherRun(LauncherRun.Install(null)))
        {
            launcher.WaitFor("FIND NO CONFIG JSON");
            launcher.WaitForScreen(BadNet);
        }
    }

    [Fact]
    public void LanguagePickerSwitchesEveryTextAndIsRemembered()
    {
        // The install directory is kept so that the second run reuses it, which is where the
        // chosen language has to persist.
        string dir = LauncherRun.Install(LauncherRun.NoServer);
        using (LauncherRun launcher = new LauncherRun(dir))
        {
            launcher.WaitForScreen(BadNet);
            launcher.Send("click switchLanBtn");
            // Opening the picker adds one entry per language, named like "Chinese.languageTxt";
            // clicking bgBtn closes the list again.
            Assert.Contains("Chinese.languageTxt text=\"中文\"", launcher.Screen());
            launcher.Send("click bgBtn");
            Assert.DoesNotContain("Chinese.languageTxt", launcher.Screen());

            launcher.Send("click switchLanBtn");
            // A bare "down" on the entry, without an up, is enough to pick the language and close
            // the list.
            launcher.Send("down Chinese");
            string screen = launcher.Screen();
            Assert.Contains("languageFlagImg sprite=zh", screen);
            Assert.Contains("curLanguageText text=\"中文\"", screen);
            Assert.DoesNotContain("Chinese.languageTxt", screen);
            // The exit dialog is opened so that its text is also checked in the new language, not
            // only texts that were already showing.
            launcher.Send("click closeBtn");
            screen = launcher.Screen();
            Assert.Contains("contentTxt text=\"确定要退出吗？\"", screen);
            Assert.Contains("leftBtTxt text=\"确定\"", screen);
            // quit leaves without the dialog and ends the first run before the second one starts
            // in the same directory.
            launcher.Send("quit");
            Assert.True(launcher.Exited());
        }
        using (LauncherRun launcher = new LauncherRun(dir))
        {
            // The second run's network dialog appears in the chosen language from the start, so
            // the choice was stored in the install.
            launcher.WaitForScreen("^contentTxt text=\"无法连接服务器");
            Assert.Contains("curLanguageText text=\"中文\"", launcher.Screen());
        }
    }

    [Fact]
    public void CloseAsksFirstCancelKeepsRunningConfirmQuits()
    {
        using (LauncherRun launcher = new LauncherRun(LauncherRun.Install(LauncherRun.NoServer)))
        {
            launcher.WaitForScreen(BadNet);
            launcher.Send("click closeBtn");
            Assert.Contains("contentTxt text=\"Do you want to exit?\"", launcher.Screen());
            // In this dialog rightBt cancels and leftBt confirms.
            launcher.Send("click rightBt");
            Assert.DoesNotContain("contentTxt", launcher.Screen());
            // The launcher gets a short wait to exit and must still be running afterwards.
            Assert.False(launcher.Exited(1));
            launcher.Send("click closeBtn");
            launcher.Send("click leftBt");
            Assert.True(launcher.Exited());
        }
    }

    [Fact]
    public void WindowLosesItsFrameIsCentredAndMinimises()
    {
        using (LauncherRun launcher = new LauncherRun(LauncherRun.Install(LauncherRun.NoServer)))
        {
            // WaitFor takes a regular expression, so the parentheses are escaped.
            launcher.WaitFor(@"SetWindowLong\(0x1, -16, 0x800000\)");
            launcher.WaitFor(@"window at \(480, 270\), 960x540");
            launcher.Send("click minBtn");
            launcher.WaitFor(@"ShowWindow\(0x1, 2\): minimised");
        }
    }

    [Fact]
    public void PointerChangesTheLooks()
    {
        using (LauncherRun launcher = new LauncherRun(LauncherRun.Install(LauncherRun.NoServer)))
        {
            launcher.WaitForScreen(BadNet);
            launcher.Send("enter leftBt");
            string screen = launcher.Screen();
            // Hover changes both the button sprite and the colour of its label.
            Assert.Contains("leftBt sprite=leftBtHover", screen);
            Assert.Contains("leftBtTxt text=\"Exit\" color=(0.75,1,0.2,1)", screen);
            launcher.Send("down leftBt");
            Assert.Contains("leftBt sprite=leftBtPress", launcher.Screen());
            launcher.Send("up leftBt");
            Assert.Contains("leftBt sprite=leftBtHover", launcher.Screen());
            launcher.Send("exit leftBt");
            Assert.Contains("leftBt sprite=leftBtNormal", launcher.Screen());

            launcher.Send("enter switchLanBtn");
            Assert.Contains("arrow sprite=hoverUp", launcher.Screen());
            launcher.Send("exit switchLanBtn");
            Assert.Contains("arrow sprite=normalUp", launcher.Screen());

            launcher.Send("enter closeBtn");
            Assert.Contains("closeBtnBg sprite=closeBtnHover", launcher.Screen());
            launcher.Send("exit closeBtn");
            // closeBtnBg is on screen only while the pointer is over the button.
            Assert.DoesNotContain("closeBtnBg", launcher.Screen());

            launcher.Send("click switchLanBtn");
            launcher.Send("enter English");
            // English.effImg is drawn only while the pointer is over that entry.
            Assert.Contains("English.effImg", launcher.Screen());
            launcher.Send("exit English");
            Assert.DoesNotContain("English.effImg", launcher.Screen());
        }
    }
}
