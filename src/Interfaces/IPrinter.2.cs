using System;
using static DYMO.LabelAPI.api;

namespace BrareRel.Interfaces
{
    /// <summary>
    /// Describes one installed printer as returned by GetPrinters and GetPrinterStatus.
    /// </summary>
    public interface IPrinter
    {
        /// <summary>
        /// Printer Name
        /// </summary>
        String Name {get;set;}
        /// <summary>
        /// Printer Driver Name
        /// </summary>
        String DriverName { get; set; }
        /// <summary>
        /// Returns whether the printer is Twin TURBO (For autocut when printing)
        /// </summary>
        bool IsTwinTurbo { get; set; }
        /// <summary>
        /// Whether the printer is attached locally.
        /// </summary>
        bool IsLocal { get; set; }
        /// <summary>
        /// Returns whether the printer is Connected
        /// </summary>
        bool IsConnected { get; set; }
        /// <summary>
        /// Returns whether the printer supports Autocutter
        /// </summary>
        bool IsAutoCutSupported { get; set; }
         /// <summary>
         /// Printer type reported as text.
         /// </summary>
         String PrinterType { get; set; }
    }
}
