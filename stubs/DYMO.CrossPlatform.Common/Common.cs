// Stand-in for the label printing API's common assembly: the SDK flag, print analytics,
// the font family provider contract and the XML serialization and clone contracts.
using System.Xml;

namespace DYMO.CrossPlatform.Common
{
    public interface IDYMOXMLSerializable
    {
        void WriteXml(XmlWriter writer);
    }

    public interface IDYMOCloneable
    {
        object Clone();
    }
}

namespace DYMO.CrossPlatform.Common.Interfaces
{
    public interface IFontFamilyProvider
    {
        /// <summary>
        /// Family name of the font that shows the culture's own script.
        /// </summary>
        string GetDefaultFontFamily(string cultureName);
    }
}

namespace DYMO.CrossPlatform.Common.Helpers
{
    public static class BRARERELHelper
    {
        public static bool IsSDKRunning { get; set; }
    }

    public enum EEventCategory
    {
        SDKWindows,
        SDKJS,
        Word
    }

    public enum EPrintAction
    {
        NonPPUPrint
    }

    /// <summary>
    /// What is reported about one print job; the stand-in printers write it into the job file.
    /// </summary>
    public class DYMOPrintAnalytics
    {
        public string UniqueUserID { get; set; }
        public bool SendData { get; set; }
        public int NumberOfLabelsPrinted { get; set; }
        public string PaperName { get; set; }
        public string PrinterDriverName { get; set; }
        public EPrintAction PrintAction { get; set; }
        public EEventCategory EventCategory { get; set; }
        public string AppName { get; private set; }

        public void SetAppName(string appName)
        {
            AppName = appName;
        }
    }
}
