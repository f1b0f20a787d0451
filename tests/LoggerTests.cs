/*
 * Checks the files LoggerUtil writes in the Logs folder under the current directory: the layout of
 * a record line and the renaming of an oversized info log.
 */
using DorsaLor.Common;
using DorsaLor.Util;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DorsaLor.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// Log names are the prefix followed by the kind, such as Scanner-info.log.
        /// </summary>
        static string LogFile(string kind)
        {
            return Path.Combine(Environment.CurrentDirectory, "Logs", AppBaseData.logFilePrefix + kind);
        }

        [Fact]
        public void Record_line_starts_with_the_member_id_or_else_the_card_id()
        {
            DateTime scanned = new DateTime(2026, 5, 1, 8, 30, 15);
            LoggerUtil.WriteRecord(new Record { CardID = "C7", ScaningDateTime = scanned });
            LoggerUtil.WriteRecord(new Record { CardID = "C8", MemberId = "M8", ScaningDateTime = scanned });

            // The last two lines are read because earlier runs may have left lines in the same
            // file.
            string[] lines = File.ReadAllLines(LogFile("-Record.log"));
            string stamp = ConfigUtil.ConvertDateTimeInt("2026-05-01 08:30:15").ToString();
            // Without a member ID the card ID leads and the member slot is empty, leaving five
            // spaces after the prefix; with one, the member ID leads and the card ID follows it.
            Assert.StartsWith("C7  " + stamp + "  5  " + AppBaseData.logFilePrefix + "     C7  ", lines[lines.Length - 2]);
            Assert.StartsWith("M8  " + stamp + "  5  " + AppBaseData.logFilePrefix + "   M8  C8  ", lines[lines.Length - 1]);
        }

        [Fact]
        public void A_log_past_500_KB_is_renamed_and_the_next_write_starts_a_new_file()
        {
            string info = LogFile("-info.log");
            Directory.CreateDirectory(Path.GetDirectoryName(info));
            // Old rotated files are removed first so Single finds exactly the one this test makes.
            foreach (string old in Directory.GetFiles(Path.GetDirectoryName(info), Path.GetFileName(info) + "_*"))
            {
                File.Delete(old);
            }
            // 512000 ASCII characters bring the file to exactly 500 KB before the next write.
            File.WriteAllText(info, new string('x', 1024 * 500));

            LoggerUtil.WriteLine("rotate-marker");
            string rotated = Directory.GetFiles(Path.GetDirectoryName(info), Path.GetFileName(info) + "_*").Single();
            // The marker is written before the rename, so it sits in the rotated file.
            Assert.Contains("rotate-marker", File.ReadAllText(rotated));

            LoggerUtil.WriteLine("after-rotation");
            // The new file does not hold the filler.
            Assert.DoesNotContain(new string('x', 100), File.ReadAllText(info));
            File.Delete(rotated);
        }
    }
}
