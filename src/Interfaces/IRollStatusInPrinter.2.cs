using System;
using DYMO.LabelAPI;

namespace BrareRel.Interfaces
{
    /// <summary>
    /// Read-only view of the roll state; only SKU, Name and LabelsRemaining can be set through this
    /// interface.
    /// </summary>
    public interface IRollStatusInPrinter
    {
        /// <summary>
        /// Get the SKU of the consumable loaded in the printer
        /// </summary>
        String SKU { get; set; }
        /// <summary>
        /// Name of the consumable loaded in the printer
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// Remaining labels in the roll loaded in the printer
        /// </summary>
        int LabelsRemaining { get; set; }
        /// <summary>
        /// Current ROLL status
        /// </summary>
        String RollStatus { get; }
        /// <summary>
        /// Validity of the roll
        /// </summary>
        ERollValidity RollValidity { get; }
    }
}
