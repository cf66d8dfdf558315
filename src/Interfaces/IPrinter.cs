namespace BrareRel.Interfaces
{
    /// <summary>
    /// Value object which define all parameters to make print job in WIN or MAC
    /// </summary>
    public interface IPrinter
    {
        /// <summary>
        /// Printer name
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Driver Name
        /// </summary>
        string DriverName { get; set; }

        /// <summary>
        /// Indicates if printer support twin turbo role selection
        /// </summary>
        bool IsTwinTurbo { get; set; }

        /// <summary>
        /// Indicates if the printer is Local(true) or network(false)
        /// </summary>
        bool IsLocal { get; set; }

        /// <summary>
        /// Indicates if printer is connected or not
        /// </summary>
        bool IsConnected { get; set; }

        /// <summary>
        /// Indicates if printer support auto cut
        /// </summary>
        bool IsAutoCutSupported { get; set; }

        /// <summary>
        /// Indicates printer Type. Return a string value
        /// Possible values: TapePrinter | LabelWriterPrinter
        /// </summary>
        string PrinterType { get; set; }
    }
}
