/*
 * Draws the repeating frame of a test-result PDF through iText page events. When a page starts, it
 * paints an optional background image, the branch lines, a patient block with a QR link and a row
 * of result column titles, all on the under-content layer. When a page ends, it writes "Página N
 * de " on the over-content layer. The number after "de" is one PdfTemplate that every footer
 * places and that is filled only once, in OnCloseDocument, so all pages show the same figure.
 * OnOpenDocument must run first, since it creates the font, content byte and template that the
 * footer code uses.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Extensions.Configuration;
using QRCoder;
using System.IO;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using System;

namespace Kernel.Domain.Utilities
{
    /// <summary>
    /// iText calls these overrides for the writer this instance is attached to; the fields set in
    /// OnOpenDocument then serve every later page of that document.
    /// </summary>
    public class IPageHeaderPrintResultCydenor : PdfPageEventHelper
    {
        private readonly IConfiguration _config;
        private readonly ConfigHeaderPrintResults _configHeaderPrint;
        private string first_impresion = "";

        private PdfContentByte _cb;
        /// <summary>
        /// Holds the page total: as wide as the page and 100 points high, drawn into at close but
        /// placed on each page before that.
        /// </summary>
        private PdfTemplate _template;
        /// <summary>
        /// Bold Helvetica, CP1252, not embedded; the same font measures and draws the footer text,
        /// so the template lands right after it.
        /// </summary>
        private BaseFont _bf;

        public IPageHeaderPrintResultCydenor(IConfiguration config, ConfigHeaderPrintResults configHeaderPrint, string _first_impresion)
        {
            _config = config;
            _configHeaderPrint = configHeaderPrint;
            this.first_impresion = _first_impresion;
        }

        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            _bf = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            _cb = writer.DirectContent;
            _template = _cb.CreateTemplate(document.PageSize.Width, 100);
        }

        public override void OnStartPage(PdfWriter writer, Document document)
        {
            base.OnStartPage(writer, document);

            // The configuration indexer yields null for a missing key, and concatenating null
            // leaves the link starting with "/".
            var _urlHost = _config["Server:UrlHost"];

            // Encodes host/consultar-resultados/{_nim}/{_password} at error correction level Q and
            // renders it as a PNG at 20 pixels per module with quiet zones.
            var _codeQr = new PngByteQRCode(new QRCodeGenerator().CreateQrCode(@_urlHost + "/" + "consultar-resultados" + "/" + _configHeaderPrint._nim + "/" + _configHeaderPrint._password, QRCodeGenerator.ECCLevel.Q)).GetGraphic(20, true);

            iTextSharp.text.Image QRCode = iTextSharp.text.Image.GetInstance(_codeQr);

            // 20 pixels per module at 5 percent gives about one point per module.
            QRCode.ScalePercent(5f);

            PdfContentByte underCb = writer.DirectContentUnder;
            iTextSharp.text.Image waterMark = null;

            // The watermark file wins over the logo; File.Exists is false for a null, empty or
            // absent path, so with neither file there is no image.
            if (System.IO.File.Exists(_configHeaderPrint._waterMark))
            {
                waterMark = iTextSharp.text.Image.GetInstance(_configHeaderPrint._waterMark);
                waterMark.ScaleToFit(1190f, 800f);
                waterMark.SetAbsolutePosition(0, 0);
            }
            else if (System.IO.File.Exists(_configHeaderPrint._logo))
            {
                waterMark = iTextSharp.text.Image.GetInstance(_configHeaderPrint._logo);
                // The logo fallback is fitted, keeping its proportions, into 350 × 350 with its
                // lower-left corner at (130, 300).
                waterMark.ScaleToFit(350f, 350f);
                waterMark.SetAbsolutePosition(130, 300);
            } else
            {
                waterMark = null;
            }

            // This 0.8 opacity is not reset on the under layer, so it also covers the tables
            // written there later on this page.
            PdfGState gState2 = new PdfGState();
            gState2.FillOpacity = 0.8f;
            underCb.SetGState(gState2);

                
            if (waterMark != null)
            {

                // When show_background is true, the chosen image is loaded but not drawn.
                if (!_configHeaderPrint.show_background) underCb.AddImage(waterMark);
                
                
            }

            

            Font fontNameBranch = new Font(Font.FontFamily.UNDEFINED, 11f, 1);
            Font fontAddressBranch = new Font(Font.FontFamily.UNDEFINED, 9f, 0);
            Font fontTelephoneBranch = new Font(Font.FontFamily.UNDEFINED, 9f, 0);
            Font fontNim = new Font(Font.FontFamily.UNDEFINED, 8f, 1);
            Font fontNamePatient = new Font(Font.FontFamily.UNDEFINED, 8f, 1);
            Font fontPrintedPatient = new Font(Font.FontFamily.UNDEFINED, 8f, 1);
            Font fontNameDoctor = new Font(Font.FontFamily.UNDEFINED, 8f, 1);
            Font fontDocumentReception = new Font(Font.FontFamily.UNDEFINED, 8f, 1);
            Font fontClientType = new Font(Font.FontFamily.UNDEFINED, 8f, 1);
            Font fontSexAndBirthdayPatient = new Font(Font.FontFamily.UNDEFINED, 8f, 1);
            Font fontPassword = new Font(Font.FontFamily.UNDEFINED, 8f, 1);
            Font fontTablesTitlesBoldUnderline = new Font(Font.FontFamily.UNDEFINED, 7f, 0);

            var _tableHeaderInformationBranch = new PdfPTable(1);
            // WriteSelectedRows places tables at absolute coordinates outside the document flow,
            // so each table needs an explicit TotalWidth; here it is the width between the
            // margins.
            _tableHeaderInformationBranch.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            _tableHeaderInformationBranch.DefaultCell.Border = Rectangle.BOTTOM_BORDER;

            // With view_data_branch false, the three rows are never added and the branch block has
            // nothing to draw; when it is true, a null name or address throws at ToUpper.
            if (_configHeaderPrint.view_data_branch)
            {
                var _cell = new PdfPCell(new Phrase(_configHeaderPrint._name_branch.ToUpper(), fontNameBranch));
                _cell.HorizontalAlignment = Element.ALIGN_CENTER;
                _cell.Border = 0;
                _tableHeaderInformationBranch.AddCell(_cell);

                _cell = new PdfPCell(new Phrase(_configHeaderPrint._address_branch.ToUpper(), fontAddressBranch));
                _cell.HorizontalAlignment = Element.ALIGN_CENTER;
                _cell.Border = 0;
                _tableHeaderInformationBranch.AddCell(_cell);

                _cell = new PdfPCell(new Phrase("TELS: " + _configHeaderPrint._telephone_branch, fontTelephoneBranch));
                _cell.HorizontalAlignment = Element.ALIGN_CENTER;
                _cell.Border = 0;
                _tableHeaderInformationBranch.AddCell(_cell);
            }

            // Parsed with the current culture; unreadable text throws FormatException before any
            // table is written.
            var _birthDate = DateTime.Parse(_configHeaderPrint._birthday_patient);
            var _patientBirthday = patient_birthday(_birthDate);

            var _tablePatientInformation = new PdfPTable(new float[] { 40F, 40F, 20F }) { WidthPercentage = 100f };
            _tablePatientInformation.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            _tablePatientInformation.DefaultCell.Border = Rectangle.NO_BORDER;
            _tablePatientInformation.AddCell(new PdfPCell(new Phrase("Código: " + _configHeaderPrint._nim, fontNim)) {Border = 0, HorizontalAlignment = Element.ALIGN_LEFT});
            _tablePatientInformation.AddCell(new PdfPCell(new Phrase("Recepción: " + _configHeaderPrint._date_reception, fontDocumentReception)) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT });
            // Third cell of the first row, spanning five rows, so the label pairs that follow fill
            // the first two columns beside the QR image.
            _tablePatientInformation.AddCell(new PdfPCell(QRCode) { Border = 0, Rowspan = 5, PaddingBottom = 15F, HorizontalAlignment = Element.ALIGN_CENTER });
            _tablePatientInformation.AddCell(new PdfPCell(new Phrase("Paciente: " + _configHeaderPrint._name_patient, fontNamePatient)) {Border = 0, PaddingTop = 1.5F, HorizontalAlignment = Element.ALIGN_LEFT});
            _tablePatientInformation.AddCell(new PdfPCell(new Phrase("Impresión: " + first_impresion, fontPrintedPatient)) {Border = 0, PaddingTop = 1.5F, HorizontalAlignment = Element.ALIGN_LEFT});
            _tablePatientInformation.AddCell(new PdfPCell(new Phrase("Médico: " + _configHeaderPrint._name_doctor, fontNameDoctor)) { Border = 0, PaddingTop = 1.5F, HorizontalAlignment = Element.ALIGN_LEFT });
            _tablePatientInformation.AddCell(new PdfPCell(new Phrase("Reimpresión: " + _configHeaderPrint._date_print, fontPrintedPatient)) { Border = 0, PaddingTop = 1.5F, HorizontalAlignment = Element.ALIGN_LEFT });
            _tablePatientInformation.AddCell(new PdfPCell(new Phrase("Cliente: " + _configHeaderPrint._type_client, fontPrintedPatient)) { Border = 0, PaddingTop = 1.5F, HorizontalAlignment = Element.ALIGN_LEFT });
            _tablePatientInformation.AddCell(new PdfPCell(new Phrase("Sexo: " + _configHeaderPrint._gender_patient + "   Edad: " + _patientBirthday + ", " + _configHeaderPrint._birthday_patient, fontSexAndBirthdayPatient)) { Border = 0, PaddingTop = 1.5F, HorizontalAlignment = Element.ALIGN_LEFT });
            _tablePatientInformation.AddCell(new PdfPCell(new Phrase("Clave: " + _configHeaderPrint._password, fontPassword)) { Border = 0, PaddingTop = 2.5F, PaddingRight = 20f, Colspan = 3, HorizontalAlignment = Element.ALIGN_RIGHT });


            // Column weights are 45/16/10/29; each title cell starts with no border and then gets
            // only a 1-point black rule above and below.
            var _testsResult = new PdfPTable(new float[] { 45F, 16F, 10F, 29F }) { WidthPercentage = 100f, PaddingTop = 15F };
            _testsResult.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            _testsResult.DefaultCell.Border = Rectangle.NO_BORDER;

            var __cell = new PdfPCell(new Phrase("PRUEBA", fontTablesTitlesBoldUnderline)) { HorizontalAlignment = Element.ALIGN_LEFT, Border = Rectangle.NO_BORDER, BorderWidthTop = 1, BorderWidthBottom = 1, BorderColorBottom = BaseColor.BLACK, BorderColorTop = BaseColor.BLACK, PaddingTop = 3f, PaddingBottom = 3f };
            _testsResult.AddCell(__cell);

            __cell = new PdfPCell(new Phrase("RESULTADO", fontTablesTitlesBoldUnderline)) { HorizontalAlignment = Element.ALIGN_LEFT, Border = Rectangle.NO_BORDER, BorderWidthTop = 1, BorderWidthBottom = 1, BorderColorBottom = BaseColor.BLACK, BorderColorTop = BaseColor.BLACK, PaddingTop = 3f, PaddingBottom = 3f };
            _testsResult.AddCell(__cell);

            __cell = new PdfPCell(new Phrase("UNIDAD", fontTablesTitlesBoldUnderline)) { HorizontalAlignment = Element.ALIGN_LEFT, Border = Rectangle.NO_BORDER, BorderWidthTop = 1, BorderWidthBottom = 1, BorderColorBottom = BaseColor.BLACK, BorderColorTop = BaseColor.BLACK, PaddingTop = 3f, PaddingBottom = 3f };
            _testsResult.AddCell(__cell);

            __cell = new PdfPCell(new Phrase("INTERVALO BIOLÓGICO DE REFERENCIA", fontTablesTitlesBoldUnderline)) { HorizontalAlignment = Element.ALIGN_CENTER, Border = Rectangle.NO_BORDER, BorderWidthTop = 1, BorderWidthBottom = 1, BorderColorBottom = BaseColor.BLACK, BorderColorTop = BaseColor.BLACK, PaddingTop = 3f, PaddingBottom = 3f };
            _testsResult.AddCell(__cell);

            // Each y is the table's top edge, measured up from the body's top boundary: branch
            // lines at 150, patient rows 0-4 at 88 and column titles at 24, so the blocks stack
            // downward above the body.
            _tableHeaderInformationBranch.WriteSelectedRows(0, 3, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 150f, underCb);
            _tablePatientInformation.WriteSelectedRows(0, 5, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 88, underCb);
            _testsResult.WriteSelectedRows(0, 6, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 24, underCb);
        }

        /// <summary>
        /// Writes "Página N de " in grey 8-point type 12 points from the left edge and 638 above
        /// the bottom edge, then puts the shared template right after it.
        /// </summary>
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            int pageNumber = writer.PageNumber;

            String text = "Página " + pageNumber + " de ";

            // The measured width sets the template's x: a 40-point string starting at x 12 puts
            // the total at x 52.
            float len = _bf.GetWidthPoint(text, 8);

            Rectangle rectanguloPage = document.PageSize;

            _cb.SetRGBColorFill(70, 70, 70);

            _cb.BeginText();
            _cb.SetFontAndSize(_bf, 8);
            _cb.SetTextMatrix(rectanguloPage.GetLeft(12), rectanguloPage.GetBottom(638));
            _cb.ShowText(text);
            _cb.EndText();

            _cb.AddTemplate(_template, rectanguloPage.GetLeft(12) + len, rectanguloPage.GetBottom(638));
        }

        /// <summary>
        /// Draws writer.PageNumber, as it stands when the document closes, at the template's left
        /// edge; every page already references this template, so each page shows that one value.
        /// </summary>
        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);

            Rectangle rectanguloPage = document.PageSize;

            _template.BeginText();
            _template.SetFontAndSize(_bf, 8);
            _template.SetTextMatrix(0, rectanguloPage.GetBottom(0));
            _template.ShowText((writer.PageNumber).ToString());
            _template.EndText();
        }

        #region Parsing Fechas
        /// <summary>
        /// Returns the age as days, months or years. Days are used under one full month, months
        /// under one full year, and years otherwise.
        /// </summary>
        public string patient_birthday(DateTime age)
        {
            // today drops the time of day, while numDays is taken from DateTime.Now, so it counts
            // whole elapsed days up to the current moment.
            DateTime today = DateTime.Now.Date;

            DateTime birthDate = age;

            int years = today.Year - birthDate.Year;

            int numMonths = today.Month - birthDate.Month;

            // Whole months lived: the raw month difference, less one while this month's day is
            // before the birth day. For example, born month 3 day 20 and today month 4 day 5 of
            // the same year gives 0 + 1 - 1 = 0.
            int totalMonths = years * 12 + numMonths - (today.Day < birthDate.Day ? 1 : 0);

            TimeSpan totalDays = DateTime.Now.Subtract(age);

            int numDays = totalDays.Days;

            string stringDays = "";


            // Less than a whole month prints days, with "dia" only for exactly 1, so the example
            // above prints its day count. A birth date of today gives numDays 0, falls through to
            // the last branch and ends as "0 año(s)".
            if (totalMonths == 0 && numDays > 0)
            {
                if (numDays > 1)
                    stringDays = numDays.ToString() + " dias";
                else
                    stringDays = numDays.ToString() + " dia";
            }
            else if (totalMonths > 0 && totalMonths < 12)
            {
                // One to eleven whole months print as months: born month 1 day 10 and today month
                // 6 day 5 gives 5 - 1 = 4, "4 meses".
                numMonths = totalMonths;

                if (numMonths == 1)
                    stringDays = numMonths.ToString() + " mes";
                else
                    stringDays = numMonths.ToString() + " meses";

            }
            else if (numMonths < 0 || (numMonths == 0 && today.Day < birthDate.Day))
            {

                // Twelve or more months with the birthday still ahead this year, either an earlier
                // month or the same month with an earlier day, so one year comes off: 30 calendar
                // years with month difference -5 prints "29 año(s)".
                years--;
                stringDays = years.ToString() + " año(s)";
            }
            else
            {
                stringDays = years.ToString() + " año(s)";
            }

            return stringDays;
        }
        #endregion
    }
}
