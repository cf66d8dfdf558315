namespace BrareRel.Enums
{
    /// <summary>
    /// Identifies which kind of host application is using the SDK.
    /// </summary>
    public enum AppTypeSDK
    {
        JavaScript,
        WordAddIn,
        WindowsSDK
    }
}
