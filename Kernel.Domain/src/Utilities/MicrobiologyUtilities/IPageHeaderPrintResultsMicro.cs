/*
 * Draws the page header of a microbiology test report as each page starts, using iTextSharp page
 * events. The constructor stores the configuration, the header data and the first print date.
 * OnOpenDocument keeps the writer's direct content. OnStartPage then draws, in order, an optional
 * watermark image, a QR code, the report title, the client and date details, and the column titles
 * of the results table. Everything in OnStartPage goes onto the under-content canvas, so the page
 * body written afterwards lies on top of it.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;

namespace Kernel.Domain.Utilities.MicrobiologyUtilities
{
    public class IPageHeaderPrintResultsMicro : PdfPageEventHelper
    {
        #region VARIABLES

        private readonly IConfiguration _config;
        private readonly ConfigHeaderPrintResults _configHeaderPrint;
        private PdfContentByte _cb;
        private PdfTemplate _template;
        private BaseFont _bf;
        /// <summary>
        /// Shown as the first print date on every page; the reprint line uses the current time
        /// instead.
        /// </summary>
        private string _first_print = "";

        #endregion VARIABLES

        #region CONSTRUCTOR

        public IPageHeaderPrintResultsMicro(IConfiguration config, ConfigHeaderPrintResults configHeaderPrint,string first_print)
        {
            _config = config;
            _configHeaderPrint = configHeaderPrint;
            _first_print = first_print;
        }

        #endregion CONSTRUCTOR


        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            base.OnOpenDocument(writer, document);
            _bf = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            _cb = writer.DirectContent;
            _template = _cb.CreateTemplate(document.PageSize.Width, 100);
        }

        public override void OnStartPage(PdfWriter writer, Document document)
        {
            base.OnStartPage(writer, document);

            // The QR code encodes Server:UrlHost, then /consultar-resultados/, the report number,
            // a slash and the password from the header data, at error correction level Q. It is
            // rebuilt at every page start.
            string _url = _config["Server:UrlHost"];
            var _qrGenerator = new QRCoder.QRCodeGenerator();
            var _qrCodeData = _qrGenerator.CreateQrCode(_url + "/consultar-resultados/" + _configHeaderPrint._nim + "/" + _configHeaderPrint._password, QRCoder.QRCodeGenerator.ECCLevel.Q);
            var _qrCode = new QRCoder.PngByteQRCode(_qrCodeData);
            // 20 pixels per QR module, scaled to 5 percent, gives about 1 point per module in the
            // PDF.
            var _imgBytes = _qrCode.GetGraphic(20, true);
            iTextSharp.text.Image _image = iTextSharp.text.Image.GetInstance(_imgBytes);
            _image.ScalePercent(5f);

            PdfContentByte _waterMark = writer.DirectContentUnder;
            iTextSharp.text.Image _imgWatermark;

            // If File.Exists rejects the path, the watermark stays null and the page is drawn with
            // no background image.
            if (File.Exists(_configHeaderPrint._waterMark))
            {
                _imgWatermark = iTextSharp.text.Image.GetInstance(_configHeaderPrint._waterMark);
                // Fits within 1190 by 800 points with its aspect ratio kept, anchored at the
                // page's bottom-left corner.
                _imgWatermark.ScaleToFit(1190, 800);
                _imgWatermark.SetAbsolutePosition(0, 0);
            }
            else
            {
                _imgWatermark = null;
            }

            // The 0.8 fill opacity is set on the under-content canvas before the watermark and the
            // header tables are drawn on it.
            var _gs = new PdfGState();
            _gs.FillOpacity = 0.8f;
            _waterMark.SetGState(_gs);
            
            if (_imgWatermark != null)
            {
                // The watermark is drawn only when its file exists and show_background is false.
                if (_configHeaderPrint.show_background == false)
                {
                    _waterMark.AddImage(_imgWatermark);
                }
            }

            Font _font1 = new Font(Font.FontFamily.UNDEFINED, 11, Font.BOLD, new CMYKColor(0, 0, 0, 0));
            Font _font2 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font _font3 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font _font4 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font _font5 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font _font6 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font _font7 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font _font8 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font _font9 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font _font12 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);

            /* HEADER */
            PdfPTable _tableHeaderTitle = new PdfPTable(new[] { 100f });
            _tableHeaderTitle.WidthPercentage = 100;
            _tableHeaderTitle.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            _tableHeaderTitle.DefaultCell.Border = 0;

            // White 11 point bold title; CMYK 0,0,0,0 is no ink.
            PdfPCell _cell = new PdfPCell(new Phrase("INFORME DE ENSAYO", _font1));
            _cell.Border = 0;
            _cell.HorizontalAlignment = Element.ALIGN_CENTER;
            _tableHeaderTitle.AddCell(_cell);

            PdfPTable _table = new PdfPTable(new[] { 100f });
            _table.WidthPercentage = 100;
            _table.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            _table.DefaultCell.Border = 0;

            // One-column table holding only the QR image, aligned right with 15 points of padding
            // on the right.
            _table.AddCell(new PdfPCell(_image)
              {
                  Border = 0,
                  PaddingRight = 15f,
                  HorizontalAlignment = Element.ALIGN_RIGHT
              });

            // Three columns of 40/30/30, filled left to right. The first row holds the client or
            // company, report number and issue date. The second holds the address, quote number
            // and sampling date. In the last two rows a blank two-column cell pushes the first
            // print date and then the reprint date into the third column.
            PdfPTable _tableHeader = new PdfPTable(new[] { 40f, 30f, 30f });
            _tableHeader.WidthPercentage = 100;
            _tableHeader.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            _tableHeader.DefaultCell.Border = 0;

            // A null company name switches the label to the patient as client.
            _tableHeader.AddCell(new PdfPCell(new Phrase(_configHeaderPrint._name_company == null ? $"Cliente : {_configHeaderPrint._name_patient}" : $"Empresa : {_configHeaderPrint._name_company}", _font2))
            { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT });
            _tableHeader.AddCell(new PdfPCell(new Phrase($"No. de informe : {_configHeaderPrint._nim}", _font7))
            { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT });
            _tableHeader.AddCell(new PdfPCell(new Phrase($"Fecha de emisión : {_configHeaderPrint._date_issue}", _font3))
            { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT });

            // An empty address gives an empty cell; any other value, null included, is shown after
            // the Dirección label.
            _tableHeader.AddCell(new PdfPCell(new Phrase(_configHeaderPrint._address_company != "" ? $"Dirección : {_configHeaderPrint._address_company}" : "", _font4))
            { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT });
            _tableHeader.AddCell(new PdfPCell(new Phrase($"No. de cotización : {_configHeaderPrint._number_quoter}", _font8))
            { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT });
            _tableHeader.AddCell(new PdfPCell(new Phrase($"Fecha de muestreo : {_configHeaderPrint._date_sampling}", _font5))
            { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT });

            _tableHeader.AddCell(new PdfPCell(new Phrase("", _font6))
            { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 2 });
            _tableHeader.AddCell(new PdfPCell(new Phrase($"Fecha de impresión : {_first_print}", _font6))
            { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT });

            _tableHeader.AddCell(new PdfPCell(new Phrase("", _font6))
            { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 2 });
            // Taken from the local clock at each page start, so pages of one document can show
            // different seconds.
            _tableHeader.AddCell(new PdfPCell(new Phrase($"Fecha de reimpresión : {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}", _font9))
            { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT });

            PdfPTable _tableHeaderTitleElements = new PdfPTable(new[] { 40f, 60f })
            {
                WidthPercentage = 100,
                PaddingTop = 15f,
                TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin
            };
            _tableHeaderTitleElements.DefaultCell.Border = 0;

            // Column titles for the results below, each with a 1 point black rule above and below.
            PdfPCell _cellTitleElements = new PdfPCell(new Phrase("PRUEBA", _font12))
            {
                HorizontalAlignment = PdfPCell.ALIGN_LEFT,
                Border = 0,
                BorderWidthTop = 1,
                BorderWidthBottom = 1,
                BorderColorBottom = BaseColor.BLACK,
                BorderColorTop = BaseColor.BLACK,
                PaddingBottom = 5
            };

            _tableHeaderTitleElements.AddCell(_cellTitleElements);
            _cellTitleElements = new PdfPCell(new Phrase("RESULTADO", _font12))
            {
                HorizontalAlignment = PdfPCell.ALIGN_LEFT,
                Border = 0,
                BorderWidthTop = 1,
                BorderWidthBottom = 1,
                BorderColorBottom = BaseColor.BLACK,
                BorderColorTop = BaseColor.BLACK,
                PaddingBottom = 5
            };
            _tableHeaderTitleElements.AddCell(_cellTitleElements);

            // GetTop(n) is n points below the page's top edge, so the title, QR, details and
            // column titles start 5, 23, 95 and 150 points down; on an 842 point page the column
            // titles start at 692.
            _tableHeaderTitle.WriteSelectedRows(0, 1, document.LeftMargin, writer.PageSize.GetTop(5), _waterMark);
            _table.WriteSelectedRows(0, 2, document.LeftMargin, writer.PageSize.GetTop(23), _waterMark);
            _tableHeader.WriteSelectedRows(0, 6, document.LeftMargin, writer.PageSize.GetTop(95), _waterMark);
            _tableHeaderTitleElements.WriteSelectedRows(0, 2, document.LeftMargin, writer.PageSize.GetTop(150), _waterMark);
        }
    }
}
