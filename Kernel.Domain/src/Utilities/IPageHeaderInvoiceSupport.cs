/*
 * Draws a fixed invoice-annex header and a "Página N de T" footer on every page of a PDF built
 * with iTextSharp, acting as a page event handler. OnOpenDocument has to run first, because it
 * creates the bold font, takes the writer's direct content and makes a blank template that the
 * later handlers share. OnStartPage builds two tables from the injected header data: a
 * logo-and-title block and a row of column headings. It writes them at fixed positions. OnEndPage
 * writes the current page number and places the still-empty template after it, and OnCloseDocument
 * then writes the final page number into that one template, so every footer shows it.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using Kernel.Domain.DTO.Configuration.PreInvoice;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace Kernel.Domain.Utilities
{
    public class IPageHeaderInvoiceSupport : PdfPageEventHelper
    {
        private readonly IConfiguration _config;
        /// <summary>
        /// Path of the header logo image; when no file exists at this path, the logo column gets an
        /// empty cell instead.
        /// </summary>
        private readonly string _routeLogo = "";
        /// <summary>
        /// Supplies the receptor ids, serie, folio and receptor name, plus the detail rows whose
        /// creation dates label the header.
        /// </summary>
        private readonly InvoiceHeaderViewModel _configHeaderIssuing;
        /// <summary>
        /// These three are set together in OnOpenDocument and reused by every later event, so the
        /// page and close handlers depend on the open event having fired first.
        /// </summary>
        PdfContentByte cb;
        PdfTemplate _template;
        BaseFont _bf;

        public IPageHeaderInvoiceSupport(IConfiguration config, InvoiceHeaderViewModel configHeaderIssuing, string routeLogo)
        {
            this._config = config;
            _configHeaderIssuing = configHeaderIssuing;
            _routeLogo = routeLogo;
        }

        public override void OnOpenDocument(PdfWriter writer, Document document)
        {           
            // Helvetica Bold with the CP1252 encoding, not embedded, is used for the footer text,
            // and CP1252 can encode the accented "á" in "Página".
            _bf = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            cb = writer.DirectContent;
            // The template is a full page wide and 100 points tall, and it stays empty until
            // OnCloseDocument writes the page number into it; every page displays this same
            // object.
            _template = cb.CreateTemplate(document.PageSize.Width, 100);
        }

        public override void OnStartPage(PdfWriter writer, Document document)
        {
            base.OnStartPage(writer, document);

            var url_host = this._config["Server:UrlHost"];

            //Fonts
            var font1 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font2 = new Font(Font.FontFamily.UNDEFINED, 9, Font.BOLD);
            var font3 = new Font(Font.FontFamily.UNDEFINED, 9, Font.NORMAL);
            var font4 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font5 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font6 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font7 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font8 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font9 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font10 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD, new CMYKColor(0, 0, 0, 0));
            var font11 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font12 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font13 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font14 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font15 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font16 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font17 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font18 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD, new CMYKColor(0, 0, 0, 0));
            var font19 = new Font(Font.FontFamily.UNDEFINED, 11, Font.BOLD);
            var font20 = new Font(Font.FontFamily.UNDEFINED, 9, Font.NORMAL);
            var font21 = new Font(Font.FontFamily.UNDEFINED, 9, Font.NORMAL);
            var font22 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font23 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font24 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font25 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font26 = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            var font27 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font28 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font29 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font30 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font32 = new Font(Font.FontFamily.UNDEFINED, 7, Font.NORMAL);
            //Fin Fonts

            //Header Invoice PDF
            PdfPTable tableheaderinvoice = new PdfPTable(new float[] { 30f, 70f }) { WidthPercentage = 100 };
            // WriteSelectedRows places rows at absolute coordinates, which needs an explicit total
            // width; here that is the page width minus both side margins.
            tableheaderinvoice.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            tableheaderinvoice.DefaultCell.Border = 0;
            PdfPCell cell;

            // When the file is missing, an empty cell with the same three-row span is added, so
            // the title lines still fill the second column as they would beside a logo.
            if (File.Exists(_routeLogo))
            {
                iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(_routeLogo);
                // The logo is drawn at 12% of the image's own size.
                gif.ScalePercent(12f);
                cell = new PdfPCell(gif) { Border = 0, Rowspan = 3, HorizontalAlignment = 1 };
                tableheaderinvoice.AddCell(cell);
            }
            else
            {
                cell = new PdfPCell(new Phrase("", font26)) { Border = 0, Rowspan = 3, HorizontalAlignment = 1, VerticalAlignment = PdfPCell.ALIGN_MIDDLE };
                tableheaderinvoice.AddCell(cell);
            }

            // A company id takes priority. Failing that, a patient id counts only when
            // is_general_public is false, and anything else falls back to "PÚBLICO EN GENERAL".
            // For example, a patient id with is_general_public true gives "PÚBLICO EN GENERAL".
            var recepto_type = _configHeaderIssuing.id_company.HasValue ? "COMPAÑIA" : _configHeaderIssuing.id_patient.HasValue && !_configHeaderIssuing.is_general_public ? "PACIENTE" : "PÚBLICO EN GENERAL";

            cell = new PdfPCell(new Phrase(string.Format("{0} {1} SERIE {2} FOLIO {3}", "ANEXO DE FACTURA POR ", recepto_type, _configHeaderIssuing.serie, _configHeaderIssuing.folio), font2)) { Border = 0, HorizontalAlignment = 1, PaddingBottom = 3f };
            tableheaderinvoice.AddCell(cell);
            cell = new PdfPCell(new Phrase(_configHeaderIssuing.name_receptor, font2)) { Border = 0, HorizontalAlignment = 1, PaddingBottom = 3f };
            tableheaderinvoice.AddCell(cell);
            var max_date_string = "";

            // Sorting by created and taking the first element gives the earliest detail row.
            var oldest = _configHeaderIssuing.invoiceBodyDetails.OrderBy(x => x.created).FirstOrDefault();
            var max_date = _configHeaderIssuing.invoiceBodyDetails.OrderByDescending(x => x.created).FirstOrDefault();

            // Both halves of the label come from the earliest detail: a yyyy-MM-dd date, then the
            // same timestamp in the current culture's default format.
            max_date_string = oldest.created.ToString("yyyy-MM-dd") + " - " + oldest.created.ToString();
            cell = new PdfPCell(new Phrase("DEL DÍA " + max_date_string, font3)) { Border = 0, HorizontalAlignment = 1, PaddingBottom = 7f };
            tableheaderinvoice.AddCell(cell);

            // Five heading columns with relative widths 15/30/10/35/10, which add up to 100,
            // across the same width as the header table.
            PdfPTable tablebodyinvoice = new PdfPTable(new float[] { 15f, 30f, 10f, 35f, 10f }) { WidthPercentage = 100, PaddingTop = 15f, TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin };
            tablebodyinvoice.DefaultCell.Border = 0;
            // font18 is bold with CMYK (0,0,0,0), which is no ink, so each heading shows as light
            // text on the filled background colour.
            PdfPCell cell1 = new PdfPCell(new Phrase("ORDEN", font18)) { HorizontalAlignment = PdfPCell.ALIGN_LEFT, Border = 0, BackgroundColor = new CMYKColor(100, 39, 0, 15), PaddingBottom = 7f };
            tablebodyinvoice.AddCell(cell1);
            cell1 = new PdfPCell(new Phrase("NOMBRE DEL PACIENTE", font18)) { HorizontalAlignment = PdfPCell.ALIGN_LEFT, Border = 0, BackgroundColor = new CMYKColor(100, 39, 0, 15), PaddingBottom = 7f };
            tablebodyinvoice.AddCell(cell1);
            cell1 = new PdfPCell(new Phrase("CLAVE", font18)) { HorizontalAlignment = PdfPCell.ALIGN_LEFT, Border = 0, BackgroundColor = new CMYKColor(100, 39, 0, 15), PaddingBottom = 7f };
            tablebodyinvoice.AddCell(cell1);
            cell1 = new PdfPCell(new Phrase("ESTUDIO", font18)) { HorizontalAlignment = PdfPCell.ALIGN_LEFT, Border = 0, BackgroundColor = new CMYKColor(100, 39, 0, 15), PaddingBottom = 7f };
            tablebodyinvoice.AddCell(cell1);
            cell1 = new PdfPCell(new Phrase("PRECIO", font18)) { HorizontalAlignment = PdfPCell.ALIGN_LEFT, Border = 0, BackgroundColor = new CMYKColor(100, 39, 0, 15), PaddingBottom = 7f };
            tablebodyinvoice.AddCell(cell1);

            // The header block's top edge sits 10 points below the page top and the heading row
            // 110 points below it. Both are drawn on the direct content, above the page's flowing
            // content, so the document's top margin has to leave that space free.
            tableheaderinvoice.WriteSelectedRows(0, 7, document.LeftMargin, writer.PageSize.GetTop(10), cb);
            tablebodyinvoice.WriteSelectedRows(0, 6, document.LeftMargin, writer.PageSize.GetTop(110), cb);
            //Fin Header Invoice PDF
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);
            int pageN = writer.PageNumber;
            // Only "Página N de " is drawn here, because the total is not yet known on any page
            // until the document closes.
            String text = "Página " + pageN.ToString() + " de ";
            // This width is measured at size 8, and it offsets the template from the text start.
            float len = _bf.GetWidthPoint(text, 8);
            Rectangle pageSize = document.PageSize;
            cb.SetRGBColorFill(70, 70, 70);
            cb.BeginText();
            cb.SetFontAndSize(_bf, 9.5f);
            // The baseline is 677 + 10 × 1.417325 ≈ 691.17 points above the page bottom, and the
            // text starts 12 points from the left edge.
            cb.SetTextMatrix(pageSize.GetLeft(12), pageSize.GetBottom(677) + 10 * 1.417325f);
            cb.ShowText(text);
            cb.EndText();
            // The empty template is placed 22 points plus the measured width from the left edge,
            // on the same baseline. Whatever OnCloseDocument later writes into it then shows on
            // this page.
            cb.AddTemplate(_template, pageSize.GetLeft(22) + len, pageSize.GetBottom(677) + 10 * 1.417325f);
        }

        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);
            Rectangle pageSize = document.PageSize;
            _template.BeginText();
            _template.SetFontAndSize(_bf, 9.5f);
            // Within the template, text starts at its own origin, and pageSize.GetBottom(0) is the
            // page's bottom coordinate, normally 0.
            _template.SetTextMatrix(0, pageSize.GetBottom(0));
            // This fills the template that every page already references, so all footers show the
            // page number the writer reports at close.
            _template.ShowText(writer.PageNumber.ToString());
            _template.EndText();
        }
    }
}  
