using System.Collections;
using System.Data;

namespace DorsaLor.Model
{
    /// <summary>
    /// Names and shared state of the local SQLite store: its file, tables and columns, the upload
    /// status of new rows, and the member data loaded from it.
    /// </summary>
    public class GlobalParam
    {
        public static string DBFolderName = "DB";
        public static string DBFileName = "ScanData";
        public static string DBFile;
        public static string ConnectionString;

        public static string DataMemberTable = "Member";
        public static string CheckPointRecordTable = "CheckPointRecord";
        public static string OriginalRecordTable = "OriginalRecord";
        public static string MasterTableCMPT = "CmptInfo";

        public static string KeyCardIDCol = "CardID";
        public static string KeyMemberName = "MemberName";
        public static string KeyMemberCD = "MemberCD";
        public static string KeyMemberChipId = "ChipID";
        public static string KeyUpLoadCol = "UploadStatus";
        public static string KeyScaningDateTimeCol = "ScaningDateTime";
        public static string KeyCpIDCol = "ScanID";
        public static string KeyIDCol = "ID";
        public static string KeyANTNumberCol = "ANTNumber";
        public static string KeyCMPTCol = "CmptInfo";

        // New rows are written with this status, and the upload looks for it.
        public const string UploadStatusPending = "0";

        public static bool IsDebug = false;

        public static DataTable DataMember;
        public static Hashtable MemberIDNameHashTable = new Hashtable();
        public static DataTable SyncDate;
    }
}
