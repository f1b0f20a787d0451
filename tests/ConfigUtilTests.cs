/*
 * Checks ConfigUtil's conversions and storage: hex decoding, scan times as epoch milliseconds,
 * address checks, the app settings file and plain data files.
 */
using DorsaLor.Util;
using System;
using System.Configuration;
using System.IO;
using Xunit;

namespace DorsaLor.Tests
{
    public class ConfigUtilTests
    {
        [Fact]
        public void Hex_decodes_only_even_length_letters_and_digits()
        {
            // Odd length and any character other than letters and digits both give "", not an
            // exception.
            Assert.Equal("A1b2", ConfigUtil.Hex2AsciiString("41316232"));
            Assert.Equal("", ConfigUtil.Hex2AsciiString("4131623"));
            Assert.Equal("", ConfigUtil.Hex2AsciiString("41203132"));
        }

        [Fact]
        public void Scan_time_becomes_milliseconds_since_the_epoch_or_zero()
        {
            // The input is built as local time for a known UTC instant, so the expected
            // milliseconds hold in any time zone.
            string local = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(1700000000).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            Assert.Equal(1700000000000L, ConfigUtil.ConvertDateTimeInt(local));
            Assert.Equal(0L, ConfigUtil.ConvertDateTimeInt("not a time"));
        }

        [Fact]
        public void Addresses_are_checked_and_their_last_part_taken()
        {
            Assert.True(ConfigUtil.IsIPAddress("192.168.1.10"));
            // A leading zero is accepted, while a part above 255, only three parts or null are
            // rejected.
            Assert.True(ConfigUtil.IsIPAddress("010.0.0.1"));
            Assert.False(ConfigUtil.IsIPAddress("256.1.1.1"));
            Assert.False(ConfigUtil.IsIPAddress("1.2.3"));
            Assert.False(ConfigUtil.IsIPAddress(null));
            // The text after the last dot is taken; with no dot the result is "".
            Assert.Equal("23", ConfigUtil.getIPStr("192.168.1.23"));
            Assert.Equal("", ConfigUtil.getIPStr("reader"));
        }

        [Fact]
        public void Settings_and_files_round_trip_and_missing_ones_read_empty()
        {
            // Mono does not refresh a saved section in the same process, so the saved file is read back.
            string freq = ConfigUtil.ReadAppConfig("ReaderFREQ");
            // The finally puts the original frequencies back, so a failing assert leaves the
            // shared config as it was.
            try
            {
                ConfigUtil.SaveDataIntoAppConfig("ReaderFREQ", "5,6");
                Assert.Equal("5,6", ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["ReaderFREQ"].Value);
            }
            finally
            {
                ConfigUtil.SaveDataIntoAppConfig("ReaderFREQ", freq);
            }
            // The test configuration must ship ReaderFREQ as 1,2,3,4.
            Assert.Equal("1,2,3,4", freq);
            // A missing key reads as "" rather than null.
            Assert.Equal("", ConfigUtil.ReadAppConfig("NoSuchKey"));

            string file = Path.GetTempFileName();
            ConfigUtil.SaveDataIntoFile(file, "M2026");
            Assert.Equal("M2026", ConfigUtil.ReadDataFromFile(file));
            File.Delete(file);
            // A missing file also reads as "".
            Assert.Equal("", ConfigUtil.ReadDataFromFile(file));
        }
    }
}
