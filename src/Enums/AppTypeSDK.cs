namespace BrareRel.Enums
{
    /// <summary>
    /// Type of supported SDK by DYMO Framework
    /// </summary>
    public enum AppTypeSDK
    {
        /// <summary>
        /// Each value selects the app name and event category sent with print analytics.
        /// </summary>
        JavaScript = 0,
        WordAddIn = 1,
        WindowsSDK = 2
    }
}
