/*
 * Draws the header and the "Página N de T" footer for every page of a lab-results PDF built with
 * iTextSharp, acting as a page event handler. OnOpenDocument has to run first, because it sets the
 * font, the direct content and a blank template that the footer handlers share. On each page,
 * OnStartPage builds a QR code from the configured host plus the sample's _nim and _password, and
 * draws an optional watermark or logo on the layer under the page content. It then writes three
 * tables at fixed offsets above the top margin: branch data, patient data with the QR image, and
 * the result column headings. OnEndPage places the page number and the template, OnCloseDocument
 * writes the final page number into the template, and patient_birthday turns the birth date into
 * the age text shown in the header.
 */
using System;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using QRCoder;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Microsoft.Extensions.Configuration;

namespace Kernel.Domain.Utilities
{
    public class IPageHeaderPrintResult : PdfPageEventHelper
    {
        private readonly IConfiguration _config;
        private readonly ConfigHeaderPrintResults _configHeaderPrint;
        /// <summary>
        /// This is the first-print text, shown after "Impresión:" on every page.
        /// </summary>
        private string first_impresion = "";

        public IPageHeaderPrintResult(IConfiguration config, ConfigHeaderPrintResults configHeaderPrint, string _first_impresion)
        {
            this._config = config;
            this._configHeaderPrint = configHeaderPrint;
            this.first_impresion = _first_impresion;
        }

        PdfContentByte cb;
        PdfTemplate _template;
        BaseFont _bf;

        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            _bf = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            cb = writer.DirectContent;
            _template = cb.CreateTemplate(document.PageSize.Width, 100);
        }

        public override void OnStartPage(PdfWriter writer, Document document)
        {
            base.OnStartPage(writer, document);
           
            var url_host = this._config["Server:UrlHost"];

            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // The URL is the configured Server:UrlHost followed by
            // /consultar-resultados/{_nim}/{_password}, encoded at error-correction level Q.
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(url_host + "/consultar-resultados/" + _configHeaderPrint._nim + "/" + _configHeaderPrint._password, QRCodeGenerator.ECCLevel.Q);
            PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);
            // The QR is rendered as PNG bytes at 20 pixels per module with the quiet zone drawn,
            // and is then shrunk to 5% in the PDF.
            byte[] qrCodeAsPngByteArr = qrCode.GetGraphic(20, true);

            /*
           * Creating an iTextSharp.text.Image object from
           * the above byte array and setting its scale
           */
            iTextSharp.text.Image imgPDF = iTextSharp.text.Image.GetInstance(qrCodeAsPngByteArr);
            imgPDF.ScalePercent(5);

            // This is the layer beneath the page's own content, so the watermark and the header
            // tables drawn here never cover the result text.
            PdfContentByte pp = writer.DirectContentUnder;

            iTextSharp.text.Image logoOrWaterMark = null;

            // The watermark takes precedence over the logo. It is fitted inside 1190×800 and
            // anchored at the page origin, while the logo is fitted inside 350×350 with its corner
            // at (130, 300).
            if (File.Exists(_configHeaderPrint._waterMark))
            {
                logoOrWaterMark = iTextSharp.text.Image.GetInstance(_configHeaderPrint._waterMark);

                logoOrWaterMark.ScaleToFit(1190, 800);
                logoOrWaterMark.SetAbsolutePosition(0, 0);
            }
            else if (File.Exists(_configHeaderPrint._logo))
            {
                logoOrWaterMark = iTextSharp.text.Image.GetInstance(_configHeaderPrint._logo);

                logoOrWaterMark.ScaleToFit(350, 350);
                logoOrWaterMark.SetAbsolutePosition(130, 300);
            }
            else
                logoOrWaterMark = null;
            // Fill opacity 0.8 is set on the under-layer before the image and tables are drawn to
            // it, so the state is in effect for what follows on that layer.
            var gstate = new PdfGState();
            gstate.FillOpacity = 0.8f;
            pp.SetGState(gstate);
            // The image is drawn only when a file was found and show_background is false.
            if (logoOrWaterMark is not null && !_configHeaderPrint.show_background) pp.AddImage(logoOrWaterMark);

            var font1 = new Font(Font.FontFamily.UNDEFINED, 11, Font.BOLD);
            var font2 = new Font(Font.FontFamily.UNDEFINED, 9, Font.NORMAL);
            var font3 = new Font(Font.FontFamily.UNDEFINED, 9, Font.NORMAL);
            var font4 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font5 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font6 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font7 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font8 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font9 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font10 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font11 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font12 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            var font13 = new Font(Font.FontFamily.UNDEFINED, 7, Font.NORMAL);

            PdfPTable pdftableheaderStudy = new PdfPTable(1);
            pdftableheaderStudy.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            pdftableheaderStudy.DefaultCell.Border = 2;

            // When view_data_branch is false, this table stays empty and writing it below draws
            // nothing.
            if (_configHeaderPrint.view_data_branch){
                PdfPCell pdfheadcellbranchname = new PdfPCell(new Phrase(_configHeaderPrint._name_branch.ToUpper(), font1));
                pdfheadcellbranchname.HorizontalAlignment = 1;
                pdfheadcellbranchname.Border = 0;
                pdftableheaderStudy.AddCell(pdfheadcellbranchname);

                var pdfheadcellbranchaddress = new PdfPCell(new Phrase(_configHeaderPrint._address_branch.ToUpper(), font2));
                pdfheadcellbranchaddress.HorizontalAlignment = 1;
                pdfheadcellbranchaddress.Border = 0;
                pdftableheaderStudy.AddCell(pdfheadcellbranchaddress);

                var pdfheadcellbranchphone = new PdfPCell(new Phrase("TELS: " + _configHeaderPrint._telephone_branch, font3));
                pdfheadcellbranchphone.HorizontalAlignment = 1;
                pdfheadcellbranchphone.Border = 0;
                pdftableheaderStudy.AddCell(pdfheadcellbranchphone);
            }

            // DateTime.Parse uses the current culture and throws FormatException on a birthday
            // string it cannot read; the raw string is also shown next to the computed age.
            var patient_birthday_string = patient_birthday(DateTime.Parse(_configHeaderPrint._birthday_patient));

            // There are three columns with relative widths 40/40/20, and the third column holds
            // the QR code.
            PdfPTable tableheaderdata = new PdfPTable(new float[] { 40f, 40f, 20f }) { WidthPercentage = 100 };
            tableheaderdata.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            tableheaderdata.DefaultCell.Border = 0;
            tableheaderdata.AddCell(new PdfPCell(new Phrase("Código: " + _configHeaderPrint._nim, font4)) { Border = 0, HorizontalAlignment = PdfPCell.ALIGN_LEFT });
            tableheaderdata.AddCell(new PdfPCell(new Phrase("Recepción: " + _configHeaderPrint._date_reception, font6)) { Border = 0, HorizontalAlignment = PdfPCell.ALIGN_LEFT });
            // The QR cell spans five rows in the third column, so the remaining cells fill the
            // first two columns in pairs: code/reception, patient/print, doctor/reprint,
            // client/sex.
            // Fitted into its cell: the LGPL port of iTextSharp draws no unfitted image that spans rows.
            tableheaderdata.AddCell(new PdfPCell(imgPDF, true) { Border = 0, Rowspan = 5, PaddingBottom = 15f, HorizontalAlignment = 1 });
            tableheaderdata.AddCell(new PdfPCell(new Phrase("Paciente: " + _configHeaderPrint._name_patient, font5)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = PdfPCell.ALIGN_LEFT });
            tableheaderdata.AddCell(new PdfPCell(new Phrase("Impresión: " + first_impresion, font7)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = PdfPCell.ALIGN_LEFT });
            tableheaderdata.AddCell(new PdfPCell(new Phrase("Médico: " + _configHeaderPrint._name_doctor, font8)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = PdfPCell.ALIGN_LEFT });
            tableheaderdata.AddCell(new PdfPCell(new Phrase("Reimpresión: " + _configHeaderPrint._date_print, font9)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = PdfPCell.ALIGN_LEFT });
            tableheaderdata.AddCell(new PdfPCell(new Phrase("Cliente: " + _configHeaderPrint._type_client, font7)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = PdfPCell.ALIGN_LEFT });
            tableheaderdata.AddCell(new PdfPCell(new Phrase("Sexo: " + _configHeaderPrint._gender_patient + "   Edad: " + patient_birthday_string + ", " + _configHeaderPrint._birthday_patient, font6)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = PdfPCell.ALIGN_LEFT });
            // "Clave" is set to span all three columns and is right-aligned with 20 points of
            // right padding.
            tableheaderdata.AddCell(new PdfPCell(new Phrase("Clave: " + _configHeaderPrint._password, font4)) { Border = 0, PaddingTop = 2.5f, PaddingRight = 20f, Colspan = 3, HorizontalAlignment = PdfPCell.ALIGN_RIGHT });

            // Four heading columns with relative widths 45/16/10/29; only the reference-interval
            // heading is centred.
            PdfPTable pdftableheaderResult = new PdfPTable(new float[] { 45f, 16f, 10f, 29f }) { WidthPercentage = 100, PaddingTop = 15f, TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin };
            pdftableheaderResult.DefaultCell.Border = 0;
            PdfPCell pdfheadcellResult = new PdfPCell(new Phrase("PRUEBA", font13)) { HorizontalAlignment = PdfPCell.ALIGN_LEFT, Border = 0, BorderWidthTop = 1f, BorderWidthBottom = 1f, BorderColorBottom = BaseColor.BLACK, BorderColorTop = BaseColor.BLACK, PaddingTop = 3f, PaddingBottom = 3f };
            pdftableheaderResult.AddCell(pdfheadcellResult);
            pdfheadcellResult = new PdfPCell(new Phrase("RESULTADO", font13)) { HorizontalAlignment = PdfPCell.ALIGN_LEFT, Border = 0, BorderWidthTop = 1f, BorderWidthBottom = 1f, BorderColorBottom = BaseColor.BLACK, BorderColorTop = BaseColor.BLACK, PaddingTop = 3f, PaddingBottom = 3f };
            pdftableheaderResult.AddCell(pdfheadcellResult);
            pdfheadcellResult = new PdfPCell(new Phrase("UNIDAD", font13)) { HorizontalAlignment = PdfPCell.ALIGN_LEFT, Border = 0, BorderWidthTop = 1f, BorderWidthBottom = 1f, BorderColorBottom = BaseColor.BLACK, BorderColorTop = BaseColor.BLACK, PaddingTop = 3f, PaddingBottom = 3f };
            pdftableheaderResult.AddCell(pdfheadcellResult);
            pdfheadcellResult = new PdfPCell(new Phrase("INTERVALO BIOLÓGICO DE REFERENCIA", font13)) { HorizontalAlignment = 1, Border = 0, BorderWidthTop = 1f, BorderWidthBottom = 1f, BorderColorBottom = BaseColor.BLACK, BorderColorTop = BaseColor.BLACK, PaddingTop = 3f, PaddingBottom = 3f };
            pdftableheaderResult.AddCell(pdfheadcellResult);

            // GetTop(TopMargin) is the line where the top margin ends. The three tables start 150,
            // 88 and 17 points above that line, so all of them sit inside the top margin, which
            // must be tall enough to hold them.
            pdftableheaderStudy.WriteSelectedRows(0, 3, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 150f, pp);
            tableheaderdata.WriteSelectedRows(0, 5, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 88f, pp);
            pdftableheaderResult.WriteSelectedRows(0, 6, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 17f, pp);
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);
            int pageN = writer.PageNumber;
            String text = "Página " + pageN.ToString() + " de ";
            // The width is measured at size 8, the same size the text is drawn at, so the template
            // lands right after "de ".
            float len = _bf.GetWidthPoint(text, 8);
            Rectangle pageSize = document.PageSize;
            cb.SetRGBColorFill(70, 70, 70);
            cb.BeginText();
            cb.SetFontAndSize(_bf, 8);
            // The baseline is 655 points above the page bottom, 7 points from the left edge.
            cb.SetTextMatrix(pageSize.GetLeft(7), pageSize.GetBottom(655));
            cb.ShowText(text);
            cb.EndText();
            // The template goes 1 point further right than the text's end: with a 40-point text
            // width it starts 48 points from the left edge.
            cb.AddTemplate(_template, pageSize.GetLeft(8) + len, pageSize.GetBottom(655));
        }

        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);
            Rectangle pageSize = document.PageSize;
            _template.BeginText();
            _template.SetFontAndSize(_bf, 8);
            _template.SetTextMatrix(0, pageSize.GetBottom(0));
            // This fills the template that every page already references, so all footers show the
            // page number the writer reports at close.
            _template.ShowText(writer.PageNumber.ToString());
            _template.EndText();
        }

        /// <summary>
        /// Returns days under one full month, whole months under one year, otherwise whole years
        /// reduced by one if this year's birthday month or day has not yet come.
        /// </summary>
        public string patient_birthday(DateTime age)
        {
            // Month and year arithmetic uses today's date at midnight, while the day count below
            // uses the current time.
            DateTime dtFutura = DateTime.Now.Date;
            DateTime dtPessada = age;
            int anos = dtFutura.Year - dtPessada.Year;
            int meses = dtFutura.Month - dtPessada.Month;
            // A month counts only once the birth day of the month has been reached. For example,
            // someone born on the 15th, two calendar months back, gives 0×12 + 2 − 1 = 1 on the
            // 10th.
            int total_meses = anos * 12 + meses - (dtFutura.Day < dtPessada.Day ? 1 : 0);
            // This counts whole days between the birth date and now; a newborn of 20 days gives
            // "20 dias", and exactly 1 gives "1 dia".
            int days = DateTime.Now.Subtract(age).Days;
            var response = "";

            // A birth date of today gives total_meses 0 and days 0, so it skips the first two
            // branches and ends as "0 año(s)". With 30 years' difference and the birthday month
            // still ahead (meses < 0), anos drops to 29.
            if (total_meses == 0 && days > 0) response = days.ToString() + (days > 1 ? " dias" : " dia");
            else if (total_meses > 0 && total_meses < 12) response = (total_meses.ToString() + (total_meses == 1 ? " mes" : " meses"));
            else if (meses < 0 || (meses == 0 && dtFutura.Day < dtPessada.Day)) response = (--anos).ToString() + " año(s)";
            else response = anos.ToString() + " año(s)";
            
            return response;
        }
    }
}
