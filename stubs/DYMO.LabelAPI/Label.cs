// Stand-in for the label printing API's label model. Labels are read from and written to the
// stand-in's own plain XML: one Label element with its stock's SKU and orientation, and one child
// element per object, named as its class, with its name, bounds (millimetres) and value.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DYMO.CrossPlatform.Common;
using DYMO.CrossPlatform.Common.ServiceLocator;
using DYMO.LabelAPI.Interfaces;

namespace DYMO.LabelAPI
{
    public abstract class LabelObjectBase : ILabelObject
    {
        public string Name { get; set; }
        public RectangleF Bounds { get; set; }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public void WriteXml(XmlWriter writer)
        {
            var element = new XElement(GetType().Name, new XAttribute("Name", Name ?? ""),
                new XAttribute("Bounds", string.Join(",", new[] { Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height }.Select(v => v.ToString(CultureInfo.InvariantCulture)))));
            WriteValue(element);
            element.WriteTo(writer);
        }

        protected virtual void WriteValue(XElement element)
        {
        }

        protected virtual void ReadValue(XElement element)
        {
        }

        internal static LabelObjectBase ReadXml(XElement element)
        {
            Type type = typeof(LabelObjectBase).Assembly.GetType(typeof(LabelObjectBase).Namespace + "." + element.Name.LocalName);
            if (type == null || type.IsAbstract || !typeof(LabelObjectBase).IsAssignableFrom(type))
            {
                throw new XmlException("Unknown label object: " + element.Name.LocalName);
            }

            var labelObject = (LabelObjectBase)Activator.CreateInstance(type);
            labelObject.Name = (string)element.Attribute("Name");
            float[] bounds = ((string)element.Attribute("Bounds") ?? "0,0,0,0").Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            labelObject.Bounds = new RectangleF(bounds[0], bounds[1], bounds[2], bounds[3]);
            labelObject.ReadValue(element);
            return labelObject;
        }
    }

    public class TextObject : LabelObjectBase, ITextObject
    {
        public DYMOFormattedText FormattedText { get; set; } = new DYMOFormattedText();

        public override object Clone()
        {
            var copy = (TextObject)base.Clone();
            copy.FormattedText = FormattedText.Clone();
            return copy;
        }

        protected override void WriteValue(XElement element)
        {
            element.Add(FormattedText.LineTextSpans.Select(line => new XElement("Line", line.TextSpans.Select(span => new XElement("Span",
                new XAttribute("Font", span.FontInformation.FontName ?? ""),
                new XAttribute("Color", (span.FontInformation.FontBrush as DYMOSolidColorBrush)?.Color.Name ?? DYMOColor.Black.Name),
                span.Text)))));
        }

        protected override void ReadValue(XElement element)
        {
            FormattedText.LineTextSpans.AddRange(element.Elements("Line").Select(line => new LineTextSpan(line.Elements("Span").Select(span => new TextSpan(span.Value,
                new FontInfo { FontName = (string)span.Attribute("Font"), FontBrush = new DYMOSolidColorBrush(new DYMOColor((string)span.Attribute("Color") ?? DYMOColor.Black.Name)) },
                ETextFitMode.None)))));
        }
    }

    public class AddressObject : TextObject
    {
    }

    /// <summary>
    /// An object whose value is the element's text: barcode or QR data, base64 image data, a count.
    /// </summary>
    public abstract class DataObject : LabelObjectBase
    {
        public string Data { get; set; }

        protected override void WriteValue(XElement element)
        {
            element.Value = Data ?? "";
        }

        protected override void ReadValue(XElement element)
        {
            Data = element.Value;
        }
    }

    public class BarcodeObject : DataObject, IBaseBarcodeObject
    {
        public IResolution ResolutionHint { get; set; }
    }

    public class QRCodeObject : BarcodeObject
    {
    }

    public class ImageObject : DataObject
    {
    }

    public class CounterObject : DataObject, IUpdateAfterPrint
    {
    }

    public class ShapeObject : LabelObjectBase
    {
    }

    public class LayoutManager : ILayoutManager
    {
        private readonly List<ILabelObject> _labelObjects = new List<ILabelObject>();

        public IEnumerable<ILabelObject> LabelObjects => _labelObjects;

        public void AddLabelObject(ILabelObject labelObject)
        {
            _labelObjects.Add(labelObject);
        }

        public void RemoveAll()
        {
            _labelObjects.Clear();
        }
    }

    public class ContinuousLayoutManager : LayoutManager, IContinuousLayoutManager
    {
    }

    public class Label : ILabel<ILayoutManager>, IDYMOXMLSerializable
    {
        private ELabelOrientation _orientation;

        public Label(ILabelInfo<IPaperInfo> labelInfo, ELabelOrientation orientation)
        {
            LabelInfo = labelInfo;
            Orientation = orientation;
        }

        public ILayoutManager LayoutManager { get; private set; }
        public ILabelInfo<IPaperInfo> LabelInfo { get; }
        public IPaperInfo PaperInfo => LabelInfo.PaperInfo;

        /// <summary>
        /// Setting it lays the label out anew, with no objects.
        /// </summary>
        public ELabelOrientation Orientation
        {
            get => _orientation;
            set
            {
                _orientation = value;
                LayoutManager = PaperInfo is IContinuousPaperInfo ? new ContinuousLayoutManager() : new LayoutManager();
            }
        }

        public object Clone()
        {
            var copy = new Label(LabelInfo, Orientation);
            foreach (var labelObject in LayoutManager.LabelObjects)
            {
                copy.LayoutManager.AddLabelObject((ILabelObject)labelObject.Clone());
            }

            return copy;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Label");
            writer.WriteAttributeString("Sku", LabelInfo.SKU);
            writer.WriteAttributeString("Orientation", Orientation.ToString());
            foreach (var labelObject in LayoutManager.LabelObjects)
            {
                labelObject.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the first Label element wherever it stands in the document.
        /// </summary>
        internal static Label ReadXml(XDocument document)
        {
            XElement element = document.Descendants("Label").FirstOrDefault() ?? throw new XmlException("The document holds no Label element.");
            string sku = (string)element.Attribute("Sku");
            var labelInfo = LabelInfoFactory.GetLabelInfoBySku(sku) ?? throw new XmlException("Unknown label stock: " + sku);
            var orientation = element.Attribute("Orientation") is XAttribute attribute ? Enum.Parse<ELabelOrientation>(attribute.Value) : labelInfo.PaperInfo.DefaultOrientation;
            var label = new Label(labelInfo, orientation);
            foreach (var child in element.Elements())
            {
                label.LayoutManager.AddLabelObject(LabelObjectBase.ReadXml(child));
            }

            return label;
        }
    }

    public class LabelHelper : ILabelHelper
    {
        public ILabel<ILayoutManager> OpenLabel(XmlReader reader)
        {
            return Label.ReadXml(XDocument.Load(reader));
        }

        public ILabel<ILayoutManager> OpenLabel(string filePath)
        {
            using (XmlReader reader = XmlReader.Create(filePath))
            {
                return OpenLabel(reader);
            }
        }
    }

    public static class SerializationHelper
    {
        public static void Serialize(XmlWriter writer, IDYMOXMLSerializable serializable)
        {
            serializable.WriteXml(writer);
        }
    }

    public static class LabelFactory
    {
        /// <summary>
        /// The renderer lives in the Skia assembly, so it is found through the service locator.
        /// </summary>
        public static ILabelRenderer CreateRenderer(IResolution resolution)
        {
            return ServiceLocator.Instance.CreateTypeFromInterface<ILabelRenderer>(resolution);
        }

        public static ILabel<ILayoutManager> CreateDynamicLabel(IDieCutLabelInfo labelInfo)
        {
            return new Label(labelInfo, labelInfo.PaperInfo.DefaultOrientation);
        }

        /// <summary>
        /// The stand-in keeps the stock's own length whatever length is asked for.
        /// </summary>
        public static ILabel<ILayoutManager> CreateContinuousLabel(IContinuousLabelInfo labelInfo, float length)
        {
            return new Label(labelInfo, labelInfo.PaperInfo.DefaultOrientation);
        }
    }

    public class Resolution : IResolution
    {
        public Resolution() : this(300)
        {
        }

        public Resolution(int dpi)
        {
            Dpi = dpi;
        }

        public int Dpi { get; }
    }

    public class RenderInfo
    {
        public RenderInfo(IDrawingContext drawingContext, bool isPreview, bool isMirrored)
        {
            DrawingContext = drawingContext;
        }

        public IDrawingContext DrawingContext { get; set; }
    }
}
