/*
 * Tests the printer side against the fixed set of named printers that TestSetup.Printer reports:
 * listing and status, discovery events, print jobs, roll status and analytics. TestSetup.Print
 * returns the print call's result together with the written job as an XElement, or null for the
 * job when nothing was printed. The Parameter helper reads the job's settings from there. The
 * tests share one printer object and PrinterFactory.Instance, so those that change analytics
 * settings or environment variables restore them in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrareRel.Enums;
using BrareRel.Implementations;
using BrareRel.Interfaces;
using BrareRel.Model;
using DYMO.LabelAPI;
using DYMO.LabelAPI.Public;
using Xunit;

namespace BrareRel.Tests
{
    public class PrinterTests
    {
        /// <summary>
        /// Gives null when the attribute is missing, and throws NullReferenceException when the job
        /// has no Parameters element.
        /// </summary>
        private static string Parameter(XElement job, string name) => (string)job.Element("Parameters").Attribute(name);

        [Fact]
        public void GetPrinters_DescribesEachStandInPrinter()
        {
            // ToDictionary throws on a repeated name, so this test also requires unique printer
            // names.
            var printers = TestSetup.Printer.GetPrinters().ToDictionary(p => p.Name);

            var twin = printers["Twin 300"];
            Assert.Equal(("Twin Roll 300", true, true, true, false, "LabelWriterPrinter"), (twin.DriverName, twin.IsConnected, twin.IsLocal, twin.IsTwinTurbo, twin.IsAutoCutSupported, twin.PrinterType));
            var tape = printers["Tape 180"];
            Assert.Equal((false, true, "TapePrinter"), (tape.IsTwinTurbo, tape.IsAutoCutSupported, tape.PrinterType));
            Assert.False(printers["Network 300"].IsLocal);
            Assert.False(printers["Offline 300"].IsConnected);
        }

        [Fact]
        public void GetPrinterStatus_FindsByName_UnknownOrEmptyIsNull()
        {
            Assert.Equal("Desk Label 300", TestSetup.Printer.GetPrinterStatus("Desk 300").DriverName);
            Assert.Null(TestSetup.Printer.GetPrinterStatus("Nobody"));
            // An empty name gives null, the same as an unknown one.
            Assert.Null(TestSetup.Printer.GetPrinterStatus(""));
        }

        [Fact]
        public void PrintersFound_IsRaisedForAPrinterThatAppears()
        {
            var printer = TestSetup.Printer;
            string file = Path.Combine(TestSetup.NewFolder(), "printers.xml");
            File.WriteAllText(file, "<Printers><Printer Name=\"Late 300\" Driver=\"Late Label 300\" Family=\"kLabelWriter\" /></Printers>");
            // A nullable bool tells "event not raised" (null) apart from "raised with false".
            // Assert.True(found) needs the handler to have received true.
            bool? found = null;
            printer.PrintersFound += (sender, isNew) => found = isNew;
            // Keeps the previous value, possibly null, so the finally block can put it back after
            // the refresh.
            string shipped = Environment.GetEnvironmentVariable("BRAREREL_PRINTERS");
            try
            {
                Environment.SetEnvironmentVariable("BRAREREL_PRINTERS", file);
                // RefreshPrinters(true) raises PrinterFound only for a printer whose name the
                // factory does not hold yet, so "Late 300" must be new when this runs.
                PrinterFactory.Instance.RefreshPrinters(true);
            }
            finally
            {
                Environment.SetEnvironmentVariable("BRAREREL_PRINTERS", shipped);
            }

            Assert.True(found);
            Assert.Contains(printer.GetPrinters(), p => p.Name == "Late 300");
        }

        [Fact]
        public async Task PrintLabel_WritesTheJobWithEveryParameter()
        {
            var label = TestSetup.NewLabel(TestSetup.LabelXml("BR-1001", TestSetup.TextObject("Text", "Hi")));

            // With roll 1 the job records kRoll1 both as DeviceRoll and as RollSelection, and
            // copies 3 gives Copies "3". Every parameter is written as attribute text, such as
            // "true" or "3".
            var (printed, job) = await TestSetup.Print(p => p.PrintLabel(label, "Twin 300", 3, true, true, 1, true, true));

            Assert.True(printed);
            Assert.Equal(("true", "true", "kRoll1"), ((string)job.Attribute("Activated"), (string)job.Attribute("Deactivated"), (string)job.Attribute("DeviceRoll")));
            Assert.Equal(new[] { "3", "true", "true", "kRoll1", "true", "kPrintQualityBetterThanText", "false" },
                new[] { "Copies", "Collate", "Mirror", "RollSelection", "UseChainMarks", "PrintQuality", "IsDurable" }.Select(n => Parameter(job, n)));
            Assert.Equal("Hi", job.Element("Labels").Descendants("Span").Single().Value);
        }

        [Theory]
        [InlineData(0, -2, "kRoll1GetNextAvailableRoll2", "1")]
        [InlineData(2, 0, "kRoll2", "1")]
        public async Task PrintLabel_MapsRollAndRaisesCopiesBelowOne(int roll, int copies, string expectedRoll, string expectedCopies)
        {
            var label = TestSetup.NewLabel(TestSetup.LabelXml("BR-1001", TestSetup.TextObject("Text", "Hi")));

            var (_, job) = await TestSetup.Print(p => p.PrintLabel(label, "Desk 300", copies, rollSelected: roll));

            Assert.Equal((expectedRoll, expectedCopies, "kPrintQualityText"), (Parameter(job, "RollSelection"), Parameter(job, "Copies"), Parameter(job, "PrintQuality")));
        }

        [Fact]
        public async Task PrintLabel_DurableStockForcesBetterQuality()
        {
            var label = TestSetup.NewLabel(TestSetup.LabelXml("BR-1003", TestSetup.TextObject("Text", "Hi")));

            var (_, job) = await TestSetup.Print(p => p.PrintLabel(label, "Desk 300"));

            // Stock BR-1003 is durable. The job shows IsDurable "true" and better-than-text
            // quality even though the call did not ask for either.
            Assert.Equal(("true", "kPrintQualityBetterThanText"), (Parameter(job, "IsDurable"), Parameter(job, "PrintQuality")));
        }

        [Fact]
        public async Task PrintLabel_TurnsBlackTextOnTapeToLabelBlack()
        {
            var label = TestSetup.NewLabel(TestSetup.LabelXml("BR-2012", TestSetup.TextObject("Black", "a") + TestSetup.TextObject("Red", "b", "Red")));

            var (_, job) = await TestSetup.Print(p => p.PrintLabel(label, "Tape 180"));

            // On the tape printer the span in black becomes LabelBlack, while the red span keeps
            // its colour.
            Assert.Equal(new[] { "LabelBlack", "Red" }, job.Descendants("Span").Select(s => (string)s.Attribute("Color")));

            var counter = TestSetup.NewLabel(TestSetup.LabelXml("BR-2012", "<CounterObject Name=\"Counter\" Bounds=\"1,1,20,6\">1</CounterObject>"));
            // The batch form of PrintLabel also recolours black text. The counter label has no
            // Span, so the only Span in the job is the black one from the second label.
            var (_, batch) = await TestSetup.Print(p => p.PrintLabel(new IDymoLabel[] { counter, TestSetup.NewLabel(TestSetup.LabelXml("BR-2012", TestSetup.TextObject("Black", "a"))) }, "Tape 180"));
            Assert.Equal("LabelBlack", (string)batch.Descendants("Span").Single().Attribute("Color"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task PrintLabel_ExpandsLabelsWithCountersIntoOneLabelPerCopy(bool collate)
        {
            var first = TestSetup.NewLabel();
            var second = TestSetup.NewLabel(TestSetup.LabelXml("BR-1001", TestSetup.TextObject("Text", "Second")));

            // Three copies of two labels. The sample label is the first one, and each label is
            // written once per copy, so the job's Copies is "1" and Labels holds six children.
            var (printed, job) = await TestSetup.Print(p => p.PrintLabel(new IDymoLabel[] { first, second }, "Desk 300", 3, collate));

            Assert.True(printed);
            Assert.Equal("1", Parameter(job, "Copies"));
            // Classifies each printed label by its number of child elements: the single-text
            // second label has one ("B") and the sample has more ("A"). Collated, three copies
            // give ABABAB; uncollated they give AAABBB.
            var order = job.Element("Labels").Elements().Select(l => l.Elements().Count() == 1 ? "B" : "A");
            Assert.Equal(collate ? "ABABAB" : "AAABBB", string.Concat(order));
        }

        [Fact]
        public async Task PrintLabel_RefusesAnUnknownPrinterAndOtherLabels()
        {
            var label = TestSetup.NewLabel();

            // An unknown printer name gives false, and no job is written.
            var (printed, job) = await TestSetup.Print(p => p.PrintLabel(label, "Nobody"));
            Assert.False(printed);
            Assert.Null(job);
            // ForeignLabel is not a DymoLabel, and both PrintLabel and WebPrintLabel refuse it
            // with false.
            Assert.False(await TestSetup.Printer.PrintLabel(new ForeignLabel(), "Desk 300"));
            Assert.False(await TestSetup.Printer.WebPrintLabel(new ForeignLabel(), new WebPrintParameters { PrinterName = "Desk 300" }));
        }

        [Fact]
        public async Task WebPrintLabel_PrintsWithTheWebParameters()
        {
            var label = TestSetup.NewLabel(TestSetup.LabelXml("BR-1001", TestSetup.TextObject("Text", "Web")));
            // NumCopies 2 appears in the job as Copies "2". The bitmap's base64 text is written to
            // the WebBitmap element.
            var parameters = new WebPrintParameters { PrinterName = "Twin 300", NumCopies = 2, Mirror = true, PrintQuality = EPrintQuality.kPrintQualityBetterThanText, RollSelection = ERollSelection.kRoll2, DymoBitmap = new DymoBitmapDto { Base64Image = "AAAA" } };

            var (printed, job) = await TestSetup.Print(p => p.WebPrintLabel(label, parameters));

            Assert.True(printed);
            Assert.Equal(new[] { "2", "true", "kRoll2", "kPrintQualityBetterThanText" }, new[] { "Copies", "Mirror", "RollSelection", "PrintQuality" }.Select(n => Parameter(job, n)));
            Assert.Equal("AAAA", (string)job.Element("WebBitmap").Attribute("Base64Image"));
        }

        [Fact]
        public async Task RollStatus_ValidRollNoRollDisconnectedAndUnsupported()
        {
            var printer = TestSetup.Printer;

            // Of the two printers checked here, only "Status 300" supports roll status.
            // GetRollStatusInPrinter gives null for "Desk 300", which lacks it, and for an unknown
            // name.
            Assert.True(printer.IsRollStatusSupported("Status 300"));
            Assert.False(printer.IsRollStatusSupported("Desk 300"));
            var valid = await printer.GetRollStatusInPrinter("Status 300");
            // The roll in "Status 300" is stock BR-1001, named Address, with 120 labels left.
            Assert.Equal(("BR-1001", "Address", 120, "A valid roll has been detected."), (valid.SKU, valid.Name, valid.LabelsRemaining, valid.RollStatus));
            var noRoll = await printer.GetRollStatusInPrinter("Network 300");
            // The missing roll and the offline printer give different validity values, each with
            // its own status message.
            Assert.Equal((DYMO.LabelAPI.ERollValidity.kRollNotPresent, "Labels roll not detected."), (noRoll.RollValidity, noRoll.RollStatus));
            var offline = await printer.GetRollStatusInPrinter("Offline 300");
            Assert.Equal((DYMO.LabelAPI.ERollValidity.kPrinterNotPresent, "A labels roll is not present in the printer."), (offline.RollValidity, offline.RollStatus));
            Assert.Null(await printer.GetRollStatusInPrinter("Desk 300"));
            Assert.Null(await printer.GetRollStatusInPrinter("Nobody"));
        }

        [Fact]
        public async Task AnalyticsSettingsShowInTheNextPrintJob()
        {
            var label = TestSetup.NewLabel(TestSetup.LabelXml("BR-1001", TestSetup.TextObject("Text", "Hi")));
            // These settings stay on the shared printer and show in the next job's Analytics
            // element. WordAddIn gives AppName "DYMO.Word.AddIn" and EventCategory "Word". The
            // stock BR-1001 gives PaperName "Address", and "Desk 300" gives the driver name "Desk
            // Label 300".
            TestSetup.Printer.SetDataAnalytics(false, "user-7");
            TestSetup.Printer.SetAppSDKName(AppTypeSDK.WordAddIn);
            try
            {
                var (_, job) = await TestSetup.Print(p => p.PrintLabel(label, "Desk 300"));

                var analytics = job.Element("Analytics");
                Assert.Equal(new[] { "user-7", "false", "DYMO.Word.AddIn", "Word", "Address", "Desk Label 300" },
                    new[] { "UniqueUserID", "SendData", "AppName", "EventCategory", "PaperName", "PrinterDriverName" }.Select(n => (string)analytics.Attribute(n)));
            }
            finally
            {
                // Puts back analytics on with no user ID and the WindowsSDK app name, so jobs in
                // later tests do not carry this test's settings.
                TestSetup.Printer.SetDataAnalytics(true, null);
                TestSetup.Printer.SetAppSDKName(AppTypeSDK.WindowsSDK);
            }
        }

        /// <summary>
        /// An IDymoLabel of another type, whose members do nothing and return null or false. The
        /// print tests use it to show that labels not made by DymoLabel are refused.
        /// </summary>
        private class ForeignLabel : IDymoLabel
        {
            public string XMLContent { get; set; }
            public byte[] Preview { get; set; }
            public byte[] GetPreviewLabel() => null;
            public void LoadLabelFromFilePath(string filePath) { }
            public void LoadLabelFromXML(string xmlContent) { }
            public bool UpdateLabelObject(ILabelObject labelObject, string objectValue) => false;
            public bool SetImageFromFilePath(string objectName, string imageFile) => false;
            public bool SetImageFromBase64(string objectName, string base64String) => false;
            public bool Save(string fileName) => false;
            public System.Collections.Generic.IEnumerable<ILabelObject> GetLabelObjects() => null;
            public ILabelObject GetLabelObject(string objName) => null;
        }
    }
}
