/*
 * Runs one update pass for the launcher. StartUpdate checks write access, network and disk space,
 * then copies URLs and inspector settings into the static SettingsManager. It wires the same
 * callbacks onto a LauncherManager and an InstallManager and starts a worker thread that repairs
 * and patches. The managers raise the On* callbacks, which hand UI work to the main thread through
 * UnityThreadHelper.Dispatcher and report status through NetworkController. On completion, two
 * chained success reports lead to a delayed game launch. SettingsManager.APP_PATH is shared global
 * state that several methods point at the install path and then restore.
 */
using MHLab.PATCH;
using System;
using System.Collections;
using MHLab.PATCH.Settings;
using System.IO;
using UnityEngine.UI;
using MHLab.PATCH.Install;
using UnityEngine;
using MHLab.PATCH.Utilities;
using System.Diagnostics;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using UnityThreading;
using Newtonsoft.Json;
using System.ComponentModel;
using Debug = UnityEngine.Debug;

public class LauncherCustom : MonoBehaviour
{
    #region common setting
    
    //If enabled your argument will be sent as raw text, if not your argument will be sent as "YourGame.exe --LaunchArgs=YourArgument".
    [Tooltip("If enabled your argument will be sent as raw text, if not your argument will be sent as \"YourGame.exe --LaunchArgs=YourArgument\"")]
    public bool UseRawArgument = false;
    //If enabled your patcher can be integrated in your Unity game build
    [Tooltip("If enabled your patcher can be included in your Unity game build")]
    public bool IsIntegrated = false;
    //If enabled your installer will install locally your game, if not your installer will install your game in Program Files/ProgramFilesDirectoryToInstall directory.
    [Tooltip("If enabled your installer will install locally your game, if not your installer will install your game in Program Files/ProgramFilesDirectoryToInstall directory")]
    public bool InstallInLocalPath = false;
    //How many times downloader can retry to download a file, if an error occurs?
    [Tooltip("How many times downloader can retry to download a file, if an error occurs?")]
    [Space(10)]
    [Header("Common settings")]
    public ushort DownloadRetryAttempts = 3;
    //Enables WebRequests or FTPRequests with credentials. Generally you need this when your remote directories are proteted by login or your remote URLs are FTP ones!
    [Tooltip("Enables WebRequests or FTPRequests with credentials. Generally, you need this when your remote directories are proteted by login or your remote URLs are FTP ones!")]
    public bool EnableCredentials = false;

    #endregion
    [Space(10)]
    [Header("GUI Components")]
    public MainView mainView;

    /// <summary>
    /// lastSize, lastTime and downloadSpeed hold the throughput sample that OnDownloadProgress
    /// takes at most once per second.
    /// </summary>
    private long lastSize;
    private int downloadSpeed;

    /// <summary>
    /// Free space from Util.GetDiskSpace, compared against minDiskSpace in StartUpdate.
    /// </summary>
    private ulong diskSpace = 0;

    /// <summary>
    /// Background thread running CheckForUpdates; OnApplicationQuit aborts it.
    /// </summary>
    private UnityThreading.ActionThread updateCheckingThread;
    [Header("GUI Components")]
    public ProgressBarCustom bar;

    /// <summary>
    /// Set only by RestartButton_click, so that OnApplicationQuit starts a new launcher process
    /// while this one exits.
    /// </summary>
    private bool restart_when_closing = false;


    #region patcher and installer settings

    //If enabled your launcher will provide to check and apply patches to your current build.
    [Header("Patcher & Patches")]
    [Tooltip("If enabled your launcher will provide to check and apply patches to your current build.")]
    public bool ActivatePatcher = true;
    //Your versions.txt file remote URL.
    [Tooltip("Your versions.txt file remote URL")]
    public string VersionsFileDownloadURL = "http://your/url/to/versions.txt";
    //Your patches directory remote URL.
    [Tooltip("Your patches directory remote URL")]
    public string PatchesDirectoryURL = "http://your/url/to/patches/directory/";
    //Your game name! This string will be attached to app root path to launch your game when patching process will end!
    [Tooltip("Your game name! This string will be attached to app root path to launch your game when patching process will end!")]
    public string AppToLaunch = "lanvevia.exe";
    //Determines if your launcher will be closed after your game starts!
    [Tooltip("Determines if your launcher will be closed after your game starts!")]
    public bool CloseLauncherOnStart = true;
    //This argument will be attached to your game running command!
    [Tooltip("This argument will be attached to your game running command!")] 
    public string Argument = "default";

    // if enabled your launcher will install your build files before patches checking.
    [Header("Installer & Repairer")]
    [Tooltip("If enabled your launcher will install your build files before patches checking.")]
    [Space(10)]
    public bool ActivateInstaller = true;
    //if enabled your launcher will start to check files integrity before patches checking. It is useful to fix files corruption of your users' builds!
    [Tooltip("If enabled your launcher will start to check files integrity before patches checking. It is useful to fix files corruption of your users' builds!")]
    public bool ActivateRepairer = true;
    //Your builds directory remote URL.
    [Tooltip("Your builds directory remote URL")]
    public string BuildsDirectoryURL = "http://your/url/to/builds/directory/";
    //Your launcher name!
    [Tooltip("Your launcher name!")]
    public string LauncherName = "PATCH.exe";
    //If your installer have to install your game under Program Files folder, this will be the name of your game directory!
    [Tooltip("If your installer have to install your game under Program Files folder, this will be the name of your game directory!")]
    public string ProgramFilesDirectoryToInstall = "MHLab";
    //If enabled your installer will create a shortcut to your patcher on desktop.
    [Tooltip("If enabled your installer will create a shortcut to your patcher on desktop")]
    public bool CreateDesktopShortcut = true;

    //Username for your requests.
    [Tooltip("Username for your requests")]
    public string Username = "YourUsernameHere";
    //Password for your requests.
    [Tooltip("Password for your requests")]
    public string Password = "YourPasswordHere";

    #endregion
    DateTime lastTime = DateTime.UtcNow;

    //Disk Space in M
    ulong minDiskSpace = 2000;

    /// <summary>
    /// Signalled in OnApplicationQuit and polled without blocking by the patcher's tick action;
    /// this is how the worker thread learns it must stop patching.
    /// </summary>
    readonly ManualResetEvent quitEvent = new ManualResetEvent(false);
    /// <summary>
    /// Local version read before patching starts. OnFatalError compares it with the current version
    /// to tell whether some patches were already applied.
    /// </summary>
    string startVersion = String.Empty;

    private MHLab.PATCH.LauncherManager m_launcher;
    private InstallManager m_installer;

    /// <summary>
    /// Must run before OverrideSettings, which copies these two fields into SettingsManager;
    /// BuildsDirectoryURL keeps its inspector value. Because the file name is appended directly, a
    /// baseUrl "B" yields "Bversions.txt", so baseUrl must already end with its separator.
    /// </summary>
    private void LoadUrlConfig()
    {
        //手动替换Base Url
        VersionsFileDownloadURL = ConstData.baseUrl + "versions.txt";
        PatchesDirectoryURL = ConstData.baseUrl;
        Debug.Log("Change Url TO Target baseUrl");
    }

    /// <summary>
    /// Probes write access by writing a small file into the current working directory, and leaves
    /// the file there. Only access and security exceptions give false; any other exception, such as
    /// an I/O error, propagates to StartUpdate.
    /// </summary>
    private bool CheckRight()
    {
        try
        {
            System.IO.File.WriteAllText("dummy.test", "OK");
        }
        catch (System.UnauthorizedAccessException)
        {
            return false;
        }
        catch (System.Security.SecurityException)
        {
            return false;
        }
        return true;
    }

    private void Awake()
    {
        // Keeps the launcher object inactive until StartUpdate switches it on.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Entry point, and also what the Retry buttons re-enter through OnContinueBtnClick. Every
    /// check therefore runs again from the top, and each pass that gets past the checks creates new
    /// managers and a new worker thread.
    /// </summary>
    public void StartUpdate()
    {
        mainView.SetState(DownloadState.StartUpdater);
        mainView.FreshView(MainViewType.Patch);
        gameObject.SetActive(true);
        Debug.Log("StartUpdate");

        //****************检查文件读取权限**********************/
        if (!CheckRight())
        {
			// Without write access, starts a second copy of this executable with the "runas" verb
			// to request elevation.
			string sourcePath = Process.GetCurrentProcess().MainModule.FileName;
			ProcessStartInfo startInfo = new ProcessStartInfo(sourcePath);
			startInfo.Verb = "runas";
			try
			{
                Process.Start(startInfo);
            }
			catch (Win32Exception e)
			{
                // Any Win32 failure shows the install-failure tip. Only the declined-prompt code
                // is reported to the server; any other code is rethrown.
                mainView.ShowTipView("InstallFail", delegate { Application.Quit(); }, delegate { Application.Quit(); }, "Confirm", "Exit");
                if (e.NativeErrorCode == 1223) // The error was caused because the user declined the UAC.
                {
                    NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherPatchDownload, new NetworkController.NetData("error", "600", "System.ComponentModel.Win32Exception"));
				}
                else 
				{ throw; }
			}

            // Also reached when the elevated copy started without error. This instance still
            // reports the missing right and shows the rights tip, whose buttons quit.
            Debug.Log("No Right to write！！！");
            NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherPatchDownload, new NetworkController.NetData("error", "600", "No Right to write"));
            mainView.ShowTipView("DownloadRightErr", delegate { Application.Quit(); }, delegate { Application.Quit(); }, "Confirm", "Exit");
            return;
        }

        /**************检查网络状态********************/
        if (!Util.IsNetOk())
        {
            // Retry calls StartUpdate again, which re-checks write access and network from the
            // start.
            mainView.ShowTipView("BadNet", delegate { Application.Quit(); }, delegate { OnContinueBtnClick(); }, "Exit", "Retry");
            mainView.OnPauseBtnClick();
            return;
        }

        /***************检查剩余磁盘容量***********************/
        diskSpace = Util.GetDiskSpace();
        // Below the threshold the pass stops before any manager exists; Retry measures the space
        // again.
        if (diskSpace < minDiskSpace)
        {
            mainView.ShowTipView("DiskFull", delegate { Application.Quit(); }, delegate { OnContinueBtnClick(); }, "Exit", "Retry");
            //添加空间不足打点
            NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherPatchDownload, new NetworkController.NetData("error", "600", "The disk space is full"));
            return;
        }

        /*****************手动引入配置************************/
        Debug.Log("BEFORE LOAD");
        // The URL fields must be set here because OverrideSettings, called next, copies them into
        // SettingsManager.
        LoadUrlConfig();
        Debug.Log("Setting Loaded....");

        //覆盖默认配置，传入配置上的赋值
        OverrideSettings();

        /******************准备升级**********************/
        
        m_launcher = new LauncherManager();
        // Both managers share these handlers, so each handler must cope with events from
        // installing and repairing as well as from patching.
        m_launcher.SetOnLogAction(OnLog);
        m_launcher.SetOnErrorAction(OnError);
        m_launcher.SetOnFatalErrorAction(OnFatalError);
        m_launcher.SetOnTaskStartedAction(OnTaskStarted);
        m_launcher.SetOnTaskCompletedAction(OnTaskCompleted);
        m_launcher.SetOnDownloadProgressAction(OnDownloadProgress);
        m_launcher.SetOnDownloadCompletedAction(OnDownloadCompleted);
        m_launcher.SetOnSetDetailProgressBarAction(OnSetDetailProgressBar);
        m_launcher.SetOnIncreaseDetailProgressBarAction(OnIncreaseDetailProgressBar);

        // The zero timeout means the poll never blocks the patcher. After OnApplicationQuit sets
        // the event, the next tick asks the launcher to quit patching.
        m_launcher.SetTickAction(() =>
        {
            if (quitEvent.WaitOne(0))
            {
                m_launcher.QuitPatching();
            }
        });

        m_installer = new InstallManager();
        m_installer.SetOnLogAction(OnLog);
        m_installer.SetOnErrorAction(OnError);
        m_installer.SetOnFatalErrorAction(OnFatalError);
        m_installer.SetOnTaskStartedAction(OnTaskStarted);
        m_installer.SetOnTaskCompletedAction(OnTaskCompleted);
        m_installer.SetOnDownloadProgressAction(OnDownloadProgress);
        m_installer.SetOnDownloadCompletedAction(OnDownloadCompleted);
        m_installer.SetOnSetDetailProgressBarAction(OnSetDetailProgressBar);
        m_installer.SetOnIncreaseDetailProgressBarAction(OnIncreaseDetailProgressBar);

         // Read after OverrideSettings has set the local version paths, so it reflects the version
         // before any patch is applied.
         startVersion = m_launcher.GetCurrentVersion();

        Debug.Log("Check game update");

        // Reports that a pass has started, then moves repair and patch work onto a background
        // thread so the main thread keeps running.
        NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherPatchDownload, new NetworkController.NetData("start", "200", string.Empty));
        updateCheckingThread = UnityThreadHelper.CreateThread(() => CheckForUpdates());
    }

	/// <summary>
	/// Invoked once per completed detail step; the dispatch moves the bar update onto the main
	/// thread. The percent shown is the bar value times 100 to one decimal, so 0.4567 shows
	/// "Updating 45.7%".
	/// </summary>
	private void OnIncreaseDetailProgressBar()
	{
		UnityThreadHelper.Dispatcher.Dispatch(() =>
		{
			bar.PerformStep();
            bar.ShowPatchState("Updating " + (bar.GetPrecent()*100).ToString("0.0") + "%");
		});
	}

	/// <summary>
	/// Resets the step range before a detailed task. Reset leaves the slider at 0, so the text
	/// shows "Updating 0.0%".
	/// </summary>
	private void OnSetDetailProgressBar(int min, int max)
	{
		UnityThreadHelper.Dispatcher.Dispatch(() =>
		{
			bar.Reset(min, max);
            bar.ShowPatchState("Updating "+(bar.GetPrecent()*100).ToString("0.0")+ "%");
		});
	}

    /// <summary>
    /// The event is set before the thread is aborted, so a patcher that is still ticking sees the
    /// stop request. The relaunch, if one was requested, comes last.
    /// </summary>
    private void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit LaunchCustom");
        quitEvent.Set();

        if (updateCheckingThread != null)
            updateCheckingThread.Abort();
        if (restart_when_closing)
        {
            Restart_Routine();
        }
    }

    private void OnContinueBtnClick()
    {
        StartUpdate();
    }

    /// <summary>
    /// The detail part goes to the UI on the main thread; both parts go to the patcher's debug log
    /// from the calling thread.
    /// </summary>
    private void OnLog(string main, string detail)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            mainView.ShowPatchTip(detail);
        });

        MHLab.PATCH.Debugging.Debugger.Log(main + " - " + detail);
    }

    /// <summary>
    /// When the network is down, the dispatched block shows only the bad-network tip with Retry and
    /// sends no report. Otherwise it reports the error and shows a version-check or install-failure
    /// tip whose buttons quit.
    /// </summary>
    private void OnError(string main, string detail, Exception e)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
			// 判断当前网络状态
			if (!Util.IsNetOk())
			{
				Debug.Log("No Net Connect！！！");
				mainView.ShowTipView("BadNet", delegate { Application.Quit(); }, delegate { OnContinueBtnClick(); }, "Exit", "Retry");
                mainView.OnPauseBtnClick();
                return;              
            }
			
            // This handler reports to the launcherDownload tail, while the fatal-error and
            // progress handlers use launcherPatchDownload.
            NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherDownload, new NetworkController.NetData("error", "600", main + detail + e.Message));
            if (detail.Contains("Local version checking error"))
            {
                // Confirm opens a web page and then quits; Exit just quits.
                mainView.ShowTipView("VersionCheckFail", delegate {
                    Application.OpenURL("http://www.lanvevia.com/");
                    Application.Quit();
                }, delegate { Application.Quit(); }, "Confirm", "Exit");
            }
            else
            {
                mainView.ShowTipView("InstallFail", delegate { Application.Quit(); }, delegate { Application.Quit(); }, "Confirm", "Exit");
            }
        });

        MHLab.PATCH.Debugging.Debugger.Log(e.Message);

        // Runs on the calling thread immediately, outside the dispatched block.
        bar.Reset(0, 0);
    }

    /// <summary>
    /// Picks one report message. A main text starting with "Error!" means a missing remote file. A
    /// version that moved since startVersion means a partial update and triggers a restart. A
    /// detail containing "Try to reopen the launcher" is split into a download failure or a
    /// verification failure. A "Local version checking error" detail then overrides any earlier
    /// choice. Patching is stopped on the calling thread after the UI work is queued.
    /// </summary>
    private void OnFatalError(string main, string detail, Exception e)
    {
        Debug.Log("OnFatalError main:" + main + " - " + detail);
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
			// 判断当前网络状态
			if (!Util.IsNetOk())
			{
				Debug.Log("No Net Connect！！！");
				mainView.ShowTipView("BadNet", delegate { Application.Quit(); }, delegate { OnContinueBtnClick(); }, "Exit", "Retry");
                mainView.OnPauseBtnClick();
                return;
            }

            NetworkController.NetData netData = null;

            if (main.StartsWith("Error!"))
            {
                netData = new NetworkController.NetData("error", "600", "Remote file not exist");
                
            }
            else
			if (startVersion != m_launcher.GetCurrentVersion())
            {
                netData = new NetworkController.NetData("error", "600", "Have progressed in updating");
                // RestartButton_click quits the application; OnApplicationQuit then starts a new
                // launcher, which continues from the partly updated version.
                RestartButton_click();
            } 
			else if (detail.Contains("Try to reopen the launcher"))
			{
				// 下载失败
				if (detail.Contains("Download"))
				{
                    netData = new NetworkController.NetData("error", "600", "Download failed");
				}
				else
				{
                    netData = new NetworkController.NetData("error", "600", "File verification failed");
				}
			} 

            if (detail.Contains("Local version checking error"))
            {
                netData = new NetworkController.NetData("error", "600", "localVersionCheckFailed");
                mainView.ShowTipView("VersionCheckFail", delegate {
                    Application.OpenURL("http://www.lanvevia.com/");
                    Application.Quit();
                }, delegate { Application.Quit(); }, "Confirm", "Exit");
            }
            else
            {
                // The ?? keeps a message chosen above and builds the generic FatalError text only
                // when no earlier case matched.
                netData = netData ?? new NetworkController.NetData("error", "600", "FatalError:" + main + detail + e.Message);
                mainView.ShowTipView("InstallFail", delegate { Application.Quit(); }, delegate { Application.Quit(); }, "Confirm", "Exit");
            }

            NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherPatchDownload, netData);
        });

        MHLab.PATCH.Debugging.Debugger.Log(e.Message);
        m_launcher.QuitPatching();
    }

    private void OnTaskStarted(string message)
    {
        MHLab.PATCH.Debugging.Debugger.Log(message);
    }

	/// <summary>
	/// Second success report, sent to the launcherPatch tail. Its callback starts DelayRun as a
	/// coroutine on the NetworkController component.
	/// </summary>
	void DelaySendSuccess()
	{
        NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherPatch, new NetworkController.NetData("success", "200", string.Empty), () =>
		{
            Debug.Log("second over!!!");
            NetworkController.manager.StartCoroutine(DelayRun());
        });
    }

    /// <summary>
    /// Chains two success reports. The first goes to launcherPatchDownload and then calls
    /// DelaySendSuccess, which leads to DelayRun and the game launch. SendDataToServerWithParamEx
    /// runs the callback from both of its result handlers, so the chain continues whichever handler
    /// SmartHTTP invokes.
    /// </summary>
    private void OnTaskCompleted(string message)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            Debug.Log("Enter Game");
            NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherPatchDownload, new NetworkController.NetData("success", "200", string.Empty), () =>
            {
////第二次上报
                Debug.Log("first over!!!");
                DelaySendSuccess();
            });

        });

        MHLab.PATCH.Debugging.Debugger.Log(message);
    }

    private void OnDownloadProgress(long currentFileSize, long totalFileSize, int percentageCompleted)
    {
        // Samples at most once per second. Speed is the bytes since the previous sample divided by
        // the elapsed seconds: going from 1,000,000 to 3,500,000 bytes over 2.5 s gives 1,000,000
        // bytes/s.
        if (lastTime.AddSeconds(1) <= DateTime.UtcNow)
        {
            downloadSpeed = (int)((currentFileSize - lastSize) / (DateTime.UtcNow - lastTime).TotalSeconds);
            lastSize = currentFileSize;
            lastTime = DateTime.UtcNow;

            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                // 判断当前网络状态
                if (!Util.IsNetOk())
                {
                    Debug.Log("No Net Connect！！！");
                    // Both buttons quit here, unlike the other bad-network tips, which offer
                    // Retry.
                    mainView.ShowTipView("BadNet", delegate { Application.Quit(); }, delegate { Application.Quit(); }, "Exit", "Confirm");
                    NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherPatchDownload, new NetworkController.NetData("error", "600", "No Net Connect"));
                    return;
                }
                // The manager's 0–100 percentage is mapped to the bar's 0–1 range, so 45 becomes
                // 0.45.
                bar.SetDirectly((float)percentageCompleted / 100);
                bar.ShowPatchState("Downloading " + percentageCompleted + "% - (" +Utility.FormatSizeBinary(currentFileSize,2) + "/" + Utility.FormatSizeBinary(totalFileSize, 2) + ")  " + Utility.FormatSizeBinary(downloadSpeed, 2)+ "/s");
            });
        }
    }

    /// <summary>
    /// Zeroing lastSize makes the next file's first speed sample count from 0 rather than from the
    /// previous file's final size. lastTime is left unchanged.
    /// </summary>
    private void OnDownloadCompleted()
    {
        lastSize = 0;
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            bar.SetDirectly(0);
        });
    }

    /// <summary>
    /// Runs on the worker thread. When not installing locally, APP_PATH is pointed at the install
    /// path, and OverrideSettings(false) rebuilds the launch-app and version paths from it. Repair
    /// runs only when nothing is left to install. APP_PATH is restored only after patching returns.
    /// </summary>
    private void CheckForUpdates()
    {
        string appPath = SettingsManager.APP_PATH;    // set on the main thread by OverrideSettings
        //覆盖路径
        if (!InstallInLocalPath)
        {
            SettingsManager.APP_PATH = m_installer.GetInstallationPath();
            SettingsManager.RegeneratePaths();

            OverrideSettings(false);
        }

        var isToInstall = m_installer.IsToInstall();

        if (ActivateRepairer && !isToInstall)
            m_installer.Repair();

        if (ActivatePatcher)
            CheckForPatches();

        if (!InstallInLocalPath)
        {
            SettingsManager.APP_PATH = appPath;
            SettingsManager.RegeneratePaths();
        }
    }

    
    /// <summary>
    /// Runs on whichever thread calls it; here that is the worker thread started by StartUpdate.
    /// </summary>
    void CheckForPatches()
    {
        Debug.Log("CheckForPatches");
        m_launcher.CheckForUpdates();
    }

    /// <summary>
    /// Scheduled on the NetworkController component once both success reports have completed.
    /// </summary>
    IEnumerator DelayRun()
    {
        yield return new WaitForSeconds(5);
        LaunchLanveviaClient();
    }

    /// <summary>
    /// Re-applies the install-path settings, because CheckForUpdates restored APP_PATH after
    /// patching. The argument is either the raw LAUNCH_ARG or SettingsManager.LAUNCH_COMMAND,
    /// depending on USE_RAW_LAUNCH_ARG.
    /// </summary>
    public void LaunchLanveviaClient()
    {
        try
		{
			if (!InstallInLocalPath)
			{
                SettingsManager.APP_PATH = m_installer.GetInstallationPath();
                SettingsManager.RegeneratePaths();

                OverrideSettings(false);
            }

            System.Diagnostics.Process game = new System.Diagnostics.Process();
			game.StartInfo.FileName = SettingsManager.LAUNCH_APP;
			game.StartInfo.Arguments = SettingsManager.USE_RAW_LAUNCH_ARG ? SettingsManager.LAUNCH_ARG : SettingsManager.LAUNCH_COMMAND;
			game.StartInfo.UseShellExecute = false;
			game.Start();            
            
            // The APP_PATH restore below still runs in this same call after Quit is requested.
            if (CloseLauncherOnStart)
            {
                Debug.Log("Started match And Quit");
                Application.Quit();
            }

            if (!InstallInLocalPath)
            {
                // Restores the same default APP_PATH that OverrideSettings sets, the folder above
                // the data folder.
                SettingsManager.APP_PATH = Directory.GetParent(Application.dataPath).FullName;
                SettingsManager.RegeneratePaths();
            }
		}
		catch (Exception)
		{
            // Any exception from path setup or process start is reported to launcherPatch and
            // shown as a restart tip.
            NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherPatch, new NetworkController.NetData("error", "600", "startLanveviaClientFailed"));
            mainView.ShowTipView("Restart", delegate { Application.Quit(); }, delegate { Application.Quit(); }, "Confirm", "Exit");
            if (CloseLauncherOnStart)
            {
                Application.Quit();
            }
        }
    }


    /// <summary>
    /// Only sets the flag and quits; the relaunch itself happens in OnApplicationQuit through
    /// Restart_Routine.
    /// </summary>
    public void RestartButton_click()
    {
		restart_when_closing = true;
		Application.Quit();
    }

    /// <summary>
    /// Starts a new instance of the running executable, using the same argument rule as the game
    /// launch.
    /// </summary>
    void Restart_Routine()
    {
		System.Diagnostics.Process launcher = new System.Diagnostics.Process();
		launcher.StartInfo.FileName = Process.GetCurrentProcess().MainModule.FileName;
		launcher.StartInfo.Arguments = SettingsManager.USE_RAW_LAUNCH_ARG ? SettingsManager.LAUNCH_ARG : SettingsManager.LAUNCH_COMMAND;
		launcher.StartInfo.UseShellExecute = false;
		launcher.StartInfo.Verb = "runas";
		launcher.Start();
	}


	/// <summary>
	/// Copies the inspector fields into the static SettingsManager. With true, APP_PATH becomes the
	/// folder above the data folder; with false, the caller's APP_PATH is kept. APP_PATH and
	/// RegeneratePaths must come first, because LAUNCH_APP and both version paths are built from
	/// APP_PATH. For example, "C:\Game" plus "run.exe" gives "C:\Game\run.exe" on Windows.
	/// </summary>
	protected void OverrideSettings(bool overrideAppPath = true) 
    {
        if (overrideAppPath)
        {
            SettingsManager.APP_PATH = Directory.GetParent(Application.dataPath).FullName;
            SettingsManager.RegeneratePaths();
        }

        SettingsManager.VERSIONS_FILE_DOWNLOAD_URL = VersionsFileDownloadURL;
        SettingsManager.PATCHES_DOWNLOAD_URL = PatchesDirectoryURL;
        SettingsManager.BUILDS_DOWNLOAD_URL = BuildsDirectoryURL;
        SettingsManager.PATCH_DOWNLOAD_RETRY_ATTEMPTS = DownloadRetryAttempts;       
        SettingsManager.LAUNCH_APP = SettingsManager.APP_PATH + Path.DirectorySeparatorChar + AppToLaunch;
        SettingsManager.LAUNCHER_NAME = LauncherName;
        SettingsManager.LAUNCH_ARG = Argument;
        SettingsManager.USE_RAW_LAUNCH_ARG = UseRawArgument;
        SettingsManager.ENABLE_FTP = EnableCredentials;
        SettingsManager.FTP_USERNAME = Username;
        SettingsManager.FTP_PASSWORD = Password;
        SettingsManager.INSTALL_IN_LOCAL_PATH = InstallInLocalPath;
        SettingsManager.PROGRAM_FILES_DIRECTORY_TO_INSTALL = ProgramFilesDirectoryToInstall;
        SettingsManager.PROGRAM_FILES_DIRECTORY_TO_INSTALL_ABS_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ProgramFilesDirectoryToInstall);
        SettingsManager.PATCH_VERSION_PATH = SettingsManager.APP_PATH + Path.DirectorySeparatorChar + "version";
        SettingsManager.VERSION_FILE_LOCAL_PATH = SettingsManager.APP_PATH + Path.DirectorySeparatorChar + "version";
    }

    protected void EnsureExecutePrivileges()
    {

    }

}
