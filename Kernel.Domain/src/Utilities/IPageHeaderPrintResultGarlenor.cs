/*
 * Draws a fixed header and a page counter onto each page of an iTextSharp PDF, working as a page
 * event handler. OnOpenDocument prepares a bold Helvetica font, the writer's over-content and a
 * blank template, and OnEndPage and OnCloseDocument depend on them, so it has to run first.
 * OnStartPage draws on the layer under the page content: an optional watermark or logo, a QR code
 * that links to a results URL built from the configured host, code and password, the branch lines,
 * a patient block whose age comes from patient_birthday, and a two-row column header. OnEndPage
 * writes "Página N de " and places the shared template after it. OnCloseDocument writes the
 * writer's page number into that template once, so every page shows the value it has at close.
 */
using System;
using iTextSharp.text.pdf;

namespace Kernel.Domain.Utilities
{
    public class IPageHeaderPrintResultGarlenor : PdfPageEventHelper
    {
        /// <summary>
        /// Supplies Server:UrlHost, which is the base of the link encoded in the QR code.
        /// </summary>
        private readonly Microsoft.Extensions.Configuration.IConfiguration _config;
        /// <summary>
        /// Holds the branch, patient and print data shown in the header, the watermark and logo
        /// paths, and the view_data_branch and show_background switches.
        /// </summary>
        private readonly Kernel.Domain.DTO.Configuration.PrintResultCaptures.ConfigHeaderPrintResults _configHeaderPrint;
        /// <summary>
        /// Over-content of the writer, captured in OnOpenDocument; OnEndPage draws the counter
        /// here, on top of the body.
        /// </summary>
        PdfContentByte _cb;
        /// <summary>
        /// A single form, as wide as the page and 100 points high, stamped on every page by
        /// OnEndPage and given its text only in OnCloseDocument. Every page refers to this one
        /// form, so they all show the number written at close.
        /// </summary>
        PdfTemplate _template;
        /// <summary>
        /// Bold Helvetica in CP1252, not embedded; it is used both to measure the counter text and
        /// to draw the counter and the template number.
        /// </summary>
        BaseFont _bf;

        /// <summary>
        /// Printed after "Impresión:" on every page, exactly as it was passed to the constructor.
        /// </summary>
        private string first_impresion = "";


        /// <summary>
        /// Only stores its arguments; _bf, _cb and _template stay null until iText raises
        /// OnOpenDocument, and OnEndPage would throw on them before that.
        /// </summary>
        public IPageHeaderPrintResultGarlenor( Microsoft.Extensions.Configuration.IConfiguration config, Kernel.Domain.DTO.Configuration.PrintResultCaptures.ConfigHeaderPrintResults configHeaderPrint, string _first_impresion)
        {
            _config = config;
            _configHeaderPrint = configHeaderPrint;
            first_impresion = _first_impresion;

        }

        public override void OnOpenDocument(PdfWriter writer, iTextSharp.text.Document document)
        {
            _bf = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            _cb = writer.DirectContent;
            // The template size is taken once from the page size at open time; the number drawn
            // into it later sits at its origin.
            _template = _cb.CreateTemplate(document.PageSize.Width, 100);
            
        }


        


        /// <summary>
        /// iText raises this as each page begins, so every part of the header, including a new QR
        /// image, is rebuilt for every page.
        /// </summary>
        public override void OnStartPage(PdfWriter writer, iTextSharp.text.Document document)
        {
            base.OnStartPage(writer, document);

            // A missing key gives null, and concatenation treats null as empty, so the link would
            // then begin with "/consultar-resultados/".
            string url = _config["Server:UrlHost"];

            // The payload is host + "/consultar-resultados/" + code + "/" + password at
            // error-correction level Q; GetGraphic(20) renders 20 pixels per module into PNG
            // bytes, which iTextSharp loads as an image.
            iTextSharp.text.Image qr = iTextSharp.text.Image.GetInstance(
                    new QRCoder.PngByteQRCode(
                        (new QRCoder.QRCodeGenerator()).CreateQrCode(url + "/consultar-resultados/" + _configHeaderPrint._nim + "/" + _configHeaderPrint._password,
                        QRCoder.QRCodeGenerator.ECCLevel.Q)).GetGraphic(20));
            // Shrinks the 20-pixels-per-module PNG to 5 percent, so each module is one twentieth
            // of its unscaled size.
            qr.ScalePercent(5);

            //-------------------------- Water MARK / LOGO --------------------------------------
            PdfContentByte cb1 = writer.DirectContentUnder;


            iTextSharp.text.Image IMG = null;
            // The watermark wins when both files exist, and the logo is tried only when no
            // watermark file is found. File.Exists returns false for null or empty paths, so in
            // that case no image is loaded.
            if (System.IO.File.Exists(_configHeaderPrint._waterMark))
            {
                IMG = iTextSharp.text.Image.GetInstance(_configHeaderPrint._waterMark);
                // Fitted inside 1190 by 800 points from the page origin with its aspect ratio
                // kept, so it can cover the whole page.
                IMG.ScaleToFit(1190f, 800f);
                IMG.SetAbsolutePosition(0 ,  0);
            } 
            else if (System.IO.File.Exists(_configHeaderPrint._logo))
            {
                IMG = iTextSharp.text.Image.GetInstance(_configHeaderPrint._logo);
                // The logo fits a 350-point square whose lower-left corner is 130 points from the
                // left and 300 from the bottom.
                IMG.ScaleToFit(350f, 350f);
                IMG.SetAbsolutePosition( 130 , 300 );
            } 
            else
            {
                IMG = null; 
            }
            // The 0.8 fill opacity stays in force for everything drawn after it on this layer,
            // which includes the image and the three tables written below.
            iTextSharp.text.pdf.PdfGState gs1 = new iTextSharp.text.pdf.PdfGState();
            gs1.FillOpacity = 0.8f;
            cb1.SetGState(gs1);
            // The image is drawn only when show_background is false; when it is true, or when no
            // file was found, the page has no background image.
            if (IMG != null && !_configHeaderPrint.show_background)
            {
                cb1.AddImage(IMG);
            }
            

            // ----------------------- DATOS ------------------------------------- 
            iTextSharp.text.Font font10 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 11, iTextSharp.text.Font.BOLD);
            // font10, declared just above, is 11-point bold and styles the branch name; the two
            // 9-point fonts style the address and phone lines.
            iTextSharp.text.Font font9_normal = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 9, iTextSharp.text.Font.NORMAL);
            iTextSharp.text.Font font9_normal2 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 9, iTextSharp.text.Font.NORMAL);

            // Seven identical 8-point bold fonts, one for each label below, so restyling one label
            // means changing only its instance.
            iTextSharp.text.Font font8 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 8, iTextSharp.text.Font.BOLD);
            iTextSharp.text.Font font8_1 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 8, iTextSharp.text.Font.BOLD);
            iTextSharp.text.Font font8_2 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 8, iTextSharp.text.Font.BOLD);
            iTextSharp.text.Font font8_3 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 8, iTextSharp.text.Font.BOLD);
            iTextSharp.text.Font font8_4 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 8, iTextSharp.text.Font.BOLD);
            iTextSharp.text.Font font8_5 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 8, iTextSharp.text.Font.BOLD);
            iTextSharp.text.Font font8_6 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 8, iTextSharp.text.Font.BOLD);
            iTextSharp.text.Font font8_7 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 8, iTextSharp.text.Font.BOLD);
            iTextSharp.text.Font font7 = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, 7, iTextSharp.text.Font.NORMAL);


            // ==============================  BRANCH DATA ==============================
            iTextSharp.text.pdf.PdfPTable tableHeader = new iTextSharp.text.pdf.PdfPTable(1);
            // The page width less both margins. WriteSelectedRows places the table at absolute
            // coordinates, so it needs this total width instead of the document flow.
            tableHeader.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            // The default border applies only to cells added from text; the branch cells below are
            // built as PdfPCell with Border 0, so none of them gets this line.
            tableHeader.DefaultCell.Border = iTextSharp.text.pdf.PdfPCell.BOTTOM_BORDER;


            // When this switch is false the table stays empty and nothing is drawn at +150. When
            // it is true, the name and address must be non-null, because ToUpper is called on
            // them.
            if (_configHeaderPrint.view_data_branch)
            {
                iTextSharp.text.pdf.PdfPCell cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(_configHeaderPrint._name_branch.ToUpper(), font10));
                cell.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER; cell.Border = 0;
                tableHeader.AddCell(cell);
                cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(_configHeaderPrint._address_branch.ToUpper(), font9_normal));
                cell.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER; cell.Border = 0;
                tableHeader.AddCell(cell);
                cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("TELS: " + _configHeaderPrint._telephone_branch, font9_normal2));
                cell.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER; cell.Border = 0;
                tableHeader.AddCell(cell);
            }
            //===============================================================================


            //  =========================  DATOS DEL PACIENTE  ===========================
            string _edad = patient_birthday(System.DateTime.Parse(_configHeaderPrint._birthday_patient));
            // _edad above comes from DateTime.Parse on the birthday string, which throws for null
            // or unparsable text and stops the header for that page. The column proportions give
            // each label column 40 percent and the QR column 20 percent.
            iTextSharp.text.pdf.PdfPTable tableDataUser = new iTextSharp.text.pdf.PdfPTable(new float[3] { 40f, 40f, 20f })  //using col width proportions
            {
                WidthPercentage = 100
            };
            // Set for absolute writing; the row heights at this width decide how far the block
            // extends below +88.
            tableDataUser.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            tableDataUser.DefaultCell.Border = iTextSharp.text.pdf.PdfPCell.NO_BORDER;


            // Cells fill from left to right. The code and the reception date take row 0, and the
            // QR cell ends that row; because it spans five rows it keeps the third column filled,
            // so the next six text cells pair up in the first two columns of rows 1 to 3.
            tableDataUser.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("Código: " + _configHeaderPrint._nim, font8_5)) { Border = 0, HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT });
            tableDataUser.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("Recepción: " + _configHeaderPrint._date_reception, font8_7)) { Border = 0, HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT });
            // PaddingBottom 15 leaves empty space under the QR image inside its span.
            tableDataUser.AddCell(new iTextSharp.text.pdf.PdfPCell(qr) { Border = 0, Rowspan = 5, PaddingBottom = 15, HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER });
            tableDataUser.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("Paciente: " + _configHeaderPrint._name_patient, font8_1)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT });
            tableDataUser.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("Impresión: " + first_impresion, font8_3)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT }); // impresion
            tableDataUser.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("Médico: " + _configHeaderPrint._name_doctor, font8_2)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT });
            tableDataUser.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("Reimpresión: " + _configHeaderPrint._date_print, font8_4)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT }); // fecha de la ultima impresion
            tableDataUser.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("Cliente: " + _configHeaderPrint._type_client, font8_3)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT });
            // The computed age is followed by the raw birthday string, so both appear on the line.
            tableDataUser.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("Sexo: " + _configHeaderPrint._gender_patient + "   Edad: " + _edad + ", " + _configHeaderPrint._birthday_patient, font8_6)) { Border = 0, PaddingTop = 1.5f, HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT });
            // Right-aligned with 20 points of right padding, which keeps the password away from
            // the right edge.
            tableDataUser.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("Clave: " + _configHeaderPrint._password, font8)) { Border = 0, PaddingTop = 2.5f, PaddingRight = 20f, Colspan = 3, HorizontalAlignment = iTextSharp.text.Element.ALIGN_RIGHT });
            // ===========================================================================


            // ================================  COLUMNS HEADER  =========================
            iTextSharp.text.pdf.PdfPTable tableColumnsDataPatients = new iTextSharp.text.pdf.PdfPTable(new float[4] { 45f, 16f, 10, 29 })  //using col width proportions
            {
                // The four columns are in the ratio 45:16:10:29 of the text width and hold test,
                // result, unit and reference interval.
                WidthPercentage = 100,
                PaddingTop = 15f,
                TotalWidth = (document.PageSize.Width - document.LeftMargin - document.RightMargin)
            };
            tableColumnsDataPatients.DefaultCell.Border = iTextSharp.text.pdf.PdfPCell.NO_BORDER;

            iTextSharp.text.pdf.PdfPCell cellCol;

            // Row 0 cells have only a 1-point black top rule. PaddingTop 9 puts the first three
            // labels 9 points below the rule, while the fourth uses 3 and continues in row 1.
            cellCol = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("PRUEBA", font7)) { HorizontalAlignment = 0, Border = 0, BorderWidthTop = 1, BorderColorTop = iTextSharp.text.BaseColor.BLACK, PaddingTop = 9,  };
            tableColumnsDataPatients.AddCell(cellCol);

            cellCol = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("RESULTADO", font7)) { HorizontalAlignment = 0, Border = 0, BorderWidthTop = 1, BorderColorTop = iTextSharp.text.BaseColor.BLACK, PaddingTop = 9,  };
            tableColumnsDataPatients.AddCell(cellCol);

            cellCol = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("UNIDAD", font7)) { HorizontalAlignment = 0, Border = 0, BorderWidthTop = 1, BorderColorTop = iTextSharp.text.BaseColor.BLACK, PaddingTop = 9,  };
            tableColumnsDataPatients.AddCell(cellCol);

            cellCol = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("INTERVALO BIOLÓGICO", font7)) { HorizontalAlignment = 1, Border = 0, BorderWidthTop = 1, BorderColorTop = iTextSharp.text.BaseColor.BLACK, PaddingTop = 3};
            tableColumnsDataPatients.AddCell(cellCol);

              // Row 1 opens with an empty cell spanning three columns, then "DE REFERENCIA", so
              // the fourth label reads over two lines. Both cells carry the bottom rule, and
              // PaddingTop -3 pulls this row up against row 0.
              cellCol = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("", font7)) { HorizontalAlignment = 1, Border = 0, BorderWidthBottom = 1, BorderColorBottom = iTextSharp.text.BaseColor.BLACK, Colspan = 3, PaddingBottom = 3, PaddingTop = -3,  };
            tableColumnsDataPatients.AddCell(cellCol);
            cellCol = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase("DE REFERENCIA", font7)) { HorizontalAlignment = 1, Border = 0, BorderWidthBottom = 1, BorderColorBottom = iTextSharp.text.BaseColor.BLACK, PaddingBottom = 3, PaddingTop = -3,  };
            tableColumnsDataPatients.AddCell(cellCol);

            // Each table is written to the under-content at the left margin, at a height measured
            // up from the top margin line: 150 for the branch lines, 88 for the patient block and
            // 27 for the column header. The end index is exclusive, so 0 to 3 covers the three
            // branch rows.
            tableHeader.WriteSelectedRows(0, 3, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 150, cb1);
            // Indexes 0 to 5, exclusive, are the five rows that the QR cell spans.
            tableDataUser.WriteSelectedRows(0, 5, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 88, cb1);
            tableColumnsDataPatients.WriteSelectedRows(0, 6, document.LeftMargin, writer.PageSize.GetTop(document.TopMargin) + 27, cb1);



           
        }

        /// <summary>
        /// Runs as each page ends, after the body content, so the counter is drawn over it.
        /// </summary>
        public override void OnEndPage(PdfWriter writer, iTextSharp.text.Document document)
        {
            base.OnEndPage(writer, document);

            int pageN = writer.PageNumber;
            // The trailing space after "de" is included in the measured width, so the template
            // starts one space after the text.
            String text = "Página " + pageN.ToString() + " de ";

            // Width at 8 points: the template's x is 14 + len, which places the number right after
            // the text, for example after "Página 3 de ".
            float len = _bf.GetWidthPoint(text, 8);

            iTextSharp.text.Rectangle pageSize = document.PageSize;
            _cb.SetRGBColorFill(70, 70, 70);
            _cb.BeginText();
            _cb.SetFontAndSize(_bf, 8);
            // The text starts 14 points from the left edge and 655 points up from the bottom edge,
            // so its distance from the top depends on the page height.
            _cb.SetTextMatrix(pageSize.GetLeft(14), pageSize.GetBottom(655));
            _cb.ShowText(text);
            _cb.EndText();
            // The template is still empty on every page at this point; its content is drawn only
            // when the document closes.
            _cb.AddTemplate(_template, pageSize.GetLeft(14) + len, pageSize.GetBottom(655));

        }

        /// <summary>
        /// Runs once after the last page. The value of writer.PageNumber at this moment goes into
        /// the shared template and therefore appears on every page.
        /// </summary>
        public override void OnCloseDocument(PdfWriter writer, iTextSharp.text.Document document)
        {
            base.OnCloseDocument(writer, document);
            _template.BeginText();
            _template.SetFontAndSize(_bf, 8);
            // The number is drawn at the template's own origin, which lines it up with the
            // baseline of the text set in OnEndPage.
            _template.SetTextMatrix(0, document.PageSize.GetBottom(0));
            _template.ShowText("" + writer.PageNumber);
            _template.EndText();
        }


        /// <summary>
        /// Returns age as days under one month, months under one year, and otherwise
        /// whole years, in Spanish labels.
        /// </summary>
        public string patient_birthday(DateTime age)
        {

            // Now has no time of day, but days_ below subtracts from DateTime.Now with its clock
            // time, so it counts whole days elapsed up to this moment.
            DateTime Now = DateTime.Now.Date;
            DateTime birthDate = age;
            int years = Now.Year - birthDate.Year;
            int months = Now.Month - birthDate.Month;
            int days_ = DateTime.Now.Subtract(age).Days;
            // Calendar months, minus one when today's day of the month is earlier than the birth
            // day. Example: born on the 20th, today is the 10th two months later in the same year,
            // so 0*12 + 2 - 1 = 1.
            int total_months = years * 12 + months - (Now.Day < birthDate.Day ? 1 : 0);
            string calculation = "";

            // Less than one whole month: 9 days gives "9 dias" and 1 day gives "1 dia". A birth
            // today gives days_ 0, which falls through to "0 año(s)".
            if (total_months == 0 && days_ > 0)
            {
                calculation = days_.ToString() + (days_ > 1 ? " dias" : " dia");

            }
            else if (total_months > 0 && total_months < 12)
            {
                // One to eleven whole months: 1 gives "1 mes" and 7 gives "7 meses".
                calculation = total_months.ToString() + (total_months == 1 ? " mes" : " meses");
            }
            else if (months < 0 || ((months == 0) && Now.Day < birthDate.Day))
            {
                // The birthday has not yet come this year. Born in month 9, today in month 4, five
                // years apart: years 5, months -5, total 55, so the result is "4 año(s)". A birth
                // date after today lands here or in the last branch and gives a negative count.
                years--;
                calculation = years.ToString() + " año(s)";
            }
            else
            {
                // The birthday has already passed this year, so the plain year difference is used.
                calculation = years.ToString() + " año(s)";
            }

            return calculation;
        }



    }
}
