/*
 * Groups the settings for one print request: printer, copies, mirroring, quality, roll selection,
 * label XML and a bitmap DTO.
 */
using DYMO.LabelAPI;
using DYMO.LabelAPI.Public;

namespace BrareRel.Model
{
    public class WebPrintParameters
    {
        public string PrinterName { get; set; }
        public int NumCopies { get; set; }
        public bool Mirror { get; set; }
        public EPrintQuality PrintQuality { get; set; }
        public string LabelXml { get; set; }
        public ERollSelection RollSelection { get; set; }
        public DymoBitmapDto DymoBitmap { get; set; }
    }
}
