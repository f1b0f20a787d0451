/*
 * Exercises the SQLite store directly, with a new, uniquely named file prepared in the constructor
 * for each test. It checks how scan records move from pending to sent and how the member table is
 * replaced and loaded into the card-to-name lookup. It also checks that competition info is kept
 * as a single row.
 */
using DorsaLor.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace DorsaLor.Tests
{
    public class StoreTests
    {
        public StoreTests()
        {
            GlobalParam.DBFileName = "Store" + Guid.NewGuid().ToString("N");
            DBHandler.PrepareDB();
        }

        [Fact]
        public void Records_stay_pending_until_their_upload_status_is_written()
        {
            Assert.True(File.Exists(GlobalParam.DBFile));
            Assert.Empty(DBHandler.getPendingUploadData().Rows);
            DateTime scanned = new DateTime(2026, 5, 1, 8, 30, 15);
            // The records go in as A2 then A1 but are expected back A1 first, with the CPID stored
            // as ScanID and the scan time returned as text to the second.
            DBHandler.BatchInsertRecordData2DB(new List<Record>
            {
                new Record { CardID = "A2", ScaningDateTime = scanned.AddSeconds(3), CPID = "M2026" },
                new Record { CardID = "A1", ScaningDateTime = scanned, CPID = "M2026" }
            });
            // An existing file is kept as it is.
            DBHandler.PrepareDB();

            DataTable pending = DBHandler.getPendingUploadData();
            Assert.Equal(new[] { "A1", "A2" }, pending.Rows.Cast<DataRow>().Select(r => r["CardID"]));
            Assert.Equal(new[] { "M2026", "M2026" }, pending.Rows.Cast<DataRow>().Select(r => r["ScanID"]));
            Assert.Equal("2026-05-01 08:30:15", pending.Rows[0]["ScaningDateTime"]);

            // Writing a status onto the rows just read takes them out of the pending query.
            DBHandler.UpdateRecordUploadStatus(pending, Globe.UploadStatusSent);
            Assert.Empty(DBHandler.getPendingUploadData().Rows);
        }

        [Fact]
        public void Member_list_is_replaced_and_loaded_into_the_name_lookup()
        {
            DataTable members = new DataTable();
            foreach (string col in new[] { GlobalParam.KeyCardIDCol, GlobalParam.KeyMemberName, GlobalParam.KeyMemberCD, GlobalParam.KeyMemberChipId })
            {
                members.Columns.Add(col);
            }
            members.Rows.Add("A1", "Li Lei", "001", "E1");
            DBHandler.InsertMemberData2DB(members);
            // The second insert gets the edited table, with A1 renamed to A9 and A2 added. The
            // lookup then holds only A9 and A2, so the insert replaced the old list rather than
            // adding to it.
            members.Rows[0][GlobalParam.KeyCardIDCol] = "A9";
            members.Rows.Add("A2", "Han Mei", "002", "E2");
            Assert.Equal(2, DBHandler.InsertMemberData2DB(members).Rows.Count);

            // LoadDBData fills MemberIDNameHashTable from the stored members, keyed by card ID.
            DBHandler.LoadDBData();
            Assert.Equal(2, GlobalParam.MemberIDNameHashTable.Count);
            Assert.Equal("Li Lei", GlobalParam.MemberIDNameHashTable["A9"]);
            Assert.Equal("Han Mei", GlobalParam.MemberIDNameHashTable["A2"]);
        }

        [Fact]
        public void Competition_info_keeps_one_row()
        {
            DBHandler.InsertCMPTinfo2DB("M2026");
            // The apostrophe checks that the value survives being written and read back; the
            // second call overwrites the first rather than adding a row.
            DBHandler.InsertCMPTinfo2DB("O'Neil Cup");
            Assert.Equal("O'Neil Cup", DBHandler.getCMPTinfoDataFromDB());
            Assert.Single(SqliteDBHelper.GetDataSet("SELECT * FROM " + GlobalParam.MasterTableCMPT).Rows);
        }
    }
}
