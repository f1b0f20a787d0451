using DorsaLor.Util;

namespace DorsaLor.Common
{
    /// <summary>
    /// Scanning and network state shared by the pages, and the readers' default address from the
    /// DefaultReaderIp setting.
    /// </summary>
    public class Global
    {
        public static bool isScaningFlag = false;
        public static bool isSetIpSucess = false;
        public static string DefaultReaderIp = ConfigUtil.ReadAppConfig("DefaultReaderIp");
    }
}
