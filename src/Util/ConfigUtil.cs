/*
 * Gathers static helpers for reading and writing app.config and plain files, checking IPv4 text,
 * and finding and changing the machine's address through WMI and netsh. SetDefaultIpAddr drives
 * the network path. It takes the first IPv4 address from ShowNetworkAdapterInfo and compares its
 * first three octets with Common.Global.DefaultReaderIp. On a mismatch it calls SetLocalIPAddress,
 * which passes a netsh command to a hidden cmd process, and it reports the outcome through the
 * shared flag Common.Global.isSetIpSucess. Most helpers catch exceptions, log them through
 * Common.LoggerUtil and return an empty string or zero instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Configuration;
using System.Net.NetworkInformation;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;
using System.Management;
using System.Windows;

namespace DorsaLor.Util
{
    public class ConfigUtil
    {
        /// <summary>
        /// 将数据写到 app.config文件
        /// </summary>
        /// <param name="Key">键</param>
        /// <param name="value">值</param>
        public static void SaveDataIntoAppConfig(string Key, string value)
        {
            // Settings[Key] is null for a key not already in appSettings, so a missing key throws
            // here, is logged, and nothing is written; only existing keys can be updated.
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings[Key].Value = value;
                config.Save(ConfigurationSaveMode.Modified, true);
                // Drops the cached appSettings section so later ReadAppConfig calls see the value
                // just saved instead of the one loaded at startup.
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception ex)
            {
                Common.LoggerUtil.WriteErrorWithLog(ex);
            }
        }
        /// <summary>
        /// 读取 app.config文件的值
        /// </summary>
        /// <param name="Key">键</param>
        /// <returns></returns>
        public static string ReadAppConfig(string Key)
        {
            string readValue = string.Empty;
            try
            {
                // A missing key makes the indexer return null and ToString throw; the error is
                // logged and the empty string comes back, the same result as a key whose value is
                // empty.
                readValue = ConfigurationManager.AppSettings[Key].ToString();
            }
            catch (Exception ex)
            {
                Common.LoggerUtil.WriteErrorWithLog(ex);
            }
            return readValue;
        }
        /// <summary>
        /// 将值写入文件中
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="value"></param>
        public static void SaveDataIntoFile(string filePath, string value)
        {
            try
            {
                System.IO.File.WriteAllText(filePath, value);
            }
            catch (Exception ex)
            {
                Common.LoggerUtil.WriteErrorWithLog(ex);
            }
        }
        /// <summary>
        /// 读文件中的值
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string ReadDataFromFile(string filePath)
        {
            string readValue = string.Empty;
            try
            {
                // Any read failure, such as a missing file, leaves the empty string, so callers
                // cannot tell it from an empty file.
                readValue = System.IO.File.ReadAllText(filePath);
            }
            catch(Exception ex)
            {
                Common.LoggerUtil.WriteErrorWithLog(ex);
            }
            return readValue;
        }

        /// <summary>
        /// 判断是否是IP地址
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static bool IsIPAddress(String ip)
        {
            if (string.IsNullOrEmpty(ip) || ip.Length < 7 || ip.Length > 15)
            {
                return false;
            }

            // Each of the four octets must be 0 to 255; forms with leading zeros such as "010"
            // still match, while IPv6 text never does.
            string pattern = @"^((25[0-5]|2[0-4]\d|[01]?\d\d?)\.){3}(25[0-5]|2[0-4]\d|[01]?\d\d?)$";

            Regex reg = new Regex(pattern, RegexOptions.IgnoreCase);

            return reg.IsMatch(ip);
        }

        /// <summary>
        /// 遍历用户的网卡 获取用户的ip地址
        /// </summary>
        /// <returns></returns>
        public static string ShowNetworkAdapterInfo()
        {
            // Stays empty until an address passes IsIPAddress, so the result is the first IPv4
            // address of the first IP-enabled adapter that has one, or "" if none does.
            string ipAddress = "";
            Console.WriteLine("IP Address , DNS Search Suffix , Ethernet Adapter Description ");


            ManagementClass adapterConfigClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection adapterConfigs = adapterConfigClass.GetInstances();
            foreach (ManagementObject mo in adapterConfigs)
            {
                // Only adapters with IP enabled are read for their address, subnet and gateway
                // arrays.
                if ((bool)mo["IPEnabled"])
                {
                    Console.WriteLine("{0} , {1} , {2}", (string)mo["Caption"], (string)mo["DNSDomain"], (string)mo["Description"]);
                    String[] IPAddresses = (String[])mo["IPAddress"];
                    String[] Subnets = (String[])mo["IPSubnet"];
                    String[] DefaultGateways = (String[])mo["DefaultIPGateway"];
                    Console.WriteLine("IP Addresses : ");
                    foreach (String ipaddress in IPAddresses)
                    {
                        if (ipAddress.Equals("") && IsIPAddress(ipaddress))
                        {
                            ipAddress = ipaddress;
                        }
                        Console.WriteLine("  {0}", ipaddress);
                    }
                    Console.WriteLine("Subnet Masks : ");
                    foreach (String subnet in Subnets)
                    {
                        Console.WriteLine("  {0}", subnet);
                    }
                    Console.WriteLine("Default Gateways : ");
                    // DefaultIPGateway can be null for an adapter without a gateway, hence this
                    // check.
                    if (DefaultGateways != null)
                    {
                        foreach (String gateway in DefaultGateways)
                        {
                            Console.WriteLine("  {0}", gateway);
                        }
                    }

                }
            }
            return ipAddress;
        }

        public static void SetDefaultIpAddr()
        {
            if (System.Environment.Is64BitOperatingSystem)
            {
                try
                {
                    // Reset first so the flag is true only when a change was issued in this call;
                    // a matching prefix or an early return leaves it false.
                    Common.Global.isSetIpSucess = false;
                    string currIpAddr = ShowNetworkAdapterInfo();
                    Common.LoggerUtil.WriteLine("ShowNetworkAdapterInfo:" + currIpAddr);
                    if (string.IsNullOrEmpty(currIpAddr) || currIpAddr.Length < 5)
                        return;
                    string currNetSection = currIpAddr.Substring(0, currIpAddr.LastIndexOf(".")); 
                    string defaultNetSectionIP = Common.Global.DefaultReaderIp.Substring(0, Common.Global.DefaultReaderIp.LastIndexOf("."));

                    if (!defaultNetSectionIP.Equals(currNetSection))
                    {
                        Common.LoggerUtil.WriteLine("Current IP not setted,try to Set ip addr.");
                        ConfigUtil.SetLocalIPAddress(Common.Global.DefaultReaderIp);
                        // Set once the command has been handed off, whatever SetLocalIPAddress
                        // returns.
                        Common.Global.isSetIpSucess = true;
                    }
                }
                catch(Exception ex)
                {
                    // Any exception in the prefix comparison or address change ends here and
                    // clears the flag.
                    Common.Global.isSetIpSucess = false;
                    Common.LoggerUtil.WriteLine("Try to Set Ip Addr exception："+ex.Message);
                }
            }
        }
        /// <summary>
        /// 设置当前电脑的IP为指定的IP
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static int SetLocalIPAddress(string ip)
        {
            string result = null;
            if (System.Environment.Is64BitOperatingSystem)
            {
                // Text that is not a valid IPv4 address returns -1 before any process starts.
                if (!IsIPAddress(ip))
                {
                    return -1;
                }
                result = "netsh interface ip set address " + "本地连接" + " static " + ip + " 255.255.255.0 ";
            }
            //使用process类实现对cmd进程的操作
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "cmd";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            // The cmd process gets the command and then "exit" on its standard input. The method
            // neither waits for it nor reads its output, so 0 means the command was sent, not that
            // netsh succeeded.
            p.Start();
            //执行命令，修改IP地址
            p.StandardInput.WriteLine(result.ToString());
            p.StandardInput.WriteLine("exit");
            return 0;
        }

        public static string getIPStr(string ip)
        {
            string tmpip = "";
            if (!"".Equals(ip) && ip.IndexOf(".") > 0)
            {
                string[] args = ip.Split('.');
                tmpip = args[args.Length - 1];
            }

            return tmpip;
        }

        public static string Hex2AsciiString(string hexString)
        {
            // Decodes pairs of hex digits but accepts only ASCII digits and letters: "41427A"
            // gives "ABz", while an odd length or any pair outside 0-9, A-Z and a-z gives "".
            if (0 == hexString.Length % 2)
            {
                StringBuilder ascii = new StringBuilder();
                for (int i = 0; i < hexString.Length; i += 2)
                {
                    int hexValue = int.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                    if ((hexValue >= 0x30 && hexValue <= 0x39) || (hexValue >= 0x41 && hexValue <= 0x5A) || (hexValue >= 0x61 && hexValue <= 0x7A))
                    {
                        char character = (char)hexValue;
                        ascii.Append(character);
                    }
                    else
                    {
                        return "";
                    }

                }

                return ascii.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// ch 校验是否处理扫描中 
        /// </summary>
        /// <returns></returns>
        public static bool IsChkScaning()
        {
            // While Common.Global.isScaningFlag is set, shows a message box and returns true so
            // the caller can refuse to add antennas during a scan.
            if (Common.Global.isScaningFlag)
            {
                System.Windows.Forms.MessageBox.Show("正在扫描中,不允许再增加天线数!");
                return true;
            }
            return false;
        }

        //扫描时间戳
        public static long ConvertDateTimeInt(string time)
        {
            DateTime scanTime;
            // Returns milliseconds between the parsed time and 1970-01-01 in local time, or 0 when
            // the string does not parse.
            if (DateTime.TryParse(time, out scanTime))
            {
                // ToLocalTime treats the unspecified 1970 date as UTC, so the epoch is shifted
                // into the local zone to match a locally parsed scan time.
                DateTime epoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                TimeSpan toNow = scanTime.Subtract(epoch);
                string t = toNow.Ticks.ToString();
                // Ticks are 100 ns units, so dropping the last four digits divides by 10,000 to
                // give milliseconds: 1 s after the epoch is 10,000,000 ticks, and "10000000"
                // becomes "1000".
                t = t.Substring(0, t.Length - 4);
                long tLong = 0;
                try
                {
                    tLong = long.Parse(t);
                }
                catch(Exception ex)
                {
                    Common.LoggerUtil.WriteErrorWithLog(ex);
                    tLong = 0;
                }
                return tLong;
            }
            return 0;
        }
    }
}
