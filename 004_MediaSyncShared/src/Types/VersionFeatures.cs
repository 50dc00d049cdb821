namespace MediaSync.Shared.Types
{
    /// <summary>
    /// What the registration service allows, as the tray answers WM_MEDIASYNCTRAY_GET_VERSION_FEATURES;
    /// None is the answer of no tray.
    /// </summary>
    public enum VersionFeatures
    {
        None = 0,
        Trial = 1,
        Full = 2
    }
}
