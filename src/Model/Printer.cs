/*
 * Holds one printer's name, driver, type string and capability flags behind IPrinter. The
 * constructor starts every string empty and every flag false, so unset values never read as null.
 */
using BrareRel.Interfaces;

namespace BrareRel.Model
{
    internal class Printer : IPrinter
    {
        public string Name
        {
            get;
            set;
        }

        public string DriverName
        {
            get;
            set;
        }

        public bool IsTwinTurbo
        {
            get;
            set;
        }

        public bool IsLocal
        {
            get;
            set;
        }

        public bool IsConnected
        {
            get;
            set;
        }

        public bool IsAutoCutSupported
        {
            get;
            set;
        }

        public string PrinterType
        {
            get;
            set;
        }

        public Printer()
        {
            Name = DriverName = PrinterType = "";
            IsTwinTurbo = false;
            IsLocal = IsConnected = IsAutoCutSupported = false;
        }
    }
}
