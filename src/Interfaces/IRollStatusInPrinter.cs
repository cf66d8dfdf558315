namespace BrareRel.Interfaces
{
    /// <summary>
    /// Wrapper result for get current Roll Status in Printer
    /// </summary>
    public partial interface IRollStatusInPrinter
    {
        /// <summary>
        /// sku of the Current Loaded Label Media or empty in case of unsupported
        /// </summary>
        string SKU { get; set; }

        /// <summary>
        /// Name of the Current Loaded Label Media or empty in case of unsupported
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Count of Labels Remaining on the Current Loaded Label Media or -1 in case of unsupported
        /// </summary>
        int LabelsRemaining { get; set; }

        /// <summary>
        /// Indicates if a roll was detected, a label roll was not detected or a roll is not present in the printer.
        /// </summary>
        string RollStatus { get; }
    }
}
