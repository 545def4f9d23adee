/*
 * Builds a PDF of small sample stickers from a list of sticker records and returns the PDF's file
 * name. For each record it shortens the name, renders a Code 128 barcode, and round-trips the
 * image through a temp file to get its bytes. It then builds one HTML block whose layout depends
 * on the configured Server:UrlHost. The blocks are inserted into an HTML template, which is saved
 * under Storage/Temp and converted by the external tool that ExecuteMakePdf launches. The
 * resulting PDF is moved to Storage/Stickers. All paths are relative, so the process working
 * directory must contain the Storage tree.
 */
using System;
using BarcodeLib;
using System.IO;
using HtmlAgilityPack;
using System.Drawing;
using System.Collections.Generic;
using Kernel.Domain.DTO.Configuration.Sticker;
using System.Linq;
using Microsoft.Extensions.Configuration;
using System.Diagnostics;
using System.Net;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;

namespace Kernel.Domain.Services
{
    public class StickerService : IStickerService
    {
        /// <summary>
        /// Supplies Server:UrlHost, which picks the sticker layout, and Externals:wkhtmltopdf, the
        /// executable that ExecuteMakePdf starts.
        /// </summary>
        private readonly IConfiguration _config;

        public StickerService(IConfiguration config)
        {
            _config = config;
        }

        public string makeSticker25mmX55mm(List<Sticker25X55InfoViewModel> stickers, string template = "Label_Template.html")
        {

            // Checks the template before any barcode or temp file is made, so a missing template
            // fails without leaving files behind.
            if (!File.Exists(Path.Combine("Storage", "Templates", "Label", template)))
            {
                throw new FileNotFoundException();
            }

            try
            {
                var countLoop = 0;
                // Accumulates every sticker's nodes so they are appended to the template in one
                // call after the loop.
                var collectionNodes = new HtmlNodeCollection(null);
                foreach (var sticker in stickers)
                {
                    string[] Orgname = sticker.name.Split(' ');
                    // Only names of 1 to 10 space-separated words are shortened, and longer names
                    // are kept unchanged. The first three words stay whole and later words become
                    // their initial plus a period. For example, "Ana Maria de la Cruz" becomes
                    // "Ana Maria de l. C.". Empty words from repeated spaces are dropped only
                    // after the third position.
                    if (Orgname.Length > 0 && Orgname.Length <= 10)
                    {
                        List<string> NewName = new List<string>();
                        for (int i = 0; i < Orgname.Length; i++)
                        {
                            if (i < 3) { NewName.Add(Orgname[i]); }

                            else if (!string.IsNullOrEmpty(Orgname[i]))
                            {
                                NewName.Add(Orgname[i][0].ToString() + ".");
                            }
                        }
                        sticker.name = String.Join(" ", NewName);
                    }
                    Barcode barcode = new Barcode();

                    Image img;
                    img = barcode.Encode(TYPE.CODE128, sticker.codebar, Color.Black, Color.White, 500, 150);

                    barcode.IncludeLabel = true;
                    barcode.Alignment = AlignmentPositions.CENTER;

                    string barcode_name = "";
                    // Writes the barcode image to Storage/Temp with the "codigo_" prefix, then
                    // reads it back as bytes for the base64 data URI below. The temp file is
                    // deleted once the node is built.
                    barcode_name = fromFileUtility.loadImageTwo(img, "codigo_", new[] { "Storage", "Temp" }, new[] { "jpg", "png" });
                    var image_bytes = fromFileUtility.getImage(new[] { "Storage", "Temp", barcode_name });

                    // Inserts a page break before every sticker except the first, so each sticker
                    // prints on its own page.
                    if (countLoop > 0)
                    {
                        collectionNodes.Add(HtmlNode.CreateNode("<div class='page_break'></div>"));
                    }
                    // The first configured host gets a bold name. The second host gets a shorter
                    // 0.9cm barcode. Any other value falls through to the plain layout with a
                    // 1.2cm barcode. In all three layouts, every field passes through HtmlText,
                    // and the page row is added only when page is non-empty.
                    if (_config["Server:UrlHost"] == "https://lab-one.vendor.example")
                    {
                        collectionNodes.Add(HtmlNode.CreateNode("<div style='padding-top: 7px;text-align: center;'>" +
                            "<div> <b style='float: left; font-size: 10px;'>" + HtmlText(sticker.name) + "</b><span style='float: right;'>" + HtmlText(sticker.date) + "</span> <br /> </div>" +
                            "<div> <span style='float: left; font-size: 10px;'><b style='font-size: 12px;'>" + HtmlText(sticker.nim) + "</b></span><span style='float: right;'><b>" + HtmlText(sticker.branch_name) + "</b></span> <br /> </div>" +
                            "<div style='margin-top: 4px;'> <span style='float: left;'>" + HtmlText(sticker.gender) + "/" + HtmlText(sticker.age) + " - " + HtmlText(sticker.birthday) + "</span> <span style='float: right;'>" + HtmlText(sticker.transport) + "</span> <br /> </div>" +
                            "<div> <img src='data:image/png;base64," + Convert.ToBase64String(image_bytes) + "'  style='width: 5cm;height: 1.2cm; padding: .03cm 0cm;' /> <br /> </div>" +
                            "<div> <span style='float: left;'>" + HtmlText(sticker.exam_name) + "</span> <span style='float: right;'>" + HtmlText(sticker.section_name) + "</span> </div>" +
                            (string.IsNullOrEmpty(sticker.page) ? "" : "<br> <div> <span style='float: left;'>" + HtmlText(sticker.page) + "</span></div>") +
                            "</div>"));
                    }
                    else if (_config["Server:UrlHost"] == "https://lab-two.vendor.example")
                    {
                        collectionNodes.Add(HtmlNode.CreateNode("<div style='padding-top: 7px;text-align: center;'>" +
                            "<div> <span style='float: left;'>" + HtmlText(sticker.name) + "</span><span style='float: right;'>" + HtmlText(sticker.date) + "</span> <br /> </div>" +
                            "<div> <span style='float: left; font-size: 10px;'><b style='font-size: 12px;'>" + HtmlText(sticker.nim) + "</b></span><span style='float: right;'><b>" + HtmlText(sticker.branch_name) + "</b></span> <br /> </div>" +
                            "<div style='margin-top: 4px;'> <span style='float: left;'>" + HtmlText(sticker.gender) + "/" + HtmlText(sticker.age) + " - " + HtmlText(sticker.birthday) + "</span> <span style='float: right;'>" + HtmlText(sticker.transport) + "</span> <br /> </div>" +
                            "<div> <img src='data:image/png;base64," + Convert.ToBase64String(image_bytes) + "'  style='width: 5cm;height: 0.9cm; padding: .03cm 0cm;' /> <br /> </div>" +
                            "<div> <span style='float: left;'>" + HtmlText(sticker.exam_name) + "</span> <span style='float: right;'>" + HtmlText(sticker.section_name) + "</span> </div>" +
                            (string.IsNullOrEmpty(sticker.page) ? "" : "<br> <div> <span style='float: left;'>" + HtmlText(sticker.page) + "</span></div>") +
                            "</div>"));
                    }
                    else
                    {
                        collectionNodes.Add(HtmlNode.CreateNode("<div style='padding-top: 7px;text-align: center;'>" +
                            "<div> <span style='float: left;'>" + HtmlText(sticker.name) + "</span><span style='float: right;'>" + HtmlText(sticker.date) + "</span> <br /> </div>" +
                            "<div> <span style='float: left; font-size: 10px;'><b style='font-size: 12px;'>" + HtmlText(sticker.nim) + "</b></span><span style='float: right;'><b>" + HtmlText(sticker.branch_name) + "</b></span> <br /> </div>" +
                            "<div style='margin-top: 4px;'> <span style='float: left;'>" + HtmlText(sticker.gender) + "/" + HtmlText(sticker.age) + " - " + HtmlText(sticker.birthday) + "</span> <span style='float: right;'>" + HtmlText(sticker.transport) + "</span> <br /> </div>" +
                            "<div> <img src='data:image/png;base64," + Convert.ToBase64String(image_bytes) + "'  style='width: 5cm;height: 1.2cm; padding: .03cm 0cm;' /> <br /> </div>" +
                            "<div> <span style='float: left;'>" + HtmlText(sticker.exam_name) + "</span> <span style='float: right;'>" + HtmlText(sticker.section_name) + "</span> </div>" +
                            (string.IsNullOrEmpty(sticker.page) ? "" : "<br> <div> <span style='float: left;'>" + HtmlText(sticker.page) + "</span></div>") +
                            "</div>"));
                    }
                    var rootbarcode = new List<string> { "Storage", "Temp" };
                    rootbarcode.Add(barcode_name);
                    File.Delete(Path.Combine(rootbarcode.ToArray()));
                    countLoop++;
                }
                HtmlDocument label_template = new HtmlDocument();
                label_template.Load(Path.Combine("Storage", "Templates", "Label", template));
                // Appends to the first element whose class attribute contains the substring
                // label-body. If the template has no such element, SelectSingleNode returns null
                // and this line throws.
                label_template.DocumentNode.SelectSingleNode("//*[contains(@class, 'label-body')]").AppendChildren(collectionNodes);

                var root = new[] { "Storage", "Temp" };
                var nameFile = "";
                // Ticks divided by 10000 gives milliseconds since year 1. For example,
                // 638000000000000000 ticks gives etiqueta_63800000000000. The same base name is
                // shared by the .html and .pdf files.
                nameFile = "etiqueta_" + (DateTime.Now.Ticks / 10000).ToString();
                List<string> routeTemplate = root.ToList();
                routeTemplate.Add(nameFile + ".html");
                var fileName = Path.Combine(routeTemplate.ToArray());
                label_template.Save(fileName);
                // Must run after the HTML is saved, because the converter reads nameFile.html from
                // Storage/Temp and writes nameFile.pdf beside it.
                ExecuteMakePdf(nameFile);
                File.Delete(fileName);

                var pdfDir = Path.Combine("Storage", "Temp", nameFile + ".pdf");
                var outputFile = Path.Combine("Storage", "Stickers", nameFile + ".pdf");
                // Only the bare file name is returned, so callers must resolve it against
                // Storage/Stickers.
                File.Move(pdfDir, outputFile);
                return nameFile + ".pdf";
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the configured HTML-to-PDF executable on name.html inside Storage/Temp and blocks
        /// until it finishes. An exception signals failure.
        /// </summary>
        private void ExecuteMakePdf(string name)
        {

            ProcessStartInfo p = new ProcessStartInfo(_config["Externals:wkhtmltopdf"]);

            p.UseShellExecute = false;
            // The arguments use bare file names, so the working directory must be the temp folder
            // where the HTML was saved.
            p.WorkingDirectory = Path.GetFullPath(Path.Combine("Storage", "Temp"));
            // Zero margins and a 4.8cm by 2.6cm page size make each page-break-separated sticker
            // block fill one label.
            p.Arguments = @"--margin-top 0 --margin-bottom 0 --margin-left 0 --margin-right 0 --enable-local-file-access --page-height 2.6cm --page-width 4.8cm " + name + ".html " + name + ".pdf";

            using (Process process = Process.Start(p))
            {
                // Waits up to 99999 ms. If the process is still running then, reading ExitCode
                // throws InvalidOperationException.
                process.WaitForExit(99999);
                if (process.ExitCode != 0)
                {
                    throw new Exception("Fallo PDF");
                }
            }
        }

        /// <summary>
        /// Converts any value with ToString and HTML-encodes it, so record text cannot inject
        /// markup into the sticker. A null value encodes to null, which string concatenation
        /// renders as nothing.
        /// </summary>
        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(value?.ToString());
        }

        /// <summary>
        /// A single static instance is shared by all StickerService objects for the temp image
        /// write and read.
        /// </summary>
        private static Kernel.Domain.Utilities.IFromFileUtility fromFileUtility = new Kernel.Domain.Utilities.IFromFileUtility();
    }
}
