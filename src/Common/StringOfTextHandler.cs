namespace DorsaLor.Common
{
    /// <summary>
    /// Status texts shown for the readers.
    /// </summary>
    public class StringOfTextHandler
    {
        public const string READER_CONNTED = "已连接/Connected";
    }
}
