/*
 * Draws a fixed page header, a background image and a "Página n de N" footer onto every page of a
 * results PDF through iText page events. OnOpenDocument creates the shared font, the
 * direct-content layer and the page-count template that OnEndPage and OnCloseDocument depend on,
 * so it has to run first. OnStartPage rebuilds the QR code, the background and three header tables
 * for each page from the ConfigHeaderPrintResults values, and writes them beneath the page body.
 * OnEndPage prints the page number followed by a placeholder template, and OnCloseDocument fills
 * that template once with the final count so that every page shows the same total.
 */
using System;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Microsoft.Extensions.Configuration;
using QRCoder;

namespace Kernel.Domain.Utilities
{
    public class IPageHeaderPrintResultDna : PdfPageEventHelper
    {
        /// <summary>
        /// Source of the Server:UrlHost value that starts the URL encoded in the QR code.
        /// </summary>
        private readonly IConfiguration _config;
        /// <summary>
        /// Holds every value printed in the header, the two background image paths and the
        /// show_background and view_data_branch switches.
        /// </summary>
        private readonly ConfigHeaderPrintResults _configHeaderPrint;

        /// <summary>
        /// Set only in OnOpenDocument and null until then, so OnEndPage and OnCloseDocument rely on
        /// the open event having fired.
        /// </summary>
        private PdfContentByte _cb;
        /// <summary>
        /// One template shared by all pages: each footer places it, but its content is written only
        /// at close, which is how the total count appears on pages drawn earlier.
        /// </summary>
        private PdfTemplate _template;
        private BaseFont _bf;

        /// <summary>
        /// Printed after "Impresión:" in the header of every page.
        /// </summary>
        string first_impresion = "";

        public IPageHeaderPrintResultDna(IConfiguration config, ConfigHeaderPrintResults configHeaderPrint, string _first_impresion)
        {
            _config = config;
            _configHeaderPrint = configHeaderPrint;
            first_impresion = _first_impresion;
        }

        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            // Helvetica Bold with Windows-1252 encoding, not embedded; the same font both measures
            // and draws the footer text, so the measured width matches what is drawn.
            _bf = BaseFont.CreateFont(
                BaseFont.HELVETICA_BOLD,
                BaseFont.CP1252,
                BaseFont.NOT_EMBEDDED
            );
            _cb = writer.DirectContent;
            // Full page width by 100 points tall, although only a short number is drawn into it.
            _template = _cb.CreateTemplate(document.PageSize.Width, 100f);

        }

        public override void OnStartPage(PdfWriter writer, Document document)
        {
            base.OnStartPage(writer, document);

            #region === Variables ===

            // The IConfiguration indexer returns null for a missing key, and interpolating null
            // leaves the URL starting directly with "/consultar-resultados".
            string serverUrl = _config["Server:UrlHost"];
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // Encodes the host, the patient code and the password into a result-lookup URL at
            // error-correction level Q; it is regenerated on every page even though these inputs
            // stay the same.
            QRCodeData qrCodeData = qrGenerator.CreateQrCode($"{serverUrl}/consultar-resultados/{_configHeaderPrint._nim}/{_configHeaderPrint._password}", QRCodeGenerator.ECCLevel.Q);
            PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);
            // Rendered as PNG bytes at 20 pixels per module, then shrunk to 5% below before it is
            // placed.
            byte[] qrCodeBytes = qrCode.GetGraphic(20);

            Image _qr_code = Image.GetInstance(qrCodeBytes);
            _qr_code.ScalePercent(5f);

            // The under-content layer lies beneath the body text, so the background and all header
            // tables drawn here never cover page content.
            PdfContentByte dc_background = writer.DirectContentUnder;
            Image watermarkImage = null;

            // The watermark file takes priority over the logo. It is fitted to 1190 by 800 points
            // at the bottom-left corner, while the logo fallback is fitted to 350 by 350 at (130,
            // 300). If neither file exists, no image is drawn.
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

            // The 0.8 fill opacity stays in effect for the rest of this page's under-content, so
            // both the image and the tables written later are drawn with it.
            dc_background.SetGState(gState);

            // The background is drawn only when show_background is false; setting it to true
            // suppresses the background.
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
            Font font_gender = new(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font_tests = new(Font.FontFamily.UNDEFINED, 7, Font.NORMAL);
            #endregion

            #region ==================== PdfPTable - Version ====================
            // Two-column branch block. The name goes in the left cell and the QR code in the right
            // cell, spanning three rows; the address and telephone then fill the left cells of
            // rows two and three. When view_data_branch is false, the table stays empty and no QR
            // code appears.
            PdfPTable tableLayout = new PdfPTable(2)
            {
                TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin
            };

            tableLayout.DefaultCell.Border = 0;

            if (_configHeaderPrint.view_data_branch)
            {
                // ToUpper throws on a null branch name or address, so both must be set whenever
                // view_data_branch is true.
                PdfPCell name_branch = new(new Phrase(_configHeaderPrint._name_branch.ToUpper(), font_name_branch))
                {
                    HorizontalAlignment = 1,
                    Border = 0
                };

                tableLayout.AddCell(name_branch);

                PdfPCell _qr_code_cell = new PdfPCell(_qr_code)
                {
                    Border = 0,
                    HorizontalAlignment = 2,
                    Rowspan = 3
                };

                tableLayout.AddCell(_qr_code_cell);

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


            // DateTime.Parse uses the current culture and throws FormatException on a birthday it
            // cannot read, which stops the page before any table is written.
            string patientAge = patient_birthday(DateTime.Parse(_configHeaderPrint._birthday_patient));

            // The columns split the text width 40/40/20. The 20% column holds only a blank cell
            // spanning five rows, which keeps the right side clear.
            PdfPTable tableLayoutHeader = new PdfPTable(new float[] { 40, 40, 20 })
            {
                WidthPercentage = 100,
            };

            tableLayoutHeader.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;

            tableLayoutHeader.DefaultCell.Border = 0;

            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Código: " + _configHeaderPrint._nim, font_code)) { Border = 0, HorizontalAlignment = 0 }); //0=Left, 1=Centre, 2=Right
            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Recepción: " + _configHeaderPrint._date_reception, font_date_reception)) { Border = 0, HorizontalAlignment = 0 }); //0=Left, 1=Centre, 2=Right
            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("", font_gender)) { Border = 0, Rowspan = 5, HorizontalAlignment = 1 });

            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Paciente: " + _configHeaderPrint._name_patient, font_name_patient)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0 });
            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Impresión: " + first_impresion, font_name_doctor)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0 });

            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Médico: " + _configHeaderPrint._name_doctor, font_date_reception)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0 }); //0=Left, 1=Centre, 2=Right
            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Reimpresión: " + _configHeaderPrint._date_print, font_date_reception)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0 });

            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Cliente: " + _configHeaderPrint._type_client, font_name_doctor)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0 });
            // The birthday is printed as the raw stored string, next to the computed age.
            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Sexo: " + _configHeaderPrint._gender_patient + "   Edad: " + patientAge + ", " + _configHeaderPrint._birthday_patient, font_type_client)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = 0 });

            // Colspan 3 lets the password line run across the whole row, right-aligned with 20
            // points of right padding.
            tableLayoutHeader.AddCell(new PdfPCell(new Phrase("Clave: "  + _configHeaderPrint._password, font_password)) { Border = 0, PaddingTop = 2.5f, PaddingRight = 20, Colspan = 3, HorizontalAlignment = 2 });

            // Column widths 45/16/10/29 for the result headings; each heading cell has only
            // 1-point black rules above and below it.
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

            // All three tables are placed relative to the top of the body area, at 150, 88 and 17
            // points above it. Example: with a top edge of 842 and a top margin of 180, the branch
            // block's top lands at 842 - 180 + 150 = 812. A top margin under 150 would push that
            // block past the page edge.
            tableLayout.WriteSelectedRows(0, 3, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 150, dc_background);
            tableLayoutHeader.WriteSelectedRows(0, 5, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 88, dc_background);
            tableLayoutTitleTable.WriteSelectedRows(0, 6, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 17, dc_background);
            #endregion
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            // The page number at the moment this page ends; the total is left to the template.
            int pageNumber = writer.PageNumber;
            string pageText = "Página " + pageNumber.ToString() + " de ";
            float textWidth = _bf.GetWidthPoint(pageText, 8);
            var pageSize = document.PageSize;
            _cb.SetRGBColorFill(70, 70, 70);
            _cb.BeginText();
            _cb.SetFontAndSize(_bf, 8);
            // The label starts 7 points from the left edge and 658 points above the bottom edge.
            _cb.SetTextMatrix(pageSize.GetLeft(7), pageSize.GetBottom(658));
            _cb.ShowText(pageText);
            _cb.EndText();
            // The template is placed one point past the measured label width, so the total
            // continues the "Página n de " line. Example: a label 50 points wide puts the template
            // at x = 58, against the label's x = 7.
            _cb.AddTemplate(_template, pageSize.GetLeft(8 + textWidth), pageSize.GetBottom(658));
        }
        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);
            var pageSize = document.PageSize;
            // Writes the final page count into the shared template once; every footer has already
            // placed that template, so all pages show this number.
            _template.BeginText();
            _template.SetFontAndSize(_bf, 8);
            // The count is drawn at x 0 inside the template, with the page's bottom coordinate as
            // y.
            _template.SetTextMatrix(0, pageSize.GetBottom(0));
            _template.ShowText((writer.PageNumber).ToString());
            _template.EndText();
        }

        /// <summary>
        /// Builds an age label from calendar differences. It gives days while the year and month
        /// match, and months within the same year or when rolling the year back leaves less than
        /// one. Otherwise it gives years, reduced by one when this year's birthday has not come
        /// yet.
        /// </summary>
        public string patient_birthday(DateTime age)
        {
            DateTime today = DateTime.Now.Date;
            DateTime birthDate = age;

            double year = today.Year - birthDate.Year;
            double month = today.Month - birthDate.Month;

            // Whole days from the birth date to the current moment, counting today's time of day;
            // used for every "dias" label.
            TimeSpan totalDays = System.DateTime.Now.Subtract(age);

            var day = totalDays.Days;

            string _counting = "";

            // Example: born 2024-03-05 and checked on 2024-03-10 gives 5 dias. A birth date equal
            // to today gives day 0 and falls through to the last branch as 0 año(s).
            if (year == 0 && month == 0 && day > 0)
            {
                _counting = day + (day > 1 ? " dias" : " dia");
            }
            else if (year == 0 && month > 0)
            {
                // Drops one month while the day of the month has not been reached. Example: born
                // 2024-01-15 and checked on 2024-03-10 gives month 2, then 1, so 1 mes. If the
                // count drops to 0, the total day count is shown instead.
                if (today.Day < birthDate.Day) month--;
                _counting = month > 0 ? month + (month == 1 ? " mes" : " meses") : day + (day > 1 ? " dias" : " dia");
            }
            else if (month < 0 || month == 0 && today.Day < birthDate.Day)
            {
                // Year or month not yet completed: one year fewer, and the months are counted back
                // across the year boundary. Example: born 2023-11-20 and checked on 2024-02-10
                // gives year 0 and months = -9 + 12 - 1 = 2, so 2 meses.
                year--;
                double months = month + 12 - (today.Day < birthDate.Day ? 1 : 0);
                _counting = year > 0 ? year + " año(s)" : months > 0 ? months + (months == 1 ? " mes" : " meses") : day + (day > 1 ? " dias" : " dia");
            }
            else
            {
                // Reached when this year's birthday has passed or is today. Example: born
                // 2000-05-20 and checked on 2024-08-25 gives 24 año(s).
                _counting = year + " año(s)";
            }
            return _counting;
        }
    }
}
