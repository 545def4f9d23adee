// Stands in for BarcodeLib (Brad Barnhill's barcode library): new Barcode(), Encode(TYPE, data, fore, back, width,
// height) returning a System.Drawing.Image, IncludeLabel, Alignment. ZXing.Net encodes the bars (LOGMARS is encoded
// as BarcodeLib encodes it, as plain Code 39); they are drawn as BarcodeLib draws them, each module Width / modules
// pixels wide over the full height, centred, with the data printed under them when IncludeLabel is set.
using System.Drawing;
using System.Drawing.Imaging;
using ZXing.OneD;

namespace BarcodeLib
{
    public enum TYPE
    {
        CODE128,
        LOGMARS
    }

    public enum AlignmentPositions
    {
        CENTER
    }

    public class Barcode
    {
        public bool IncludeLabel { get; set; }

        public AlignmentPositions Alignment { get; set; } = AlignmentPositions.CENTER;

        public Image Encode(TYPE iType, string StringToEncode, Color ForeColor, Color BackColor, int Width, int Height)
        {
            OneDimensionalCodeWriter writer = iType == TYPE.CODE128 ? new Code128Writer() : new Code39Writer();
            var modules = writer.encode(StringToEncode);
            var barWidth = Width / modules.Length;
            if (barWidth <= 0)
                throw new ArgumentException("Image size specified not large enough to draw image. (Bar size determined to be less than 1 pixel)");
            var shift = Width % modules.Length / 2;

            var bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            using var graphics = Graphics.FromImage(bitmap);
            graphics.Clear(BackColor);
            using var bars = new SolidBrush(ForeColor);
            for (var pos = 0; pos < modules.Length; pos++)
            {
                if (modules[pos])
                    graphics.FillRectangle(bars, shift + pos * barWidth, 0, barWidth, Height);
            }
            if (IncludeLabel)
            {
                using var font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
                var labelHeight = font.Height;
                using var back = new SolidBrush(BackColor);
                graphics.FillRectangle(back, 0, Height - labelHeight, Width, labelHeight);
                using var format = new StringFormat { Alignment = StringAlignment.Center };
                graphics.DrawString(StringToEncode, font, bars, new RectangleF(0, Height - labelHeight, Width, labelHeight), format);
            }
            return bitmap;
        }
    }
}
