/*
 * Checks that App.Init reads the stock files in the folder named by the BRAREREL_CONSUMABLES
 * environment variable, and that an unparsable file is written to Trace instead of making Init
 * throw. Each test reads TestSetup.Printer first and discards the value, so whatever that property
 * sets up is done before Init runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BrareRel.Implementations;
using Xunit;

namespace BrareRel.Tests
{
    public class AppTests
    {
        /// <summary>
        /// The stock's Family is kLabelWriter, so the first test expects it for "Desk 300" and not
        /// for "Tape 180".
        /// </summary>
        private const string CustomStock = "<Stocks><Stock Kind=\"DieCut\" Name=\"CustomShipping\" SKU=\"CU-1\" MetricName=\"54 mm x 101 mm\" EnglishName=\"2-1/8 in x 4 in\" LongName=\"Custom shipping\" PaperName=\"Shipping\" Width=\"101\" Height=\"54\" Orientation=\"Landscape\" SearchTerms=\"shipping\" Material=\"Paper\" Family=\"kLabelWriter\" /></Stocks>";

        [Fact]
        public void Init_LoadsDownloadedCustomStocksForTheirPrinterFamily()
        {
            _ = TestSetup.Printer;
            string folder = TestSetup.NewFolder();
            File.WriteAllText(Path.Combine(folder, "custom.xml"), CustomStock);
            Environment.SetEnvironmentVariable("BRAREREL_CONSUMABLES", folder);

            App.Init();

            var label = TestSetup.NewLabel();
            // Single throws unless exactly one stock has this name, so the loaded stock must
            // appear once.
            var custom = label.GetConsumablesByPrintName("Desk 300").Single(c => c.Name == "CustomShipping");
            Assert.Equal("CU-1", custom.Sku);
            Assert.DoesNotContain(label.GetConsumablesByPrintName("Tape 180"), c => c.Name == "CustomShipping");
        }

        [Fact]
        public void Init_TracesAMalformedStockFileInsteadOfThrowing()
        {
            _ = TestSetup.Printer;
            string folder = TestSetup.NewFolder();
            // The document is cut off inside a tag, so loading it as XML fails with an
            // XmlException.
            File.WriteAllText(Path.Combine(folder, "broken.xml"), "<Stocks><Stock");
            Environment.SetEnvironmentVariable("BRAREREL_CONSUMABLES", folder);
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                App.Init();
                // Flushes the listeners, so the trace text is in the StringWriter before the
                // assertion reads it.
                Trace.Flush();
            }
            finally
            {
                // Removing the listener stops it from collecting output after this test. Clearing
                // the variable keeps later Init calls from reading the broken file.
                Trace.Listeners.Remove(listener);
                Environment.SetEnvironmentVariable("BRAREREL_CONSUMABLES", null);
            }

            Assert.Contains("XmlException", writer.ToString());
        }
    }
}
