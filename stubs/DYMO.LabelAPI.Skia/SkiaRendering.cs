// Stand-in for the label printing API's Skia renderer, a plain one on the real SkiaSharp package:
// each object's text, barcode or QR data (as text), count, image or outline is drawn in black
// inside its bounds.
using System;
using System.Collections.Generic;
using DYMO.LabelAPI.Interfaces;
using SkiaSharp;

namespace DYMO.LabelAPI.Skia
{
    public class SkiaDYMOBitmap : IDYMOBitmap
    {
        public SkiaDYMOBitmap(SKBitmap bitmap)
        {
            SkiaBitmap = bitmap;
        }

        public SKBitmap SkiaBitmap { get; }
    }

    /// <summary>
    /// Sizes the bitmap from the stock's size, the label's orientation and the resolution.
    /// </summary>
    public class SkiaBitmapFactory : IBitmapFactory
    {
        public IDYMOBitmap Create(ILabel<ILayoutManager> label, IResolution resolution, bool forPrint, bool monochrome)
        {
            bool portrait = label.Orientation == ELabelOrientation.Portrait;
            float width = portrait ? label.PaperInfo.Height : label.PaperInfo.Width;
            float height = portrait ? label.PaperInfo.Width : label.PaperInfo.Height;
            return new SkiaDYMOBitmap(new SKBitmap((int)Math.Round(ToPixels(width, resolution)), (int)Math.Round(ToPixels(height, resolution))));
        }

        internal static float ToPixels(float millimetres, IResolution resolution)
        {
            return millimetres * resolution.Dpi / 25.4f;
        }
    }

    public class SkiaDrawingContext : IDrawingContext
    {
        public SKCanvas Canvas { get; set; }
        public bool Antialias { get; set; }
        public bool SubpixelText { get; set; }
    }

    public static class SkiaDrawingContextFactory
    {
        public static IDrawingContext CreateDrawingContext(SKCanvas canvas, IResolution resolution, bool antialias, bool subpixelText)
        {
            return new SkiaDrawingContext { Canvas = canvas, Antialias = antialias, SubpixelText = subpixelText };
        }
    }

    public class SkiaLabelRenderer : ILabelRenderer
    {
        private readonly IResolution _resolution;

        public SkiaLabelRenderer(IResolution resolution)
        {
            _resolution = resolution;
        }

        public ILabel<ILayoutManager> Label { get; set; }

        public void Render(ILabel<ILayoutManager> label, RenderInfo renderInfo)
        {
            var context = (SkiaDrawingContext)renderInfo.DrawingContext;
            SKCanvas canvas = context.Canvas;
            using (var paint = new SKPaint { Color = SKColors.Black, IsAntialias = context.Antialias })
            {
                foreach (LabelObjectBase labelObject in label.LayoutManager.LabelObjects)
                {
                    var bounds = labelObject.Bounds;
                    SKRect rect = SKRect.Create(SkiaBitmapFactory.ToPixels(bounds.X, _resolution), SkiaBitmapFactory.ToPixels(bounds.Y, _resolution), SkiaBitmapFactory.ToPixels(bounds.Width, _resolution), SkiaBitmapFactory.ToPixels(bounds.Height, _resolution));
                    canvas.Save();
                    canvas.ClipRect(rect);
                    switch (labelObject)
                    {
                        case ITextObject textObject:
                            DrawLines(canvas, rect, textObject.FormattedText.LineTextSpans, paint, context.SubpixelText);
                            break;
                        case ImageObject imageObject:
                            DrawImage(canvas, rect, imageObject.Data);
                            break;
                        case DataObject dataObject:
                            DrawLines(canvas, rect, new List<LineTextSpan> { new LineTextSpan(new TextSpan(dataObject.Data, new FontInfo(), ETextFitMode.None)) }, paint, context.SubpixelText);
                            break;
                        case ShapeObject:
                            paint.Style = SKPaintStyle.Stroke;
                            canvas.DrawRect(rect, paint);
                            paint.Style = SKPaintStyle.Fill;
                            break;
                    }

                    canvas.Restore();
                }
            }
        }

        /// <summary>
        /// Each line takes an equal share of the height; each span its own font family.
        /// </summary>
        private static void DrawLines(SKCanvas canvas, SKRect rect, IList<LineTextSpan> lines, SKPaint paint, bool subpixelText)
        {
            float lineHeight = rect.Height / Math.Max(lines.Count, 1);
            for (int i = 0; i < lines.Count; i++)
            {
                float x = rect.Left;
                foreach (var span in lines[i].TextSpans)
                {
                    using (var font = new SKFont(SKTypeface.FromFamilyName(span.FontInformation.FontName), lineHeight * 0.8f) { Subpixel = subpixelText })
                    {
                        canvas.DrawText(span.Text ?? "", x, rect.Top + lineHeight * (i + 0.8f), font, paint);
                        x += font.MeasureText(span.Text ?? "");
                    }
                }
            }
        }

        private static void DrawImage(SKCanvas canvas, SKRect rect, string base64)
        {
            byte[] buffer = new byte[base64?.Length ?? 0];
            if (Convert.TryFromBase64String(base64 ?? "", buffer, out int length) && length > 0)
            {
                using (SKBitmap image = SKBitmap.Decode(buffer.AsSpan(0, length)))
                {
                    if (image != null)
                    {
                        canvas.DrawBitmap(image, rect);
                    }
                }
            }
        }
    }
}
