/*
 * Draws a fixed header and a page counter onto each page of an iTextSharp PDF, working as a page
 * event handler. OnOpenDocument sets up the font, the over-content and a blank template; OnEndPage
 * stamps the template on every page after "Página N de ", and OnCloseDocument fills it once with
 * the writer's page number. OnStartPage draws on the under-content layer: an optional watermark or
 * logo, a QR code for the results URL, the branch lines, a patient block with an age from
 * patient_birthday, and a single-row ruled column header. The age text goes from days to months to
 * years, and below one year it counts months across the year boundary.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Kernel.Data;
using System;
using System.IO;

namespace Kernel.Domain.Utilities
{
    public class IPageHeaderPrintResultTorrerel : PdfPageEventHelper
    {
        private readonly DbContextKernel _context;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _config;
        private readonly Kernel.Domain.DTO.Configuration.PrintResultCaptures.ConfigHeaderPrintResults _configHeaderPrint;
        /// <summary>
        /// Over-content captured in OnOpenDocument; the counter text is drawn here, above the body.
        /// </summary>
        PdfContentByte _cb;
        /// <summary>
        /// A single form shared by every page, so the number written into it at close shows on all
        /// of them.
        /// </summary>
        PdfTemplate _template;
        /// <summary>
        /// Bold Helvetica, not embedded, used to measure the counter text and to draw both parts of
        /// the counter.
        /// </summary>
        BaseFont _bf;

        private string first_impresion = "";


        /// <summary>
        /// Only stores its arguments; the font, content and template fields remain null until
        /// OnOpenDocument runs.
        /// </summary>
        public IPageHeaderPrintResultTorrerel( DbContextKernel context, Microsoft.Extensions.Configuration.IConfiguration config, Kernel.Domain.DTO.Configuration.PrintResultCaptures.ConfigHeaderPrintResults configHeaderPrint, string _first_impresion)
        {
            _context = context;
            _config = config;
            _configHeaderPrint = configHeaderPrint;
            first_impresion = _first_impresion;

        }

        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            _bf = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            _cb = writer.DirectContent;
            // Sized once from the page size at open time; OnEndPage and OnCloseDocument both rely
            // on it existing.
            _template = _cb.CreateTemplate(document.PageSize.Width, 100);
        }



        


        /// <summary>
        /// Called for each new page, so the QR code, images and tables are rebuilt every time.
        /// </summary>
        public override void OnStartPage(PdfWriter writer, Document document)
        {
            base.OnStartPage(writer, document);

            string url = _config["Server:UrlHost"];

            // The QR payload is host + "/consultar-resultados/" + code + "/" + password at level
            // Q, rendered at 20 pixels per module and then scaled to 5 percent.
            Image qr = Image.GetInstance(
                    new QRCoder.PngByteQRCode(
                        (new QRCoder.QRCodeGenerator()).CreateQrCode(url + "/consultar-resultados/" + _configHeaderPrint._nim + "/" + _configHeaderPrint._password,
                        QRCoder.QRCodeGenerator.ECCLevel.Q)).GetGraphic(20));
            qr.ScalePercent(5);

            //-------------------------- Water MARK / LOGO --------------------------------------
            PdfContentByte cb1 = writer.DirectContentUnder;


            Image IMG = null;
            // The watermark takes priority over the logo. File.Exists is false for null or empty
            // paths, so a missing setting just skips that image.
            if (System.IO.File.Exists(_configHeaderPrint._waterMark))
            {
                IMG = Image.GetInstance(_configHeaderPrint._waterMark);
                // Fitted inside 1190 by 800 points at the page origin, keeping the aspect ratio.
                IMG.ScaleToFit(1190f, 800f);
                IMG.SetAbsolutePosition(0 ,  0);
            } 
            else if (System.IO.File.Exists(_configHeaderPrint._logo))
            {
                IMG = Image.GetInstance(_configHeaderPrint._logo);
                // A 350-point square area with its corner at 130, 300 from the bottom left.
                IMG.ScaleToFit(350f, 350f);
                IMG.SetAbsolutePosition( 130 , 300 );
            } 
            else
            {
                IMG = null; 
            }
            // Fill opacity 0.8 applies to everything drawn after it on this layer, including the
            // tables written at the end.
            PdfGState gs1 = new PdfGState();
            gs1.FillOpacity = 0.8f;
            cb1.SetGState(gs1);
            // Nothing is drawn when show_background is true or when no file was found.
            if (IMG != null && !_configHeaderPrint.show_background)
            {
                cb1.AddImage(IMG);
            }
            

            // ----------------------- DATOS ------------------------------------- 
            
            Font font10 = new Font(Font.FontFamily.UNDEFINED, 11, Font.BOLD);
            Font font9_normal = new Font(Font.FontFamily.UNDEFINED, 9, Font.NORMAL);
            Font font9_normal2 = new Font(Font.FontFamily.UNDEFINED, 9, Font.NORMAL);

            Font font8_1 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font8_2 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font8_3 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font8_4 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font8_5 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font8_6 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font8_7 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            // font8_9 styles the password line; each 8-point bold font is its own instance, one
            // for each label.
            Font font8_9 = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font font7 = new Font(Font.FontFamily.UNDEFINED, 7, Font.NORMAL);


            // ==============================  BRANCH DATA ==============================
            PdfPTable tableHeader = new PdfPTable(1);
            // An absolute total width is needed because the table is written with
            // WriteSelectedRows and not added to the document.
            tableHeader.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            tableHeader.DefaultCell.Border = PdfPCell.BOTTOM_BORDER;


            // When false, the table has no rows and nothing appears at +150. When true, the name
            // and address must be non-null because ToUpper is called on them.
            if (_configHeaderPrint.view_data_branch)
            {
                PdfPCell cell = new PdfPCell(new Phrase(_configHeaderPrint._name_branch.ToUpper(), font10));
                cell.HorizontalAlignment = Element.ALIGN_CENTER; cell.Border = 0;
                tableHeader.AddCell(cell);
                cell = new iTextSharp.text.pdf.PdfPCell(new Phrase(_configHeaderPrint._address_branch.ToUpper(), font9_normal));
                cell.HorizontalAlignment = Element.ALIGN_CENTER; cell.Border = 0;
                tableHeader.AddCell(cell);
                cell = new PdfPCell(new Phrase("TELS: " + _configHeaderPrint._telephone_branch, font9_normal2));
                cell.HorizontalAlignment = Element.ALIGN_CENTER; cell.Border = 0;
                tableHeader.AddCell(cell);
            }
            //===============================================================================


            //  =========================  DATOS DEL PACIENTE  ===========================
            string _edad = patient_birthday(DateTime.Parse(_configHeaderPrint._birthday_patient));
            // DateTime.Parse on the birthday string above throws for null or unparsable text and
            // stops the header for that page. The columns are split 40:40:20, with the last one
            // for the QR code.
            PdfPTable tableDataUser = new PdfPTable(new float[3] { 40f, 40f, 20f })  //using col width proportions
            {
                WidthPercentage = 100
            };
            tableDataUser.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            tableDataUser.DefaultCell.Border = PdfPCell.NO_BORDER;


            // Code and reception date fill row 0 next to the QR cell; the QR cell spans five rows,
            // so the later text cells pair up in the first two columns.
            tableDataUser.AddCell(new PdfPCell(new Phrase("Código: " + _configHeaderPrint._nim, font8_5)) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT });
            tableDataUser.AddCell(new PdfPCell(new Phrase("Recepción: " + _configHeaderPrint._date_reception, font8_7)) { Border = 0, HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT });
            tableDataUser.AddCell(new PdfPCell(qr) { Border = 0, Rowspan = 5, HorizontalAlignment = Element.ALIGN_CENTER });
            tableDataUser.AddCell(new PdfPCell(new Phrase("Paciente: " + _configHeaderPrint._name_patient, font8_1)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = Element.ALIGN_LEFT });
            tableDataUser.AddCell(new PdfPCell(new Phrase("Impresión: " + first_impresion, font8_3)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = Element.ALIGN_LEFT }); // impresion
            tableDataUser.AddCell(new PdfPCell(new Phrase("Médico: " + _configHeaderPrint._name_doctor, font8_2)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = Element.ALIGN_LEFT });
            tableDataUser.AddCell(new PdfPCell(new Phrase("Reimpresión: " + _configHeaderPrint._date_print, font8_4)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = Element.ALIGN_LEFT }); // fecha de la ultima impresion
            tableDataUser.AddCell(new PdfPCell(new Phrase("Cliente: " + _configHeaderPrint._type_client, font8_3)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = Element.ALIGN_LEFT });
            tableDataUser.AddCell(new PdfPCell(new Phrase("Sexo: " + _configHeaderPrint._gender_patient + "   Edad: " + _edad + ", " + _configHeaderPrint._birthday_patient, font8_6)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = Element.ALIGN_LEFT });
            // Spans all three columns in row index 4, the last row the QR cell spans; rows 0 to 4
            // are written below, so the password is drawn.
            tableDataUser.AddCell(new PdfPCell(new Phrase("Clave: " + _configHeaderPrint._password, font8_9)) { Border = 0, PaddingTop = 2.5f, PaddingRight = 20f, Colspan = 3, HorizontalAlignment = Element.ALIGN_RIGHT });

            // ===========================================================================


            // ================================  COLUMNS HEADER  =========================
            PdfPTable tableColumnsDataPatients = new PdfPTable(new float[4] { 45f, 16f, 10, 29 })  //using col width proportions
            {
                // Four columns in the ratio 45:16:10:29 for test, result, unit and reference
                // interval, laid out as one ruled row.
                WidthPercentage = 100,
                PaddingTop = 15,
                TotalWidth = (document.PageSize.Width - document.LeftMargin - document.RightMargin)
            };
            tableColumnsDataPatients.DefaultCell.Border = PdfPCell.NO_BORDER;

            PdfPCell cellCol;

            // Every header cell carries 1-point black rules on top and bottom with 3 points of
            // padding, so together the cells form one band.
            cellCol = new iTextSharp.text.pdf.PdfPCell(new Phrase("PRUEBA", font7)) { HorizontalAlignment = 0, Border = 0, BorderWidthTop = 1,BorderWidthBottom = 1, BorderColorBottom = iTextSharp.text.BaseColor.BLACK, BorderColorTop = iTextSharp.text.BaseColor.BLACK, PaddingTop = 3, PaddingBottom = 3 };
            tableColumnsDataPatients.AddCell(cellCol);

            cellCol = new iTextSharp.text.pdf.PdfPCell(new Phrase("RESULTADO", font7)) { HorizontalAlignment = 0, Border = 0, BorderWidthTop = 1, BorderWidthBottom = 1, BorderColorBottom = iTextSharp.text.BaseColor.BLACK, BorderColorTop = iTextSharp.text.BaseColor.BLACK, PaddingTop = 3, PaddingBottom = 3 };
            tableColumnsDataPatients.AddCell(cellCol);

            cellCol = new iTextSharp.text.pdf.PdfPCell(new Phrase("UNIDAD", font7)) { HorizontalAlignment = 0, Border = 0, BorderWidthTop = 1, BorderWidthBottom = 1, BorderColorBottom = iTextSharp.text.BaseColor.BLACK, BorderColorTop = iTextSharp.text.BaseColor.BLACK, PaddingTop = 3, PaddingBottom = 3 };
            tableColumnsDataPatients.AddCell(cellCol);
 

            // The whole reference-interval label sits in one cell and wraps inside its 29 percent
            // column when it is longer than the column.
            cellCol = new iTextSharp.text.pdf.PdfPCell(new Phrase("INTERVALO BIOLÓGICO DE REFERENCIA", font7)) { HorizontalAlignment = 1, Border = 0, BorderWidthTop = 1, BorderWidthBottom = 1, BorderColorBottom = iTextSharp.text.BaseColor.BLACK, BorderColorTop = iTextSharp.text.BaseColor.BLACK, PaddingTop = 3, PaddingBottom = 3 };
            tableColumnsDataPatients.AddCell(cellCol);

            // Heights are measured up from the top margin line: 150 for the branch lines, 88 for
            // the patient block and 17 for the column header. The end indexes are exclusive.
            tableHeader.WriteSelectedRows(0, 3, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 150, cb1);
            tableDataUser.WriteSelectedRows(0, 5, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 88, cb1);
            tableColumnsDataPatients.WriteSelectedRows(0, 6, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 17, cb1);
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            int pageN = writer.PageNumber;
            // Includes the trailing space, so the measured width already ends one space after
            // "de".
            String text = "Página " + pageN.ToString() + " de ";

            float len = _bf.GetWidthPoint(text, 8);

            Rectangle pageSize = document.PageSize;
            _cb.SetRGBColorFill(70, 70, 70);
            _cb.BeginText();
            _cb.SetFontAndSize(_bf, 8);
            // The text starts 7 points from the left and 638 up from the bottom.
            _cb.SetTextMatrix(pageSize.GetLeft(7), pageSize.GetBottom(638));
            _cb.ShowText(text);
            _cb.EndText();
            // Placed at 8 + len, so the number begins one point after the end of the measured
            // text.
            _cb.AddTemplate(_template, pageSize.GetLeft(8) + len, pageSize.GetBottom(638));
        }

        /// <summary>
        /// Runs once after the last page; the writer's page number at that moment is drawn into the
        /// template that every page shows.
        /// </summary>
        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);
            _template.BeginText();
            _template.SetFontAndSize(_bf, 8);
            _template.SetTextMatrix(0, document.PageSize.GetBottom(0));
            _template.ShowText("" + writer.PageNumber);
            _template.EndText();
        }


        /// <summary>
        /// Same rules as the other handler: days, then months under one year, then whole years,
        /// reduced by one before the birthday.
        /// </summary>
        public string patient_birthday(DateTime age)
        {
            // Now has no time part, while days_ uses DateTime.Now with the clock time, so days_
            // counts whole elapsed days.
            DateTime Now = DateTime.Now.Date;
            DateTime birthDate = age;
            int years = Now.Year - birthDate.Year;
            int months = Now.Month - birthDate.Month;
            int days_ = DateTime.Now.Subtract(age).Days;
            string calculation = "";

            // Same year and same month: whole days since birth, for example "12 dias". A birth
            // today gives 0 and ends up as "0 año(s)".
            if (years == 0 && months == 0 && days_ > 0)
            {
                calculation = days_.ToString() + (days_ > 1 ? " dias" : " dia");

            }
            else if (years == 0 && months > 0)
            {
                // Same year, later month: take one month back when today's day comes before the
                // birth day. Born on the 25th, today the 10th of the next month: months becomes 0,
                // and the day count is used, such as "16 dias".
                if (Now.Day < birthDate.Day) months--;
                calculation = months > 0 ? months.ToString() + (months == 1 ? " mes" : " meses") : days_.ToString() + (days_ > 1 ? " dias" : " dia");
            }
            else if (months < 0 || ((months == 0) && Now.Day < birthDate.Day))
            {
                // The birthday has not come yet this year, so one year is removed. A birth date
                // after today also reaches this branch or the last one and gives a negative count.
                years--;
                calculation = years.ToString() + " año(s)";
                // Under one year after the drop, months are re-based. Born on the 20th of month
                // 11, today the 10th of month 2: years goes from 1 to 0, months from -9 to 3, then
                // 2 because the day is earlier, giving "2 meses". If months ends at 0, the day
                // count is used.
                if (years == 0)
                {
                    months += 12;
                    if (Now.Day < birthDate.Day) months--;
                    calculation = months > 0
                        ? months.ToString() + (months == 1 ? " mes" : " meses")
                        : days_.ToString() + (days_ > 1 ? " dias" : " dia");
                }
            }
            else
            {
                // The birthday has already passed this year: the plain difference, for example "3
                // año(s)".
                calculation = years.ToString() + " año(s)";
            }

            return calculation;
        }



    }
}
