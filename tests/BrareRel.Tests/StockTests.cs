/*
 * Tests of stock handling on a loaded label: finding a printer family's stocks, moving a design
 * onto another stock, rendering the PNG preview, choosing span fonts and reporting printer type
 * and vertical state. Each test gets a fresh label from TestSetup.NewLabel, built from the sample
 * file or from inline XML. Preview sizes are checked by decoding the PNG with SkiaSharp.
 */
using System.Linq;
using System.Xml.Linq;
using BrareRel.Model;
using DYMO.CrossPlatform.Common.Interfaces;
using DYMO.CrossPlatform.Common.ServiceLocator;
using SkiaSharp;
using Xunit;

namespace BrareRel.Tests
{
    public class StockTests
    {
        /// <summary>
        /// Decodes the PNG bytes and returns the pixel size; the using block disposes the bitmap
        /// after the size is read.
        /// </summary>
        private static (int Width, int Height) Size(byte[] png)
        {
            using (var bitmap = SKBitmap.Decode(png))
            {
                return (bitmap.Width, bitmap.Height);
            }
        }

        [Fact]
        public void GetConsumablesByPrintName_ListsTheStocksOfThePrintersFamily()
        {
            // The discard keeps only the side effect of reading the shared printer instance before
            // any stock is listed.
            _ = TestSetup.Printer;
            var label = TestSetup.NewLabel();

            // Single fails the test if the family has no "Address" stock or more than one.
            var address = label.GetConsumablesByPrintName("Desk 300").Single(c => c.Name == "Address");
            Assert.Equal(("BR-1001", "28 mm x 89 mm", "1-1/8 in x 3-1/2 in", "Address labels, white", "Address"),
                (address.Sku, address.MetricName, address.InchName, address.LongName, address.PaperName));
            // Sorting makes the check independent of the order in which the stocks come back.
            Assert.Equal(new[] { "Tape12", "Tape24" }, label.GetConsumablesByPrintName("Tape 180").Select(c => c.Name).OrderBy(n => n));
            // An unknown printer name gives an empty sequence, not null or an exception.
            Assert.Empty(label.GetConsumablesByPrintName("Nobody"));
        }

        /// <summary>
        /// Each row gives the target stock, the Sku it must write and the preview's width and
        /// height in pixels.
        /// </summary>
        [Theory]
        [InlineData("MultiPurpose", "BR-1002", 295, 638)]
        [InlineData("Tape12", "BR-2012", 1181, 142)]
        public void UpdateLabelWithLabelType_MovesTheDesignOntoTheStock(string stock, string sku, int width, int height)
        {
            var label = TestSetup.NewLabel();

            var moved = label.UpdateLabelWithLabelType(label.XMLContent, stock);

            var xml = XElement.Parse(moved.XML);
            Assert.Equal(sku, (string)xml.Attribute("Sku"));
            // The moved XML must keep every object, by name and in the same order, as the direct
            // children of its root.
            Assert.Equal(label.GetLabelObjects().Select(o => o.Name), xml.Elements().Select(e => (string)e.Attribute("Name")));
            Assert.Equal((width, height), Size(moved.Preview));
        }

        [Fact]
        public void UpdateLabelWithDayOfTheWeekLabelType_GivesTheDesignsXmlAndPreview()
        {
            var label = TestSetup.NewLabel();

            var day = label.UpdateLabelWithDayOfTheWeekLabelType(label.XMLContent, "Address");

            Assert.Equal("BR-1001", (string)XElement.Parse(day.XML).Attribute("Sku"));
            Assert.Equal((1051, 331), Size(day.Preview));
        }

        [Fact]
        public void GetPreviewLabel_IsAPngOfTheStockAndOrientation_ThatShowsTheText()
        {
            var label = TestSetup.NewLabel();
            // A new instance with nothing loaded has no preview.
            Assert.Null(((Implementations.DymoLabel)Implementations.DymoLabel.LabelSharedInstance).GetNewLabelInstance().GetPreviewLabel());

            byte[] before = label.GetPreviewLabel();
            Assert.Equal((1051, 331), Size(before));
            // The preview is stored in Preview as the very same array that is returned.
            Assert.Same(before, label.Preview);

            label.UpdateLabelObject(label.GetLabelObject("Text"), "Changed");
            // Changing the text must change the PNG bytes.
            Assert.NotEqual(before, label.GetPreviewLabel());

            label.SetLayout(true);
            // Portrait swaps the landscape 1051 x 331 preview to 331 x 1051.
            Assert.Equal((331, 1051), Size(label.GetPreviewLabel()));
        }

        [Fact]
        public void UpdateFirstTextObject_AppliesTheSpanFontRules()
        {
            var label = TestSetup.NewLabel();
            string native = ServiceLocator.Instance.CreateTypeFromInterface<IFontFamilyProvider>().GetDefaultFontFamily("en");
            // The three spans cover an empty font name, a font name equal to the language code
            // passed below, and an explicit font.
            var text = new FormattedText { TextSpans = new[] { new TextSpan { FontName = "", Text = "a" }, new TextSpan { FontName = "en", Text = "b" }, new TextSpan { FontName = "Mono", Text = "c" } } };

            label.UpdateFirstTextObject(text, out string printerType, out bool isVertical, "en");

            var spans = XElement.Parse(label.XMLContent).Descendants("TextObject").Single().Descendants("Span");
            // An empty name becomes "DejaVu Serif", "en" becomes the provider's default family for
            // "en", and "Mono" stays as it is.
            Assert.Equal(new[] { ("a", "DejaVu Serif"), ("b", native), ("c", "Mono") }, spans.Select(s => (s.Value, (string)s.Attribute("Font"))));
            Assert.Equal(("LabelWriterPrinter", false), (printerType, isVertical));
        }

        /// <summary>
        /// The same Sku, BR-1002, reports vertical in Landscape but not in Portrait, so the result
        /// depends on both stock and orientation.
        /// </summary>
        [Theory]
        [InlineData("BR-1001", "Portrait", "LabelWriterPrinter", true)]
        [InlineData("BR-1002", "Landscape", "LabelWriterPrinter", true)]
        [InlineData("BR-1002", "Portrait", "LabelWriterPrinter", false)]
        [InlineData("BR-2012", "Landscape", "TapePrinter", false)]
        public void UpdateFirstTextObject_ReportsPrinterTypeAndVerticalFromTheStock(string sku, string orientation, string expectedType, bool expectedVertical)
        {
            var label = TestSetup.NewLabel(TestSetup.LabelXml(sku, TestSetup.TextObject("Text", "x"), orientation));

            // With null text only the printer type and vertical state are read back.
            label.UpdateFirstTextObject(null, out string printerType, out bool isVertical);

            Assert.Equal((expectedType, expectedVertical), (printerType, isVertical));
        }

        [Fact]
        public void SetLayout_TurnsTheLabelAndKeepsEachObjectOnce()
        {
            var label = TestSetup.NewLabel();
            var names = label.GetLabelObjects().Select(o => o.Name).ToList();

            label.SetLayout(true);
            // The Label element sits as a child of the XMLContent root.
            Assert.Equal("Portrait", (string)XElement.Parse(label.XMLContent).Element("Label").Attribute("Orientation"));
            label.UpdateFirstTextObject(null, out _, out bool isVertical);

            Assert.True(isVertical);
            // The same names in the same order show that no object was dropped or duplicated by
            // the turn.
            Assert.Equal(names, label.GetLabelObjects().Select(o => o.Name));
        }
    }
}
