namespace TrYama
{
    /// <summary>
    /// These values are meaningful only when Detection.Ok is true after Detect.
    /// </summary>
    public enum PatchState
    {
        NotInstalled, // Bink proxy kurulu değil
        Installed,    // Etkin
        Disabled      // Özgün dosya geri alınmış, yedek bekliyor
    }
    public class Detection
    {
        public string Root;
        public bool Ok;
        public string Message;
        public PatchState State;
        public bool NeedsUpdate; // Kuruluyken gömülü sürümden farklı
    }
}
