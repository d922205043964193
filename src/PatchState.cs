namespace TrYama
{
    /// <summary>
    /// Apply re-enables Disabled. Removal works from Installed or Disabled.
    /// </summary>
    internal enum PatchState
    {
        NotInstalled = 0,
        Installed = 1,
        Disabled = 2,
    }
}
