/*
 * Plain data holder for a printer's roll details that implements IRollStatusInPrinter, with no
 * logic of its own.
 */
using BrareRel.Interfaces;
using DYMO.LabelAPI;

namespace BrareRel.Implementations
{
    class RollStatusInPrinter : IRollStatusInPrinter
    {
        public string SKU { get; set; }
        public string Name { get; set; }
        public int LabelsRemaining { get; set; }
        public string RollStatus { get; internal set; }
        /// <summary>
        /// Starts as eInvalid and stays so until code in this assembly sets it.
        /// </summary>
        public ERollValidity RollValidity { get; internal set; } = ERollValidity.eInvalid;
    }
}
