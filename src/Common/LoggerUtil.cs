/*
 * Appends timestamped entries to three text logs in a Logs folder under the process's current
 * working directory. The file names are AppBaseData.logFilePrefix plus -Exception.log, -info.log
 * or -Record.log. Each public method does nothing unless AppBaseData.writeLog is true. Otherwise
 * it takes the shared lock, creates or appends to the file, writes, flushes and disposes the
 * writer, then calls refreshLog to rotate the file once it is over 500 KB. A failed error entry
 * falls back to a line in the info log, while info and record failures go to the console.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DorsaLor.Util;

namespace DorsaLor.Common
{
    public class LoggerUtil
    {
        /// <summary>
        /// Static, so a single lock covers every call in the process whichever log file it targets.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Writes the exception message, its full ToString text and its stack trace under a
        /// timestamp; a null exception is ignored.
        /// </summary>
        public static void WriteErrorWithLog(Exception error)
        {
            if (AppBaseData.writeLog)
            {
                if (error == null)
                {
                    return;
                }
                try
                {
                    // One lock serves all the logs, so two threads never open a log file at once.
                    lock (_lock)
                    {
                        StreamWriter streamWriter = null;
                        DateTime dtNow = DateTime.Now;
                        // Local time to the second, so entries written in the same second share a
                        // stamp and differ only by order.
                        string dtDateNow = dtNow.ToString("yyyy-MM-dd HH:mm:ss");
                        string filename = AppBaseData.logFilePrefix + "-Exception.log";
                        string folderPath = System.Environment.CurrentDirectory + @"\Logs";
                        string filePath = folderPath + @"\" + filename;

                        // File.CreateText needs the folder to exist, so the folder is created
                        // first; CreateDirectory does nothing when it is already there.
                        if (!File.Exists(filePath))
                        {
                            Directory.CreateDirectory(folderPath);
                            streamWriter = File.CreateText(filePath);
                        }
                        else
                        {
                            streamWriter = File.AppendText(filePath);
                        }

                        streamWriter.WriteLine(dtDateNow);
                        string msg = error.Message;
                        streamWriter.WriteLine(msg);
                        // ToString already includes the type, message, stack trace and any inner
                        // exceptions, so the stack appears twice; the blank line after it
                        // separates entries.
                        streamWriter.WriteLine("at stackTrace:" + error.ToString());
                        streamWriter.WriteLine("at stackTrace:" + error.StackTrace);
                        streamWriter.WriteLine();
                        streamWriter.Flush();
                        streamWriter.Dispose();

                        // When the message contains any of the three fixed substrings, the entry
                        // has already been flushed; a message box is then shown and the process
                        // exits with code 0, so refreshLog is not reached for that call.
                        if (msg.Contains("数据链接不正确") || msg.Contains("ConfigUtil") || msg.Contains("您的数据库似乎丢失"))
                        {
                            MessageBox.Show("载入配置发生异常'" + msg + "'，若软件无法正常启动，请重装程序");
                            System.Environment.Exit(0);
                        }
                        refreshLog(filePath);
                    }
                }
                catch
                {
                    // The exception has already left the lock block, so this fallback can take the
                    // lock again to write to the info log.
                    WriteLine("Failed to write log with exception info: " + error.Message);
                }
            }
        }

        /// <summary>
        /// Same flow as the exception overload, but writes only the given text and never exits the
        /// process.
        /// </summary>
        public static void WriteErrorWithLog(string msg)
        {
            if (AppBaseData.writeLog)
            {
                try
                {
                    lock (_lock)
                    {
                        StreamWriter streamWriter = null;
                        DateTime dtNow = DateTime.Now;
                        string dtDateNow = dtNow.ToString("yyyy-MM-dd HH:mm:ss");
                        string filename = AppBaseData.logFilePrefix + "-Exception.log";
                        string folderPath = System.Environment.CurrentDirectory + @"\Logs";
                        string filePath = folderPath + @"\" + filename;

                        if (!File.Exists(filePath))
                        {
                            Directory.CreateDirectory(folderPath);
                            streamWriter = File.CreateText(filePath);
                        }
                        else
                        {
                            streamWriter = File.AppendText(filePath);
                        }

                        streamWriter.WriteLine(dtDateNow);
                        streamWriter.WriteLine(msg);
                        streamWriter.WriteLine();
                        streamWriter.Flush();
                        streamWriter.Dispose();
                        refreshLog(filePath);
                    }
                }
                catch
                {
                    WriteLine("Failed to write log with exception info: " + msg);
                }
            }
        }

        /// <summary>
        /// Writes one line prefixed with the time and two spaces; its failures go to the console,
        /// not back into a log, so the fallback cannot call itself.
        /// </summary>
        public static void WriteLine(string msg)
        {
            if (AppBaseData.writeLog)
            {
                try
                {
                    lock (_lock)
                    {
                        StreamWriter streamWriter = null;
                        DateTime dtNow = DateTime.Now;
                        string dtDateNow = dtNow.ToString("yyyy-MM-dd HH:mm:ss");
                        string filename = AppBaseData.logFilePrefix + "-info.log";
                        string folderPath = System.Environment.CurrentDirectory + @"\Logs";
                        string filePath = folderPath + @"\" + filename;

                        if (!File.Exists(filePath))
                        {
                            Directory.CreateDirectory(folderPath);
                            streamWriter = File.CreateText(filePath);
                        }
                        else
                        {
                            streamWriter = File.AppendText(filePath);
                        }

                        msg = dtDateNow + "  " + msg;
                        streamWriter.WriteLine(msg);
                        streamWriter.Flush();
                        streamWriter.Dispose();
                        refreshLog(filePath);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// rename log file if log file is larger than 500k
        /// </summary>
        private static void refreshLog(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            // The limit is 1024 * 500 = 512,000 bytes, and a file of exactly that size is kept.
            // The rename appends an underscore and a yyyyMMdd_HHmmss stamp, so the next write
            // finds no file at the original path and creates a fresh one.
            if (fileInfo.Length > 1024 * 500)
            {
                DateTime dtNow = DateTime.Now;
                string dtDateNow = dtNow.ToString("yyyyMMdd_HHmmss");
                string newFilePath = filePath + "_" + dtDateNow;
                fileInfo.MoveTo(newFilePath);
            }
        }

        /// <summary>
        /// Writes one line per scan record; the line carries only the record's own scan time, not
        /// the time of writing.
        /// </summary>
        public static void WriteRecord(DorsaLor.Record record)
        {
            if (AppBaseData.writeLog)
            {
                // Declared outside the try so the catch can log whatever part of the line was
                // built before the failure.
                StringBuilder sb = new StringBuilder();
                try
                {
                    lock (_lock)
                    {
                        StreamWriter streamWriter = null;
                        string filename = AppBaseData.logFilePrefix + "-Record.log";
                        string folderPath = System.Environment.CurrentDirectory + @"\Logs";
                        string filePath = folderPath + @"\" + filename;

                        if (!File.Exists(filePath))
                        {
                            Directory.CreateDirectory(folderPath);
                            streamWriter = File.CreateText(filePath);
                        }
                        else
                        {
                            streamWriter = File.AppendText(filePath);
                        }

                        // The first column is the member id, or the card id when the member id is
                        // null or empty; both raw ids appear again later in the line.
                        String memberID = record.MemberId;
                        if (string.IsNullOrEmpty(memberID))
                        {
                            memberID = record.CardID;
                        }
                        String readerName = AppBaseData.logFilePrefix;
                        // The scan time is formatted as text and turned into the numeric second
                        // column by ConfigUtil.ConvertDateTimeInt.
                        Int64 dateTime = ConfigUtil.ConvertDateTimeInt(record.ScaningDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                        sb.Append(memberID);
                        sb.Append("  ");
                        sb.Append(dateTime);
                        sb.Append("  ");
                        sb.Append("5");
                        sb.Append("  ");
                        sb.Append(readerName);
                        sb.Append("   ");
                        sb.Append(record.MemberId);
                        sb.Append("  ");
                        sb.Append(record.CardID);
                        sb.Append("  ");
                        sb.Append(record.ScaningDateTime.ToString());
                        sb.Append("  ");
                        // The elapsed time is followed directly by the MsgIp: label and the
                        // prefix, with no spaces between them.
                        sb.Append(AppBaseData.ElapsedTime);
                        sb.Append("MsgIp:");
                        sb.Append(readerName);
                        streamWriter.WriteLine(sb.ToString());
                        streamWriter.Flush();
                        streamWriter.Dispose();
                        refreshLog(filePath);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    WriteLine("Failed to write log with exception info:" + sb.ToString());
                }
            }
        }
    }
}
