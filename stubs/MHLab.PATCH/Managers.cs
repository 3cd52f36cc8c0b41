// Stand-in for the MHLab.PATCH patcher library (patcher, installer): a small working patcher, not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using MHLab.PATCH.Compression.ZIP;
using MHLab.PATCH.Downloader;
using MHLab.PATCH.Settings;

namespace MHLab.PATCH
{
    // What LauncherManager and InstallManager share.
    public abstract class PatchManagerBase
    {
        protected Action<string, string> m_onLog;
        protected Action<string, string, Exception> m_onError, m_onFatalError;
        protected Action<string> m_onTaskStarted, m_onTaskCompleted;
        Action<long, long, int> m_onDownloadProgress;
        Action m_onDownloadCompleted, m_onIncreaseDetailProgressBar;
        Action<int, int> m_onSetDetailProgressBar;
        protected Action m_tick;
        protected volatile bool m_stopped;
        protected volatile FileDownloader m_downloader;

        public void SetOnLogAction(Action<string, string> action) => m_onLog = action;
        public void SetOnErrorAction(Action<string, string, Exception> action) => m_onError = action;
        public void SetOnFatalErrorAction(Action<string, string, Exception> action) => m_onFatalError = action;
        public void SetOnTaskStartedAction(Action<string> action) => m_onTaskStarted = action;
        public void SetOnTaskCompletedAction(Action<string> action) => m_onTaskCompleted = action;
        public void SetOnDownloadProgressAction(Action<long, long, int> action) => m_onDownloadProgress = action;
        public void SetOnDownloadCompletedAction(Action action) => m_onDownloadCompleted = action;
        public void SetOnSetDetailProgressBarAction(Action<int, int> action) => m_onSetDetailProgressBar = action;
        public void SetOnIncreaseDetailProgressBarAction(Action action) => m_onIncreaseDetailProgressBar = action;

        // False once the run is to stop.
        protected bool Tick()
        {
            if (!m_stopped)
            {
                m_tick?.Invoke();
            }
            return !m_stopped;
        }

        // The trimmed text of a version file; empty when missing or unreadable.
        protected static string ReadVersion(string path)
        {
            try
            {
                return File.ReadAllText(path).Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        protected static void VersionError(Action<string, string, Exception> callback, string reason)
        {
            callback?.Invoke("Version error", "Local version checking error: " + reason, new InvalidDataException(reason));
        }

        // Fetches url as name (1 + PATCH_DOWNLOAD_RETRY_ATTEMPTS tries, resuming), lays it over folder, runs commit,
        // deletes it (a bad one too). Failures go to the fatal error callback. False: the run ends.
        protected bool Apply(string url, string name, string folder, string title, Action commit)
        {
            string archive = Path.Combine(Path.GetTempPath(), "MHLab.PATCH", name);
            Exception error = null;
            bool complete = false;
            for (int attempt = 0; !complete && attempt <= SettingsManager.PATCH_DOWNLOAD_RETRY_ATTEMPTS && Tick(); attempt++)
            {
                if (attempt > 0)
                {
                    Thread.Sleep(1000);
                }
                FileDownloader downloader = new FileDownloader();
                downloader.ProgressChanged += (sender, e) => m_onDownloadProgress?.Invoke(e.CurrentFileSize, e.TotalFileSize, e.PercentDone);
                downloader.DownloadComplete += (sender, e) => complete = true;
                downloader.OnException += ex => error = ex;
                m_downloader = downloader;
                downloader.Cancel = m_stopped;
                downloader.Download(url, Path.GetDirectoryName(archive), name);
            }
            if (!complete)
            {
                if (!m_stopped)
                {
                    m_onFatalError?.Invoke("Failed: " + title, "Download of " + name + " failed. Try to reopen the launcher.", error);
                }
                return false;
            }
            m_onDownloadCompleted?.Invoke();
            List<string> files;
            try
            {
                files = ZIPCompressor.Extract(archive, null, folder,
                    count => m_onSetDetailProgressBar?.Invoke(0, count), () => m_onIncreaseDetailProgressBar?.Invoke());
                commit?.Invoke();
            }
            catch (Exception ex)
            {
                m_onFatalError?.Invoke("Failed: " + title, "The file " + name + " could not be applied. Try to reopen the launcher.", ex);
                return false;
            }
            finally
            {
                File.Delete(archive);
            }
            m_onLog?.Invoke("Notes: " + title, "Applied " + title + ": " + string.Join(", ", files));
            return true;
        }
    }

    public class LauncherManager : PatchManagerBase
    {
        public void SetTickAction(Action action) => m_tick = action;

        // Stops the run at the next step; a download stops after its current read.
        public void QuitPatching()
        {
            m_stopped = true;
            FileDownloader downloader = m_downloader;
            if (downloader != null)
            {
                downloader.Cancel = true;
            }
        }

        public string GetCurrentVersion()
        {
            return ReadVersion(SettingsManager.VERSION_FILE_LOCAL_PATH);
        }

        // Patches APP_PATH from the local version to the newest in the versions file (one a line, oldest first).
        public void CheckForUpdates()
        {
            m_onTaskStarted?.Invoke("Checking for updates");
            string local = GetCurrentVersion();
            List<string> versions;
            if (local.Length == 0)
            {
                VersionError(m_onError, "no version in " + SettingsManager.VERSION_FILE_LOCAL_PATH);
                return;
            }
            if (!Tick())
            {
                return;
            }
            try
            {
                using (WebResponse response = FileDownloader.CreateRequest(SettingsManager.VERSIONS_FILE_DOWNLOAD_URL).GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    versions = reader.ReadToEnd().Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
                }
                if (versions.Count == 0)
                {
                    throw new InvalidDataException("The versions file is empty");
                }
            }
            catch (Exception ex)
            {
                m_onFatalError?.Invoke("Error! The versions list cannot be read", ex.Message, ex);
                return;
            }
            // A local version the list lacks (a newer one too) has no patch path.
            int index = versions.IndexOf(local);
            if (index < 0)
            {
                VersionError(m_onError, "the version " + local + " is not in the versions list");
                return;
            }
            for (int i = index; i < versions.Count - 1; i++)
            {
                string from = versions[i], to = versions[i + 1], name = from + "_" + to + ".zip";
                m_onTaskStarted?.Invoke("Downloading patch " + name);
                if (!Apply(SettingsManager.PATCHES_DOWNLOAD_URL + name, name, SettingsManager.APP_PATH, "patch " + from + " -> " + to,
                    () => File.WriteAllText(SettingsManager.VERSION_FILE_LOCAL_PATH, to)))
                {
                    return;
                }
            }
            if (Tick())
            {
                m_onTaskCompleted?.Invoke("Up to date: " + versions[versions.Count - 1]);
            }
        }
    }
}

namespace MHLab.PATCH.Install
{
    public class InstallManager : PatchManagerBase
    {
        public string GetInstallationPath()
        {
            return SettingsManager.INSTALL_IN_LOCAL_PATH ? SettingsManager.APP_PATH : SettingsManager.PROGRAM_FILES_DIRECTORY_TO_INSTALL_ABS_PATH;
        }

        string VersionFile
        {
            get { return Path.Combine(GetInstallationPath(), Path.GetFileName(SettingsManager.VERSION_FILE_LOCAL_PATH)); }
        }

        public bool IsToInstall()
        {
            return !File.Exists(VersionFile);
        }

        // Lays the current version's build over the install path. Failures are fatal, so that the launcher stops the
        // patcher that follows, which reports the run's end.
        public void Repair()
        {
            m_onTaskStarted?.Invoke("Repairing the installation");
            string version = ReadVersion(VersionFile), name = version + ".zip";
            if (version.Length == 0)
            {
                VersionError(m_onFatalError, "no version in " + VersionFile);
                return;
            }
            Apply(SettingsManager.BUILDS_DOWNLOAD_URL + name, name, GetInstallationPath(), "build " + version, null);
        }
    }
}
