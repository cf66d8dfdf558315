using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrareRel.Interfaces
{
    /// <summary>
    /// Abstract interface which define methods to make print job in WIN or MAC
    /// </summary>
    public interface IDymoPrinter
    {
        /// <summary>
        /// Get all printers connected to application
        /// </summary>
        Task<IEnumerable<IPrinter>> GetPrinters();

        /// <summary>
        /// Method to print labels against printer
        /// </summary>
        /// <param name="label">The <see cref="Label"/>Label</param>
        /// <param name="printerName">Printer name</param>
        /// <param name="copies">Numbers of copies</param>
        /// <param name="collate">True if the items of a print profile will always be printed together</param>
        /// <param name="mirror">True or false, if false the label is mirrored</param>
        /// <param name="rollSelected">The printing roll on any label stock loaded in the printer</param>
        /// <param name="chainMarks">Set to true to print chain marks on durable labels</param>
        /// <param name="barcodeGraphsQuality">True to indicate that /set barcode and graph quality to high</param>
        /// <returns>True if print is success</returns>
        Task<bool> PrintLabel(IDymoLabel label, string printerName, int copies = 1, bool collate = false, bool mirror = false, int rollSelected = 0, bool chainMarks = false, bool barcodeGraphsQuality = false);


        ///<summary>
        /// Method to print labels against printer
        /// </summary>
        /// <param name="labels">The <see cref="Label"/>Label collection</param>
        /// <param name="printerName">Printer name</param>
        /// <param name="copies">Numbers of copies</param>
        /// <param name="collate">True if the items of a print profile will always be printed together</param>
        /// <param name="mirror">True or false, if false the label is mirrored</param>
        /// <param name="rollSelected">The printing roll on any label stock loaded in the printer</param>
        /// <param name="chainMarks">Set to true to print chain marks on durable labels</param>
        /// <param name="barcodeGraphsQuality">True to indicate that /set barcode and graph quality to high</param>
        /// <returns>True if print is success</returns>
        Task<bool> PrintLabel(IEnumerable<IDymoLabel> labels, string printerName, int copies = 1, bool collate = false, bool mirror = false, int rollSelected = 0, bool chainMarks = false, bool barcodeGraphsQuality = false);

        /// <summary>
        /// Method to determine if a printer supports Direct Label Status
        /// </summary>
        /// <param name="printerName">Printer to check</param>
        /// <returns>True if it supports it</returns>
        Task<bool> IsRollStatusSupported(string printerName);

        /// <summary>
        /// Method to ask the printers if there's a label
        /// </summary>
        Task<IRollStatusInPrinter> GetRollStatusInPrinter(string printerName);
    }
}
