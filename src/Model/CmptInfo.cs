namespace DorsaLor.Model
{
    /// <summary>
    /// A competition as the event server lists it.
    /// </summary>
    public class CmptInfo
    {
        public string CmptId { get; set; }
        public string CmptName { get; set; }
    }

    /// <summary>
    /// A checkpoint of a competition.
    /// </summary>
    public class CpInfo
    {
        public string CpId { get; set; }
        public string CpName { get; set; }
    }
}
