/*
 * Builds the footer of a result PDF page and provides text helpers used while printing.
 * PrintFooterDocument creates a 120-point-high template on the writer's direct content and places
 * it at an offset chosen from the configured host. It then draws into that template the optional
 * signature image, the up and down alert arrows with their legend, and the responsible-person text
 * block. The other helpers are independent string and date utilities: an age in days, digit
 * truncation of numeric results, capitalization, rewriting of HTML tags into self-closing forms,
 * and line wrapping.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Kernel.Domain.Interfaces;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Security.Cryptography;
using iTextSharp.text.pdf.draw;
using System.Drawing;
using System.Text;
using Kernel.Entities.Configuration;
using HtmlAgilityPack;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Newtonsoft.Json;
using System.Data;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {

        #region Private Clase

        private void PrintFooterDocument(FooterPrintResultsModel model, Document _document, PdfWriter _writer)
        {
            // The configured host URL selects every host-specific position below, so a host that
            // matches none of the literals gets the default placement everywhere.
            string urlHost = _config["Server:UrlHost"].ToString();
            // All footer text uses this one bold Helvetica font at 7 points.
            BaseFont _arialBoldSize = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, BaseFont.EMBEDDED);
            PdfContentByte _cb = _writer.DirectContent;

            PdfTemplate footerTemplate = null;
            // Template origin depends on host. With a bottom margin of 36, site-one sits at y =
            // -44, site-three at x = 5, y = 51, and site-four at y = -69. Site-five has no case
            // here and falls to the default. Every coordinate drawn into the template afterwards
            // is relative to this origin. Drawing into the template after it has been added still
            // shows on the page, because iText writes template content later.
            switch (urlHost)
            {
                case "https://site-one.example" :
                    footerTemplate = _cb.CreateTemplate(_document.PageSize.Width, 120);
                    _cb.AddTemplate(footerTemplate, 150, _writer.PageSize.GetBottom(_document.BottomMargin) - 80);
                    break;
                case "https://site-two.example":
                    footerTemplate = _cb.CreateTemplate(_document.PageSize.Width, 120);
                    _cb.AddTemplate(footerTemplate, 150, _writer.PageSize.GetBottom(_document.BottomMargin));
                    break;
                case "https://site-three.example":
                    footerTemplate = _cb.CreateTemplate(_document.PageSize.Width, 120);
                    _cb.AddTemplate(footerTemplate, 5, _writer.PageSize.GetBottom(_document.BottomMargin) + 15);
                    break;
                case "https://site-four.example":
                    footerTemplate = _cb.CreateTemplate(_document.PageSize.Width, 120);
                    _cb.AddTemplate(footerTemplate, 150, _writer.PageSize.GetBottom(_document.BottomMargin) - 105);
                    break;
                default:
                    footerTemplate = _cb.CreateTemplate(_document.PageSize.Width, 120);
                    _cb.AddTemplate(footerTemplate, 150, _writer.PageSize.GetBottom(_document.BottomMargin));
                    break;
            }

            // The signature is read from Storage/Images/Branches/Firmas plus the model's route. If
            // the file does not exist, the image is skipped without error, but the text block
            // below is still drawn.
            if (model.IsPrintFirmResponsibleSanitary)
            {
                string path = Path.GetFullPath(Path.Combine("Storage", "Images", "Branches", "Firmas", model.RouteFirm));

                if (File.Exists(path))
                {
                    iTextSharp.text.Image imgFirma = iTextSharp.text.Image.GetInstance(path);

                    // ScaleToFit keeps the aspect ratio within the given box. Site-four uses a
                    // smaller box and a lower position to match its lower text lines.
                    if (urlHost == "https://site-four.example")
                    {
                        imgFirma.ScaleToFit(100f, 90f);
                        imgFirma.SetAbsolutePosition(270, 25);
                    }
                    else
                    {
                        imgFirma.ScaleToFit(130f, 150f);
                        imgFirma.SetAbsolutePosition(270, 40);
                    }

                    imgFirma.Alignment = Element.ALIGN_RIGHT;
                    footerTemplate.AddImage(imgFirma);
                }
            }

            // Both arrows are scaled to 21% and placed side by side, with the down arrow 10 points
            // to the right of the up arrow, on one row. That row is 4 points high for site-one and
            // site-three, and 8 for the others.
            if (model.IsShowAlertResult)
            {
                // FLECHA UP Y DOWN
                iTextSharp.text.Image imgInsertUp = iTextSharp.text.Image.GetInstance(Path.GetFullPath(Path.Combine("Storage", "Images", "Results", "arrow_up_bg.png")));
                imgInsertUp.ScalePercent(21f);

                if (urlHost == "https://site-five.example")
                {
                    imgInsertUp.SetAbsolutePosition(250, 8);
                }
                else if (urlHost == "https://site-one.example")
                {
                    imgInsertUp.SetAbsolutePosition(0, 4);
                }
                else if (urlHost == "https://site-three.example")
                {
                    imgInsertUp.SetAbsolutePosition(0, 4);
                }
                else
                {
                    imgInsertUp.SetAbsolutePosition(0, 8);
                }

                imgInsertUp.Alignment = Element.ALIGN_LEFT;
                footerTemplate.AddImage(imgInsertUp);


                iTextSharp.text.Image imgInsertDown = iTextSharp.text.Image.GetInstance(Path.GetFullPath(Path.Combine("Storage", "Images", "Results", "arrow_down-bg.png")));
                imgInsertDown.ScalePercent(21f);

                if (urlHost == "https://site-five.example")
                {
                    imgInsertDown.SetAbsolutePosition(260, 8);
                }
                else if (urlHost == "https://site-one.example")
                {
                    imgInsertDown.SetAbsolutePosition(10, 4);
                }
                else if (urlHost == "https://site-three.example")
                {
                    imgInsertDown.SetAbsolutePosition(10, 4);
                }
                else
                {
                    imgInsertDown.SetAbsolutePosition(10, 8);
                }

                imgInsertDown.Alignment = Element.ALIGN_RIGHT;
                footerTemplate.AddImage(imgInsertDown);

            }


            // The legend starts at the same x as the up arrow and sits near the arrow row. Its y
            // is 6 where the arrows sit at 4, and 10 where they sit at 8.
            if (model.IsShowAlertResult)
            {
                // TEXTO DEBAJO DE LAS FLECHAS
                if (urlHost == "https://site-five.example")
                {
                    footerTemplate.BeginText();
                    footerTemplate.SetFontAndSize(_arialBoldSize, 7f);
                    footerTemplate.ShowTextAligned(Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 250, 10, 0);
                    footerTemplate.EndText();
                }
                else if (urlHost == "https://site-one.example")
                {
                    footerTemplate.BeginText();
                    footerTemplate.SetFontAndSize(_arialBoldSize, 7f);
                    footerTemplate.ShowTextAligned(Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 0, 6, 0);
                    footerTemplate.EndText();
                }
                else if (urlHost == "https://site-three.example")
                {
                    footerTemplate.BeginText();
                    footerTemplate.SetFontAndSize(_arialBoldSize, 7f);
                    footerTemplate.ShowTextAligned(Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 0, 6, 0);
                    footerTemplate.EndText();
                }
                else
                {
                    footerTemplate.BeginText();
                    footerTemplate.SetFontAndSize(_arialBoldSize, 7f);
                    footerTemplate.ShowTextAligned(Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 0, 10, 0);
                    footerTemplate.EndText();
                }
            }

            // RESPONSABLE SANITARIO
            if (model.IsPrintFirmResponsibleSanitary)
            {
                // Every ShowTextAligned call must be inside this BeginText/EndText pair. The three
                // lines are centered at x 330 and stacked downward.
                footerTemplate.BeginText();
                footerTemplate.SetFontAndSize(_arialBoldSize, 7f);

                if (urlHost == "https://site-four.example")
                {
                    footerTemplate.ShowTextAligned(Element.ALIGN_CENTER, "RESPONSABLE SANITARIO", 330, 20, 0);
                    // A null name is printed as an empty line. A null certificate simply
                    // concatenates as nothing after the label.
                    footerTemplate.ShowTextAligned(Element.ALIGN_CENTER, model.NameResponsibleSanitary == null ? "" : model.NameResponsibleSanitary, 330, 10, 0);
                    footerTemplate.ShowTextAligned(Element.ALIGN_CENTER, "CEDULA PROFESIONAL:" + model.CertificateResponsibleSanitary, 330, 0, 0);
                }
                else
                {
                    footerTemplate.ShowTextAligned(Element.ALIGN_CENTER, "RESPONSABLE SANITARIO", 330, 31, 0);
                    footerTemplate.ShowTextAligned(Element.ALIGN_CENTER, model.NameResponsibleSanitary == null ? "" : model.NameResponsibleSanitary, 330, 19, 0);
                    footerTemplate.ShowTextAligned(Element.ALIGN_CENTER, "CEDULA PROFESIONAL:" + model.CertificateResponsibleSanitary, 330, 6, 0);
                }
                footerTemplate.EndText();
            }

        }

        /// <summary>
        /// Returns days, not years. Integer division by 365 gives whole years. Under one year the
        /// raw day count is returned; otherwise the years are multiplied back by 365. For example,
        /// 200 days gives 200 and 800 days gives 730. A future date gives a negative day count,
        /// which is returned as is.
        /// </summary>
        private int get_age(DateTime dob)
        {
            TimeSpan ts = DateTime.Now - dob;
            int daysDifferent = (ts).Days;
            // Both operands are int, so the division already truncates, and the following Truncate
            // changes nothing.
            double val = daysDifferent / 365;
            val = Math.Truncate(val);

            if (val == 0)
            {
                return daysDifferent;
            }

            return (int)(val * 365);
        }

        /// <summary>
        /// Truncates digit by digit and never rounds. The integer part keeps at most num_integers
        /// leading characters, and the decimal part keeps at most num_decimals. For example,
        /// "123.4567" with 2 and 2 gives "12.45". A missing decimal part counts as "0", so "5" with
        /// 1 and 2 gives "5.0". An empty input returns an empty string.
        /// </summary>
        private static string format_result_analyte_number(int num_integers, int num_decimals, string result)
        {
            string _result = "";
            if (result.Length > 0)
            {



                // Only the first '.' matters. Any text after a second dot is ignored.
                string[] result_splited = result.Split('.');
                string integers = "";
                string decimals = "";
                string result_integers = result_splited.Length == 1 ? result_splited[0].ToString() : result_splited[0].ToString();
                string result_decimals = result_splited.Length > 1 ? result_splited[1].ToString() : "0";

                for (int ig = 0; ig < result_integers.Length;ig ++)
                {
                    if (ig == num_integers)
                    {
                        break;
                    }
                    integers += result_integers[ig].ToString();
                }

                for (int dc = 0; dc < result_decimals.Length; dc ++)
                {
                    if(dc == num_decimals)
                    {
                        break;
                    }
                    decimals += result_decimals[dc];
                }


                integers = integers.ToString();
                decimals = decimals.ToString();
                // A zero integer count always yields "0" whatever the digits. A zero decimal count
                // drops the point entirely.
                _result = (num_integers == 0 ? "0" : integers) + "" + (num_decimals == 0 ? "" : "." + decimals);
            }
            else
            {
                _result = "";
            }
            


            return _result;
        }

        /// <summary>
        /// Uppercases the first character and lowercases the rest, so "hELLO wORLD" becomes "Hello
        /// world". Null or empty input is returned unchanged.
        /// </summary>
        private static string FirstCharToUpper(string input)
        {
            if (string.IsNullOrEmpty(input)) { return input; }
            return input.First().ToString().ToUpper() + String.Join("", input.Skip(1)).ToLower();
        }

        /// <summary>
        /// Lines are joined with no separator, so line breaks in the input disappear. "&lt;p /&gt;"
        /// and "&lt;p/&gt;" become "&lt;/p&gt;", and "&lt;br&gt;" becomes "&lt;br /&gt;".
        /// </summary>
        private static string FixHtmlTags(string _html)
        {
            string updatedHtml = "";
            using (StringReader line = new StringReader(_html))
            {
                while (line.Peek() > -1)
                {
                    string result = line.ReadLine();
                    if (result.Contains("p />"))
                    {
                        result = result.Replace("<p />", "</p>");
                    }
                    if (result.Contains("<p/>"))
                    {
                        result = result.Replace("<p/>", "</p>");
                    }
                    if (result.Contains("<br>"))
                    {
                        result = result.Replace("<br>", "<br />");
                    }
                    updatedHtml += result;
                }
            }

            // Update image tags
            int startIndex = 0;
            // Each "<img" up to its next ">" is made self-closing by inserting " /" before the
            // ">". For example, <img src="a.png"> becomes <img src="a.png" />. Replace rewrites
            // every identical copy of the tag at once.
            while ((startIndex = updatedHtml.IndexOf("<img", startIndex)) != -1)
            {
                int endIndex = updatedHtml.IndexOf(">", startIndex);
                // An unterminated "<img" ends the scan and leaves the rest as it is.
                if (endIndex == -1)
                {
                    break;
                }
                if (endIndex != -1)
                {
                    string tag = updatedHtml.Substring(startIndex, endIndex - startIndex + 1);
                    if (!tag.EndsWith("/>"))
                    {
                        string updatedTag = tag.Insert(tag.Length - 1, " /");
                        updatedHtml = updatedHtml.Replace(tag, updatedTag);
                    }
                }
                startIndex = endIndex + 1;
            }

            return updatedHtml;
        }

        /// <summary>
        /// Wraps at the last space before maxLineLength, trimming the spaces around each break. For
        /// example, "aaa bbb ccc" with a limit of 5 becomes "aaa", "bbb", "ccc". AppendLine adds a
        /// newline after every piece, including the last, while input that is already short enough
        /// is returned without a trailing newline.
        /// </summary>
        private static string AddLineBreaks(string input, int maxLineLength)
        {
            // Check if the input string is null or empty
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Check if the input string length is less than or equal to the maxLineLength
            if (input.Length <= maxLineLength)
            {
                return input;
            }

            // Iterate over the input string and add line breaks at appropriate positions
            StringBuilder formattedString = new StringBuilder();
            string remainingString = input;
            while (remainingString.Length > maxLineLength)
            {
                // This finds the largest index of a space below the limit, or 0 when there is
                // none. A space at index 0 is therefore treated as no space.
                int spaceIndex = remainingString.Select((c, index) => c == ' ' ? index : -1).Where(index => index != -1 && index < maxLineLength).DefaultIfEmpty(0).Max();

                // Fall back to a fixed break position when no usable space is found
                if (spaceIndex == 0 || spaceIndex > maxLineLength)
                {
                    // With no space in range, the break falls at 40, or at maxLineLength when
                    // that is smaller. If the limit is above 40, lines can end up shorter than it.
                    spaceIndex = Math.Min(40, maxLineLength);
                }

                formattedString.AppendLine(remainingString.Substring(0, spaceIndex).TrimEnd());
                remainingString = remainingString.Substring(spaceIndex).TrimStart();
            }
            formattedString.AppendLine(remainingString);

            return formattedString.ToString();
        }

        #endregion
    }
}
