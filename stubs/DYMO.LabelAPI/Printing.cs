// Stand-in for the label printing API's printer factory and print parameters: printers come from
// every device discovery agent that the service locator finds.
using System;
using System.Collections.Generic;
using System.Linq;
using DYMO.CrossPlatform.Common.Helpers;
using DYMO.CrossPlatform.Common.ServiceLocator;
using DYMO.LabelAPI.Interfaces;
using DYMO.LabelAPI.Public;

namespace DYMO.LabelAPI
{
    public class PrintParameters
    {
        public int Copies { get; set; }
        public bool Collate { get; set; }
        public bool Mirror { get; set; }
        public ERollSelection RollSelection { get; set; }
        public bool UseChainMarks { get; set; }
        public EPrintQuality PrintQuality { get; set; }
        public EPrintDensity PrintDensity { get; set; }
        public bool IsDurable { get; set; }
        public DymoBitmapDto DymoBitmap { get; set; }
        public DYMOPrintAnalytics PrintAnalytics { get; set; }
    }

    public class PrinterFactory
    {
        private readonly List<IPrinter> _printers = new List<IPrinter>();

        public static PrinterFactory Instance { get; } = new PrinterFactory();

        public event EventHandler<IPrinter> PrinterFound;

        public IEnumerable<IPrinter> Printers
        {
            get
            {
                lock (_printers)
                {
                    return _printers.ToList();
                }
            }
        }

        public void Initialize()
        {
            RefreshPrinters(true);
        }

        /// <summary>
        /// Gathers the printers of every discovery agent; each one not seen before is added and,
        /// with raiseEvents, announced by PrinterFound.
        /// </summary>
        public void RefreshPrinters(bool raiseEvents)
        {
            foreach (var agent in ServiceLocator.Instance.CreateMany<IDeviceDiscoveryAgent>())
            {
                foreach (var printer in agent.Value.DiscoverPrinters())
                {
                    lock (_printers)
                    {
                        if (_printers.Any(p => p.Name == printer.Name))
                        {
                            continue;
                        }

                        _printers.Add(printer);
                    }

                    if (raiseEvents)
                    {
                        PrinterFound?.Invoke(this, printer);
                    }
                }
            }
        }
    }
}
