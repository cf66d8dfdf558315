// Stand-in for the label printing API's formatted text model: lines of text spans, each with its
// font and brush.
using System.Collections.Generic;
using System.Linq;

namespace DYMO.LabelAPI
{
    public readonly record struct DYMOColor(string Name)
    {
        public static readonly DYMOColor Black = new DYMOColor("Black");
        public static readonly DYMOColor LabelBlack = new DYMOColor("LabelBlack");
    }

    public abstract class DYMOBrush
    {
    }

    public class DYMOSolidColorBrush : DYMOBrush
    {
        public DYMOSolidColorBrush(DYMOColor color)
        {
            Color = color;
        }

        public DYMOColor Color { get; }
    }

    /// <summary>
    /// A value type, so a span's font is copied, never shared, when it is handed to another span.
    /// </summary>
    public struct FontInfo
    {
        public string FontName { get; set; }
        public DYMOBrush FontBrush { get; set; }
    }

    public class TextSpan
    {
        /// <summary>
        /// A field, so its members can be set in place.
        /// </summary>
        public FontInfo FontInformation;

        public TextSpan(string text, FontInfo fontInformation, ETextFitMode fitMode)
        {
            Text = text;
            FontInformation = fontInformation;
            FitMode = fitMode;
        }

        public string Text { get; set; }
        public ETextFitMode FitMode { get; set; }
    }

    public class LineTextSpan
    {
        public LineTextSpan(TextSpan textSpan) : this(new[] { textSpan })
        {
        }

        internal LineTextSpan(IEnumerable<TextSpan> textSpans)
        {
            TextSpans.AddRange(textSpans);
        }

        public List<TextSpan> TextSpans { get; } = new List<TextSpan>();
        public TextSpan FirstSpan => TextSpans.FirstOrDefault();
        public ETextFitMode FitMode { get; set; }
    }

    public class DYMOFormattedText
    {
        public ETextFitMode FitMode { get; set; }
        public EHorizontalAlignment HorizontalAlignment { get; set; }
        public EVerticalAlignment VerticalAlignment { get; set; }
        public bool IsVertical { get; set; }
        public DYMOBrush FillBrush { get; set; }
        public List<LineTextSpan> LineTextSpans { get; private set; } = new List<LineTextSpan>();
        public LineTextSpan FirstLineTextSpans => LineTextSpans.FirstOrDefault();
        public IEnumerable<TextSpan> AllTextSpans => LineTextSpans.SelectMany(l => l.TextSpans);

        public DYMOFormattedText Clone()
        {
            var copy = (DYMOFormattedText)MemberwiseClone();
            copy.LineTextSpans = LineTextSpans.Select(l =>
                new LineTextSpan(l.TextSpans.Select(s => new TextSpan(s.Text, s.FontInformation, s.FitMode))) { FitMode = l.FitMode }).ToList();
            return copy;
        }
    }
}
