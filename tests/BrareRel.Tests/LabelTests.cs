/*
 * Tests DymoLabel through IDymoLabel: loading from a file and from XML text, finding objects by
 * name, updating their values, setting images, and saving and reloading. Labels come from
 * TestSetup.NewLabel, either with the sample label or with XML given by the test. The Object
 * helper parses the label's XMLContent again, so the asserts check the stored XML itself and not
 * values reported by the label API.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using BrareRel.Implementations;
using BrareRel.Interfaces;
using Xunit;

namespace BrareRel.Tests
{
    public class LabelTests
    {
        // A 1x1 PNG.
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

        /// <summary>
        /// Returns the first element at any depth whose Name attribute equals name exactly, so the
        /// match is case-sensitive, unlike GetLabelObject. First throws InvalidOperationException
        /// when nothing matches.
        /// </summary>
        private static XElement Object(IDymoLabel label, string name)
        {
            return XElement.Parse(label.XMLContent).Descendants().First(e => (string)e.Attribute("Name") == name);
        }

        [Fact]
        public void LoadsFromFileAndFromXmlText_ListingObjectsWithTheirTypes()
        {
            var fromFile = TestSetup.NewLabel();
            var fromXml = TestSetup.NewLabel(File.ReadAllText(TestSetup.SampleFile));

            // Assert.Equal compares the two sequences in order, so the objects must be listed in
            // the sample's order, not only with these types.
            var expected = new[] { TypeObject.TextObject, TypeObject.AddressObject, TypeObject.CounterObject, TypeObject.BarcodeObject, TypeObject.QRCodeObject, TypeObject.ImageObject, TypeObject.ShapeObject };
            Assert.Equal(expected, fromFile.GetLabelObjects().Select(o => o.Type));
            Assert.Equal(fromFile.GetLabelObjects().Select(o => o.Name), fromXml.GetLabelObjects().Select(o => o.Name));
            Assert.Equal("BR-1001", fromXml.GetLabelSku());
        }

        [Fact]
        public void MalformedXmlThrows()
        {
            // ThrowsAny accepts XmlException or any type derived from it.
            Assert.ThrowsAny<XmlException>(() => TestSetup.NewLabel("<Label Sku=\"BR-1001\"><TextObject"));
        }

        [Fact]
        public void GetLabelObject_IgnoresCase_AndUnknownIsNull()
        {
            var label = TestSetup.NewLabel();

            // "bARCODE" finds the object named "Barcode", so the lookup ignores case while the
            // result keeps the stored name.
            var barcode = label.GetLabelObject("bARCODE");
            Assert.Equal(("Barcode", TypeObject.BarcodeObject), (barcode.Name, barcode.Type));
            Assert.Null(label.GetLabelObject("Nothing"));
        }

        [Fact]
        public void UpdateLabelObject_SetsTextKeepingTheFirstFont_DataAndImage()
        {
            var label = TestSetup.NewLabel();

            Assert.True(label.UpdateLabelObject(label.GetLabelObject("text"), "Bye"));
            Assert.True(label.UpdateLabelObject(label.GetLabelObject("Address"), "2 High Street"));
            Assert.True(label.UpdateLabelObject(label.GetLabelObject("QR"), "qr-data"));
            Assert.True(label.UpdateLabelObject(label.GetLabelObject("Logo"), Png));

            // Single requires the updated text object to hold exactly one Span. The test expects
            // the new text "Bye" in that span with the font "DejaVu Serif" kept.
            var span = Object(label, "Text").Descendants("Span").Single();
            Assert.Equal(("Bye", "DejaVu Serif"), (span.Value, (string)span.Attribute("Font")));
            Assert.Equal("2 High Street", Object(label, "Address").Value);
            Assert.Equal("qr-data", Object(label, "QR").Value);
            Assert.Equal(Png, Object(label, "Logo").Value);
        }

        [Fact]
        public void UpdateLabelObject_ReturnsFalseWithoutATarget()
        {
            var label = TestSetup.NewLabel();
            // A new instance made from the shared label has no content. Updating it with an object
            // taken from another label gives false.
            var empty = ((DymoLabel)DymoLabel.LabelSharedInstance).GetNewLabelInstance();

            Assert.False(empty.UpdateLabelObject(label.GetLabelObject("Text"), "x"));
            Assert.False(label.UpdateLabelObject(null, "x"));
            // An object named "Other" that exists only in a second label is not found in this one,
            // so the update is refused.
            var unknown = TestSetup.NewLabel(TestSetup.LabelXml("BR-1001", TestSetup.TextObject("Other", "x"))).GetLabelObject("Other");
            Assert.False(label.UpdateLabelObject(unknown, "x"));
            Assert.False(label.UpdateLabelObject(label.GetLabelObject("Box"), "x"));
            // Text that is not valid base64 is refused for the image object "Logo".
            Assert.False(label.UpdateLabelObject(label.GetLabelObject("Logo"), "not base64!"));
        }

        [Fact]
        public void SetsImagesFromFileAndBase64_RefusingInvalidBase64AndOtherObjects()
        {
            var label = TestSetup.NewLabel();
            string file = Path.Combine(TestSetup.NewFolder(), "logo.png");
            File.WriteAllBytes(file, Convert.FromBase64String(Png));

            // The PNG bytes written to the file come back from the label as the same base64 text,
            // so the file's bytes are stored base64-encoded.
            Assert.True(label.SetImageFromFilePath("Logo", file));
            Assert.Equal(Png, Object(label, "Logo").Value);
            Assert.False(label.SetImageFromFilePath("Text", file));

            // "AAAA" is valid base64 (four characters) and is stored as given. "%%%" is refused.
            // Both image setters refuse objects that are not images, such as Text and Barcode.
            Assert.True(label.SetImageFromBase64("Logo", "AAAA"));
            Assert.Equal("AAAA", Object(label, "Logo").Value);
            Assert.False(label.SetImageFromBase64("Logo", "%%%"));
            Assert.False(label.SetImageFromBase64("Barcode", "AAAA"));
        }

        [Fact]
        public void Save_WritesALabelThatLoadsBackWithTheSameObjectsValuesAndData()
        {
            var label = TestSetup.NewLabel(File.ReadAllText(TestSetup.SampleFile));
            label.UpdateLabelObject(label.GetLabelObject("Barcode"), "999");
            // The value holds &, < and >, so the saved XML must escape them and loading must
            // restore them, as the assert on the Address value checks.
            label.UpdateLabelObject(label.GetLabelObject("Address"), "A&B <1>");
            string file = Path.Combine(TestSetup.NewFolder(), "saved.label");

            Assert.True(label.Save(file));

            // LoadLabelFromFilePath replaces the content of a label that already holds the sample.
            var loaded = TestSetup.NewLabel();
            loaded.LoadLabelFromFilePath(file);
            Assert.Equal(label.GetLabelObjects().Select(o => (o.Name, o.Type)), loaded.GetLabelObjects().Select(o => (o.Name, o.Type)));
            var saved = XElement.Parse(loaded.XMLContent);
            Assert.Equal("999", Object(loaded, "Barcode").Value);
            Assert.Equal("Hello world", Object(loaded, "Text").Value);
            Assert.Equal("A&B <1>", Object(loaded, "Address").Value);
            // Save keeps more than the objects: the LabelApplication element and a DataTable with
            // a single Cell "Ann" must survive the round trip.
            Assert.Equal("Blank", saved.Element("LabelApplication").Value);
            Assert.Equal("Ann", saved.Element("DataTable").Descendants("Cell").Single().Value);
        }
    }
}
