using DYMO.LabelAPI;

namespace BrareRel.Interfaces
{
    /// <summary>
    /// Read-only view of the roll state; only SKU, Name and LabelsRemaining can be set through this
    /// interface.
    /// </summary>
    public partial interface IRollStatusInPrinter
    {
        /// <summary>
        /// Validity of the roll
        /// </summary>
        ERollValidity RollValidity { get; }
    }
}
