// Stands in for iText 5's iTextSharp.text.pdf.CMYKColor, which iTextSharp.LGPLv2.Core spells CmykColor.
namespace iTextSharp.text.pdf
{
    public class CMYKColor : CmykColor
    {
        public CMYKColor(int cyan, int magenta, int yellow, int black) : base(cyan, magenta, yellow, black)
        {
        }
    }
}
