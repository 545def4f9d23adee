// Stands in for the iText 5 (iTextSharp 5.x) spellings the PDF code uses that iTextSharp.LGPLv2.Core spells
// otherwise: Font.FontFamily.*, BaseColor.BLACK/LIGHT_GRAY, Chunk.NEXTPAGE, PageSize.LETTER,
// PdfContentByte.SetRGBColorFill, PdfPTable.PaddingTop, PdfPCell.CalculatedHeight. Each hands on to the port.
// PdfPageEventHelper keeps iText 5's page number in OnCloseDocument (the last page, the "Y" of "Página X de Y").
// The extension blocks sit in the global namespace so that they resolve in every file whatever iTextSharp
// namespaces it imports (some files name the types fully qualified and import only iTextSharp.text.pdf).
using System.Runtime.CompilerServices;
using iTextSharp.text;
using iTextSharp.text.pdf;

public static class ITextSharp5Names
{
    // iText 5 nested enum Font.FontFamily: `Font.FontFamily.UNDEFINED` reads the port's int family constant,
    // which the port's Font(int, float, int[, BaseColor]) constructors take.
    extension(Font)
    {
        public static ITextSharp5FontFamily FontFamily => default;
    }

    extension(BaseColor)
    {
        public static BaseColor BLACK => BaseColor.Black;
        public static BaseColor LIGHT_GRAY => BaseColor.LightGray;
    }

    extension(Chunk)
    {
        public static Chunk NEXTPAGE => Chunk.Nextpage;
    }

    extension(PageSize)
    {
        public static Rectangle LETTER => PageSize.Letter;
    }

    extension(PdfContentByte cb)
    {
        public void SetRGBColorFill(int red, int green, int blue) => cb.SetRgbColorFill(red, green, blue);
    }

    // iText 5 keeps a table's top padding for PdfDiv layouts only; the port has no such field, so it is held
    // beside the table.
    private static readonly ConditionalWeakTable<PdfPTable, StrongBox<float>> TablePaddingTop = new();

    extension(PdfPTable table)
    {
        public float PaddingTop
        {
            get => TablePaddingTop.TryGetValue(table, out var box) ? box.Value : 0f;
            set => TablePaddingTop.AddOrUpdate(table, new StrongBox<float>(value));
        }
    }

    // iText 5 lays out a row at a cell's calculated height when one is set; the port's FixedHeight does that.
    extension(PdfPCell cell)
    {
        public float CalculatedHeight
        {
            set => cell.FixedHeight = value;
        }
    }
}

/// <summary>
/// iText 5's PdfPageEventHelper, which the page events subclass: iText 5 closes a document with writer.PageNumber on the
/// last page, while the port has already moved it one past when it calls OnCloseDocument, so it is set back first.
/// </summary>
public class PdfPageEventHelper : iTextSharp.text.pdf.PdfPageEventHelper, IPdfPageEvent
{
    void IPdfPageEvent.OnCloseDocument(PdfWriter writer, Document document)
    {
        document.PageCount = writer.PageNumber - 1;
        OnCloseDocument(writer, document);
    }
}

namespace iTextSharp.text
{
    /// <summary>The values of iText 5's Font.FontFamily enum that the code names, as the port's int families.</summary>
    public readonly struct ITextSharp5FontFamily
    {
        public int HELVETICA => Font.HELVETICA;
        public int UNDEFINED => Font.UNDEFINED;
    }
}
