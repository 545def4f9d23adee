/*
 * Builds a narrow receipt ticket PDF for a patient order, saves it under Storage/Temp and returns
 * the generated file name without its .pdf extension. MakeTicket58mm first renders a QR code as
 * PNG bytes, then opens an iText document on a small page and adds borderless tables in a fixed
 * order: branch header, patient data, requested tests with prices, intake and delivery dates,
 * payment totals, and the QR block. Every section reuses the same headerTable and celltitle
 * variables, so each table has to be passed to doc.Add before the variable is pointed at a new
 * table. The file is only a complete PDF once the closing calls at the end have run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kernel.Domain.DTO.Configuration.PrintTicket;
using Microsoft.AspNetCore.Hosting;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.tool.xml;
using Microsoft.Extensions.Configuration;
using QRCoder;

namespace Kernel.Domain.Utilities
{
    public partial class ICreatePdfUtility
    {
        /// <summary>
        /// The Storage/Temp folder must already exist relative to the process's current directory,
        /// since FileStream with FileMode.Create does not create missing folders and throws
        /// instead.
        /// </summary>
        public string MakeTicket58mm(PrintTicketViewModel model, IConfiguration _config)
        {

            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // The QR payload is the configured Server:UrlMicPaciente value joined with the order's
            // nim and password by slashes, so a scan carries the same two values that are printed
            // as text under the code. Error-correction level Q lets the code still read with
            // roughly a quarter of it damaged, which helps on thermal paper.
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(_config["Server:UrlMicPaciente"] + "/" + model.nim + "/" + model.password, QRCodeGenerator.ECCLevel.Q);
            PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);
            // Each QR module is drawn 10 pixels wide and the quiet-zone border is kept, so the PNG
            // is large and is scaled down later when placed in the PDF.
            byte[] qrCodeAsBitmapByteArr = qrCode.GetGraphic(10, true);


            // All fonts share the undefined family and black colour and differ only in size and
            // weight; the 5.5 point fontTitles2 is used only for the test rows, so long test names
            // fit the narrow column.
            Font fontTitles = new Font(Font.FontFamily.UNDEFINED, 6, Font.BOLD, new BaseColor(0, 0, 0));
            Font fontInfo = new Font(Font.FontFamily.UNDEFINED, 6, Font.NORMAL, new BaseColor(0, 0, 0));
            Font fontTitles1 = new Font(Font.FontFamily.UNDEFINED, 6, Font.BOLD, new BaseColor(0, 0, 0));
            Font fontInfo1 = new Font(Font.FontFamily.UNDEFINED, 6, Font.NORMAL, new BaseColor(0, 0, 0));
            Font fontTitles2 = new Font(Font.FontFamily.UNDEFINED, 5.5f, Font.NORMAL, new BaseColor(0, 0, 0));
            Font fontTitles3 = new Font(Font.FontFamily.UNDEFINED, 6, Font.NORMAL, new BaseColor(0, 0, 0));
            Font fontTitles4 = new Font(Font.FontFamily.UNDEFINED, 6, Font.BOLD, new BaseColor(0, 0, 0));
            Font fontInfo2 = new Font(Font.FontFamily.UNDEFINED, 6, Font.NORMAL, new BaseColor(0, 0, 0));
            var list = new List<string> { @"Storage", @"Temp" };
            // The name is the current local tick count turned into milliseconds, for example
            // 638,000,000,000,000,000 ticks divided by 10,000 gives "_result_63800000000000". Two
            // tickets made in the same millisecond get the same name.
            String name = "_result_" + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString();
            list.Add(name + ".pdf");
            // Joining the parts gives Storage/Temp/_result_<ms>.pdf, and GetFullPath resolves it
            // against the current working directory, not the assembly location.
            string outputFilePath = Path.GetFullPath(Path.Combine(list.ToArray()));
            // The page is 140 by 400 points, about 49 mm wide, with no left margin, a 10 point
            // right margin and 5 points top and bottom. Content longer than 400 points flows onto
            // a second page.
            Document doc = new Document(new Rectangle(140f, 400f), 0, 10, 5, 5);
            // FileMode.Create truncates a file that already has this name, so a repeated name
            // replaces the earlier ticket.
            FileStream fs = new FileStream(outputFilePath, FileMode.Create);
            // The writer has to be bound to the document before Open, otherwise nothing added
            // afterwards is written to the stream.
            PdfWriter writer = PdfWriter.GetInstance(doc, fs);
            doc.Open();

            PdfPTable headerTable = new PdfPTable(new float[] { 100f });
            headerTable.WidthPercentage = 100f;
            headerTable.PaddingTop = 1F;
            headerTable.DefaultCell.Border = 0;

            //titulo
            headerTable = new PdfPTable(new float[] { 100f });
            // A single 100 column at 100 percent width gives one full-width cell per row, so every
            // header line is centred across the whole ticket.
            headerTable.WidthPercentage = 100f;
            headerTable.PaddingTop = 1F;
            headerTable.DefaultCell.Border = 0;


            // The logo row is added only when a logo file name is present; the name is looked up
            // under Storage/Images/Branches/Logos relative to the working directory.
            if (model.logo_branch != "" && model.logo_branch != null)
            {
                var logoBranch = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Branches", "Logos", model.logo_branch }));
                PdfPCell logoBranchCell = new PdfPCell();
                Image logo = Image.GetInstance(logoBranch);
                // The logo is reduced to 18 percent of its natural size so that a normal-sized
                // image fits the roughly 130 point usable width.
                logo.ScalePercent(18f);
                logoBranchCell = new PdfPCell(logo);
                logoBranchCell.HorizontalAlignment = Element.ALIGN_MIDDLE;
                logoBranchCell.VerticalAlignment = Element.ALIGN_LEFT;
                logoBranchCell.Border = 0;
                logoBranchCell.PaddingLeft = 0;
                logoBranchCell.PaddingRight = 0;
                logoBranchCell.PaddingTop = 0;
                headerTable.AddCell(logoBranchCell);
            }



            // The branch code and name share one line, separated by two spaces.
            PdfPCell branchCellCode = new PdfPCell(new iTextSharp.text.Paragraph(model.code_branch + "  " + model.name_branch, fontTitles));
            branchCellCode.Border = 0;
            branchCellCode.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(branchCellCode);


            PdfPCell branchCellAddress = new PdfPCell(new iTextSharp.text.Paragraph(model.address_branch, fontTitles));
            branchCellAddress.Border = 0;
            branchCellAddress.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(branchCellAddress);

            PdfPCell branchCellColony = new PdfPCell(new iTextSharp.text.Paragraph(model.colony, fontTitles));
            branchCellColony.Border = 0;
            branchCellColony.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(branchCellColony);

            PdfPCell branchCellState = new PdfPCell(new iTextSharp.text.Paragraph(model.state_branch, fontTitles));
            branchCellState.Border = 0;
            branchCellState.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(branchCellState);


            PdfPCell branchCellPhone = new PdfPCell(new iTextSharp.text.Paragraph("Tel: " + model.phone_brach, fontTitles));
            branchCellPhone.Border = 0;
            branchCellPhone.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(branchCellPhone);

            // The WhatsApp line is skipped only for an empty string; any other value, including
            // null, still produces a row that starts with "Whatsapp: ".
            if (model.whatsapp_branch != "")
            {
                PdfPCell branchCellWhatsapp = new PdfPCell(new iTextSharp.text.Paragraph("Whatsapp: " + model.whatsapp_branch, fontTitles));
                branchCellWhatsapp.Border = 0;
                branchCellWhatsapp.HorizontalAlignment = Element.ALIGN_CENTER;
                headerTable.AddCell(branchCellWhatsapp);
            }

            // The separator is plain text in a cell, so its visual width depends on the font size
            // and the number of '=' characters, not on the table width.
            PdfPCell branchCellLineP = new PdfPCell(new iTextSharp.text.Paragraph("==================================", fontTitles));
            branchCellLineP.Border = 0;
            branchCellLineP.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(branchCellLineP);

            // The header table is added now because the variable is reused for the patient table
            // next.
            doc.Add(headerTable);

            //paciente y estudios
            var age = (get_age(DateTime.Parse(model.birthday))) / 365;


            // Widths 25 and 75 are relative, so labels take a quarter of the width and values
            // three quarters; rows with Colspan 2 fill both columns and so keep the row count
            // even.
            headerTable = new PdfPTable(new float[] { 25f, 75f });
            headerTable.WidthPercentage = 100f;
            headerTable.PaddingTop = 1F;
            headerTable.DefaultCell.Border = 0;

            PdfPCell celltitle = new PdfPCell();
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(" • Paciente", fontInfo));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("    " + model.name_patient + "  " + model.p_surname + " " + model.m_surname, fontTitles1));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("• Sexo", fontInfo));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(model.gender, fontTitles1));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("• Edad", fontInfo));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            // The age label reads "año(s)" when the computed value is above zero; otherwise the
            // same number is printed followed by "mes".
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(age > 0 ? age.ToString() + " año(s)" : age.ToString() + "mes", fontTitles1));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("• E-mail", fontInfo));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(model.email, fontTitles1));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("• Cliente", fontInfo));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);

            // An empty company name is shown as "Particular", which marks a private patient.
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(model.name_company == "" ? "Particular" : model.name_company, fontTitles1));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("===================================", fontInfo));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);

            doc.Add(headerTable);

            // The tests table gives 75 percent to the code and name column and 25 percent to the
            // price.
            headerTable = new PdfPTable(new float[] { 75f, 25f });
            headerTable.WidthPercentage = 100f;
            headerTable.PaddingTop = 1F;
            headerTable.DefaultCell.Border = 0;

            //cabecera
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Estudios solicitados", fontInfo1));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("===================================", fontInfo1));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Prueba", fontInfo1));
            // Border value 1 is iText's top-border flag, and with the top and bottom widths set
            // the column headings are framed by rules above and below.
            celltitle.Border = 1;
            celltitle.BorderWidthTop = 1f;
            celltitle.BorderWidthBottom = 1f;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Precio", fontInfo1));
            celltitle.Border = 1;
            celltitle.BorderWidthTop = 1f;
            celltitle.BorderWidthBottom = 1f;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(celltitle);

            // When the test list is null or empty, only the two heading rows are added and the
            // table is still placed in the document.
            if (model.test != null)
            {
                if (model.test.Count > 0)
                {
                    foreach (var item in model.test)
                    {
                        double price = item.price;
                        // The "C" format uses the thread's current culture; under an invariant
                        // culture it produces the generic currency sign "¤", which is swapped for
                        // "$ " here. Other cultures print their own symbol and are left unchanged.
                        string parampricode = String.Format("{0:C}", price).Replace("¤", "$ ");
                        PdfPCell cell = new PdfPCell();
                        cell = new PdfPCell(new iTextSharp.text.Paragraph(item.code + " - " + item.name, fontTitles2));
                        cell.Border = 0;
                        cell.HorizontalAlignment = Element.ALIGN_LEFT;
                        // Clearing the border and then setting a bottom width makes iText draw
                        // only a bottom rule, so each test row is underlined across both cells.
                        cell.BorderWidthBottom = 1f;
                        // The extra bottom padding is set on the name cell only, but a PdfPTable
                        // row takes the height of its tallest cell, so the price cell grows with
                        // it.
                        cell.PaddingBottom = 5f;
                        headerTable.AddCell(cell);

                        cell = new PdfPCell(new iTextSharp.text.Paragraph(parampricode, fontTitles2));
                        cell.Border = 0;
                        cell.HorizontalAlignment = Element.ALIGN_CENTER;
                        cell.BorderWidthBottom = 1f;
                        headerTable.AddCell(cell);
                    }

                }
            }

            doc.Add(headerTable);

            // Two equal columns hold the intake and delivery headings side by side, with their
            // dates in the next row.
            headerTable = new PdfPTable(new float[] { 50f, 50f });
            headerTable.WidthPercentage = 100f;
            headerTable.PaddingTop = 1F;
            headerTable.DefaultCell.Border = 0;

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("===================================", fontTitles3));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);


            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Información adicional", fontTitles4));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("===================================", fontTitles3));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);


            // The receptionist line spans both columns so the name is not cut into a half-width
            // cell.
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Le atendio: " + model.receptionist_name, fontInfo2));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);


            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Ingreso: ", fontInfo2));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Entrega: ", fontInfo2));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(celltitle);

            // The intake date is printed exactly as the model supplies it, with no parsing or
            // reformatting.
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(model.date, fontInfo2));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            // The delivery value is always today's date in day-month-year form with a fixed "6:00
            // pm" appended; it does not depend on the order or on the tests.
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(DateTime.Now.ToString("dd-MM-yyyy") + " 6:00 pm", fontInfo2));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            doc.Add(headerTable);

            // Tabla pago



            headerTable = new PdfPTable(new float[] { 50f, 50f });
            headerTable.WidthPercentage = 100f;
            headerTable.PaddingTop = 1F;
            headerTable.DefaultCell.Border = 0;

            // These payment fonts are local to this section; fontPayment is bold so that the
            // amounts stand out from their labels.
            Font fontDataLeft = new Font(Font.FontFamily.UNDEFINED, 6, Font.BOLD, new BaseColor(0, 0, 0));
            Font fontDataCenter = new Font(Font.FontFamily.UNDEFINED, 6, Font.NORMAL, new BaseColor(0, 0, 0));
            Font fontPayment = new Font(Font.FontFamily.UNDEFINED, 6, Font.BOLD, new BaseColor(0, 0, 0));


            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("===================================", fontTitles3));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Información del pago", fontDataLeft));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("===================================", fontTitles3));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);


            // The total is subtotal minus discount plus tax, rounded to a whole number; urgency is
            // shown below but is not part of this sum. Example: 500 - 50 + 72.4 = 522.4 gives 522.
            // Math.Round uses banker's rounding, so 522.5 becomes 522 and 523.5 becomes 524.
            double total = Math.Round((model.subtotal - model.discount + model.totalTax));
            // The advance is the rounded total minus the credit owed, which is the balance, as on
            // the full ticket. Example: 522 with 200 owed on credit gives an advance of 322.
            double totalSpend = total - model.totalCredit;


            // Only the total and the derived amount are rounded; subtotal, tax, urgency, discount
            // and credit are formatted as they come, with the culture's usual two decimals.
            string formaPriceSub = String.Format("{0:C}", model.subtotal);
            string formaPriceTax = String.Format("{0:C}", model.totalTax);
            string formaPriceUrgency = String.Format("{0:C}", model.urgency);
            string formaPriceDiscount = String.Format("{0:C}", model.discount);
            string formaTotalApagar = String.Format("{0:C}", total);
            string formatSaldo = String.Format("{0:C}", totalSpend);
            string formaPriceAnticipo = String.Format("{0:C}", model.totalCredit);

            // Unlike the test prices, these replace "¤" with "$" without a trailing space.
            string parampriceSub = formaPriceSub.Replace("¤", "$");
            string parampriceTax = formaPriceTax.Replace("¤", "$");
            string paramUrgency = formaPriceUrgency.Replace("¤", "$");
            string paramTotalApagar = formaTotalApagar.Replace("¤", "$");
            string paramTotalDiscount = formaPriceDiscount.Replace("¤", "$");
            string paramPriceTotalCredit = formaPriceAnticipo.Replace("¤", "$");
            string paramTotalSpend = formatSaldo.Replace("¤", "$");


            // Each payment row is a label cell followed by an amount cell, and the two-column
            // table wraps after every pair, so labels and amounts must stay added in pairs.
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Subtotal: ", fontDataCenter));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(parampriceSub, fontPayment));
            celltitle.Border = 0;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("I.V.A: ", fontDataCenter));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(parampriceTax, fontPayment));
            celltitle.Border = 0;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Urgencia: ", fontDataCenter));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(paramUrgency, fontPayment));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Descuento: ", fontDataCenter));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(paramTotalDiscount, fontPayment));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("A pagar: ", fontDataCenter));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(paramTotalApagar, fontPayment));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Anticipo: ", fontDataCenter));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            // The Anticipo row shows the value derived above only when id_company has no value;
            // for a company order it prints the fixed text "$ 0.00".
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(!model.id_company.HasValue ? paramTotalSpend : "$ 0.00", fontPayment));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Saldo: ", fontDataCenter));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);

            // The Saldo row shows model.totalCredit for an order without a company and "$ 0.00"
            // for a company order, using the same check as the row above.
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(!model.id_company.HasValue ? paramPriceTotalCredit : "$ 0.00", fontPayment));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_LEFT;
            headerTable.AddCell(celltitle);


            doc.Add(headerTable);

            //qr

            headerTable = new PdfPTable(new float[] { 100f });
            headerTable.WidthPercentage = 100f;
            headerTable.PaddingTop = 1F;
            headerTable.DefaultCell.Border = 0;

            Font fontQr = new Font(Font.FontFamily.UNDEFINED, 6, Font.NORMAL, new BaseColor(0, 0, 0));

            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("Consulta tus resultados, escaneando el código QR", fontQr));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(celltitle);

            // The PNG bytes from the start of the method become an iText image here; scaling to 20
            // percent shrinks the 10-pixel modules so the whole code fits the ticket width.
            var qrGenerate = iTextSharp.text.Image.GetInstance(qrCodeAsBitmapByteArr);
            qrGenerate.ScalePercent(20f);
            celltitle = new PdfPCell(qrGenerate);
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.VerticalAlignment = Element.ALIGN_MIDDLE;
            headerTable.AddCell(celltitle);

            // The nim and password printed here are the same values placed in the QR payload, so a
            // reader can use either one.
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("  NIM: " + model.nim + "  PSSWD: " + model.password, fontQr));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            headerTable.AddCell(celltitle);

            // Colspan 2 in this one-column table still produces one full-width row.
            celltitle = new PdfPCell(new iTextSharp.text.Paragraph("  AVISO DE PRIVACIDAD ", fontTitles));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);


            celltitle = new PdfPCell(new iTextSharp.text.Paragraph(" https://lab-portal.example/informacion-institucional ", fontQr));
            celltitle.Border = 0;
            celltitle.HorizontalAlignment = Element.ALIGN_CENTER;
            celltitle.Colspan = 2;
            headerTable.AddCell(celltitle);


            doc.Add(headerTable);

            // Closing the document writes the remaining PDF structure; with iText's default writer
            // settings this also closes the underlying file stream, so the file is complete after
            // this point.
            doc.Close();
            writer.Close();
            // Only the bare name is returned, without the folder or the .pdf extension, so a
            // caller has to rebuild the Storage/Temp path to find the file.
            return name;
        }
    }
}
