/*
 * Draws a fixed header and footer on each page of an iTextSharp PDF through the writer's page
 * events. OnOpenDocument runs first and keeps the writer's direct content canvas in cb. OnEndPage
 * runs as each page closes: it builds a header table and a footer table and writes them on that
 * canvas at absolute positions outside the margins. Page 2 gets a different title and different
 * footer text. get_age is a separate date helper that plays no part in the drawing.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;

namespace Kernel.Domain.Utilities
{
    public class IPageHeaderSampleConsent : PdfPageEventHelper
    {
        #region VARIABLES

        /// <summary>
        /// Logo file name, looked up under Storage/Images/Branches/Logos; null or empty means no
        /// logo is drawn.
        /// </summary>
        String Logo;
        String Url = "";
        PdfContentByte cb;
        PdfTemplate template;
        BaseFont bf = null;

        #endregion VARIABLES

        #region CONSTRUCTOR

        public IPageHeaderSampleConsent(String _logo, String _url)
        {
            Logo = _logo;
            Url = _url;
        }

        #endregion CONSTRUCTOR

        /// <summary>
        /// Config of pdf
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="document"></param>
        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            bf = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            // cb must be set here before the first OnEndPage, which writes onto it; the direct
            // content layer lies above the page body.
            cb = writer.DirectContent;
            template = cb.CreateTemplate(document.PageSize.Width, 50);
        }

        /// <summary>
        /// Config of header and footer
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="document"></param>
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            Font fuente = new Font(Font.FontFamily.UNDEFINED, 11, Font.BOLD, new BaseColor(70, 175, 229));
            Font fuenteContent = new Font(Font.FontFamily.UNDEFINED, 11, Font.BOLD, new BaseColor(255, 255, 255));
            Font fuenteInv = new Font(Font.FontFamily.UNDEFINED, 7, Font.BOLD, new BaseColor(255, 255, 255));
            iTextSharp.text.pdf.PdfPTable tableHeader = new PdfPTable(2);
            tableHeader.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            tableHeader.DefaultCell.Border = 0;

            // First header row: a blue bar at least 7 points high that spans both columns.
            iTextSharp.text.pdf.PdfPCell celda = new PdfPCell(new Phrase(""))
            {
                Border = 0,
                BackgroundColor = new BaseColor(70, 175, 229),
                MinimumHeight = 7f,
                Colspan = 2,
                Right = -2,
                Left = -2,
                Top = -10
            };
            tableHeader.AddCell(celda);
            // CurrentPageNumber is the page being closed, so only page 2 gets the disclaimer title
            // and all other pages get the consent letter title.
            celda = new PdfPCell(new Phrase(writer.CurrentPageNumber == 2 ? "HOJA DE DESCARGO DE RESPONSABILIDAD" : "CARTA DE CONSENTIMIENTO INFORMADO", fuente));
            celda.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            celda.VerticalAlignment = PdfPCell.ALIGN_MIDDLE;
            celda.Border = 0;
            celda.PaddingLeft = 15;
            celda.PaddingTop = 8;
            tableHeader.AddCell(celda);
            if ((Logo != "") && (Logo != null))
            {
                // GetFullPath resolves this relative path against the process's current working
                // directory; ScaleToFit keeps the aspect ratio within a 100 by 100 point box.
                iTextSharp.text.Image logo = iTextSharp.text.Image.GetInstance(System.IO.Path.GetFullPath(System.IO.Path.Combine("Storage", "Images", "Branches", "Logos", Logo)));
                logo.ScaleToFit(100f, 100f);
                celda = new PdfPCell(logo);
                celda.HorizontalAlignment = PdfPCell.ALIGN_RIGHT;
                celda.VerticalAlignment = PdfPCell.ALIGN_MIDDLE;
                celda.Border = 0;
                celda.PaddingTop = 5f;
                celda.Right = 25;
                tableHeader.AddCell(celda);
            }
            else
            {
                celda = new PdfPCell(new Phrase("", fuente));
                celda.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                celda.Border = 0;
                tableHeader.AddCell(celda);
            }

            PdfPTable tableFooter = new PdfPTable(new float[] { 90, 10 });
            tableFooter.WidthPercentage = 100;
            tableFooter.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            tableFooter.DefaultCell.Border = 0;

            // Page 2 shows the privacy notice sentence, built from Url plus aviso-de-privacidad/,
            // at 7 points; other pages show Url alone at 11 points.
            celda = new PdfPCell(new Phrase(writer.CurrentPageNumber == 2 ? "CONSULTA NUESTRO AVISO DE PRIVACIDAD EN: " + Url + "aviso-de-privacidad/   ó en cualquiera de nuestras sucursales" : Url, writer.CurrentPageNumber == 2 ? fuenteInv : fuenteContent))
            {
                HorizontalAlignment = PdfPCell.ALIGN_CENTER,
                VerticalAlignment = PdfPCell.ALIGN_MIDDLE,
                Border = 0,
                BackgroundColor = new BaseColor(70, 175, 229),
                CalculatedHeight = 25f
            };
            tableFooter.AddCell(celda);
            celda = new PdfPCell(new Phrase("Página " + writer.CurrentPageNumber, fuenteContent))
            {
                HorizontalAlignment = PdfPCell.ALIGN_RIGHT,
                VerticalAlignment = PdfPCell.ALIGN_MIDDLE,
                Border = 0,
                BackgroundColor = new BaseColor(70, 175, 229),
                CalculatedHeight = 25f
            };
            tableFooter.AddCell(celda);

            // GetTop(TopMargin) is the top margin line, and the header's top edge goes 80 points
            // above it: on an 842 point high page with a 100 point margin, 742 + 80 = 822.
            tableHeader.WriteSelectedRows(0, 3, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 80.0f, cb);
            // The footer's top edge sits 2 points below the bottom margin line, so it is drawn
            // inside the bottom margin.
            tableFooter.WriteSelectedRows(0, -1, document.LeftMargin, writer.PageSize.GetBottom(document.BottomMargin) - 2.0f, cb);
        }

        /// <summary>
        /// Get Age
        /// </summary>
        /// <param name="dob"></param>
        /// <returns></returns>
        public int get_age(DateTime dob)
        {
            // ts.Days counts whole days since dob by the local clock. totalDays / 365 is integer
            // division, so years is already whole before Truncate. Under 365 days the day count is
            // returned; otherwise the result is years times 365, so 400 days gives 365 and 800
            // days gives 730.
            TimeSpan ts = DateTime.Now - dob;
            int totalDays = ts.Days;
            double years = totalDays / 365;
            years = Math.Truncate(years);
            if (years == 0)
            {
                return totalDays;
            }
            else
            {
                return (int)(years * 365);
            }
        }
    }
}
