using BrareRel.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrareRel.Interfaces
{
    /// <summary>
    /// Entry point for listing printers, printing labels and reading the roll loaded in a printer.
    /// </summary>
    public interface IDymoPrinter
    {
        /// <summary>
        /// Returns a list of printers installed.
        /// </summary>
        IEnumerable<IPrinter> GetPrinters();
        /// <summary>
        /// Wrapper function to the BrareRel to get the printer status of a printer
        /// </summary>
        /// <param name="printerName">Name of the printer to get the status</param>
        /// <returns>Printer Status</returns>
        IPrinter GetPrinterStatus(String printerName);

        /// <summary>
        /// Print the label to the printer specified
        /// </summary>
        /// <param name="label">Label to print</param>
        /// <param name="printerName">Name of the printer to print the label</param>
        /// <param name="copies">Number of copies to print</param>
        /// <param name="collate">Collate argument </param>
        /// <param name="mirror">Mirror Argument</param>
        /// <param name="rollSelected">Number of roll selected in the JS Print</param>
        /// <param name="chainMarks">Enable or disable the chainmarks for each object processed</param>
        /// <param name="barcodeGraphsQuality">Higher barcode printing quality for 550/550 Turbo Series</param>
        Task<bool> PrintLabel(IDymoLabel label, String printerName, int copies = 1, bool collate = false, bool mirror = false, int rollSelected = 0, bool chainMarks = false, bool barcodeGraphsQuality = false);

        /// <summary>
        /// Print the labels to the printer specified
        /// </summary>
        /// <param name="labels">Labels to print</param>
        /// <param name="printerName">Name of the printer to print the label</param>
        /// <param name="copies">Number of copies to print</param>
        /// <param name="collate">Collate argument </param>
        /// <param name="mirror">Mirror Argument</param>
        /// <param name="rollSelected">Number of roll selected in the JS Print</param>
        /// <param name="chainMarks">Enable or disable the chainmarks for each object processed</param>
        /// <param name="barcodeGraphsQuality">Higher barcode printing quality for 550/550 Turbo Series</param>
        Task<bool> PrintLabel(IEnumerable<IDymoLabel> labels, String printerName, int copies=1, bool collate = false, bool mirror = false, int rollSelected = 0, bool chainMarks = false, bool barcodeGraphsQuality = false);

        /// <summary>
        /// Verify if the printer is roll status supported
        /// </summary>
        bool IsRollStatusSupported(string printerName);

        /// <summary>
        /// Get the Roll Status information from a printer
        /// </summary>
        Task<IRollStatusInPrinter> GetRollStatusInPrinter(string printerName);

        /// <summary>
        /// Event triggered when a printers found event is fired
        /// </summary>
        event EventHandler<bool> PrintersFound;

        /// <summary>
        /// Prints a single label with its settings grouped in a WebPrintParameters object instead
        /// of separate arguments.
        /// </summary>
        Task<bool> WebPrintLabel(IDymoLabel label, WebPrintParameters printParam);
    }
}
