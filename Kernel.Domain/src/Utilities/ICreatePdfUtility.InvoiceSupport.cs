/*
 * Builds printable PDFs for a laboratory system: an invoice support document drawn directly with
 * iTextSharp, plus a set of helpers that run the external wkhtmltopdf program to turn HTML files
 * under Storage/Temp into PDFs. MakeInvoiceSupport writes one PDF per call into Storage/Invoices
 * and returns only its file name, so callers must rebuild the folder path themselves. The
 * wkhtmltopdf helpers share one pattern: the executable path comes from the
 * "Externals:wkhtmltopdf" setting, the working directory is Storage/Temp, the body file is named
 * relatively and header or footer files absolutely, and a nonzero exit code becomes an exception.
 * Smaller helpers convert images to PNG bytes, count days since a date and supply a fixed list of
 * Spanish contract clauses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Kernel.Domain.DTO.Configuration.PreInvoice;
using Microsoft.Extensions.Configuration;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Utilities;
using HtmlAgilityPack;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Micro.Quoter;
using Kernel.Domain.DTO.Configuration.Quoter;
using Kernel.Domain;
using Kernel.Domain.DTO.Configuration;
using Microsoft.EntityFrameworkCore;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using System.Drawing.Imaging;
using Process = System.Diagnostics.Process;

namespace Kernel.Domain.Utilities
{
    public partial class ICreatePdfUtility
    {
        /// <summary>
        /// Shared by every instance of this partial class because it is static; it is created once
        /// when the type is first used.
        /// </summary>
        private static IFromFileUtility fromFileUtility = new IFromFileUtility();
        #region invoice
        /// <summary>
        /// Lays out a five-column detail table with one row per item in model.invoiceBodyDetails,
        /// then a four-row totals table, then a footer line, and returns
        /// "&lt;serie&gt;-&lt;folio&gt;_&lt;milliseconds&gt;.pdf". The page header is drawn by the
        /// page event object, which receives the same model, config and logo path.
        /// </summary>
        public string MakeInvoiceSupport(InvoiceHeaderViewModel model,IConfiguration _config)
        {
            string filePrefix = "";
            string[] parts = new string[] { "Storage", "Invoices" };
            // The millisecond count (DateTime.Ticks divided by ticks per millisecond, counted from
            // DateTime.MinValue) makes repeated prints of the same invoice land in different
            // files; for serie "A" and folio 12 the prefix looks like "A-12_" followed by that
            // count.
            filePrefix = $"{model.serie}-{model.folio}_{(DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond)}";

            List<string> pdfPathParts = parts.ToList();
            pdfPathParts.Add(filePrefix + ".pdf");
            // Path.GetFullPath resolves the relative Storage path against the process's current
            // directory, so the output location depends on where the host was started.
            string filePath = Path.GetFullPath(Path.Combine(pdfPathParts.ToArray()));
            string logoPath = "";
            var logo = Convert.ToString(_config["GlobalVariables:logo"]);
            // The logo file name is read from "GlobalVariables:logo" and must exist under
            // Storage/Images/DefaultLogo for the header to use it.
            logoPath = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "DefaultLogo", logo }));
            Document document = null;
            document = new Document(PageSize.LETTER);
            // The 128-point top margin keeps body content below the area that the page event draws
            // as the header on each page.
            document.SetMargins(10, 10, 128, 35);
            // FileMode.Create overwrites any file of the same name; the millisecond suffix makes
            // such a clash unlikely.
            FileStream fileStream = new FileStream(filePath, FileMode.Create);
            PdfWriter writer = PdfWriter.GetInstance(document, fileStream);
            writer.PageEvent = new IPageHeaderInvoiceSupport(_config, model, logoPath);
            document.Open();
            Font copyright = new Font(Font.FontFamily.UNDEFINED, 8.5f, Font.NORMAL);
            Font headerFont3 = new Font(Font.FontFamily.UNDEFINED, 9f, Font.NORMAL);
            Font headerFont3Bold = new Font(Font.FontFamily.UNDEFINED, 9f, Font.BOLD);
            // Relative column widths 15:30:10:35:10 hold the item key, patient name, code, study
            // name and price; each loop pass adds exactly five cells so every item fills one whole
            // row.
            var tableDetails = new PdfPTable(new float[] { 15f, 30f, 10f, 35f, 10f })
            {
                WidthPercentage = 100
            };
            tableDetails.DefaultCell.Border = 0;
            // The accumulators are decimal so sums of prices keep exact cents before the
            // truncation below.
            decimal total = decimal.Zero;
            decimal subtotal = decimal.Zero;
            decimal totaldescuento = decimal.Zero;
            decimal totaltraslados = decimal.Zero;
            decimal totalRetention = decimal.Zero;
            foreach (var item in model.invoiceBodyDetails)
            {
                PdfPCell cell = new PdfPCell(new Paragraph(item.nim, copyright))
                {
                    Border = 0,
                    HorizontalAlignment = 0,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                tableDetails.AddCell(cell);

                cell = new PdfPCell(new Paragraph(item.name_patient, copyright))
                {
                    Border = 0,
                    HorizontalAlignment = 0,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                tableDetails.AddCell(cell);

                // An item is treated as an exam when id_exam is set, otherwise as a profile; the
                // same test picks both the code here and the name in the next column so they
                // always match.
                cell = new PdfPCell(new Paragraph((item.id_exam != null ? item.code_exam : item.code_profile), copyright))
                {
                    Border = 0,
                    HorizontalAlignment = 0,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                tableDetails.AddCell(cell);

                cell = new PdfPCell(new Paragraph((item.id_exam != null ? item.name_exam : item.name_profile), copyright))
                {
                    Border = 0,
                    HorizontalAlignment = 0,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                tableDetails.AddCell(cell);

                // The price cell shows the base price plus the urgent surcharge, the same sum that
                // is added to subtotal, so the column adds up to the Subtotal row.
                cell = new PdfPCell(new Paragraph((item.price + item.price_urgent).ToString(), copyright))
                {
                    Border = 0,
                    HorizontalAlignment = 0,
                    BorderWidthBottom = 0.5f,
                    BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                    PaddingBottom = 7f
                };
                tableDetails.AddCell(cell);
                // Discounts, taxes and retentions are summed per item here, but only subtotal,
                // totaltraslados and totalRetention are printed and used for the total.
                subtotal += item.price + item.price_urgent;
                totaldescuento += item.total_discount;
                totaltraslados += item.price_tax;
                totalRetention += item.retention;
            }

            // Math.Truncate cuts toward zero rather than rounding: subtotal 100.00 with traslados
            // 16.009 gives 11600.9, truncated to 11600, so 116.00.
            total = Math.Truncate((subtotal + totaltraslados) * 100) / 100;
            // A second truncation after subtracting retention: 116.00 minus 10.666 is 105.334,
            // which becomes 10533.4, truncated to 10533, so the printed total is 105.33.
            total = Math.Truncate((total - (totalRetention)) * 100) / 100;

            document.Add(tableDetails);
            // Three columns at 60:20:20 form each totals row as an empty spacer, a right-aligned
            // label and a centered bold value; HorizontalAlignment 0, 1 and 2 mean left, center
            // and right.
            var tableEnd = new PdfPTable(new float[] { 60f, 20f, 20f })
            {
                WidthPercentage = 100,
                PaddingTop = 50
            };
            tableEnd.DefaultCell.Border = 0;
            tableEnd.PaddingTop = 50;
            // The blank spacer cell pushes label and value into the right 40 percent of the page;
            // it has no bottom border so the rule lines appear only under the label and value.
            PdfPCell cellEnd = new PdfPCell(new Paragraph("", copyright))
            {
                Border = 0,
                HorizontalAlignment = 1,
                PaddingBottom = 7f

            };
            tableEnd.AddCell(cellEnd);
            cellEnd = new PdfPCell(new Paragraph("Subtotal", headerFont3))
            {
                Border = 0,
                HorizontalAlignment = 2,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f
            };
            tableEnd.AddCell(cellEnd);
            // Totals are printed with decimal.ToString, so the number of decimals shown follows
            // the scale of the summed values and the separator follows the current culture.
            cellEnd = new PdfPCell(new Paragraph(subtotal.ToString(), headerFont3Bold))
            {
                Border = 0,
                HorizontalAlignment = 1,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f

            };
            tableEnd.AddCell(cellEnd);
            cellEnd = new PdfPCell(new Paragraph("", copyright))
            {
                Border = 0,
                HorizontalAlignment = 1,
                PaddingBottom = 7f
            };
            tableEnd.AddCell(cellEnd);
            cellEnd = new PdfPCell(new Paragraph("Traslado", headerFont3))
            {
                Border = 0,
                HorizontalAlignment = 2,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f

            };
            tableEnd.AddCell(cellEnd);
            cellEnd = new PdfPCell(new Paragraph(totaltraslados.ToString(), headerFont3Bold))
            {
                Border = 0,
                HorizontalAlignment = 1,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f

            };
            tableEnd.AddCell(cellEnd);
            cellEnd = new PdfPCell(new Paragraph("", copyright))
            {
                Border = 0,
                HorizontalAlignment = 1,
                PaddingBottom = 7f
            };
            tableEnd.AddCell(cellEnd);
            cellEnd = new PdfPCell(new Paragraph("Ret I.S.R", headerFont3))
            {
                Border = 0,
                HorizontalAlignment = 2,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f

            };
            tableEnd.AddCell(cellEnd);
            cellEnd = new PdfPCell(new Paragraph(totalRetention.ToString(), headerFont3Bold))
            {
                Border = 0,
                HorizontalAlignment = 1,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f

            };
            tableEnd.AddCell(cellEnd);
            cellEnd = new PdfPCell(new Paragraph("", copyright))
            {
                Border = 0,
                HorizontalAlignment = 1,
                PaddingBottom = 7f
            };
            tableEnd.AddCell(cellEnd);
            cellEnd = new PdfPCell(new Paragraph("Total", headerFont3))
            {
                Border = 0,
                HorizontalAlignment = 2,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f

            };
            tableEnd.AddCell(cellEnd);
            cellEnd = new PdfPCell(new Paragraph(total.ToString(), headerFont3Bold))
            {
                Border = 0,
                HorizontalAlignment = 1,
                BorderWidthBottom = 0.5f,
                BorderColorBottom = new CMYKColor(0, 0, 0, 150),
                PaddingBottom = 7f

            };
            tableEnd.AddCell(cellEnd);
            document.Add(tableEnd);

            // Helvetica-Bold is one of the standard PDF fonts, so it is available without a font
            // file on disk.
            var bf = BaseFont.CreateFont("Helvetica-Bold", BaseFont.WINANSI, BaseFont.EMBEDDED);
            PdfContentByte canvas = writer.DirectContent;
            PdfTemplate footerTemplate = null;
            // The template spans the full page width and is placed 10 points above the page
            // bottom; text at y 10 inside it therefore sits 20 points from the bottom edge.
            footerTemplate = canvas.CreateTemplate(document.PageSize.Width, 120);
            // The template can be placed before its text is written because iTextSharp writes
            // template content out when the document closes.
            canvas.AddTemplate(footerTemplate, 0, 10);
            // This footer is added once, after all tables, so it appears only on the page that is
            // current at this point, not on every page.
            footerTemplate.BeginText();
            footerTemplate.SetFontAndSize(bf, 7);
            // ALIGN_CENTER centers the line on x 230; the "f" format gives a long date with short
            // time in the current culture.
            footerTemplate.ShowTextAligned(Element.ALIGN_CENTER, "Este informe no podrá ser reproducido total o parcialmente.       Fecha de impresión " + DateTime.Now.ToString("f"), 230, 10, 0);
            footerTemplate.EndText();

            // The document is closed before the writer so all pending page content and the footer
            // template are written into the file.
            document.Close();
            writer.Close();

            // Only the file name is returned; the Storage/Invoices folder is implied.
            return filePrefix + ".pdf";
        }
        #endregion
        #region configuration
        /// <summary>
        /// Wraps a value in double quotes for a Windows command line so it arrives as one argument
        /// even with spaces, quotes or backslashes; null is treated as empty and yields "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var builder = new StringBuilder("\"");
            int backslashes = 0;
            // Backslashes are only counted, not written, until the next character shows whether
            // they sit before a quote.
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, each pending backslash is doubled and one more escapes the
                // quote: input a\"b becomes "a\\\"b", which parses back to a\"b.
                if (c == '"')
                {
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes not followed by a quote are literal on Windows command lines, so
                    // they are written unchanged.
                    builder.Append('\\', backslashes);
                }
                builder.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they do not escape the closing quote: C:\dir\
            // becomes "C:\dir\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
        /// <summary>
        /// Converts name.html in Storage/Temp to name.pdf on a 9 cm by 25 cm page with narrow
        /// margins, a receipt-sized layout; margin values use wkhtmltopdf's default millimetres.
        /// </summary>
        private void ExecutePdfNoHeaderTicket(string name, IConfiguration _config)
        {

            // The executable path comes from configuration; if that key is missing, Process.Start
            // has no file to run and fails.
            ProcessStartInfo process = new ProcessStartInfo(_config["Externals:wkhtmltopdf"])
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetFullPath(Path.Combine("Storage", "Temp")),
                Arguments = "--margin-top 1 --margin-bottom 1 --margin-left 0.5 --margin-right 0.5 --enable-local-file-access --page-height 25cm  --page-width 9cm" + " " + QuoteArgument(name + ".html") + " " + QuoteArgument(name + ".pdf") + " "
            }
            ;
            using (Process p = Process.Start(process))
            {
                // WaitForExit waits up to 99999 ms, about 100 seconds; if the process is still
                // running, reading ExitCode then throws InvalidOperationException instead of the
                // "Fallo PDF" exception.
                p.WaitForExit(99999);
                if (p.ExitCode != 0)
                {
                    throw new Exception("Fallo PDF");
                }
            }
        }
        /// <summary>
        /// Converts name.html to a Letter-size portrait PDF with 5 mm margins and no header or
        /// footer.
        /// </summary>
        private void ExecutePdfNoHeader(string name, IConfiguration _config)
        {

            ProcessStartInfo process = new ProcessStartInfo(_config["Externals:wkhtmltopdf"])
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetFullPath(Path.Combine("Storage", "Temp")),
                Arguments = "--page-size Letter --margin-top 5 --margin-bottom 5 --margin-left 5 --margin-right 5 --enable-local-file-access" + " " + QuoteArgument(name + ".html") + " " + QuoteArgument(name + ".pdf") + " "
            }
            ;
            using (Process p = Process.Start(process))
            {
                p.WaitForExit(99999);
                if (p.ExitCode != 0)
                {
                    throw new Exception("Fallo PDF");
                }
            }
        }
        /// <summary>
        /// Same as the Letter no-header conversion but in landscape orientation.
        /// </summary>
        private void ExecutePdfNoHeaderOritation(string name, IConfiguration _config)
        {

            ProcessStartInfo process = new ProcessStartInfo(_config["Externals:wkhtmltopdf"])
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetFullPath(Path.Combine("Storage", "Temp")),
                Arguments = "--orientation Landscape --page-size Letter --margin-top 5 --margin-bottom 5 --margin-left 5 --margin-right 5 --enable-local-file-access" + " " + QuoteArgument(name + ".html") + " " + QuoteArgument(name + ".pdf") + " "
            }
            ;
            using (Process p = Process.Start(process))
            {
                p.WaitForExit(99999);
                if (p.ExitCode != 0)
                {
                    throw new Exception("Fallo PDF");
                }
            }
        }
        /// <summary>
        /// Converts name.html to a Letter PDF with Storage/Temp/nameHeader.html repeated as the
        /// header on each page; the header path is absolute while the body and output stay relative
        /// to the working directory.
        /// </summary>
        private void ExecutePdfByHeaderWithMargin(string nameHeader, string name, IConfiguration _config, bool enable_pagination = false)
        {
            var path = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Temp", nameHeader + ".html" }));
            ProcessStartInfo process = new ProcessStartInfo(_config["Externals:wkhtmltopdf"]);
            process.UseShellExecute = false;
            process.WorkingDirectory = Path.GetFullPath(Path.Combine("Storage", "Temp"));

            // With pagination on, wkhtmltopdf replaces [page] and [topage] in --header-right with
            // the current page number and page count, e.g. "Página 2 de 5".
            if (enable_pagination)
            {
                process.Arguments = "--page-size Letter --header-right \"Página [page] de [topage]\" --margin-bottom 5 --margin-left 5 --margin-right 5  --enable-local-file-access --header-html " + QuoteArgument(path) + " " + QuoteArgument(name + ".html") + " " + QuoteArgument(name + ".pdf") + " ";
            }
            else
            {
                // No --margin-top is passed here, so the top margin, where the header sits, keeps
                // wkhtmltopdf's default.
                process.Arguments = "--page-size Letter  --margin-bottom 5 --margin-left 5 --margin-right 5  --enable-local-file-access --header-html " + QuoteArgument(path) + " " + QuoteArgument(name + ".html") + " " + QuoteArgument(name + ".pdf") + " ";
            }
            using (
           Process p = Process.Start(process))
            {
                p.WaitForExit(99999);
                if (p.ExitCode != 0)
                {
                    throw new Exception("Fallo PDF");
                }
            }
        }
        /// <summary>
        /// Like the header variant but with all margins left at wkhtmltopdf defaults; nameBody is
        /// the stem of both the HTML input and PDF output.
        /// </summary>
        private void ExecutePdfByHeader(string nameHeader, string nameBody, IConfiguration _config)
        {
            var path = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Temp", nameHeader + ".html" }));
            ProcessStartInfo process = new ProcessStartInfo(_config["Externals:wkhtmltopdf"]);
            process.UseShellExecute = false;
            process.WorkingDirectory = Path.GetFullPath(Path.Combine("Storage", "Temp"));
            process.Arguments = "--page-size Letter --enable-local-file-access --header-html " + QuoteArgument(path) + " " + QuoteArgument(nameBody + ".html") + " " + QuoteArgument(nameBody + ".pdf") + " ";
            using (
           Process p = Process.Start(process))
            {
                p.WaitForExit(99999);
                if (p.ExitCode != 0)
                {
                    throw new Exception("Fallo PDF");
                }
            }
        }
        /// <summary>
        /// Adds both a header and a footer HTML file from Storage/Temp; all three HTML files must
        /// exist before the call, and the output is nameBody.pdf.
        /// </summary>
        private void ExecutePdfByHeaderFooter(string nameHeader, string nameBody, string footerName, IConfiguration _config)
        {
            var path = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Temp", nameHeader + ".html" }));
            var pathHFooter = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Temp", footerName + ".html" }));
            ProcessStartInfo process = new ProcessStartInfo(_config["Externals:wkhtmltopdf"]);
            process.UseShellExecute = false;
            process.WorkingDirectory = Path.GetFullPath(Path.Combine("Storage", "Temp"));
            process.Arguments = "--page-size Letter --footer-html " + QuoteArgument(pathHFooter) + "  --enable-local-file-access --header-html " + QuoteArgument(path) + " " + QuoteArgument(nameBody + ".html") + " " + QuoteArgument(nameBody + ".pdf") + " ";
            using (
           Process p = Process.Start(process))
            {
                p.WaitForExit(99999);
                if (p.ExitCode != 0)
                {
                    throw new Exception("Fallo PDF");
                }
            }
        }
        /// <summary>
        /// Targets 58 mm thermal paper: a 4.8 cm wide, 25 cm high page with 2 mm margins.
        /// </summary>
        private void ExecuteTicket58mm(string name, IConfiguration _config)
        {

            ProcessStartInfo process = new ProcessStartInfo(_config["Externals:wkhtmltopdf"])
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetFullPath(Path.Combine("Storage", "Temp")),
                Arguments = "--margin-top 2 --margin-bottom 2 --margin-left 2 --margin-right 2 --enable-local-file-access --page-height 25cm --page-width 4.8cm" + " " + QuoteArgument(name + ".html") + " " + QuoteArgument(name + ".pdf")
            }
            ;
            using (Process p = Process.Start(process))
            {
                p.WaitForExit(99999);
                if (p.ExitCode != 0)
                {
                    throw new Exception("Fallo PDF");
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns whole days elapsed between dob and now, not years; TimeSpan.Days drops the
        /// partial day, and a future dob gives a negative count.
        /// </summary>
        public int get_age(DateTime dob)
        {
            return DateTime.Now.Subtract(dob).Days;
        }
        /// <summary>
        /// Encodes the image as PNG by saving it to a temporary file and reading the bytes back.
        /// </summary>
        public byte[] imageToByteArray(System.Drawing.Image img)
        {
            // FileOptions.DeleteOnClose removes the temporary file when the stream closes, so no
            // file is left in the temp folder after the return.
            var fs = new FileStream(Path.GetTempFileName(), System.IO.FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
            img.Save(fs, ImageFormat.Png);
            // The stream is rewound because Save leaves the position at the end of the written
            // data.
            fs.Position = 0;
            // Convert.ToInt32 throws OverflowException if the PNG is larger than int.MaxValue
            // bytes.
            int imgLength = Convert.ToInt32(fs.Length);
            byte[] bytes = new byte[imgLength];
            fs.Read(bytes, 0, imgLength);
            fs.Close();
            return bytes;
        }
        /// <summary>
        /// Returns a new list on each call, so a caller may change it without affecting later
        /// calls; it holds twelve Spanish clause strings, eleven numbered PRIMERA through DÉCIMA
        /// PRIMERA followed by one unnumbered quoted paragraph, in display order.
        /// </summary>
        public List<string> list_responsabilities()
        {
            return new List<string>{
            "PRIMERA.- Con la firma de esta solicitud, \"EL CLIENTE\" acepta que los datos aquí contenidos son correctos.",
            "SEGUNDA.- \"EL CLIENTE\" acepta y autoriza que no se devolverá dinero en efectivo por estudios cancelados tanto de rutina como subrogados.",
            "TERCERA.- En el caso que el paciente solicite cancelar el servicio y este fue pagado con TC/TD, este mismo tendrá que comunicarse a su banco para declarar que no reconoce el cobro realizado y el banco le realizará el reembolso, este proceso tiene un tiempo estimado de 10 días habiles.",
            "CUARTA.- \"EL CLIENTE\" debe solicitar la factura al momento del pago del servicio, ya que al final del día se genera una nota de venta.",
            "QUINTA.- \"EL LABORATORIO\" se reserva el derecho de rechazar una muestra en caso de que no cumpla con los criterios establecidos, tales como tipo de muestra, cantidad, volumen, temperatura, condiciones del recipiente y/o envase, etc. Por lo que \"EL CLIENTE\" deberá tomar una nueva muestra para su posterior análisis. De igual manera, \"EL LABORATORIO\" podrá solicitar más muestras a \"EL CLIENTE\" en caso de que se requiera verificar por duplicado un resultado.",
            "SEXTA.- Cuando \"EL CLIENTE\" requiera la devolución de la(s) muestra(s) y/o contenedor(es) deberá solicitarlo por escrito al laboratorio al momento de contratar el servicio.",
            "SEPTIMA.-\"EL CLIENTE\" acepta los procedimientos documentados por \"EL LABORATORIO\" para la toma de la muestra.",
            "OCTAVA.- CONFIDENCIALIDAD: \"EL LABORATORIO\" y \"EL CLIENTE\" manejarán toda la información, incluyendo la relativa a los resultados de los  análisis de las muestras, en forma estrictamente confidencial y cumplirán con lo establecido en las legislaciones sanitarias aplicables y vigentes  en la industria; excepto cuando alguna autoridad debidamente acreditada lo solicite. Para la entrega de resultados \"EL CLIENTE\" deberá presentar  contra recibo y/o identificación oficial con fotografía.",
            "NOVENA.- EXCLUYENTES CON RESPONSABILIDAD: \"EL LABORATORIO\" no incurrirá en responsabilidad si por causa de fuerza mayor, como fallas en los suministros de materia prima, cierre de fronteras, disposiciones de la autoridad sanitaria nacional u otras, se ve imposibilitado para presentar cualquiera de los servicios ofrecidos, pero tendrá la obligación de a \"EL CLIENTE\" tan pronto como tenga conocimiento de que no podrá prestar el  servicio pactado, indicando la fecha más probable de entrega del resultado.",
            "DÉCIMA.- SUBCONTRATACIÓN: \"EL LABORATORIO\" se reserva el derecho de subcontratar el servicio de análisis por razones imprevistas o sobre una  base de continuidad, dicha subcontratación se hará en laboratorios mexicanos debidamente calificados.",
            "DÉCIMA PRIMERA.-\"EL LABORATORIO\" no está facultado para hacer la interpretación de resultados, el único autorizado para esto es su médico de confianza.",
            "\"Los resultados reactivos, positivos, no reactivos o negativos para VIH son entregados de manera personal a quien se realizó la prueba de detección, presentando una identificación oficial. Se podrán entregar resultados a terceros o por correo electrónico con previa autorización expresa de la persona a quien se realizó la prueba de detección.\"",
            };
        }
    }
}
