/*
 * Consumable carries one label stock's names, SKU, search terms, preview PNG and XML as filled in
 * by DymoLabel. TextSpan and FormattedText carry new text into UpdateFirstTextObject.
 */
using BrareRel.Interfaces;

namespace BrareRel.Model
{
    internal class Consumable : IConsumable
    {
        public string Name
        {
            get;
            set;
        }

        public string Sku
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string MetricName
        {
            get;
            set;
        }

        public string InchName
        {
            get;
            set;
        }

        public string LongName
        {
            get;
            set;
        }

        public string PaperName
        {
            get;
            set;
        }

        public byte[] Preview
        {
            get;
            set;
        }

        public string XML
        {
            get;
            set;
        }

        public string SearchTerm
        {
            get;
            set;
        }

        public Consumable()
        {
            // Chained assignment gives all eight strings the same empty value, so callers can read
            // them without null checks.
            SearchTerm = PaperName = LongName = MetricName = InchName = DisplayName = Sku = Name = "";
            Preview = null;
        }
    }

    /// <summary>
    /// FontName may be empty to keep the current font, equal to the culture name to use that
    /// culture's default font, or a font name.
    /// </summary>
    public class TextSpan 
    {
        public string FontName { get; set; }
        public string Text { get; set; }
    }

    public class FormattedText
    {
        /// <summary>
        /// When this is null or empty, UpdateFirstTextObject changes no text and only fills its out
        /// values.
        /// </summary>
        public TextSpan[] TextSpans { get; set; }
    }
}
