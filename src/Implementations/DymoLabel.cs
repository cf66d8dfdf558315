/*
 * Wraps one label, held in _instanceLabel, so callers can load it from XML or a file, list and
 * edit its text, barcode and image objects, move it to other stock or orientation, render PNG
 * previews and save it. Every successful edit calls UpdateXMLContent, which rebuilds XMLContent
 * from the live label so Save writes the current state. A load method must run first, because
 * several members read _instanceLabel without a null check. LabelSharedInstance gives one shared
 * object to all callers, while GetNewLabelInstance gives an independent one with its own label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using DYMO.CrossPlatform.Common;
using DYMO.CrossPlatform.Common.Helpers;
using DYMO.CrossPlatform.Common.Interfaces;
using DYMO.LabelAPI;
using DYMO.LabelAPI.Interfaces;
using DYMO.LabelAPI.Public;
using DYMO.LabelAPI.Skia;
using DYMO.CrossPlatform.Common.ServiceLocator;
using SkiaSharp;
using BrareRel.Interfaces;
using BrareRel.Model;
using ILabelObject = BrareRel.Interfaces.ILabelObject;

namespace BrareRel.Implementations
{
    public class DymoLabel : IDymoLabel
    {
        /// <summary>
        /// The current label. The load methods and UpdateLabelWithLabelType replace it, and every
        /// edit works on it in place.
        /// </summary>
        internal ILabel<ILayoutManager> _instanceLabel;
        private IFontFamilyProvider _provider;

        /// <summary>
        /// Resolved from the locator on first use and reused after that. Only UpdateFirstTextObject
        /// needs it.
        /// </summary>
        private IFontFamilyProvider Provider
        {
            get
            {
                if (_provider == null)
                {
                    _provider = ServiceLocator.Instance.CreateTypeFromInterface<IFontFamilyProvider>();
                }

                return _provider;
            }
        }

        /// <summary>
        /// The DesktopLabel XML for the current label. Loads set it first, and UpdateXMLContent
        /// then rewrites it in normalized form.
        /// </summary>
        public string XMLContent
        {
            get; set;
        }

        /// <summary>
        /// Holds the last PNG from GetPreviewLabel. The label-type methods return their previews
        /// without storing them here.
        /// </summary>
        public byte[] Preview { get; set; }
        private static IDymoLabel _labelSharedInstance; 

        /// <summary>
        /// Each read builds a fresh object, so two reads never share a loaded label.
        /// </summary>
        [Obsolete("Instance property is deprecated. Please utilize LabelSharedInstance property or GetNewLabelInstance method instead.")]
        public static IDymoLabel Instance => new DymoLabel();

        /// <summary>
        /// Created on the first read and returned on every later read, so a label loaded through it
        /// is visible to every caller.
        /// </summary>
        public static IDymoLabel LabelSharedInstance
        {
            get
            {
                if(_labelSharedInstance == null)
                {
                    _labelSharedInstance = new DymoLabel();
                }

                return _labelSharedInstance;
            }
        }
        

        private DymoLabel()
        {

        }

        /// <summary>
        /// The new instance starts with no label, so a load method must run before it is used.
        /// </summary>
        public IDymoLabel GetNewLabelInstance ()
        {
            return new DymoLabel();
        }

        /// <summary>
        /// Renders the given label at the default Resolution into a Skia bitmap from the bitmap
        /// factory, then encodes it as PNG bytes. The factory's result must be a SkiaDYMOBitmap,
        /// because the cast feeds straight into .SkiaBitmap.
        /// </summary>
        private byte [] CreateBitmapSourceFromLabel(ILabel<ILayoutManager> label)
        {
            IResolution res = new Resolution();

            RenderInfo renderinfo = new RenderInfo(null, true, false);

            byte[] bitmapBytes = null;

            using SKBitmap bitmap = (ServiceLocator.Instance.CreateTypeFromInterface<IBitmapFactory>().Create(label, res, false, false) as SkiaDYMOBitmap).SkiaBitmap;
            using SKCanvas dc = new SKCanvas(bitmap);
            ILabelRenderer labelrenderer = LabelFactory.CreateRenderer(res);
            labelrenderer.Label = label;

            // Clearing to transparent first keeps any area the renderer does not paint transparent
            // in the PNG.
            dc.Clear(SKColors.Transparent);

            renderinfo.DrawingContext = SkiaDrawingContextFactory.CreateDrawingContext(dc, res, true, true);
            labelrenderer.Render(label, renderinfo);

            using (SKImage image = SKImage.FromBitmap(bitmap))
            {
                using (SKData data = image.Encode(SKEncodedImageFormat.Png, 80))
                {
                    bitmapBytes = data.ToArray();
                }
            }

            return bitmapBytes;
        }

        /// <summary>
        /// When OpenLabel returns null, _instanceLabel becomes null and XMLContent keeps the text
        /// of the previously loaded label.
        /// </summary>
        public void LoadLabelFromXML(string xmlContent)
        {
            ILabelHelper labelHelper = ServiceLocator.Instance.CreateTypeFromInterface <ILabelHelper>();

            using (XmlReader reader = XmlReader.Create(new StringReader(xmlContent)))
            {
                _instanceLabel = labelHelper.OpenLabel(reader);
                if (_instanceLabel != null)
                {
                    XMLContent = xmlContent;
                    UpdateXMLContent();
                }
            }
        }

        /// <summary>
        /// The file is read twice: once by the label helper to build the label, and once as plain
        /// XML with no resolver to capture its text for XMLContent.
        /// </summary>
        public void LoadLabelFromFilePath(string filePath)
        {
            ILabelHelper labelHelper = ServiceLocator.Instance.CreateTypeFromInterface<ILabelHelper>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            _instanceLabel = labelHelper.OpenLabel(filePath);
            doc.Load(filePath);
            XMLContent = doc.InnerXml;
            UpdateXMLContent();
        }

        /// <summary>
        /// Builds a new list of name and type pairs, one for each object in layout order, so later
        /// edits do not change the returned list.
        /// </summary>
        public IEnumerable<ILabelObject> GetLabelObjects()
        {
            return _instanceLabel.LayoutManager.LabelObjects.Select(s => new Model.LabelObject { Name = s.Name, Type = GetLabelObjectType(s.GetType().Name) }).ToList();
        }

        /// <summary>
        /// A class name equal to a TypeObject member name parses to that member; any other name,
        /// such as "Foo", gives None.
        /// </summary>
        public TypeObject GetLabelObjectType(string objectType)
        {
            TypeObject typeObj;

            if (!Enum.TryParse(objectType, out typeObj))
                typeObj = TypeObject.None;

            return typeObj;
        }

        /// <summary>
        /// Matches names case-insensitively and takes the first hit, so "TEXT" finds an object
        /// named "Text". A null or empty name, or no match, returns null. A class name that fails
        /// to parse leaves the type at TypeObject's default value.
        /// </summary>
        public ILabelObject GetLabelObject(string objName)
        {
            Model.LabelObject labelObj = null;

            if (!string.IsNullOrEmpty(objName))
            {
                var labelObject = _instanceLabel.LayoutManager.LabelObjects.FirstOrDefault(f => f.Name.ToLower() == objName.ToLower());
                if(labelObject != null)
                {
                    TypeObject typeObj;

                    Enum.TryParse(labelObject.GetType().Name, out typeObj);

                    labelObj = new Model.LabelObject { Name = labelObject.Name, Type = typeObj };
                }
            }

            return labelObj;
        }

        /// <summary>
        /// Returns null and leaves Preview unchanged when no label is loaded.
        /// </summary>
        public byte[] GetPreviewLabel()
        {
            byte[] returnBitmap = null;

            if(_instanceLabel != null)
                returnBitmap = Preview = CreateBitmapSourceFromLabel(_instanceLabel);

            return returnBitmap;
        }

        /// <summary>
        /// Returns false when no label is loaded, labelObject is null, no object has that name, or
        /// the object is not text, barcode or image.
        /// </summary>
        public bool UpdateLabelObject(ILabelObject labelObject, string objectValue)
        {
            bool result = false;

            if (_instanceLabel != null && labelObject != null)
            {
                // Found by name as GetLabelObject finds it, ignoring case.
                var labelObj = _instanceLabel.LayoutManager.LabelObjects.FirstOrDefault(f => f.Name.ToLower() == labelObject.Name.ToLower());

                if (labelObj is ITextObject textObj)
                {
                    // The new text replaces every span and keeps the first span's font.
                    var textSpanOrigin = textObj.FormattedText.FirstLineTextSpans.FirstSpan;
                    textObj.FormattedText.LineTextSpans.Clear();
                    textObj.FormattedText.LineTextSpans.Add(new LineTextSpan(new DYMO.LabelAPI.TextSpan(objectValue, textSpanOrigin.FontInformation, textSpanOrigin.FitMode)));
                    result = true;
                }
                else if (labelObj is BarcodeObject barcodeObj)
                {
                    // The string is stored as given, with no check against the barcode's format.
                    barcodeObj.Data = objectValue;
                    result = true;
                }
                else if (labelObj is ImageObject)
                {
                    // Base64 image data is checked and stored as SetImageFromBase64 does, which
                    // also brings XMLContent up to date.
                    return SetImageFromBase64(labelObj.Name, objectValue);
                }

                // Only a successful text or barcode change reaches here with result true, so a
                // failed call leaves XMLContent untouched.
                if (result)
                    UpdateXMLContent();
            }

            return result;
        }

        /// <summary>
        /// Unlike GetLabelObject, the name must match exactly, case included, and the type check
        /// compares the runtime class name with "ImageObject". Errors from reading the file are not
        /// caught and pass to the caller.
        /// </summary>
        public bool SetImageFromFilePath(string objectName, string imageFile)
        {
            bool result = false;

            if (_instanceLabel != null)
            {
                var labelObj = _instanceLabel.LayoutManager.LabelObjects.FirstOrDefault(o => o.Name == objectName);
                if (labelObj != null && labelObj.GetType().Name == "ImageObject")
                {
                    var imageBytes = File.ReadAllBytes(imageFile);

                    if (imageBytes != null)
                    {
                        ((ImageObject)labelObj).Data = Convert.ToBase64String(imageBytes);
                        result = true;
                        UpdateXMLContent();
                    }
                }
            }

            return result;
        }

        public bool SetImageFromBase64(string objectName, string base64String)
        {
            bool result = false;

            if (_instanceLabel != null)
            {
                var labelObj = _instanceLabel.LayoutManager.LabelObjects.FirstOrDefault(o => o.Name == objectName);
                // Accepts only base64 characters followed by at most two '=' signs. For example,
                // "QUJD" passes and "QU JD" fails on the space. Length is not checked, so an empty
                // string matches.
                if (labelObj != null && labelObj.GetType().Name == "ImageObject" && Regex.IsMatch(base64String, "^[a-zA-Z0-9\\+/]*={0,2}$"))
                {
                    ((ImageObject)labelObj).Data = base64String;
                    result = true;
                    UpdateXMLContent();
                }
            }

            return result;
        }

        /// <summary>
        /// Requires XMLContent to be non-null, because it reads the old XML for parts the label
        /// serializer does not write. The new document holds an XML declaration and a DesktopLabel
        /// root (Version 1) containing the serialized label, then LabelApplication, then DataTable.
        /// </summary>
        private void UpdateXMLContent()
        {
            using (XmlReader tempReader = XmlReader.Create(new StringReader(XMLContent), new XmlReaderSettings { IgnoreWhitespace = true }))
            {
                XmlDocument doc = new XmlDocument();
                XmlNode docNode = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                doc.AppendChild(docNode);

                using (XmlWriter writer = doc.CreateNavigator().AppendChild())
                {
                    writer.WriteStartElement("DesktopLabel");
                    writer.WriteAttributeString("Version", "1");

                    SerializationHelper.Serialize(writer, (IDYMOXMLSerializable)_instanceLabel);

                    // If no LabelApplication exists, the reader ends at end of file with an empty
                    // Name, so LabelApplication becomes "Blank" and DataTable gets empty Columns
                    // and Rows.
                    tempReader.ReadToFollowing("LabelApplication");
                    var labelApplication = !string.IsNullOrEmpty(tempReader.Name) ? tempReader.ReadElementContentAsString() : "Blank";
                    writer.WriteElementString("LabelApplication", labelApplication);

                    // After ReadElementContentAsString, the reader sits on the next node with
                    // whitespace skipped. That node is expected to be DataTable, and its inner XML
                    // is carried over.
                    var dataTable = !string.IsNullOrEmpty(tempReader.Name) ? tempReader.ReadInnerXml() : "<Columns></Columns><Rows></Rows>";
                    // The inner XML of DataTable is written as markup, so no text value is escaped
                    // or unescaped along with it.
                    writer.WriteStartElement("DataTable");
                    // Fragment conformance is needed because the inner XML has several sibling
                    // roots, such as "<Columns></Columns><Rows></Rows>".
                    using (XmlReader dataTableReader = XmlReader.Create(new StringReader(dataTable), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                    {
                        writer.WriteNode(dataTableReader, false);
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                // The result includes the XML declaration added above.
                XMLContent = doc.InnerXml;
            }
        }

        public bool Save(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Throws if XMLContent is null, meaning no label has been loaded; it never returns
            // false.
            doc.LoadXml(XMLContent);
            doc.Save(fileName);

            return true;
        }

        /// <summary>
        /// Each label info for the printer becomes one Consumable. DisplayName and Preview keep
        /// their constructor values, an empty string and null.
        /// </summary>
        public IEnumerable<IConsumable> GetConsumablesByPrintName(string printerName)
        {
            var listLabelInfo = LabelInfoFactory.GetRegionableLabelInfosForPrinter(printerName);

            return listLabelInfo.Select(l => new Model.Consumable { Name = l.Name, Sku = l.SKU, MetricName = l.MetricName, InchName = l.EnglishName, LongName = l.LongName, PaperName = l.PaperInfo.Name, SearchTerm = l.SearchTerms}).ToList();
        }

        /// <summary>
        /// Loads labelXml, which replaces the current label, then rebuilds its objects on the stock
        /// named by labelName. Die-cut stock gets a dynamic label; any other info is treated as
        /// continuous. labelXml must load, because Clone is called on _instanceLabel with no null
        /// check.
        /// </summary>
        public IConsumable UpdateLabelWithLabelType(string labelXml, string labelName)
        {
            IConsumable newConsumable = new Consumable();

            LoadLabelFromXML(labelXml);
            ILabel<ILayoutManager> currentLabel = _instanceLabel.Clone() as ILabel<ILayoutManager>;
            ILabel<ILayoutManager> labelToCreate;
            ILabelInfo<IPaperInfo> labelInfo = LabelInfoFactory.GetLabelInfoByName(labelName);

            if (labelInfo is DieCutLabelInfo)
            {
                labelToCreate = LabelFactory.CreateDynamicLabel(labelInfo as IDieCutLabelInfo);
            }
            else
            {
                labelToCreate = LabelFactory.CreateContinuousLabel(labelInfo as IContinuousLabelInfo, 1f);
            }

            // Removes whatever objects the factory placed on the new label, so it holds only the
            // copied ones.
            labelToCreate.LayoutManager.RemoveAll();

            // Objects come from the clone, so the label that was just loaded is not modified.
            foreach (var item in currentLabel.LayoutManager.LabelObjects)
            {
                labelToCreate.LayoutManager.AddLabelObject(item);
            }

            _instanceLabel = labelToCreate;
            UpdateXMLContent();

            byte [] imgBytes = CreateBitmapSourceFromLabel(labelToCreate);

            // Raw serialization only, with no DesktopLabel wrapper; XMLContent above holds the
            // wrapped label on the new stock.
            newConsumable.XML = SerializeLabel();
            newConsumable.Preview = imgBytes;

            return newConsumable;
        }

        /// <summary>
        /// The label stays on the stock given in labelXml. Only its raw serialization and a preview
        /// are produced.
        /// </summary>
        public IConsumable UpdateLabelWithDayOfTheWeekLabelType(string labelXml, string labelName)
        {
            Model.Consumable newConsumable = new Model.Consumable();

            LoadLabelFromXML(labelXml);
            byte[] imgBytes = CreateBitmapSourceFromLabel(_instanceLabel);

            newConsumable.XML = SerializeLabel();
            newConsumable.Preview = imgBytes;

            return newConsumable;
        }

        /// <summary>
        /// Replaces the text of the first object whose name contains "text", ignoring case, or else
        /// the first whose name contains "address". Both out values are computed even when no text
        /// changes, so a label must be loaded.
        /// </summary>
        public void UpdateFirstTextObject(FormattedText newData, out string compatiblePrinterType, out bool isVertical, string cultureName = "en")
        {
            if (newData != null && newData.TextSpans != null && newData.TextSpans.Any())
            {
                // FirstOrDefault takes the first name match before the cast, so if that object is
                // not a text object the result is null and the "address" search runs.
                var textObj = _instanceLabel.LayoutManager.LabelObjects.FirstOrDefault(f => f.Name.ToLower().Contains("text")) as ITextObject;

                if (textObj == null)
                {
                    textObj = _instanceLabel.LayoutManager.LabelObjects.FirstOrDefault(f => f.Name.ToLower().Contains("address")) as ITextObject;
                }
                
                if (textObj != null)
                {
                    string nativeFontFamily = Provider.GetDefaultFontFamily(cultureName);

                    var textSpanOrigin = textObj.FormattedText.FirstLineTextSpans.FirstSpan;
                    var dymoFormattedText = new DYMOFormattedText();

                    dymoFormattedText.FitMode = textObj.FormattedText.FitMode;
                    dymoFormattedText.HorizontalAlignment = textObj.FormattedText.HorizontalAlignment;
                    dymoFormattedText.IsVertical = textObj.FormattedText.IsVertical;
                    dymoFormattedText.FillBrush = textObj.FormattedText.FillBrush;
                    dymoFormattedText.VerticalAlignment = textObj.FormattedText.VerticalAlignment;

                    foreach (var item in newData.TextSpans)
                    {
                        // An empty font name keeps the original font, and a name equal to
                        // cultureName uses the provider's default family for that culture. With
                        // cultureName "en", the value "en" becomes that default and "Arial" stays
                        // "Arial".
                        string fontName = string.IsNullOrEmpty(item.FontName) ? textSpanOrigin.FontInformation.FontName :
                            item.FontName == cultureName ? nativeFontFamily :
                            item.FontName;

                        FontInfo fontInfo = textSpanOrigin.FontInformation;
                        fontInfo.FontName = fontName;

                        DYMO.LabelAPI.TextSpan abstractTextSpan = new DYMO.LabelAPI.TextSpan(item.Text, fontInfo, default(ETextFitMode));
                        abstractTextSpan.FitMode = textSpanOrigin.FitMode;

                        // Each input span is wrapped in its own LineTextSpan, and the fit mode is
                        // copied from the old text at span level and line level.
                        LineTextSpan finalTextSpan = new LineTextSpan(abstractTextSpan);
                        finalTextSpan.FitMode = dymoFormattedText.FitMode;

                        dymoFormattedText.LineTextSpans.Add(finalTextSpan);
                    }

                    textObj.FormattedText = dymoFormattedText;
                    UpdateXMLContent();
                }
            }

            // Examples: landscape default paper with a portrait label gives true; non-landscape
            // default paper with a landscape label gives true; every other pairing gives false.
            if (_instanceLabel.PaperInfo.DefaultOrientation.Equals(ELabelOrientation.Landscape))
                isVertical = _instanceLabel.Orientation == ELabelOrientation.Portrait;
            else if (_instanceLabel.Orientation.Equals(ELabelOrientation.Landscape))
                isVertical = true;
            else
                isVertical = false;

            // Continuous paper reports "TapePrinter"; any other paper reports
            // "LabelWriterPrinter".
            compatiblePrinterType = _instanceLabel.LabelInfo.PaperInfo is IContinuousPaperInfo ? "TapePrinter": "LabelWriterPrinter";
        }

        public void SetLayout(bool isVertical = false)
        {
            // Here true maps straight to Portrait, whereas UpdateFirstTextObject reports
            // isVertical relative to the paper's default orientation.
            ELabelOrientation orientation = isVertical ? ELabelOrientation.Portrait : ELabelOrientation.Landscape;

            // Setting the orientation lays the label out anew with no objects, so the objects are
            // added again from the clone.
            if (orientation != _instanceLabel.Orientation)
            {
                ILabel<ILayoutManager> currentLabel = _instanceLabel.Clone() as ILabel<ILayoutManager>;
                _instanceLabel.Orientation = orientation;

                foreach (var item in currentLabel.LayoutManager.LabelObjects)
                {
                    _instanceLabel.LayoutManager.AddLabelObject(item);
                }

                UpdateXMLContent();
            }
        }

        /// <summary>
        /// Writes only the label's own serialization: no declaration, no DesktopLabel root, no
        /// LabelApplication and no DataTable.
        /// </summary>
        private string SerializeLabel()
        {
            XmlDocument doc = new XmlDocument();

            using (XmlWriter writer = doc.CreateNavigator().AppendChild())
            {
                SerializationHelper.Serialize(writer, (IDYMOXMLSerializable)_instanceLabel);
            }

            return doc.InnerXml;
        }

        public string GetLabelSku()
        {
            // Returns null when no label is loaded or the label has no label info.
            return _instanceLabel?.LabelInfo?.SKU;
        }
    }
}
