// Stand-in for the label printing API's font family provider: answers from the fonts installed on
// this machine, through SkiaSharp's font manager.
using System.Globalization;
using DYMO.CrossPlatform.Common.Interfaces;
using SkiaSharp;

namespace DYMO.CrossPlatform.Services
{
    public class FontFamilyProvider : IFontFamilyProvider
    {
        /// <summary>
        /// The family of the installed font that draws the first letter of the culture's own name
        /// for itself, else the default family.
        /// </summary>
        public string GetDefaultFontFamily(string cultureName)
        {
            var culture = CultureInfo.GetCultureInfo(cultureName);
            int character = char.ConvertToUtf32(culture.NativeName, 0);
            using (SKTypeface typeface = SKFontManager.Default.MatchCharacter(null, SKFontStyle.Normal, new[] { culture.Name }, character))
            {
                return (typeface ?? SKTypeface.Default).FamilyName;
            }
        }
    }
}
