// Stand-in for the MHLab.PATCH patcher library (settings): a small working patcher, not the real library.
using System.IO;

namespace MHLab.PATCH.Settings
{
    public static class SettingsManager
    {
        public static string APP_PATH = Directory.GetCurrentDirectory();
        public static string VERSIONS_FILE_DOWNLOAD_URL = string.Empty;
        public static string PATCHES_DOWNLOAD_URL = string.Empty;
        public static string BUILDS_DOWNLOAD_URL = string.Empty;
        public static ushort PATCH_DOWNLOAD_RETRY_ATTEMPTS = 3;
        public static string LAUNCH_APP = string.Empty;
        public static string LAUNCHER_NAME = string.Empty;
        public static string LAUNCH_ARG = string.Empty;
        public static bool USE_RAW_LAUNCH_ARG;
        public static bool ENABLE_FTP;
        public static string FTP_USERNAME = string.Empty;
        public static string FTP_PASSWORD = string.Empty;
        public static bool INSTALL_IN_LOCAL_PATH = true;
        public static string PROGRAM_FILES_DIRECTORY_TO_INSTALL = string.Empty;
        public static string PROGRAM_FILES_DIRECTORY_TO_INSTALL_ABS_PATH = string.Empty;
        public static string PATCH_VERSION_PATH = Path.Combine(APP_PATH, "version");
        public static string VERSION_FILE_LOCAL_PATH = Path.Combine(APP_PATH, "version");

        // The game's argument when USE_RAW_LAUNCH_ARG is off.
        public static string LAUNCH_COMMAND
        {
            get { return "--LaunchArgs=" + LAUNCH_ARG; }
        }

        // Moves the paths below the application folder onto the current APP_PATH.
        public static void RegeneratePaths()
        {
            if (!string.IsNullOrEmpty(LAUNCH_APP))
            {
                LAUNCH_APP = Path.Combine(APP_PATH, Path.GetFileName(LAUNCH_APP));
            }
            PATCH_VERSION_PATH = VERSION_FILE_LOCAL_PATH = Path.Combine(APP_PATH, "version");
        }
    }
}
