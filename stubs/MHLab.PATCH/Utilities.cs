// Stand-in for the MHLab.PATCH patcher library (utilities, log): a small working patcher, not the real library.
using System;
using System.Globalization;

namespace MHLab.PATCH.Utilities
{
    public static class Utility
    {
        static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        // Binary units: 1572864 with 2 decimals -> "1.50 MB"; whole bytes below 1 KB.
        public static string FormatSizeBinary(long bytes, int decimals)
        {
            double size = bytes;
            int unit = 0;
            for (; Math.Abs(size) >= 1024 && unit < Units.Length - 1; unit++)
            {
                size /= 1024;
            }
            return size.ToString(unit == 0 ? "F0" : "F" + Math.Max(0, decimals), CultureInfo.InvariantCulture) + " " + Units[unit];
        }
    }
}

namespace MHLab.PATCH.Debugging
{
    public static class Debugger
    {
        public static void Log(string message)
        {
            UnityEngine.Debug.Log(message);
        }
    }
}
