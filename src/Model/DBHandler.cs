/*
 * Keeps a local SQLite database of members, checkpoint scan records, raw reader records and one
 * stored text value, in a file under the application folder. PrepareDB must run first: it sets the
 * file path and connection string in GlobalParam, resets the helper's shared connection, and
 * creates the four tables only when the file is absent. Checkpoint scans are written with the
 * pending upload status, read back by the pending-upload and start-point queries, and then given a
 * new status by UpdateRecordUploadStatus. The batch writers take SqliteDBHelper.lockObj and open
 * one transaction on the shared connection; a failing row is logged and skipped while the other
 * rows still commit.
 */
using DorsaLor.Common;
using DorsaLor.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace DorsaLor.Model
{
    public class DBHandler
    {
        public static void PrepareDB()
        {
            // Builds BaseDirectory\folder\name.db3; for example, folder "Data" and name "lor" end
            // in "\Data\lor.db3".
            GlobalParam.DBFile = string.Format(@"{0}\{1}\{2}.db3", AppDomain.CurrentDomain.BaseDirectory, GlobalParam.DBFolderName, GlobalParam.DBFileName);           
            GlobalParam.ConnectionString = string.Format(@"Data Source={0};Version=3;", GlobalParam.DBFile);
            // The connection string is assigned before the helper is reset, so the reset follows
            // the path set just above.
            SqliteDBHelper.resetConnect();
            // Tables are created only together with a new file; an existing file is used as it is,
            // so a change to these CREATE statements does not reach databases that already exist.
            if (File.Exists(GlobalParam.DBFile) == false)
            {
                // Only the file is created here, not the folder that holds it.
                SQLiteConnection.CreateFile(GlobalParam.DBFile);

                #region 创建相关的表
                // The member table has no key, so duplicate card IDs can be stored;
                // getMemberInfoHashTable lets a later row overwrite an earlier one.
                string createMemberTableSQLStr = string.Format(@"CREATE TABLE " + GlobalParam.DataMemberTable + " ({0} VARCHAR(32), {1} VARCHAR(50), {2} VARCHAR(32), {3} VARCHAR(32));",
                    GlobalParam.KeyCardIDCol, GlobalParam.KeyMemberName, GlobalParam.KeyMemberCD, GlobalParam.KeyMemberChipId);
                SqliteDBHelper.ExecuteCommand(createMemberTableSQLStr);

                // Scan time is stored as "yyyy-MM-dd HH:mm:ss" text, so text ordering and the MIN
                // and MAX queries follow time order.
                string createRecordTableSQLStr = string.Format(@"CREATE TABLE " + GlobalParam.CheckPointRecordTable + " ({0} VARCHAR(32), {1} CHAR(1), {2} VARCHAR(30), {3} VARCHAR(32));",
                    GlobalParam.KeyCardIDCol, GlobalParam.KeyUpLoadCol, GlobalParam.KeyScaningDateTimeCol, GlobalParam.KeyCpIDCol);
                SqliteDBHelper.ExecuteCommand(createRecordTableSQLStr);

                // KeyIDCol ({1}) comes first as the autoincrement key; card ID, antenna number and
                // scan time follow it.
                string createOriganalTableSQLStr = string.Format(@"CREATE TABLE " + GlobalParam.OriginalRecordTable + " ({1} INTEGER PRIMARY KEY AUTOINCREMENT, {0} VARCHAR(32), {2} VARCHAR(10), {3} VARCHAR(30));",
                    GlobalParam.KeyCardIDCol, GlobalParam.KeyIDCol, GlobalParam.KeyANTNumberCol, GlobalParam.KeyScaningDateTimeCol);
                SqliteDBHelper.ExecuteCommand(createOriganalTableSQLStr);

                // A single TEXT column; InsertCMPTinfo2DB keeps at most one row in it.
                string createMasterTableCmptInfo = string.Format(@"CREATE TABLE " + GlobalParam.MasterTableCMPT + " ({0} TEXT);", GlobalParam.KeyCMPTCol);
                SqliteDBHelper.ExecuteCommand(createMasterTableCmptInfo);
                #endregion
            }
        }

        public static DataTable getPendingUploadData()
        {
            // The left join keeps scans whose card has no member row, and for those the name is
            // null. Rows come oldest first, and the pending status is written into the SQL as a
            // quoted literal.
            var selectSql = string.Format(@"SELECT r.{0}, m.{1}, r.{2}, r.{5} FROM "
                          + GlobalParam.CheckPointRecordTable + " r LEFT JOIN " + GlobalParam.DataMemberTable + " m ON r.{0} = m.{0}"
                          + " WHERE r.{3} = '{4}' ORDER BY r.{2} ASC",
                          GlobalParam.KeyCardIDCol, GlobalParam.KeyMemberName, GlobalParam.KeyScaningDateTimeCol, GlobalParam.KeyUpLoadCol, GlobalParam.UploadStatusPending, GlobalParam.KeyCpIDCol);
            DataTable dt = SqliteDBHelper.GetDataSet(selectSql);
            return dt;
        }
        public static DataTable getStartPointData()
        {
            // Returns one row per card that has pending scans, holding the earliest scan time
            // under the same column name. For example, a card pending at 08:01:10 and at 08:30:00
            // yields a single row with 08:01:10.
            var selectSql = string.Format(@"SELECT r.{0}, m.{1}, MIN(r.{2}) AS {2} FROM "
                          + GlobalParam.CheckPointRecordTable + " r LEFT JOIN " + GlobalParam.DataMemberTable + " m ON r.{0} = m.{0}"
                          + " WHERE r.{3} = '{4}' GROUP BY r.{0}",
                          GlobalParam.KeyCardIDCol, GlobalParam.KeyMemberName, GlobalParam.KeyScaningDateTimeCol, GlobalParam.KeyUpLoadCol, GlobalParam.UploadStatusPending);
            DataTable dt = SqliteDBHelper.GetDataSet(selectSql);
            return dt;
        }

        /// <summary>
        /// Each row must hold the card ID and scan time columns. A record is matched on both, so
        /// every stored record with the same card and the same second gets the new status. A null
        /// status is written as an empty string.
        /// </summary>
        public static void UpdateRecordUploadStatus(DataTable table, string status)
        {
            try
            {
                lock (SqliteDBHelper.lockObj)
                {
                    // All updates share one transaction on the shared connection while holding the
                    // lock. The inner try lets one failing row be logged while the rest are still
                    // committed.
                    using (SQLiteTransaction mytransaction = SqliteDBHelper.Connection.BeginTransaction())
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            try
                            {
                                string strSql = string.Format(@"UPDATE " + GlobalParam.CheckPointRecordTable + " SET {0} = @status WHERE {1} = @cardId"
                                    + " AND {2} = @scanTime", GlobalParam.KeyUpLoadCol, GlobalParam.KeyCardIDCol, GlobalParam.KeyScaningDateTimeCol);
                                SQLiteCommand cmd = new SQLiteCommand(strSql, SqliteDBHelper.Connection);
                                cmd.Parameters.AddWithValue("@status", status ?? "");
                                cmd.Parameters.AddWithValue("@cardId", row[GlobalParam.KeyCardIDCol].ToString());
                                cmd.Parameters.AddWithValue("@scanTime", row[GlobalParam.KeyScaningDateTimeCol].ToString());
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                LoggerUtil.WriteErrorWithLog(ex);
                            }

                        }
                        mytransaction.Commit();
                    }

                }
            }
            catch (Exception ex)
            {
                LoggerUtil.WriteErrorWithLog(ex);
            }

        }
        /// <summary>
        /// Writes nothing in debug mode. The scan time goes through Convert.ToString, which uses
        /// the current culture's default DateTime format rather than the fixed pattern used for
        /// checkpoint records.
        /// </summary>
        public static void BatchInsertOriganalData2DB(List<Record> data)
        {
            if (GlobalParam.IsDebug)
            {
                return;
            }
            try
            {
                lock (SqliteDBHelper.lockObj)
                {
                    using (SQLiteTransaction mytransaction = SqliteDBHelper.Connection.BeginTransaction())
                    {
                        foreach (var record in data)
                        {
                            try
                            {
                                SQLiteCommand cmd = new SQLiteCommand(string.Format(@"INSERT INTO " + GlobalParam.OriginalRecordTable + " ({0}, {1}, {2}) " +
                                  @"VALUES(@cardId, @antNumber, @scanTime) ", GlobalParam.KeyCardIDCol, GlobalParam.KeyANTNumberCol, GlobalParam.KeyScaningDateTimeCol)
                                     , SqliteDBHelper.Connection);
                                cmd.Parameters.AddWithValue("@cardId", record.CardID);
                                cmd.Parameters.AddWithValue("@antNumber", Convert.ToString(record.ANTNumber));
                                cmd.Parameters.AddWithValue("@scanTime", Convert.ToString(record.ScaningDateTime));
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                LoggerUtil.WriteErrorWithLog(ex);
                            }
                        }
                        mytransaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.WriteErrorWithLog(ex);
            }
        }

        /// <summary>
        /// Every record is stored as pending upload. An empty list commits an empty transaction.
        /// </summary>
        public static void BatchInsertRecordData2DB(List<Record> data)
        {
            if (GlobalParam.IsDebug)
            {
                return;
            }
            try
            {
                lock (SqliteDBHelper.lockObj)
                {
                    using (SQLiteTransaction mytransaction = SqliteDBHelper.Connection.BeginTransaction())
                    {
                        foreach (var record in data)
                        {
                            try
                            {
                                SQLiteCommand cmd = new SQLiteCommand(string.Format(@"INSERT INTO " + GlobalParam.CheckPointRecordTable + " ({0}, {1}, {2}, {3}) " +
                                 "VALUES(@cardId, @upload, @scanTime, @cpId) ", GlobalParam.KeyCardIDCol, GlobalParam.KeyUpLoadCol, GlobalParam.KeyScaningDateTimeCol, GlobalParam.KeyCpIDCol)
                                     , SqliteDBHelper.Connection);
                                cmd.Parameters.AddWithValue("@cardId", record.CardID);
                                cmd.Parameters.AddWithValue("@upload", GlobalParam.UploadStatusPending);
                                cmd.Parameters.AddWithValue("@scanTime", record.ScaningDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                                cmd.Parameters.AddWithValue("@cpId", record.CPID);
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                LoggerUtil.WriteErrorWithLog(ex);
                            }

                        }
                        mytransaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.WriteErrorWithLog(ex);
            }
        }

        /// <summary>
        /// Replaces the whole member table and returns a table with the same columns that holds
        /// only the rows whose insert succeeded.
        /// </summary>
        public static DataTable InsertMemberData2DB(DataTable data)
        {
            // Clone copies the columns only, not the rows.
            DataTable insertSuccessData = data.Clone();
            try
            {
                lock (SqliteDBHelper.lockObj)
                {
                    // The delete runs before the transaction begins, so it is not part of it and
                    // stands even if the inserts below are not committed.
                    SQLiteCommand cmd = new SQLiteCommand(@"DELETE FROM " + GlobalParam.DataMemberTable, SqliteDBHelper.Connection);
                    cmd.ExecuteNonQuery();
                    using (SQLiteTransaction mytransaction = SqliteDBHelper.Connection.BeginTransaction())
                    {
                        foreach (DataRow row in data.Rows)
                        {
                            try
                            {
                                SQLiteCommand insertCmd = new SQLiteCommand(string.Format(@"INSERT INTO " + GlobalParam.DataMemberTable + " ({0}, {1}, {2}, {3}) "
                                    + "VALUES(@cardId, @name, @cd, @chipId) ", GlobalParam.KeyCardIDCol, GlobalParam.KeyMemberName, GlobalParam.KeyMemberCD, GlobalParam.KeyMemberChipId), SqliteDBHelper.Connection);
                                insertCmd.Parameters.AddWithValue("@cardId", row[GlobalParam.KeyCardIDCol].ToString());
                                insertCmd.Parameters.AddWithValue("@name", row[GlobalParam.KeyMemberName].ToString());
                                insertCmd.Parameters.AddWithValue("@cd", row[GlobalParam.KeyMemberCD].ToString());
                                insertCmd.Parameters.AddWithValue("@chipId", row[GlobalParam.KeyMemberChipId].ToString());
                                insertCmd.ExecuteNonQuery();
                                // A row is added to the result only after its insert has run
                                // without an exception.
                                insertSuccessData.ImportRow(row);
                            }
                            catch (Exception ex)
                            {
                                LoggerUtil.WriteErrorWithLog(ex);
                            }

                        }
                        mytransaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.WriteErrorWithLog(ex);
            }
            // If the delete or the transaction throws, the rows collected up to that point are
            // still returned, possibly none.
            return insertSuccessData;
        }



        /// <summary>
        /// The member table is loaded, sorted by card ID, before the map is rebuilt, because
        /// getMemberInfoHashTable reads GlobalParam.DataMember.
        /// </summary>
        public static void LoadDBData()
        {
            GlobalParam.DataMember = SqliteDBHelper.GetDataSet(@"SELECT * FROM " + GlobalParam.DataMemberTable + " ORDER BY "
                + GlobalParam.KeyCardIDCol + " ");
            getMemberInfoHashTable();
            // SyncDate becomes a one-cell table holding the latest scan time text; with no records
            // that cell is null.
            GlobalParam.SyncDate = SqliteDBHelper.GetDataSet(@"SELECT MAX("
             + GlobalParam.KeyScaningDateTimeCol + ") FROM " + GlobalParam.CheckPointRecordTable + " ");

        }

        /// <summary>
        /// Rebuilds the card ID to name map from GlobalParam.DataMember. Keys are the raw cell
        /// values, and when a card ID repeats the later row overwrites the earlier name. In debug
        /// mode the current map is left untouched.
        /// </summary>
        public static void getMemberInfoHashTable()
        {
            if (GlobalParam.IsDebug)
            {
                return;
            }
            try
            {

                GlobalParam.MemberIDNameHashTable.Clear();
                DataTable dt = GlobalParam.DataMember;
                foreach (DataRow dr in dt.Rows)
                {
                    if (GlobalParam.MemberIDNameHashTable.ContainsKey(dr[GlobalParam.KeyCardIDCol]) == false)
                    {
                        GlobalParam.MemberIDNameHashTable.Add(dr[GlobalParam.KeyCardIDCol], dr[GlobalParam.KeyMemberName]);
                    }
                    else
                    {
                        GlobalParam.MemberIDNameHashTable[dr[GlobalParam.KeyCardIDCol]] = dr[GlobalParam.KeyMemberName];
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.WriteErrorWithLog(ex);
            }

        }

        /// <summary>
        /// Deletes the stored value and then inserts one row. These two steps run without lockObj
        /// and outside any transaction.
        /// </summary>
        public static void InsertCMPTinfo2DB(string data)
        {
            try
            {
                SqliteDBHelper.ExecuteCommand(@"DELETE FROM " + GlobalParam.MasterTableCMPT);
                string insertMasterTableCmptInfo = string.Format(
                          @"INSERT INTO " + GlobalParam.MasterTableCMPT + " ({0}) " +
                             @"VALUES('{1}') ", GlobalParam.KeyCMPTCol, (data ?? "").Replace("'", "''"));
                SqliteDBHelper.ExecuteCommand(insertMasterTableCmptInfo);
            }
            catch (Exception ex)
            {
                LoggerUtil.WriteErrorWithLog(ex);
            }
        }
        /// <summary>
        /// Returns the first column of the first row as text, or an empty string when the table has
        /// no rows.
        /// </summary>
        public static string getCMPTinfoDataFromDB()
        {
            string selectSql = @"SELECT * FROM " + GlobalParam.MasterTableCMPT;
            DataTable dt = SqliteDBHelper.GetDataSet(selectSql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }



    }
}
