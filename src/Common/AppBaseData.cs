using System;
using System.Diagnostics;

namespace DorsaLor.Common
{
    /// <summary>
    /// Program-wide flags and values for the logs and the first start.
    /// </summary>
    public class AppBaseData
    {
        public static bool writeLog = true;
        public static string logFilePrefix = "Scanner";
        public static bool isFirstTimeStart = true;

        /// <summary>
        /// Time since the program started.
        /// </summary>
        public static TimeSpan ElapsedTime
        {
            get { return DateTime.Now - Process.GetCurrentProcess().StartTime; }
        }
    }
}
