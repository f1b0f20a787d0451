/*
 * Moves scanned records through three in-memory queues on background workers into a database, and
 * separately uploads pending rows to a server. ReceviedRecordhandle fills _movingdata; one worker
 * shows each record to ShowReceivedRecord subscribers and passes it to _writingdata, a second
 * stamps it with Globe.CompitionID into _storedb, and a third batch-inserts it. A fourth worker,
 * once Globe.IsLoginSuccess is set, reads the rows awaiting upload from the database, sends them
 * in one request, stores the resulting status and reports each row to UpdateRecordStatus
 * subscribers. The constructor starts all four workers, which poll with sleeps rather than
 * blocking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using DorsaLor.ViewModel;
using DorsaLor.Common;

namespace DorsaLor.Model
{
    public class ValidScaningDataHandler
    {
        /// <summary>
        /// First stage: records as received, before display subscribers have seen them.
        /// </summary>
        private ConcurrentQueue<Record> _movingdata;
        /// <summary>
        /// Second stage: records already shown, waiting for the competition ID.
        /// </summary>
        private ConcurrentQueue<Record> _writingdata;
        /// <summary>
        /// Third stage: records ready for the batch insert; only the database worker drains it.
        /// </summary>
        private ConcurrentQueue<Record> _storedb;

        private Dictionary<string, DateTime> personScanDic;

        BackgroundWorker StageDataWorker;
        BackgroundWorker MoveRawData2WriteingWorker;
        BackgroundWorker WriteingData2StorageDBWorker;
        /// <summary>
        /// Time of the last batch insert, used by the database worker's 2-second flush rule; set at
        /// construction so the first window counts from then.
        /// </summary>
        private DateTime lastFlushTime;

        BackgroundWorker UploadDataWorker;

        /// <summary>
        /// Backing field for ShowReceivedRecord, invoked by the moving worker for each record; null
        /// while nobody subscribes.
        /// </summary>
        RecordHandlerDelegate recordHandler;

        /// <summary>
        /// Backing field for UpdateRecordStatus, invoked by the upload worker once per uploaded
        /// row.
        /// </summary>
        RecordHandlerDelegate statusHandler;

        /// <summary>
        /// The workers start here, before any handler can subscribe, so records dequeued before a
        /// subscription are passed on without being shown.
        /// </summary>
        public ValidScaningDataHandler()
        {
            _movingdata = new ConcurrentQueue<Record>();
            _writingdata = new ConcurrentQueue<Record>();
            _storedb = new ConcurrentQueue<Record>();
            personScanDic = new Dictionary<string, DateTime>();
            lastFlushTime = DateTime.Now;

            MoveRawData2WriteingWorker = StartWorker(MoveRawData2WriteingWorker_Handle);
            StageDataWorker = StartWorker(StageDataWorker_Handle);
            WriteingData2StorageDBWorker = StartWorker(WriteingData2StorageDBWorker_Handle);
            UploadDataWorker = StartWorker(UploadDataWorker_Handle);
        }

        /// <summary>
        /// Cancellation is enabled so that CancelAsync sets CancellationPending, which the queue
        /// handlers check at the top of each loop.
        /// </summary>
        private BackgroundWorker StartWorker(DoWorkEventHandler handle)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += handle;
            worker.RunWorkerAsync();
            return worker;
        }



        //移动接收到的未去重数据到写缓冲
        private void MoveRawData2WriteingWorker_Handle(object p, DoWorkEventArgs r)
        {
            BackgroundWorker work = p as BackgroundWorker;
            while (true)
            {
                if (work.CancellationPending)
                {
                    return;
                }
                try
                {
                    Record data = null;
                    // An empty queue costs a 400 ms sleep, so a newly arrived record can wait up
                    // to that long.
                    if (_movingdata.TryDequeue(out data))
                    {
                       
                        // Subscribers run on this worker thread, not the UI thread, and before the
                        // record moves on; if one throws, the record is already dequeued and skips
                        // the enqueue, so it goes no further.
                        if (recordHandler != null)
                        {
                            recordHandler(data);
                        }
                        _writingdata.Enqueue(data);
                    }
                    else
                    {
                        Thread.Sleep(400);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop resumes after 800 ms; only cancellation ends
                    // it.
                    LoggerUtil.WriteErrorWithLog(ex);
                    Thread.Sleep(800);
                }
            }
        }

            /// <summary>
            /// 写缓冲中的评率数据存储
            /// </summary>
            private void WriteingData2StorageDBWorker_Handle(object p, DoWorkEventArgs r)
            {
                BackgroundWorker work = (BackgroundWorker)p;
                // Records taken from _storedb but not yet inserted; cleared only after an insert
                // returns.
                List<Record> cachelist = new List<Record>();
                while (true)
                {
                    if (work.CancellationPending)
                    { 
                        return;
                    }

                    try
                    {
                        Record data = null;
                        if (_storedb.TryDequeue(out data))
                        {
                            cachelist.Add(data);
                        }
                        else
                        {
                            // The flush check below still runs after this sleep, so leftover
                            // records are written even when no new ones arrive.
                            Thread.Sleep(5000);
                        }

                        int count;
                        // Flush when more than 20 records are cached (21 or more) or when more
                        // than 2 s have passed since the last flush. lastFlushTime is only reset when
                        // something is actually written.
                        if (cachelist.Count> 20 || (DateTime.Now - lastFlushTime).TotalSeconds > 2)
                        {
                            // Example: after an idle spell one record is dequeued and more than 2
                            // s have passed, so a batch of one is inserted at once; under steady
                            // input a batch closes at 21 records.
                            count = cachelist.Count;
                            if (count > 0)
                            {
                                lastFlushTime = DateTime.Now;
                                // If the insert throws, cachelist keeps its records and they are
                                // inserted again, with any new ones, on a pass after the 5-second
                                // error sleep.
                                DBHandler.BatchInsertRecordData2DB(cachelist);
                                LoggerUtil.WriteLine("BatchInsertRecordData2DB:" + count);
                                cachelist.Clear();
                            }
                           
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.WriteErrorWithLog(ex);
                        Thread.Sleep(5000);
                    }
                }

            }


            private void StageDataWorker_Handle(object p, DoWorkEventArgs r)
            {
                BackgroundWorker work = p as BackgroundWorker;
                while (true)
                {
                    if (work.CancellationPending)
                    {
                        return;
                    }
                    try
                    {
                        Record  data=null;
                        if (_writingdata.TryDequeue(out data))
                        {
                            // CPID is read from the global value at staging time, so records
                            // staged before Globe.CompitionID changes keep the old ID.
                            data.CPID = Globe.CompitionID;
                            _storedb.Enqueue(data);
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.WriteErrorWithLog(ex);
                        Thread.Sleep(300);
                    }
                }
            }

            private void UploadDataWorker_Handle(object p, DoWorkEventArgs r)
            { 
                BackgroundWorker  work=(BackgroundWorker)p;
                // Steps by 8000 so getNewVersionUrl runs on every third pass: 0 calls it and
                // becomes 8000, then 16000, then 24000 resets to 0 and the next pass calls it
                // again.
                int mIndex = 0;
                while (true)
                {
                    try
                    {
                        if (mIndex == 0)
                        {
                             // If this throws, mIndex stays 0, so the call is retried on the next
                             // pass after the 8 s error sleep.
                             JsonToObject.getNewVersionUrl();                        
                        }
                        mIndex += 8000;

                        if (mIndex == 8000*3)
                        {
                            mIndex=0;
                        }

                            // Uploading starts only after sign-in. Each pass sends at most the rows
                            // returned by getPendingUploadData.
                            if (Globe.IsLoginSuccess)
                        {
                            DataTable dt = DBHandler.getPendingUploadData();
                            if (dt != null && dt.Rows.Count>0)
                            {
                                string logLine="";
                                // The row data is appended to the URL as one string, so every
                                // pending row goes out in a single request.
                                string uploadUrl = Globe.GetUploadUrl() + SqlDtToUploadJson(dt);                        
                                // Logs only the part from the API path on, or the whole URL when
                                // that path is absent.
                                string urlForLog = uploadUrl.Substring(uploadUrl.IndexOf("/api/cardwritelog/uploaddatapackages") >= 0 ? uploadUrl.IndexOf("/api/cardwritelog/uploaddatapackages") : 0);
                                string serverResponse = Globe.GetHttpResponse(uploadUrl, Encoding.GetEncoding("gb2312"));
                                string sendReceivedStatus = string.Empty;

                                // Checked in this order, so a response holding both markers counts
                                // as no valid record; an error response and a normal one both mark
                                // the rows as sent.
                                if (serverResponse.Contains(Globe.NoValidRecord)) //没有可用数据
                                {
                                    sendReceivedStatus = Globe.UploadStatusNoValidRecord;
                                    logLine = logLine + urlForLog + "  【没有可用数据Nonce valid data】";
                                }
                                else if (serverResponse.Contains(Globe.ServerResponseError))  //通信不成功 将发送过的数据后台验证后更新状态
                                {
                                    LoggerUtil.WriteLine("通信不成功ServerError通知后台");
                                    sendReceivedStatus = Globe.UploadStatusSent;
                                    logLine = logLine + urlForLog + "  【通信不成功/No communication successful】";
                                }
                                else
                                {
                                    sendReceivedStatus = Globe.UploadStatusSent;
                                    logLine = logLine + urlForLog + "  【读取成功书广位置/Read successfully books resource】";
                                }

                                LoggerUtil.WriteLine(logLine);

                                // The status is stored for every row in dt before any subscriber
                                // hears about it.
                                DBHandler.UpdateRecordUploadStatus(dt, sendReceivedStatus);
                       
                                // Each row becomes a StatuData record with its card ID, scan time
                                // and the shared status; subscribers run on this worker thread.
                                foreach (DataRow dr in dt.Rows)
                                {
                                    if (statusHandler != null)
                                    {
                                        Record dataTmp = new Record();
                                        dataTmp.RecordType = RecordType.StatuData;
                                        dataTmp.CardID = dr[GlobalParam.KeyCardIDCol].ToString();
                                        // DateTime.Parse throws on a malformed value; the pass ends
                                        // there and the next one starts after 8 s.
                                        dataTmp.ScaningDateTime = DateTime.Parse(dr[GlobalParam.KeyScaningDateTimeCol].ToString());
                                        dataTmp.Status = sendReceivedStatus;
                                        statusHandler(dataTmp);
                                    }
                                }
                            }
                            Thread.Sleep(8000);
                        }
                        else
                        {
                            Thread.Sleep(8000);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.WriteErrorWithLog(ex);
                        Thread.Sleep(8000);
                    }
                }
            }

            /// <summary>
            /// Builds a delimited string, not JSON: each row becomes CardID@stamp@99999@ScanID|
            /// with ScanID from the CpID column, so card A1, scan ID 7 and stamp 1500 give
            /// A1@1500@99999@7|. The result is also written to the error log.
            /// </summary>
            private string SqlDtToUploadJson(DataTable dt)
            {
                StringBuilder sb=new StringBuilder();
                foreach (DataRow row in dt.Rows)
                {
                    string CardID = row[GlobalParam.KeyCardIDCol].ToString();
                    string ScanID=row[GlobalParam.KeyCpIDCol].ToString();
                    long scanStamp = ConvertDateTimeInt(row[GlobalParam.KeyScaningDateTimeCol].ToString());
                    sb.Append(CardID);
                    sb.Append("@");
                    sb.Append(scanStamp);
                    sb.Append("@");
                    sb.Append("99999");
                    sb.Append("@");
                    sb.Append(ScanID);
                    sb.Append("|");
                }

                LoggerUtil.WriteErrorWithLog(string.Format(" [{0}]开始判定书库资源位置", sb.ToString()));
                return  sb.ToString();
            }

            /// <summary>
            /// Returns milliseconds between the parsed time and the epoch start taken in local
            /// time, or 0 for unparsable text. Ticks are 100 ns units, so dropping the last four
            /// digits divides by 10000 and truncates: 15000000 ticks (1.5 s) become 1500.
            /// </summary>
            public long ConvertDateTimeInt(string time)
            {
                DateTime dateTime;
                if (DateTime.TryParse(time, out dateTime))
                {
                    DateTime start = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); // 当地时区
                    TimeSpan toNow = dateTime.Subtract(start);
                    string timeStamp = toNow.Ticks.ToString();
                    timeStamp = timeStamp.Substring(0, timeStamp.Length - 4);

                    long lTime = 0;
                    try
                    {
                        lTime = long.Parse(timeStamp);
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.WriteErrorWithLog(ex);
                        lTime = 0;
                    }

                    return lTime;

                }
                else
                {
                    return 0;
                }
            }


           


              /// <summary>
              /// Only enqueues, so it returns at once and can be called from any thread.
              /// </summary>
              public   void ReceviedRecordhandle(Record data)
            {
                _movingdata.Enqueue(data);
            }

              /// <summary>
              /// 界面显示的Event
              /// </summary>
              public event RecordHandlerDelegate ShowReceivedRecord
              {
                  add
                  {
                      RecordHandlerDelegate recordHandlerTmp = this.recordHandler;
                      RecordHandlerDelegate recordHandlerOld;

                      // Lock-free subscribe: combine with a snapshot and publish it with
                      // CompareExchange; if another thread changed the field meanwhile, the
                      // returned value differs from the snapshot and the loop retries with it, so
                      // no concurrent add or remove is lost.
                      do
                      {
                          recordHandlerOld = recordHandlerTmp;
                          RecordHandlerDelegate recordHandlerNew = (RecordHandlerDelegate)Delegate.Combine(recordHandlerOld, value);
                          recordHandlerTmp = Interlocked.CompareExchange(ref this.recordHandler, recordHandlerNew, recordHandlerOld);
                      } while (recordHandlerTmp != recordHandlerOld);
  
                  }
                  remove
                  {
                      RecordHandlerDelegate recordHandlerTmp = this.recordHandler;
                      RecordHandlerDelegate recordHandlerOld;

                      // Same compare-and-retry loop using Delegate.Remove; removing a handler that
                      // is not subscribed leaves the field unchanged.
                      do
                      {
                          recordHandlerOld = recordHandlerTmp;
                          RecordHandlerDelegate recordHandlerNew = (RecordHandlerDelegate)Delegate.Remove(recordHandlerOld, value);
                          recordHandlerTmp = Interlocked.CompareExchange(ref this.recordHandler, recordHandlerNew, recordHandlerOld);
                      } while (recordHandlerTmp != recordHandlerOld);
                  }
              }

              /// <summary>
              /// Raised by the upload worker per uploaded row; add and remove use the same retry
              /// loops as ShowReceivedRecord.
              /// </summary>
              public event RecordHandlerDelegate UpdateRecordStatus
              {
                  add
                  {
                      RecordHandlerDelegate statusHandlerTmp = this.statusHandler;
                      RecordHandlerDelegate statusHandlerOld;

                      do
                      {
                          statusHandlerOld = statusHandlerTmp;
                          RecordHandlerDelegate statusHandlerNew = (RecordHandlerDelegate)Delegate.Combine(statusHandlerOld, value);
                          statusHandlerTmp = Interlocked.CompareExchange(ref this.statusHandler, statusHandlerNew, statusHandlerOld);
                      } while (statusHandlerTmp != statusHandlerOld);

                  }
                  remove
                  {
                      RecordHandlerDelegate statusHandlerTmp = this.statusHandler;
                      RecordHandlerDelegate statusHandlerOld;

                      do
                      {
                          statusHandlerOld = statusHandlerTmp;
                          RecordHandlerDelegate statusHandlerNew = (RecordHandlerDelegate)Delegate.Remove(statusHandlerOld, value);
                          statusHandlerTmp = Interlocked.CompareExchange(ref this.statusHandler, statusHandlerNew, statusHandlerOld);
                      } while (statusHandlerTmp != statusHandlerOld);
                  }
              }
        }

        
    }
