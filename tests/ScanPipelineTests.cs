/*
 * Drives the scan path end to end against the test event server. Scans handed to the handler are
 * first shown and stored as pending rows under the current competition while the sign-in flag is
 * off. Once sign-in succeeds and the flag is set, the handler's workers upload those rows and
 * report a status for each card. The test then checks two more cases: a package for a competition
 * the server rejects is marked as having no valid record in the store, and a row whose scan time
 * doesn't parse leaves the pending set without stopping later uploads.
 */
using DorsaLor.Model;
using DorsaLor.ViewModel;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Xunit;

namespace DorsaLor.Tests
{
    public class ScanPipelineTests
    {
        [Fact]
        public void Scanned_records_are_stored_then_uploaded_after_sign_in()
        {
            TestServer.Start();
            // Clearing the flag first means the two scans below are expected to stay as pending
            // rows, so they can be counted before any upload happens.
            Globe.IsLoginSuccess = false;
            // A fresh, unique store file per run keeps rows from earlier runs out of the counts
            // below.
            GlobalParam.DBFileName = "Pipeline" + Guid.NewGuid().ToString("N");
            DBHandler.PrepareDB();
            VM_Setting setting = VM_Setting.GetInstance();
            // Loading the server's competition list and choosing its first entry makes that
            // competition current; each pending row below is expected to carry its ID as ScanID.
            setting.CmptListSearchMethod();
            setting.SelectedCMPT = setting.CmptList[0];

            // xunit waits for every operation started under its context, and the workers run
            // for the program's life: start them under none, as a plain program does.
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            ValidScaningDataHandler handler = new ValidScaningDataHandler();
            SynchronizationContext.SetSynchronizationContext(context);
            ConcurrentQueue<string> shown = new ConcurrentQueue<string>();
            ConcurrentDictionary<string, string> status = new ConcurrentDictionary<string, string>();
            handler.ShowReceivedRecord += r => shown.Enqueue(r.CardID);
            handler.UpdateRecordStatus += r => status[r.CardID] = r.Status;

            handler.ReceviedRecordhandle(new Record { CardID = "A1", ScaningDateTime = DateTime.Now });
            handler.ReceviedRecordhandle(new Record { CardID = "A2", ScaningDateTime = DateTime.Now });
            // Storing happens on the handler's own workers, so the test polls every 200 ms, for at
            // most 45 seconds, until both rows exist.
            TestServer.WaitFor(() => DBHandler.getPendingUploadData().Rows.Count == 2);
            // Records are expected to be shown in the order they were handed in.
            Assert.Equal(new[] { "A1", "A2" }, shown);
            Assert.All(DBHandler.getPendingUploadData().Rows.Cast<DataRow>(), r => Assert.Equal("M2026", r["ScanID"]));

            try
            {
                // An empty string means the server accepted the account; setting the flag
                // afterwards is what lets the stored rows be uploaded.
                Assert.Equal("", JsonToObject.ValidateUser("operator", "run2026"));
                Globe.IsLoginSuccess = true;
                TestServer.WaitFor(() => status.Count == 2);
                // Both cards must end as sent, and no row may remain pending.
                Assert.Equal(new[] { Globe.UploadStatusSent, Globe.UploadStatusSent }, status.Values);
                Assert.Empty(DBHandler.getPendingUploadData().Rows);

                // A package of a competition the server doesn't know is kept nowhere.
                Globe.CompitionID = "X2026";
                handler.ReceviedRecordhandle(new Record { CardID = "B1", ScaningDateTime = DateTime.Now });
                TestServer.WaitFor(() => status.ContainsKey("B1"));
                Assert.Equal(Globe.UploadStatusNoValidRecord, status["B1"]);
                // Reading the table directly shows the status was persisted, not only raised
                // through the event.
                using (SQLiteCommand select = new SQLiteCommand("SELECT UploadStatus FROM CheckPointRecord WHERE CardID = @cardId", SqliteDBHelper.Connection))
                {
                    select.Parameters.AddWithValue("@cardId", "B1");
                    Assert.Equal(Globe.UploadStatusNoValidRecord, select.ExecuteScalar());
                }

                // A stored scan time that doesn't parse fails one pass; the next scan is still uploaded.
                using (SQLiteCommand insert = new SQLiteCommand("INSERT INTO CheckPointRecord (CardID, UploadStatus, ScaningDateTime) VALUES (@cardId, @upload, @scanTime)", SqliteDBHelper.Connection))
                {
                    insert.Parameters.AddWithValue("@cardId", "C1");
                    insert.Parameters.AddWithValue("@upload", GlobalParam.UploadStatusPending);
                    insert.Parameters.AddWithValue("@scanTime", "unknown");
                    insert.ExecuteNonQuery();
                }
                // Waiting for an empty pending set shows the bad row stopped being pending; C2
                // then getting a status shows uploading carried on.
                TestServer.WaitFor(() => DBHandler.getPendingUploadData().Rows.Count == 0);
                handler.ReceviedRecordhandle(new Record { CardID = "C2", ScaningDateTime = DateTime.Now });
                TestServer.WaitFor(() => status.ContainsKey("C2"));
            }
            finally
            {
                // Statics are shared across tests, so the flag is reset even when an assertion
                // fails.
                Globe.IsLoginSuccess = false;
            }
        }
    }
}
