using System;

namespace DorsaLor
{
    /// <summary>
    /// Handler for one scan record, as the pipeline hands it to the display and status listeners.
    /// </summary>
    public delegate void RecordHandlerDelegate(Record record);

    public enum RecordType
    {
        StatuData
    }

    /// <summary>
    /// One card read: who, when, on which antenna and for which checkpoint, and its upload status.
    /// </summary>
    public class Record
    {
        public string CardID { get; set; }
        public string MemberId { get; set; }
        public DateTime ScaningDateTime { get; set; }
        public int ANTNumber { get; set; }
        public string CPID { get; set; }
        public RecordType RecordType { get; set; }
        public string Status { get; set; }
    }
}
