/*
 * Draws the sanitary footer of a results PDF into one 120-unit-high template placed near the
 * bottom of the current page. The configured host decides where the template sits and, inside it,
 * where the signature, the arrow images and their captions go. Flags on the model turn on two
 * parts: the responsible person's signature image and caption, and the out-of-range legend.
 * Everything is drawn into the template after it is placed, which works because iTextSharp writes
 * template content when the writer closes.
 */
using System.Drawing;
using Kernel.Domain.Constants;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using CodingSeb.ExpressionEvaluator;
using Microsoft.Extensions.Configuration;
using System.IO;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Hosting;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {
        void PrintFooterDocumentSanitary(FooterPrintResultsModel model, iTextSharp.text.Document _document, iTextSharp.text.pdf.PdfWriter _writer)
        {
            // Host comparisons below are exact, case-sensitive string matches, so a value with a
            // trailing slash or other casing falls to the default layouts. A missing key gives
            // null and ToString then throws.
            var server = _config["Server:UrlHost"].ToString();

            iTextSharp.text.pdf.BaseFont helvetica = iTextSharp.text.pdf.BaseFont.CreateFont("Helvetica-Bold", "Cp1252", true);
            // DirectContent draws over the page's flowing content, so the footer does not move
            // with the body text.
            iTextSharp.text.pdf.PdfContentByte contentByte = _writer.DirectContent;




            // The switch assigns this in every case, including default, so it is never null below.
            iTextSharp.text.pdf.PdfTemplate footerTemplate = null;

            // Each case builds a template as wide as the page and 120 high, then places its origin
            // at an x offset and at the bottom margin line, GetBottom(margin) being page bottom
            // plus margin. For example, with a bottom margin of 36 the first case puts the origin
            // at (150, 61), and a signature set at (270, 40) inside the template lands at page
            // point (420, 101).
            switch (server)
            {
                case "https://client-a.example":
                    footerTemplate = contentByte.CreateTemplate(_document.PageSize.Width, 120);
                    contentByte.AddTemplate(footerTemplate, 150, _writer.PageSize.GetBottom(_document.BottomMargin) + 25);
                    break;
                case "https://client-b.example":
                    footerTemplate = contentByte.CreateTemplate(_document.PageSize.Width, 120);
                    contentByte.AddTemplate(footerTemplate, 150, _writer.PageSize.GetBottom(_document.BottomMargin));
                    break;
                case "https://client-c.example":
                    footerTemplate = contentByte.CreateTemplate(_document.PageSize.Width, 120);
                    contentByte.AddTemplate(footerTemplate, 5, _writer.PageSize.GetBottom(_document.BottomMargin) + 0);
                    break;
                case "https://client-d.example":
                    footerTemplate = contentByte.CreateTemplate(_document.PageSize.Width, 120);
                    contentByte.AddTemplate(footerTemplate, 150, _writer.PageSize.GetBottom(_document.BottomMargin) - 0);
                    break;
                default:
                    footerTemplate = contentByte.CreateTemplate(_document.PageSize.Width, 120);
                    contentByte.AddTemplate(footerTemplate, 150, _writer.PageSize.GetBottom(_document.BottomMargin));
                    break;
            }
            // The signature image and its caption use the same flag but are drawn in separate
            // blocks, so a missing image file still leaves the caption printed.
            if (model.IsPrintFirmResponsibleSanitary)
            {
                // The path is resolved against the process's current directory, not the web root.
                // A null RouteFirm yields the Firmas folder itself, which File.Exists reports as
                // false, so nothing is drawn.
                var filePathImg = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Branches", "Firmas", model.RouteFirm ?? string.Empty }));

                if (File.Exists(filePathImg))
                {

                    var image = iTextSharp.text.Image.GetInstance(filePathImg);
                    if (server == "https://client-d.example")
                    {
                        // ScaleToFit keeps the aspect ratio, shrinking or growing the image to fit
                        // inside the given box.
                        image.ScaleToFit(100f, 90f);
                        image.SetAbsolutePosition(270f, 25f);
                    }
                    else
                    {
                        image.ScaleToFit(130f, 150f);
                        image.SetAbsolutePosition(270f, 40f);
                    }

                    image.Alignment = iTextSharp.text.Image.ALIGN_RIGHT;

                    footerTemplate.AddImage(image);
                }
            }


            if (model.IsShowAlertResult)
            {

                // Unlike the signature, these two legend images are loaded without an existence
                // check, so both files must be present under Storage/Images/Results when the alert
                // flag is set.
                var imagePatoArribaPath = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Results", "arrow_up_bg.png" }));
                var imageArribaPato = iTextSharp.text.Image.GetInstance(imagePatoArribaPath);
                // ScalePercent(21) draws the image at 21% of its native size.
                imageArribaPato.ScalePercent(21f);

                if(server == "https://client-e.example")
                {
                    imageArribaPato.SetAbsolutePosition(250, 8);
                }
                else
                if (server == "https://client-a.example")
                {
                    imageArribaPato.SetAbsolutePosition(0, 4);
                }
                else
                if (server == "https://client-c.example")
                {
                    imageArribaPato.SetAbsolutePosition(0, 4);
                }
                else
                {
                    imageArribaPato.SetAbsolutePosition(0, 8);
                }

                imageArribaPato.Alignment = iTextSharp.text.Image.ALIGN_LEFT;

                footerTemplate.AddImage(imageArribaPato);

                var imagePatoDownPath = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Results", "arrow_down-bg.png" }));
                var imageAbajoPato = iTextSharp.text.Image.GetInstance(imagePatoDownPath);
                // In every host branch the down arrow sits 10 units to the right of the up arrow
                // at the same height.
                imageAbajoPato.ScalePercent(21f);

                if (server == "https://client-e.example")
                {
                    imageAbajoPato.SetAbsolutePosition(260, 8);
                }
                else
                    if (server == "https://client-a.example")
                {
                    imageAbajoPato.SetAbsolutePosition(10, 4);
                }
                else
                    if (server == "https://client-c.example")
                {
                    imageAbajoPato.SetAbsolutePosition(10, 4);
                }
                else
                {
                    imageAbajoPato.SetAbsolutePosition(10, 8);
                }
                

                imageAbajoPato.Alignment = iTextSharp.text.Image.ALIGN_RIGHT;

                footerTemplate.AddImage(imageAbajoPato);

            }
            // Texto de la alerta pato
            if (model.IsShowAlertResult)
            {
                // This text is added after the arrow images, so it is painted on top of them. Its
                // x matches the up arrow's x in each host branch.
                if (server == "https://client-e.example")
                {
                    // PDF text operators must sit between BeginText and EndText, and the font has
                    // to be set before ShowTextAligned or the text cannot be drawn.
                    footerTemplate.BeginText();
                    footerTemplate.SetFontAndSize(helvetica, 7);

                    footerTemplate.ShowTextAligned(iTextSharp.text.Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 250, 10, 0); //la columna la ubica de izquierda a derecha y renglon de abajo hacia arriba
                    footerTemplate.EndText();
                }
                else 
                if (server == "https://client-a.example")
                {
                    footerTemplate.BeginText();
                    footerTemplate.SetFontAndSize(helvetica, 7);

                    footerTemplate.ShowTextAligned(iTextSharp.text.Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 0, 6, 0); //la columna la ubica de izquierda a derecha y renglon de abajo hacia arriba
                    footerTemplate.EndText();
                }
                else
                if (server == "https://client-c.example")
                {
                    footerTemplate.BeginText();
                    footerTemplate.SetFontAndSize(helvetica, 7);

                    footerTemplate.ShowTextAligned(iTextSharp.text.Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 0, 6, 0); //la columna la ubica de izquierda a derecha y renglon de abajo hacia arriba
                    footerTemplate.EndText();
                }
                else
                {
                    footerTemplate.BeginText();
                    footerTemplate.SetFontAndSize(helvetica, 7);

                    footerTemplate.ShowTextAligned(iTextSharp.text.Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 0, 10, 0); //la columna la ubica de izquierda a derecha y renglon de abajo hacia arriba
                    footerTemplate.EndText();
                }
            }
            // Texto de la  firma 
            if (model.IsPrintFirmResponsibleSanitary)
            {

                // One text object holds all three caption lines, each centred on x = 330 and
                // stacked downward by their y values.
                footerTemplate.BeginText();
                footerTemplate.SetFontAndSize(helvetica, 7);

                if (server == "https://client-d.example")
                {
                    footerTemplate.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, "RESPONSABLE SANITARIO", 330, 20, 0); 
                    footerTemplate.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, model.NameResponsibleSanitary == null ? "" : model.NameResponsibleSanitary, 330, 10, 0);
                    // A null certificate concatenates as an empty string, so only the label
                    // prints.
                    footerTemplate.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, "CEDULA PROFESIONAL:" + model.CertificateResponsibleSanitary, 330, 0, 0);
                }
                else
                {
                    footerTemplate.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, "RESPONSABLE SANITARIO", 330, 31, 0); //la columna la ubica de izquierda a derecha y renglon de abajo hacia arriba
                    footerTemplate.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, model.NameResponsibleSanitary == null ? "" : model.NameResponsibleSanitary, 330, 19, 0); //la columna la ubica de izquierda a derecha y renglon de abajo hacia arriba
                    footerTemplate.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, "CEDULA PROFESIONAL:" + model.CertificateResponsibleSanitary, 330, 6, 0); //la columna la ubica de izquierda a derecha y renglon de abajo hacia arriba
                }

                footerTemplate.EndText();
            }

        }

        /// <summary>
        /// Being static, one instance is shared by every PrintResultService and every thread that
        /// uses it.
        /// </summary>
        private static IFromFileUtility fromFileUtility = new IFromFileUtility();


    }
}
