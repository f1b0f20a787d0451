namespace DorsaLor.ViewModel
{
    /// <summary>
    /// One frequency a reader can use, and whether it is ticked.
    /// </summary>
    public class VM_Reader_FREQ
    {
        public string FreqValue { get; set; }
        public bool IsSelected { get; set; }
    }
}
