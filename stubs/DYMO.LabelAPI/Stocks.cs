// Stand-in for the label printing API's label stock catalogue: the stocks come from the data file
// stocks.xml shipped in this assembly, and from files of custom stocks in the same format.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DYMO.LabelAPI.Interfaces;

namespace DYMO.LabelAPI
{
    public class PaperInfo : IPaperInfo
    {
        public string Name { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public ELabelOrientation DefaultOrientation { get; set; }
    }

    public class ContinuousPaperInfo : PaperInfo, IContinuousPaperInfo
    {
    }

    public abstract class LabelInfo : ILabelInfo<IPaperInfo>
    {
        public string Name { get; set; }
        public string SKU { get; set; }
        public string MetricName { get; set; }
        public string EnglishName { get; set; }
        public string LongName { get; set; }
        public string SearchTerms { get; set; }
        public string Material { get; set; }
        public EPrinterFamily PrinterFamily { get; set; }
        public IPaperInfo PaperInfo { get; set; }
    }

    public class DieCutLabelInfo : LabelInfo, IDieCutLabelInfo
    {
    }

    public class ContinuousLabelInfo : LabelInfo, IContinuousLabelInfo
    {
    }

    public static class LabelInfoFactory
    {
        private static readonly List<LabelInfo> _labelInfos = new List<LabelInfo>();

        static LabelInfoFactory()
        {
            using (var stream = typeof(LabelInfoFactory).Assembly.GetManifestResourceStream("DYMO.LabelAPI.stocks.xml"))
            {
                AddLabelInfos(XDocument.Load(stream));
            }
        }

        /// <summary>
        /// Adds the stocks of a file in the format of stocks.xml; a stock of a known name is replaced.
        /// </summary>
        public static void LoadLabelInfos(string filePath)
        {
            AddLabelInfos(XDocument.Load(filePath));
        }

        /// <summary>
        /// The stocks that the named printer's family takes; none for a printer the factory does not hold.
        /// </summary>
        public static IEnumerable<ILabelInfo<IPaperInfo>> GetRegionableLabelInfosForPrinter(string printerName)
        {
            var printer = PrinterFactory.Instance.Printers.FirstOrDefault(p => p.Name == printerName);
            lock (_labelInfos)
            {
                return _labelInfos.Where(l => printer != null && l.PrinterFamily == printer.PrinterFamily).ToList();
            }
        }

        public static ILabelInfo<IPaperInfo> GetLabelInfoByName(string name)
        {
            return Find(l => l.Name == name);
        }

        public static ILabelInfo<IPaperInfo> GetLabelInfoBySku(string sku)
        {
            return Find(l => l.SKU == sku);
        }

        private static ILabelInfo<IPaperInfo> Find(Func<LabelInfo, bool> match)
        {
            lock (_labelInfos)
            {
                return _labelInfos.FirstOrDefault(match);
            }
        }

        private static void AddLabelInfos(XDocument document)
        {
            var labelInfos = document.Root.Elements("Stock").Select(ReadLabelInfo).ToList();
            lock (_labelInfos)
            {
                _labelInfos.RemoveAll(l => labelInfos.Any(n => n.Name == l.Name));
                _labelInfos.AddRange(labelInfos);
            }
        }

        private static LabelInfo ReadLabelInfo(XElement element)
        {
            bool continuous = (string)element.Attribute("Kind") == "Continuous";
            PaperInfo paperInfo = continuous ? new ContinuousPaperInfo() : new PaperInfo();
            paperInfo.Name = (string)element.Attribute("PaperName");
            paperInfo.Width = (float)element.Attribute("Width");
            paperInfo.Height = (float)element.Attribute("Height");
            paperInfo.DefaultOrientation = Enum.Parse<ELabelOrientation>((string)element.Attribute("Orientation"));

            LabelInfo labelInfo = continuous ? new ContinuousLabelInfo() : new DieCutLabelInfo();
            labelInfo.Name = (string)element.Attribute("Name");
            labelInfo.SKU = (string)element.Attribute("SKU");
            labelInfo.MetricName = (string)element.Attribute("MetricName");
            labelInfo.EnglishName = (string)element.Attribute("EnglishName");
            labelInfo.LongName = (string)element.Attribute("LongName");
            labelInfo.SearchTerms = (string)element.Attribute("SearchTerms");
            labelInfo.Material = (string)element.Attribute("Material");
            labelInfo.PrinterFamily = Enum.Parse<EPrinterFamily>((string)element.Attribute("Family"));
            labelInfo.PaperInfo = paperInfo;
            return labelInfo;
        }
    }
}
