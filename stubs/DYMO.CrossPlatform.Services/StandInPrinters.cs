// Stand-in for the label printing API's device layer: no printer is driven. The discovery agent
// reads the printers named in the file that BRAREREL_PRINTERS points to (unset: no printers), and
// each stand-in printer writes every print job as an XML file into the folder BRAREREL_SPOOL
// names (unset: a folder under the system temp folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using DYMO.CrossPlatform.Common;
using DYMO.LabelAPI;
using DYMO.LabelAPI.Interfaces;
using DYMO.LabelAPI.Public.Interfaces;

namespace DYMO.CrossPlatform.Services
{
    public class PrinterDiscoveryAgent : IDeviceDiscoveryAgent
    {
        public IEnumerable<IPrinter> DiscoverPrinters()
        {
            string path = Environment.GetEnvironmentVariable("BRAREREL_PRINTERS");
            if (string.IsNullOrEmpty(path))
            {
                return Enumerable.Empty<IPrinter>();
            }

            return XDocument.Load(path).Root.Elements("Printer").Select(e => new StandInPrinter(e)).ToList();
        }
    }

    public class StandInPrinter : IPrinter
    {
        private static int _jobNumber;
        private readonly bool _autoCut;
        private XElement _job;
        private string _jobPath;

        public StandInPrinter(XElement element)
        {
            Name = (string)element.Attribute("Name");
            DriverName = (string)element.Attribute("Driver");
            PrinterFamily = Enum.Parse<EPrinterFamily>((string)element.Attribute("Family"));
            Resolution = new Resolution((int?)element.Attribute("Dpi") ?? 300);
            _autoCut = (bool?)element.Attribute("AutoCut") ?? false;
            PrinterCommunication = element.Attribute("RollValidity") != null ? new RollStatusConnection(element)
                : (bool?)element.Attribute("TwinRoll") == true ? new TwinRollConnection(element)
                : new PrinterConnection(element);
        }

        public string Name { get; }
        public string DriverName { get; }
        public EPrinterFamily PrinterFamily { get; }
        public IResolution Resolution { get; }
        public object PrinterCommunication { get; }

        public bool IsAutoCutterSupported()
        {
            return _autoCut;
        }

        public Task ActivateCurrentPrinter(bool activate)
        {
            _job = new XElement("PrintJob", new XAttribute("Printer", Name), new XAttribute("Activated", activate));
            return Task.CompletedTask;
        }

        public Task DeactivateCurrentPrinter()
        {
            if (_jobPath != null)
            {
                _job.SetAttributeValue("Deactivated", true);
                _job.Save(_jobPath);
            }

            _job = null;
            _jobPath = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes one job file: every print parameter, the analytics, the web bitmap and each label.
        /// </summary>
        public Task Print(IEnumerable<ILabel<ILayoutManager>> labels, PrintParameters printParameters)
        {
            XElement job = _job ?? new XElement("PrintJob", new XAttribute("Printer", Name));
            if (PrinterCommunication is TwinRollConnection twinRoll)
            {
                job.SetAttributeValue("DeviceRoll", twinRoll.RollSelection);
            }

            job.Add(Describe("Parameters", printParameters), Describe("Analytics", printParameters.PrintAnalytics), Describe("WebBitmap", printParameters.DymoBitmap));
            var labelsElement = new XElement("Labels");
            foreach (IDYMOXMLSerializable label in labels)
            {
                var document = new XDocument();
                using (XmlWriter writer = document.CreateWriter())
                {
                    label.WriteXml(writer);
                }

                labelsElement.Add(document.Root);
            }

            labelsElement.SetAttributeValue("Count", labelsElement.Elements().Count());
            job.Add(labelsElement);

            string folder = Environment.GetEnvironmentVariable("BRAREREL_SPOOL");
            folder = string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "brarerel-spool") : folder;
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, $"job-{DateTime.Now:yyyyMMdd-HHmmss}-{Interlocked.Increment(ref _jobNumber):D4}.xml");
            job.Save(path);
            _job = job;
            _jobPath = path;
            return Task.CompletedTask;
        }

        /// <summary>
        /// One attribute per public property that holds a plain value.
        /// </summary>
        private static XElement Describe(string name, object value)
        {
            return value == null ? null : new XElement(name, value.GetType().GetProperties()
                .Select(p => new { p.Name, Value = p.GetValue(value) })
                .Where(p => p.Value is string || p.Value is ValueType)
                .Select(p => new XAttribute(p.Name, p.Value)));
        }
    }

    public class PrinterConnection : IPrinterInfo
    {
        public PrinterConnection(XElement element)
        {
            IsConnected = (bool?)element.Attribute("Connected") ?? true;
            IsNetworkPrinter = (bool?)element.Attribute("Network") ?? false;
        }

        public bool IsConnected { get; }
        public bool IsNetworkPrinter { get; }

        public Task RefreshPrinterConnection()
        {
            return Task.CompletedTask;
        }
    }

    public class TwinRollConnection : PrinterConnection, IRollSelection
    {
        public TwinRollConnection(XElement element) : base(element)
        {
        }

        public ERollSelection RollSelection { get; private set; }

        public void SetRollSelection(ERollSelection rollSelection)
        {
            RollSelection = rollSelection;
        }
    }

    public class RollStatusConnection : PrinterConnection, IRollStatus
    {
        public RollStatusConnection(XElement element) : base(element)
        {
            SkuNumber = (string)element.Attribute("RollSku");
            LabelsRemaining = (int?)element.Attribute("LabelsRemaining") ?? 0;
            RollValidity = Enum.Parse<ERollValidity>((string)element.Attribute("RollValidity"));
        }

        public string SkuNumber { get; }
        public ILabelInfo<IPaperInfo> CurrentConsumable => SkuNumber == null ? null : LabelInfoFactory.GetLabelInfoBySku(SkuNumber);
        public int LabelsRemaining { get; }
        public ERollValidity RollValidity { get; }
    }
}
