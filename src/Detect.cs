namespace TrYama
{
    /// <summary>
    /// These values are meaningful only when Detection.Ok is true after Detect.
    /// Apply re-enables Disabled. Removal works from Installed or Disabled.
    /// </summary>
    public enum PatchState
    {
        NotInstalled = 0, // Bink proxy kurulu değil
        Installed = 1,    // Etkin
        Disabled = 2      // Özgün dosya geri alınmış, yedek bekliyor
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
