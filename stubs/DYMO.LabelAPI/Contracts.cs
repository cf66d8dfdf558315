// Stand-in for the label printing API's contracts: the enums and interfaces that the library and
// the other stand-ins work through.
using System.Collections.Generic;
using System.Threading.Tasks;
using DYMO.CrossPlatform.Common;
using DYMO.LabelAPI.Interfaces;

namespace DYMO.LabelAPI
{
    public enum ELabelOrientation { Landscape, Portrait }

    public enum ETextFitMode { None }

    public enum EHorizontalAlignment { Left, Center, Right }

    public enum EVerticalAlignment { Top, Middle, Bottom }

    public enum ERollSelection { kRoll1GetNextAvailableRoll2, kRoll1, kRoll2 }

    public enum EPrintQuality { kPrintQualityText, kPrintQualityBetterThanText }

    public enum EPrintDensity { kPrintDensityDefault }

    public enum ERollValidity { eInvalid, kValid, kRollNotPresent, kPrinterNotPresent }

    public enum EPrinterFamily { kLabelWriter, kLabelManager }
}

namespace DYMO.LabelAPI.Interfaces
{
    public interface ILabelObject : IDYMOCloneable, IDYMOXMLSerializable
    {
        string Name { get; set; }
    }

    public interface ITextObject : ILabelObject
    {
        DYMOFormattedText FormattedText { get; set; }
    }

    public interface IBaseBarcodeObject : ILabelObject
    {
        IResolution ResolutionHint { get; set; }
    }

    /// <summary>
    /// Marks the objects whose value changes from one printed copy to the next.
    /// </summary>
    public interface IUpdateAfterPrint
    {
    }

    public interface ILayoutManager
    {
        IEnumerable<ILabelObject> LabelObjects { get; }
        void AddLabelObject(ILabelObject labelObject);
        void RemoveAll();
    }

    public interface IContinuousLayoutManager : ILayoutManager
    {
    }

    public interface ILabel<out T> : IDYMOCloneable where T : ILayoutManager
    {
        T LayoutManager { get; }
        ILabelInfo<IPaperInfo> LabelInfo { get; }
        IPaperInfo PaperInfo { get; }
        ELabelOrientation Orientation { get; set; }
    }

    /// <summary>
    /// Width and Height are in millimetres, as the label lies in landscape.
    /// </summary>
    public interface IPaperInfo
    {
        string Name { get; }
        float Width { get; }
        float Height { get; }
        ELabelOrientation DefaultOrientation { get; }
    }

    public interface IContinuousPaperInfo : IPaperInfo
    {
    }

    public interface ILabelInfo<out T> where T : IPaperInfo
    {
        string Name { get; }
        string SKU { get; }
        string MetricName { get; }
        string EnglishName { get; }
        string LongName { get; }
        string SearchTerms { get; }
        string Material { get; }
        EPrinterFamily PrinterFamily { get; }
        T PaperInfo { get; }
    }

    public interface IDieCutLabelInfo : ILabelInfo<IPaperInfo>
    {
    }

    public interface IContinuousLabelInfo : ILabelInfo<IPaperInfo>
    {
    }

    public interface IResolution
    {
        int Dpi { get; }
    }

    public interface ILabelHelper
    {
        ILabel<ILayoutManager> OpenLabel(System.Xml.XmlReader reader);
        ILabel<ILayoutManager> OpenLabel(string filePath);
    }

    public interface IDrawingContext
    {
    }

    public interface IDYMOBitmap
    {
    }

    public interface IBitmapFactory
    {
        IDYMOBitmap Create(ILabel<ILayoutManager> label, IResolution resolution, bool forPrint, bool monochrome);
    }

    public interface ILabelRenderer
    {
        ILabel<ILayoutManager> Label { get; set; }
        void Render(ILabel<ILayoutManager> label, RenderInfo renderInfo);
    }

    public interface IPrinter
    {
        string Name { get; }
        string DriverName { get; }
        EPrinterFamily PrinterFamily { get; }
        IResolution Resolution { get; }
        object PrinterCommunication { get; }
        bool IsAutoCutterSupported();
        Task ActivateCurrentPrinter(bool activate);
        Task DeactivateCurrentPrinter();
        Task Print(IEnumerable<ILabel<ILayoutManager>> labels, PrintParameters printParameters);
    }

    public interface IDeviceDiscoveryAgent
    {
        IEnumerable<IPrinter> DiscoverPrinters();
    }
}

namespace DYMO.LabelAPI.Public
{
    /// <summary>
    /// A bitmap sent with a web print request, as base64 image data.
    /// </summary>
    public class DymoBitmapDto
    {
        public string Base64Image { get; set; }
    }
}

namespace DYMO.LabelAPI.Public.Interfaces
{
    public interface IPrinterInfo
    {
        bool IsConnected { get; }
        bool IsNetworkPrinter { get; }
        Task RefreshPrinterConnection();
    }

    public interface IRollSelection
    {
        void SetRollSelection(ERollSelection rollSelection);
    }

    public interface IRollStatus
    {
        string SkuNumber { get; }
        ILabelInfo<IPaperInfo> CurrentConsumable { get; }
        int LabelsRemaining { get; }
        ERollValidity RollValidity { get; }
    }
}

namespace DYMO.LabelAPI.Helpers
{
    public class SdkPrinter
    {
        public string PrinterName { get; set; }
    }

    public interface ISdkDeviceDiscoveryAgent
    {
        IEnumerable<SdkPrinter> SdkPrinters { get; }
    }
}
