/*
 * Draws the page header, a background image and a "Página n de N" footer onto every page of a
 * results PDF through iText page events, with every header and footer element raised by a shared
 * 14.17325-point offset. OnOpenDocument must run first because it creates the font, the
 * direct-content layer and the page-count template used by the footer and close handlers. Each
 * OnStartPage call draws the background and three tables beneath the body: a one-column branch
 * block, a patient block with the QR code on its right, and the result column headings. OnEndPage
 * places a template after the page number, and OnCloseDocument writes the final total into it.
 */
using System;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Microsoft.Extensions.Configuration;
using QRCoder;

namespace Kernel.Domain.Utilities
{
    public class IPageHeaderPrintResultJalviBex : PdfPageEventHelper
    {
        /// <summary>
        /// Supplies Server:UrlHost, the start of the URL encoded in the QR code.
        /// </summary>
        private readonly IConfiguration _config;
        /// <summary>
        /// Holds every printed header value, the two background image paths and the
        /// view_data_branch and show_background switches.
        /// </summary>
        private readonly ConfigHeaderPrintResults _configHeaderPrint;

        /// <summary>
        /// Assigned only in OnOpenDocument, which the footer and close handlers depend on.
        /// </summary>
        private PdfContentByte _cb;
        /// <summary>
        /// Shared by all pages and filled once at close, so pages drawn before the total is known
        /// still show it.
        /// </summary>
        private PdfTemplate _template;
        private BaseFont _bf;

        /// <summary>
        /// Printed after "Impresión:" on every page.
        /// </summary>
        string first_impresion = "";

        public IPageHeaderPrintResultJalviBex(IConfiguration config, ConfigHeaderPrintResults configHeaderPrint, string _first_impresion)
        {
            _config = config;
            _configHeaderPrint = configHeaderPrint;
            first_impresion = _first_impresion;
        }

        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            // One font both measures and draws the footer label, so the measured width matches the
            // drawn text.
            _bf = BaseFont.CreateFont(
                BaseFont.HELVETICA_BOLD,
                BaseFont.CP1252,
                BaseFont.NOT_EMBEDDED
            );
            _cb = writer.DirectContent;
            // Page-wide and 100 points tall; only a short number is drawn into it.
            _template = _cb.CreateTemplate(document.PageSize.Width, 100f);

        }

        public override void OnStartPage(PdfWriter writer, Document document)
        {
            base.OnStartPage(writer, document);

            #region === Variables ===

            string serverUrl = _config["Server:UrlHost"];
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // A URL made of the host, the patient code and the password, at error-correction level
            // Q; regenerated on every page.
            QRCodeData qrCodeData = qrGenerator.CreateQrCode($"{serverUrl}/consultar-resultados/{_configHeaderPrint._nim}/{_configHeaderPrint._password}", QRCodeGenerator.ECCLevel.Q);
            PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);
            byte[] qrCodeBytes = qrCode.GetGraphic(20);

            Image _qr_code = Image.GetInstance(qrCodeBytes);
            // Shrinks the PNG, rendered at 20 pixels per module, to 5%.
            _qr_code.ScalePercent(5f);

            PdfContentByte dc_background = writer.DirectContentUnder;
            Image watermarkImage = null;

            // The watermark file comes first, fitted to 1190 by 800 points at the origin; the logo
            // file comes second, fitted to 350 by 350 at (130, 300). With neither file present,
            // nothing is drawn.
            if (System.IO.File.Exists(_configHeaderPrint._waterMark))
            {
                watermarkImage = Image.GetInstance(_configHeaderPrint._waterMark);
                watermarkImage.ScaleToFit(1190f, 800f);
                watermarkImage.SetAbsolutePosition(0f, 0f);
            }
            else if (System.IO.File.Exists(_configHeaderPrint._logo))
            {
                watermarkImage = Image.GetInstance(_configHeaderPrint._logo);
                watermarkImage.ScaleToFit(350f, 350f);
                watermarkImage.SetAbsolutePosition(130f, 300f);
            }
            else
            {
                watermarkImage = null;
            }

            PdfGState gState = new PdfGState()
            {
                FillOpacity = 0.8f
            };

            // This 0.8 fill opacity applies to everything drawn afterwards on this page's
            // under-content, the header tables included.
            dc_background.SetGState(gState);

            // Drawn only while show_background is false.
            if (watermarkImage != null && !_configHeaderPrint.show_background)
            {
                dc_background.AddImage(watermarkImage);
            }

            Font font_name_branch = new(Font.FontFamily.UNDEFINED, 11, Font.BOLD);
            Font font_address_branch = new(Font.FontFamily.UNDEFINED, 9, Font.NORMAL);
            Font font_telephone_branch = new(Font.FontFamily.UNDEFINED, 9, Font.NORMAL);
            Font font_password = new(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font_name_patient = new(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font_code = new(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font_date_reception = new(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font_name_doctor = new(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font_date_print = new(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font_type_client = new(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font_age = new(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font_tests = new(Font.FontFamily.UNDEFINED, 7, Font.NORMAL);
            #endregion

            #region ==================== PdfPTable - Version ====================
            // One column, so the name, address and telephone stack as three centred rows; with
            // view_data_branch false, the table stays empty.
            PdfPTable tableLayout = new PdfPTable(1)
            {
                TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin
            };

            tableLayout.DefaultCell.Border = 1;

            if (_configHeaderPrint.view_data_branch)
            {
                // ToUpper throws on a null name or address, so both are required when
                // view_data_branch is true.
                PdfPCell name_branch = new(new Phrase(_configHeaderPrint._name_branch.ToUpper(), font_name_branch))
                {
                    HorizontalAlignment = 1,
                    Border = 0
                };

                tableLayout.AddCell(name_branch);

                PdfPCell address_branch = new PdfPCell(new Phrase(_configHeaderPrint._address_branch.ToUpper(), font_address_branch))
                {
                    HorizontalAlignment = 1, //0=Left, 1=Centre, 2=Right
                    Border = 0
                };
                tableLayout.AddCell(address_branch);

                PdfPCell telephone_branch = new PdfPCell(new Phrase("TELS: " + _configHeaderPrint._telephone_branch, font_telephone_branch))
                {
                    HorizontalAlignment = 1, //0=Left, 1=Centre, 2=Right
                    Border = 0
                };
                tableLayout.AddCell(telephone_branch);
            }


            // Both lines parse the same string with the current culture; a value that cannot be
            // read throws FormatException before any table is written.
            string patientAge = patient_birthday(DateTime.Parse(_configHeaderPrint._birthday_patient));
            string _birthday_patient = DateTime.Parse(_configHeaderPrint._birthday_patient).ToString("dd/MM/yyyy");

            // Column split of 43/37/20. The QR code fills the 20% column across five rows, padded
            // 15 points from the bottom and the right.
            PdfPTable tableLayoutHeader = new PdfPTable(new float[] { 43, 37, 20 })
            {
                WidthPercentage = 100,
            };

            tableLayoutHeader.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            tableLayoutHeader.DefaultCell.Border = 0;

            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Solicitud : " + _configHeaderPrint._nim, font_code)) { Border = 0, HorizontalAlignment = 0 }); //0=Left, 1=Centre, 2=Right
            // The 56.6-point left padding on the second-column cells indents them together, away
            // from the first column.
            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Recepción : " + _configHeaderPrint._date_reception, font_date_reception)) { Border = 0, HorizontalAlignment = 0, PaddingLeft = 56.6f }); //0=Left, 1=Centre, 2=Right
            tableLayoutHeader.AddCell(new PdfPCell(_qr_code) { Border = 0, PaddingBottom = 15, PaddingRight = 15, Rowspan = 5, HorizontalAlignment = 2 });

            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Paciente: " + _configHeaderPrint._name_patient, font_name_patient)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0 });
            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Impresión: " + first_impresion, font_name_doctor)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0, PaddingLeft = 56.6f});

            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Dr. (a)      : " + _configHeaderPrint._name_doctor, font_date_reception)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0 }); //0=Left, 1=Centre, 2=Right
            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Reimpresión: " + _configHeaderPrint._date_print, font_date_reception)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0, PaddingLeft = 56.6f });

            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Compañia  : " + _configHeaderPrint._type_client, font_name_doctor)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0 });
            // The birthday is printed as dd/MM/yyyy beside the computed age.
            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Sexo: " + _configHeaderPrint._gender_patient + "  Edad: " + patientAge + ", " + _birthday_patient , font_age)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0, PaddingLeft = 56.6f});

            // Spans all three columns, right-aligned with 20 points of right padding.
            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Clave: " + _configHeaderPrint._password, font_password)) { Border = 0, PaddingTop = 2.5f, PaddingRight = 20, Colspan = 3, HorizontalAlignment = 2 });

            // Heading row for the results, with columns of 45/16/10/29; each cell is bounded by
            // 1-point black rules above and below.
            PdfPTable tableLayoutTitleTable = new PdfPTable(new float[] { 45, 16, 10, 29 })
            {
                WidthPercentage = 100,
                PaddingTop = 15,
                TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin
            };

            tableLayoutTitleTable.DefaultCell.Border = 0;

            PdfPCell EmptyCellTitle = new PdfPCell(new Phrase("PRUEBA", font_tests))
            {
                HorizontalAlignment = 0, //0=Left, 1=Centre, 2=Right
                Border = 0,
                BorderWidthTop = 1f,
                BorderWidthBottom = 1f,
                BorderColorBottom = BaseColor.BLACK,
                BorderColorTop = BaseColor.BLACK,
                PaddingTop = 3,
                PaddingBottom = 3,
            };
            tableLayoutTitleTable.AddCell(EmptyCellTitle);

            EmptyCellTitle = new PdfPCell(new Phrase("RESULTADO", font_tests))
            {
                HorizontalAlignment = 0, //0=Left, 1=Centre, 2=Right
                Border = 0,
                BorderWidthTop = 1f,
                BorderWidthBottom = 1f,
                BorderColorBottom = BaseColor.BLACK,
                BorderColorTop = BaseColor.BLACK,
                PaddingTop = 3,
                PaddingBottom = 3,
            };

            tableLayoutTitleTable.AddCell(EmptyCellTitle);

            EmptyCellTitle = new PdfPCell(new Phrase("UNIDAD", font_tests))
            {
                HorizontalAlignment = 0, //0=Left, 1=Centre, 2=Right
                Border = 0,
                BorderWidthTop = 1f,
                BorderWidthBottom = 1f,
                BorderColorBottom = BaseColor.BLACK,
                BorderColorTop = BaseColor.BLACK,
                PaddingTop = 3,
                PaddingBottom = 3,
            };
            tableLayoutTitleTable.AddCell(EmptyCellTitle);

            EmptyCellTitle = new PdfPCell(new Phrase("INTERVALO BIOLÓGICO DE REFERENCIA", font_tests))
            {
                HorizontalAlignment = 1, //0=Left, 1=Centre, 2=Right
                Border = 0,
                BorderWidthTop = 1f,
                BorderWidthBottom = 1f,
                BorderColorBottom = BaseColor.BLACK,
                BorderColorTop = BaseColor.BLACK,
                PaddingTop = 3,
                PaddingBottom = 3,
            };
            tableLayoutTitleTable.AddCell(EmptyCellTitle);

            // Each table sits 150, 76 and 17 points above the top of the body area, plus the same
            // 14.17325 points, so all three move together. Example: a top edge of 842 and a top
            // margin of 180 put the branch block's top at 842 - 180 + 150 + 14.17325 = 826.17325.
            tableLayout.WriteSelectedRows(0, 3, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 150 + 14.17325f, dc_background);
            tableLayoutHeader.WriteSelectedRows(0, 5, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 76 + 14.17325f, dc_background);
            tableLayoutTitleTable.WriteSelectedRows(0, 6, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 17 + 14.17325f, dc_background);
            #endregion
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            int pageNumber = writer.PageNumber;
            string pageText = "Página " + pageNumber.ToString() + " de ";
            // Width of the label in Helvetica Bold at 8 points, used to place the template right
            // after it.
            float textWidth = _bf.GetWidthPoint(pageText, 8);
            var pageSize = document.PageSize;
            _cb.SetRGBColorFill(70, 70, 70);
            _cb.BeginText();
            _cb.SetFontAndSize(_bf, 8);
            // 14 points from the left edge, and 642 points plus the shared offset above the bottom
            // edge.
            _cb.SetTextMatrix(pageSize.GetLeft(14), pageSize.GetBottom(642) + 14.17325f);
            _cb.ShowText(pageText);
            _cb.EndText();
            // One point past the label's end (x = 15 + width, against the label's 14), on the same
            // baseline as the label.
            _cb.AddTemplate(_template, pageSize.GetLeft(15 + textWidth), pageSize.GetBottom(642) + 14.17325f);
        }
        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);
            var pageSize = document.PageSize;
            // Runs once, after all pages: the count written here appears on every page that placed
            // the template.
            _template.BeginText();
            _template.SetFontAndSize(_bf, 8);
            // Drawn at x 0 inside the template, with the page's bottom coordinate as y.
            _template.SetTextMatrix(0, pageSize.GetBottom(0));
            _template.ShowText((writer.PageNumber).ToString());
            _template.EndText();
        }

        /// <summary>
        /// Returns the age as days under one full month, as months under one full year, and
        /// otherwise as completed years. Example: born 2000-05-20, checked on
        /// 2024-05-10, gives month 0 and day 10 &lt; 20, so 23 año(s).
        /// </summary>
        public string patient_birthday(DateTime age)
        {
            DateTime today = DateTime.Now.Date;
            DateTime birthDate = age;

            double year = today.Year - birthDate.Year;
            double month = today.Month - birthDate.Month;
            // Completed months overall: 12 per year plus the month difference, minus one when
            // today's day is before the birth day. Example: born 2023-11-20 and checked on
            // 2024-02-10 gives 12 - 9 - 1 = 2.
            double months = year * 12 + month - (today.Day < birthDate.Day ? 1 : 0);

            TimeSpan totalDays = System.DateTime.Now.Subtract(age);

            // Whole days from birth to the current moment, counting today's time of day.
            var day = totalDays.Days;

            string _counting = "";

            // Example: born 2024-02-20 and checked on 2024-03-10 gives months = 1 - 1 = 0 and day
            // 19, so 19 dias. A birth date of today gives months 0 and day 0, which falls through
            // to the last branch as 0 año(s).
            if (months == 0 && day > 0)
            {
                _counting = day + (day > 1 ? " dias" : " dia");
            }
            else if (months > 0 && months < 12)
            {
                // Covers 1 to 11 completed months; the singular "mes" is used only at exactly 1.
                _counting = months + (months == 1 ? " mes" : " meses");
            }
            else if (month < 0 || month == 0 && today.Day < birthDate.Day)
            {
                // This year's birthday has not been reached yet, so the result is one less than
                // the calendar year difference.
                year--;
                _counting = year + " año(s)";
            }
            else
            {
                // Birthday already reached or falling today. Example: born 2000-05-20 and checked
                // on 2024-08-25 gives 24 año(s).
                _counting = year + " año(s)";
            }
            return _counting;
        }



    }
}
