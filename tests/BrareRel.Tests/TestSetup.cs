/*
 * Helpers that start the library once per test run and build labels, label XML and spool folders
 * for the tests. The assembly attribute turns off parallel runs, because the tests share
 * environment variables and the library's shared instances. Print points the spool at a new folder
 * on each call and reads back the job file the print wrote there.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrareRel.Implementations;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrareRel.Tests
{
    /// <summary>
    /// Starts the library once, as a host does, with the stand-in printers file.
    /// </summary>
    internal static class TestSetup
    {
        /// <summary>
        /// Runs once, before the first use of any member, so the printers path is set before
        /// App.Init runs.
        /// </summary>
        static TestSetup()
        {
            Environment.SetEnvironmentVariable("BRAREREL_PRINTERS", Path.Combine(AppContext.BaseDirectory, "printers.xml"));
            App.Init();
        }

        public static string SampleFile => Path.Combine(AppContext.BaseDirectory, "Data", "Sample.label");

        public static DymoPrinter Printer => (DymoPrinter)DymoPrinter.Instance;

        /// <summary>
        /// Without XML the sample file is loaded; otherwise the given XML is loaded.
        /// </summary>
        public static DymoLabel NewLabel(string xml = null)
        {
            var label = (DymoLabel)((DymoLabel)DymoLabel.LabelSharedInstance).GetNewLabelInstance();
            if (xml == null)
                label.LoadLabelFromFilePath(SampleFile);
            else
                label.LoadLabelFromXML(xml);
            return label;
        }

        public static string LabelXml(string sku, string objects, string orientation = "Landscape")
        {
            // Values are inserted as they are, so they must already be valid attribute and element
            // text.
            return $"<Label Sku=\"{sku}\" Orientation=\"{orientation}\">{objects}</Label>";
        }

        public static string TextObject(string name, string text, string color = "Black")
        {
            // Every text object gets fixed bounds and a DejaVu Sans span.
            return $"<TextObject Name=\"{name}\" Bounds=\"1,1,40,8\"><Line><Span Font=\"DejaVu Sans\" Color=\"{color}\">{text}</Span></Line></TextObject>";
        }

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, so each call gets its own empty
            // folder.
            string folder = Path.Combine(Path.GetTempPath(), "brarerel-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs a print into a fresh spool folder and returns the job file it wrote, or null.
        /// </summary>
        public static async Task<(bool Printed, XElement Job)> Print(Func<DymoPrinter, Task<bool>> print)
        {
            string spool = NewFolder();
            // The variable keeps this folder after the call until the next Print sets it again.
            Environment.SetEnvironmentVariable("BRAREREL_SPOOL", spool);
            bool printed = await print(Printer);
            // Null when nothing was written; more than one file throws.
            var file = Directory.GetFiles(spool).SingleOrDefault();
            return (printed, file == null ? null : XElement.Load(file));
        }
    }
}
