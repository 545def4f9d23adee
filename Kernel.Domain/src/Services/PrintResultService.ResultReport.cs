/*
 * Renders the captured results of one work order into a letter-size PDF with iTextSharp, saves it
 * under Storage/Temp, and can hand it with extra documents to CreateMergedPdf. MakeResult2 loads
 * the work order and gets printable profiles and standalone exams from GetListCapturesPrintNew.
 * The configured host URL then chooses the margins, the page-event class that draws every page
 * header, and where the footer sits. Each exam becomes its own five-column table (name, result,
 * arrow, unit, range) that is added to the document before the next exam starts, with page breaks
 * driven by print_new_page. While the body is built, is_alertResult and two file lists collect
 * state that later decides the footer legend and whether a merged PDF name is returned. The writer
 * and page event must exist before Open, and the footer template is filled before Close.
 */
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.Micro;
using Kernel.Entities.Configuration;
using Kernel.Domain.DTO.Configuration;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.html.simpleparser;
using iTextSharp.tool.xml;
using Kernel.Domain.Utilities;
using Microsoft.Extensions.Configuration;
using HtmlAgilityPack;
using QRCoder;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Data;

using ClosedXML.Excel;
using Kernel.Entities.Configuration.Micro;
using Kernel.Domain.Exceptions;
using Kernel.Domain.DTO.Configuration.Results;
using ClosedXML.Excel.Drawings;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {
        /// <summary>
        /// Builds the results PDF for the work order with this NIM and returns the file name under
        /// Storage/Temp. The order of output is: profiles with their exams, then standalone exams,
        /// then the work order's global comment, then a footer on the last page. When imaging
        /// documents or file-type analyte results exist, they are merged into a second PDF, and
        /// that file's name is returned instead. is_printed turns the background on; letter == true
        /// turns it off again for printed copies. ban and is_printed are also passed through to
        /// GetListCapturesPrintNew.
        /// </summary>
        public async Task<string> MakeResult2(string nim, int ban, bool is_printed, bool? letter = false)
        {
            // Set to true by any analyte whose alert is "warning" or "danger", in either the
            // profile pass or the standalone pass. It is read only after the whole body is
            // written, where it decides whether the footer gets the two arrow images and the
            // out-of-range legend. A single flagged result anywhere in the report adds the legend
            // to the last page.
            var is_alertResult = false;
            // The configured host picks the layout; charts come from the chart server, as in PaintResultsInPdf.
            string serverUlr = _config["Server:UrlHost"].ToString();
            // Base address for every chart image. Each request appends
            // "/chart?width=650&height=300&c=" and the url_chart value of the analyte or curve
            // point. iTextSharp fetches the image while the table is being built, so a chart
            // server that cannot be reached makes Image.GetInstance throw and stops the report.
            string urlChartServer = _config["Server:ChartServer"].ToString();
            // Filled from the capture result and handed both to the header config and to the
            // page-event constructor, so the header can show it on every page.
            string firstImpresion = "";
            // Collects the result value of every analyte marked is_file, in the order the analytes
            // are printed. The imaging document names gathered in _testResults are appended to it
            // at the end. A non-empty list, or any imaging document, switches the return value to
            // the merged PDF's name.
            List<string> documentsAnalytesFiles = new List<string>();

            // Branch, patient, company and income type are loaded together with the order. The
            // header config, the logo, background and signature paths, and the footer's
            // sanitary-responsible text all read them after further queries have run on the same
            // context. Only the first order with this NIM is used.
            var _work_order = await _context.WorkOrder
            .Where(x => x.nim == nim)
            .Include(x => x.branch)
            .Include(x => x.patient)
            .Include(x => x.company)
            .Include(x => x.IncomeType)
            .FirstOrDefaultAsync();
            // An unknown NIM stops here, before any file is created under Storage/Temp.
            if (_work_order == null )
            {
                throw new KernelNotFoundException($"La admisión con el siguiente NIM: {nim}, no existe");
            }


            // Only the first doctor row of the order is taken. With none, the header prints "A
            // QUIEN CORRESPONDA" in place of a doctor name.
            var _list_doctors = await _context.WorkOrderDoctors.Where(x => x.id_work_order == _work_order.id_work_order).Include(x => x.Doctor).FirstOrDefaultAsync();
            // Filled inside the path expression below. At the end it is reused both as the base
            // PDF name handed to CreateMergedPdf and as the default return value.
            string _name_document = "";

            // The base name is the NIM plus the current time in milliseconds counted from year one
            // (Ticks divided by 10,000). Example: NIM "A100" at 638,000,000,000,000,000 ticks
            // gives "A100_resultados_63800000000000", so the file is
            // Storage/Temp/A100_resultados_63800000000000.pdf. GetFullPath resolves that path
            // against the process working directory.
            var _string_route = Path.GetFullPath(Path.Combine(new string[2] { "Storage", "Temp" }.Append((_name_document = ($"{nim}_resultados_{DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond}")) + ".pdf").ToArray()));
            // Null and empty branch file names are both turned into "", so the Path.Combine calls
            // below never receive null, which would make them throw.
            var _logo = _work_order.branch.logo != "" && _work_order.branch.logo != null ? _work_order.branch.logo : "";
            var _routeFirm = _work_order.branch.image_firm != "" && _work_order.branch.image_firm != null ? _work_order.branch.image_firm : "";
            var _background_image = _work_order.branch.background_image != "" && _work_order.branch.background_image != null ? _work_order.branch.background_image : "";
            // With an empty background or logo name, Path.Combine drops the zero-length segment,
            // and the path then points at the folder itself rather than at an image file.
            var _imgWaterMark = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Branches", "Background", _background_image }));
            var _imgLogo = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Branches", "Logos", _logo }));

            //** Datos para el reporte */
            var _testResults = await GetListCapturesPrintNew(_work_order.id_work_order, _work_order.id_patient == null ? 0 : (int)_work_order.id_patient, _work_order.patient != null ? _work_order.patient.birthday : DateTime.Now, _work_order.patient == null ? 0 : _work_order.patient.id_gender.GetValueOrDefault(), is_printed, ban, null);
            firstImpresion = _testResults.FirstImpresion;
            //*** configuraciones para el encabezado principal*/
            var view_data_branch = false;
            var is_printed_firm_responsible_sanitary = true;

            // The hosts are referred to below by the order of their cases in this switch, first to
            // sixth. Only the third host turns off the sanitary-responsible block. The fourth
            // host, the sixth host and any unlisted host show branch data; the others hide it.
            switch (serverUlr)
            {
                case "https://site-one.example":
                    view_data_branch = false;
                    is_printed_firm_responsible_sanitary = true;
                    break;
                case "https://site-two.example":
                    view_data_branch = false;
                    is_printed_firm_responsible_sanitary = true;
                    break;
                case "https://site-three.example":
                    view_data_branch = false;
                    is_printed_firm_responsible_sanitary = false;
                    break;
                case "https://site-four.example":
                    view_data_branch = true;
                    is_printed_firm_responsible_sanitary = true;
                    break;
                case "https://site-five.example":
                    view_data_branch = false;
                    is_printed_firm_responsible_sanitary = true;
                    break;
                case "https://site-six.example":
                    view_data_branch = true;
                    is_printed_firm_responsible_sanitary = true;
                    break;
                default:
                    view_data_branch = true;
                    is_printed_firm_responsible_sanitary = true;
                    break;
            }

            // show_background is true only when is_printed is true and letter is not true. Traced:
            // is_printed false gives false; is_printed true with letter true gives false;
            // is_printed true with letter false or null gives true. Gender 1 prints FEM and any
            // other value, null included, prints MASC. Both dates use the current culture's
            // general short format.
            ConfigHeaderPrintResults _configHeaderPrintResults = new ConfigHeaderPrintResults()
            {
                show_background = (is_printed && letter == true) ? false : is_printed,
                _waterMark = _imgWaterMark,
                _logo = _imgLogo,
                _first_impresion = firstImpresion,
                _name_branch = _work_order.branch.name,
                _address_branch = _work_order.branch.address,
                _telephone_branch = _work_order.branch.number_phone,
                view_data_branch = view_data_branch,
                view_data_patient = true,
                _name_patient = _work_order.patient == null ? "" : _work_order.patient.name + " " + _work_order.patient.paternal_surname + " " + (_work_order.patient.maternal_surname != "" && _work_order.patient.maternal_surname != null ? _work_order.patient.maternal_surname : ""),
                _age_patient = "",
                _birthday_patient = _work_order.patient != null ? _work_order.patient.birthday.ToString("yyyy-MM-dd") : DateTime.Now.ToString("yyyy-MM-dd"),
                _gender_patient = _work_order.patient == null ? "" : (_work_order.patient.id_gender == 1 ? "FEM" : "MASC"),
                _phone_patient = _work_order.patient == null ? "" : _work_order.patient.phone,
                _type_client = _work_order.IncomeType.name,
                _nim = _work_order.nim,
                _password = _work_order.password,
                _date_reception = _work_order.created_at.ToString("g"),
                _date_print = DateTime.Now.ToString("g"),
                _name_doctor = _list_doctors != null ? _list_doctors.Doctor.name : "A QUIEN CORRESPONDA"
            };

            /*=============== Creación del reporte ===============*/
            iTextSharp.text.Document _document = new iTextSharp.text.Document(iTextSharp.text.PageSize.LETTER);
            // SetMargins takes left, right, top and bottom margins in points. The large top
            // margins keep the body tables clear of the header that the page event draws. The
            // bottom margin is reused later to place the footer template, so changing a bottom
            // margin here also moves that host's footer.
            switch (serverUlr)
            {
                case "https://site-one.example":
                    _document.SetMargins(5, 5, 185, 135);
                    break;
                case "https://site-two.example":
                    _document.SetMargins(12, 12, 180, 170);
                    break;
                case "https://site-three.example":
                    _document.SetMargins(32, 5, 240, 55);
                    break;
                case "https://site-six.example":
                    _document.SetMargins(10, 5, 185, 170);
                    break;
                default:
                    _document.SetMargins(5, 5, 165, 55);
                    break;
            }

            // FileMode.Create truncates any existing file at this path, so a second request for
            // the same NIM within the same millisecond overwrites the first PDF.
            FileStream file = new FileStream(_string_route, FileMode.Create);
            // Binds the writer to the document. This has to happen before Open, and the page event
            // below is also assigned before Open, so it is in place when pages start being
            // produced.
            iTextSharp.text.pdf.PdfWriter _writer = iTextSharp.text.pdf.PdfWriter.GetInstance(_document, file);

            // Each of the six hosts gets its own page-event class, and any other host gets the
            // default class. Every class receives the header config and the first-impression
            // value; the first host's class also receives the database context.
            switch (serverUlr)
            {
                case "https://site-one.example":
                    _writer.PageEvent = new IPageHeaderPrintResultTorrerel(_context, _config, _configHeaderPrintResults, firstImpresion);
                    break;
                case "https://site-four.example":
                    _writer.PageEvent = new IPageHeaderPrintResultDna(_config, _configHeaderPrintResults, firstImpresion);
                    break;
                case "https://site-two.example":
                    _writer.PageEvent = new IPageHeaderPrintResultJalviBex(_config, _configHeaderPrintResults, firstImpresion);
                    break;
                case "https://site-three.example":
                    _writer.PageEvent = new IPageHeaderPrintResultPelnovia(_config, _configHeaderPrintResults, firstImpresion);
                    break;
                case "https://site-five.example":
                    _writer.PageEvent = new IPageHeaderPrintResultGarlenor(_config, _configHeaderPrintResults, firstImpresion);
                    break;
                case "https://site-six.example":
                    _writer.PageEvent = new IPageHeaderPrintResultCydenor(_config, _configHeaderPrintResults, firstImpresion);
                    break;
                default:
                    _writer.PageEvent = new IPageHeaderPrintResult(_config, _configHeaderPrintResults, firstImpresion);
                    break;
            }

            // From here on, every _document.Add call lays content onto pages between the margins
            // set above.
            _document.Open();

            // Every body font size comes from the ConfigFontsResults configuration section.
            // float.Parse uses the current culture, so a value such as "8.5" needs a culture whose
            // decimal separator is a dot. A missing key makes float.Parse throw before any body
            // content is written.
            float tableBodyTest = float.Parse(_config["ConfigFontsResults:TableBodyTest"]);
            float tableBodyTestIsolatedMicroorganism = float.Parse(_config["ConfigFontsResults:TableBodyTestIsolatedMicroorganism"]);
            float tableBodyProfile = float.Parse(_config["ConfigFontsResults:TableBodyProfile"]);
            float tableBodyMethod = float.Parse(_config["ConfigFontsResults:TableBodyMethod"]);
            float tableBodyGroup = float.Parse(_config["ConfigFontsResults:TableBodyGroup"]);
            float tableBodyResult = float.Parse(_config["ConfigFontsResults:TableBodyResult"]);
            float tableBodyAnalyteTest = float.Parse(_config["ConfigFontsResults:TableBodyAnalyteTest"]);
            // The validation lines use a fixed 7-point size that is not read from configuration.
            float tableBodyReleaseUser = 7f;
            float tableBodyGramMorphology = float.Parse(_config["ConfigFontsResults:TableBodyGramMorphology"]);
            float tableBodyBacteriumIsolated = float.Parse(_config["ConfigFontsResults:TableBodyBacteriumIsolated"]);
            float tableBodyResultIsolatedMicroorganism = float.Parse(_config["ConfigFontsResults:TableBodyResultIsolatedMicroorganism"]);
            float tableBodyNameAntibiogram = float.Parse(_config["ConfigFontsResults:TableBodyNameAntibiogram"]);
            float tableBodyBacteriumAntibiogram = float.Parse(_config["ConfigFontsResults:TableBodyBacteriumAntibiogram"]);
            float tableBodyWordAntibiogram = float.Parse(_config["ConfigFontsResults:TableBodyWordAntibiogram"]);
            float tableBodyNameAntibiotics = float.Parse(_config["ConfigFontsResults:TableBodyNameAntibiotics"]);
            float tableBodyResultAntibiogram = float.Parse(_config["ConfigFontsResults:TableBodyResultAntibiogram"]);
            float tableBodyAnormalResult = float.Parse(_config["ConfigFontsResults:TableBodyAnormalResult"]);
            float tableBodyUnity = float.Parse(_config["ConfigFontsResults:TableBodyUnity"]);
            float tableBodyRange = float.Parse(_config["ConfigFontsResults:TableBodyRange"]);
            float tableBodyTextAlert = float.Parse(_config["ConfigFontsResults:TableBodyTextAlert"]);
            float tableBodyTextComments = float.Parse(_config["ConfigFontsResults:TableBodyTextComments"]);
            float tableBodyGlobalTextComments = float.Parse(_config["ConfigFontsResults:TableBodyGlobalTextComments"]);
            float tableBodyAlternativeMethod = float.Parse(_config["ConfigFontsResults:TableBodyAlternativeMethod"]);

            // All body fonts share the undefined family and differ only in size, style and colour.
            // The fonts up to this group are plain black RGB.
            var TableBodyTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyTest, iTextSharp.text.Font.BOLD, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyTestIsolatedMicroorganism = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyTestIsolatedMicroorganism, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyProfile = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyProfile, iTextSharp.text.Font.BOLD | iTextSharp.text.Font.UNDERLINE, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyGroup = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyGroup, iTextSharp.text.Font.BOLDITALIC, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyResult = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyResult, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyReleaseUser = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyReleaseUser, iTextSharp.text.Font.ITALIC, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyGramMorphology = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyGramMorphology, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyBacteriumIsolated = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyBacteriumIsolated, iTextSharp.text.Font.ITALIC, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyResultIsolatedMicroorganism = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyResultIsolatedMicroorganism, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyNameAntibiogram = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyNameAntibiogram, iTextSharp.text.Font.BOLD, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyBacteriumAntibiogram = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyBacteriumAntibiogram, iTextSharp.text.Font.BOLDITALIC, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyWordAntibiogram = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyWordAntibiogram, iTextSharp.text.Font.BOLD, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyNameAntibiotics = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyNameAntibiotics, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyResultAntibiogram = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyResultAntibiogram, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyAnormalResult = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyAnormalResult, iTextSharp.text.Font.BOLD, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyUnity = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyUnity, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyRange = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyRange, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyTextAlert = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyTextAlert, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0));
            var TableBodyGlobalTextComments = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyGlobalTextComments, iTextSharp.text.Font.BOLD, new iTextSharp.text.BaseColor(0, 0, 0));
            // The integer CMYKColor constructor works on a 0 to 255 scale. The black component
            // therefore makes comments (170) darker than the alternative-method text (150), which
            // is in turn darker than the method text (140).
            var TableBodyTextComments = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyTextComments, iTextSharp.text.Font.BOLDITALIC, new iTextSharp.text.pdf.CMYKColor(0, 0, 0, 170));
            var TableBodyMethod = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyMethod, iTextSharp.text.Font.NORMAL, new iTextSharp.text.pdf.CMYKColor(0, 0, 0, 140));
            var TableBodyAlternativeMethod = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyAlternativeMethod, iTextSharp.text.Font.NORMAL, new iTextSharp.text.pdf.CMYKColor(0, 0, 0, 150));

            /*====================================  INICIO CUERPO REPORTE  ======================================*/

            PdfPTable _table = new PdfPTable(new[] { 40f, 18f, 3f, 10f, 29f }) { WidthPercentage = 100, PaddingTop = 10 };
            // The relative widths 40, 18, 3, 10 and 29 add up to 100 and define the five columns
            // that every row below fills: analyte name, result, alert arrow, unit, and range or
            // alert text. Cells fill a row from left to right and wrap after five columns. Each
            // block below therefore keeps its colspans summing to five per row, for example 1+4
            // for observations and 1+2+2 for antibiotic rows.
            _table.DefaultCell.Border = 0;

            // ListProfiles is enumerated as key/value pairs. An entry with isProfile true gets a
            // heading and a validation block. Any other entry still prints its individual exams,
            // without a heading or validation block.
            foreach (var item in _testResults.ListProfiles)
            {
                ExamCapturePrint _valueProfile = item.Value;
                // _totalExams and the 1-based _counterExams let the page-break step tell the
                // entry's last exam apart from the others and find the following exam by index.
                int _totalExams = _valueProfile.individualExams.Count; //= { 1, 2, 3, ..., n Examenes }
                int _counterExams = 1;
                // The profile heading is a one-row table added to the document at once, so it is
                // laid out on its own, before the exam tables.
                if (_valueProfile.isProfile)
                {
                    // Perfil
                    _table = new PdfPTable(new[] { 40f, 18f, 3f, 10f, 29f }) { WidthPercentage = 100, PaddingTop = 10 };
                    _table.DefaultCell.Border = 0;
                    PdfPCell _cellProfile = new PdfPCell(new Phrase(new Paragraph(_valueProfile.name, TableBodyProfile))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, PaddingBottom = 5 };
                    _table.AddCell(_cellProfile);
                    _document.Add(_table);
                }

                // Exams are printed in ascending position_print order. The page-break check
                // indexes this sorted list, so the "next" exam there is the next one by
                // position_print.
                var listIndividualExamsProfile = _valueProfile.individualExams.OrderBy(x => x.position_print).ToList();

                foreach (var _examp in listIndividualExamsProfile)
                {
                    //Estudio
                    _table = new PdfPTable(new[] { 40f, 18f, 3f, 10f, 29f }) { WidthPercentage = 100, PaddingTop = 10 };
                    // A fresh table for each exam keeps that exam's rows together until the exam
                    // is finished and added to the document below.
                    _table.DefaultCell.Border = 0;

                    PdfPCell _cellName = new PdfPCell(new Phrase(new Paragraph(_examp.name, TableBodyTest))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, PaddingLeft = 5 };
                    _table.AddCell(_cellName);

                    // The method line is added only for a non-empty method. In this pass the
                    // method is printed as stored; the standalone pass upper-cases it.
                    if (_examp.method != "")
                    {
                        PdfPCell _cellMethod = new PdfPCell(new Phrase(new Paragraph("MÉTODO: " + _examp.method, TableBodyMethod))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, PaddingLeft = 5 };
                        _table.AddCell(_cellMethod);
                    }

                    // Only the second host prints the specimen name under the exam name, in the
                    // method font.
                    if (serverUlr == "https://site-two.example" && _examp.name_specimen != "")
                    {
                        PdfPCell _cellMethod = new PdfPCell(new Phrase(new Paragraph(_examp.name_specimen, TableBodyMethod))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, PaddingLeft = 5 };
                        _table.AddCell(_cellMethod);
                    }


                    // Imaging exams without analyte configuration show "CAPTURADO" followed by
                    // their images or interpretation. Every other exam, including imaging exams
                    // that do have analyte configuration, goes through the analyte rows.
                    if ((!_examp.enable_config_analyte && _examp.is_imagenology))
                    {
                        PdfPCell _cellSpace = new PdfPCell(new Phrase(new Paragraph("", TableBodyResult))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT };
                        _table.AddCell(_cellSpace);
                        // A blank name cell plus this cell spanning four columns make one full
                        // row. The negative top padding lifts the word towards the exam name.
                        PdfPCell _cellImagenologyOut = new PdfPCell(new Phrase(new Paragraph("CAPTURADO", TableBodyResult))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 4, PaddingTop = -10 };
                        _table.AddCell(_cellImagenologyOut);

                        // Without imaging details, only the "CAPTURADO" row is printed and nothing
                        // is queued for merging.
                        if (_examp.examImagenology != null)
                        {
                            // Each entry is handed to Image.GetInstance, scaled to 8 percent, and
                            // added as an inline chunk offset by 5 and 5 points with leading
                            // change on. All the images share one paragraph in a single full-width
                            // cell and wrap across lines.
                            if (_examp.examImagenology.list_images_imagenology != null && _examp.examImagenology.list_images_imagenology.Count > 0)
                            {
                                var _paragraph = new Paragraph();
                                foreach (var item2 in _examp.examImagenology.list_images_imagenology)
                                {
                                    iTextSharp.text.Image png = iTextSharp.text.Image.GetInstance(item2);
                                    png.ScalePercent(8.00f);
                                    _paragraph.Add(new Chunk(png, 5, 5, true) { });
                                }
                                _cellImagenologyOut = new PdfPCell(new Phrase(_paragraph)) { Border = 0, PaddingTop = 5f, PaddingRight = 5f, Colspan = 5 };
                                _table.AddCell(_cellImagenologyOut);
                            }

                            // Interfaced studies have their interpretation HTML rendered inline.
                            // For the other studies, name_document is queued in
                            // _testResults.ListImaaginingDocuments, and those documents are
                            // attached to the merged output at the end.
                            if (_examp.examImagenology.is_interfaced)
                            {
                                _cellImagenologyOut = new PdfPCell(new Phrase(new Paragraph("INTERPRETACIÓN", TableBodyMethod))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5 };
                                _table.AddCell(_cellImagenologyOut);


                                // The stored interpretation passes through FixHtmlTags and is
                                // wrapped in a minimal HTML document before XMLWorker parses it
                                // with the CSS below.
                                string _string_result_imagenology = FixHtmlTags(_examp.examImagenology.result_imagenology);

                                var _html_imagenology_result = @"<!DOCTYPE html> <html>
                                    <head></head>
                                    <body>
                                        " + _string_result_imagenology + @"
                                    </body>
                                </html>";

                                // The CSS sets the body text size, the size and padding of images,
                                // the ql-align-justify and ql-align-center alignment classes, the
                                // element with id cedulas and its paragraphs, and the title_study
                                // and pie classes. Stored HTML that uses these names gets these
                                // sizes and alignments.
                                var _css_html_imagenology_result = @"
                                    body{
                                        font-size: 8px;
                                    }
                                    img{
                                        text-align: center !important;
                                        padding-left: 150px !important;
                                        width: 85px;
                                        height: 85px;
                                    }
                                    .title_study{  
                                        font-size: 9px;
                                        font-weight: 600;
                                    }
                                    .ql-align-justify{
                                        text-align: justify !important;
                                        padding-top: 3pt;
                                    }
                                    .ql-align-center{
                                        text-align: center !important;
                                    }
                                    #cedulas{
                                        padding-top: 15pt;
                                        margin: 25;                                            
                                        font-size: 9px;
                                    }
                                    #cedulas > p{
                                        text-align: center !important;
                                    }
                                    .pie{  
                                        font-size: 9px;
                                        font-weight: 700;
                                        text-align: center;
                                    }
                                ";

                                PdfPCell _cellImagenology = new PdfPCell();
                                // Every parsed element goes into the same cell, and the cell's
                                // properties are simply reassigned on each pass. Border 1 is
                                // iTextSharp's top-border flag, so the interpretation block has a
                                // rule above it only.
                                foreach (var el in XMLWorkerHelper.ParseToElementList(_html_imagenology_result, _css_html_imagenology_result))
                                {
                                    _cellImagenology.AddElement(el);
                                    _cellImagenology.Border = 1;
                                    _cellImagenology.PaddingLeft = 8f;
                                    _cellImagenology.Colspan = 5;
                                    _cellImagenology.Right = 8f;
                                    _cellImagenology.Top = 25f;
                                }
                                _table.AddCell(_cellImagenology);
                            }
                            else
                            {
                                // This adds to the list held inside _testResults, which is read
                                // again after the document is closed.
                                _testResults.ListImaaginingDocuments.Add(_examp.examImagenology.name_document);
                            }

                        }
                    }
                    else
                    {
                        // Holds the group names already given a heading within this exam. It
                        // starts empty for each exam, so the same group can get a heading again in
                        // a later exam.
                        var analyteGroup = new List<string>();
                        foreach (AnalytePrint _analyte in _examp.analytes)
                        {
                            var _has_group = false;
                            iTextSharp.text.Font TableBodyAnalyteTest;
                            // The three style flags map to one font of the configured analyte
                            // size. Examples: bold and underline without italic give
                            // BOLD|UNDERLINE; italic alone gives ITALIC; underline alone gives
                            // UNDERLINE; no flags give NORMAL. Each of the eight flag combinations
                            // reaches exactly one branch.
                            if (_analyte.print_bold_font && _analyte.print_italics_font && _analyte.print_underline_font)
                            {
                                TableBodyAnalyteTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyAnalyteTest, iTextSharp.text.Font.BOLDITALIC | iTextSharp.text.Font.UNDERLINE, new iTextSharp.text.BaseColor(0, 0, 0, 255));
                            }
                            else if (_analyte.print_bold_font && _analyte.print_italics_font)
                            {
                                TableBodyAnalyteTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyAnalyteTest, iTextSharp.text.Font.BOLDITALIC, new iTextSharp.text.BaseColor(0, 0, 0, 255));
                            }
                            else if (_analyte.print_bold_font && _analyte.print_underline_font)
                            {
                                TableBodyAnalyteTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyAnalyteTest, iTextSharp.text.Font.BOLD | iTextSharp.text.Font.UNDERLINE, new iTextSharp.text.BaseColor(0, 0, 0, 255));
                            }
                            else if (_analyte.print_bold_font && !_analyte.print_italics_font && !_analyte.print_underline_font)
                            {
                                TableBodyAnalyteTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyAnalyteTest, iTextSharp.text.Font.BOLD, new iTextSharp.text.BaseColor(0, 0, 0, 255));
                            }
                            else if (_analyte.print_italics_font && _analyte.print_underline_font)
                            {
                                TableBodyAnalyteTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyAnalyteTest, iTextSharp.text.Font.ITALIC | iTextSharp.text.Font.UNDERLINE, new iTextSharp.text.BaseColor(0, 0, 0, 255));
                            }
                            else if (_analyte.print_italics_font && !_analyte.print_underline_font)
                            {
                                TableBodyAnalyteTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyAnalyteTest, iTextSharp.text.Font.ITALIC, new iTextSharp.text.BaseColor(0, 0, 0, 255));
                            }
                            else if (_analyte.print_underline_font && !_analyte.print_bold_font && !_analyte.print_italics_font)
                            {
                                TableBodyAnalyteTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyAnalyteTest, iTextSharp.text.Font.UNDERLINE, new iTextSharp.text.BaseColor(0, 0, 0, 255));
                            }
                            else
                            {
                                TableBodyAnalyteTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyAnalyteTest, iTextSharp.text.Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0, 255));
                            }
                            PdfPCell _cellGroup = new PdfPCell();
                            // alert and imgAlert start cleared for every analyte, so an arrow from
                            // one row never carries over to the next.
                            bool alert = false;
                            iTextSharp.text.Image imgAlert = null;
                            // Each grouped analyte costs one database query. A group id with no
                            // matching row leaves the analyte printed without a heading and with
                            // the ungrouped padding.
                            if (_analyte.id_analyte_group != null)
                            {
                                var _groupAnalyte = await _context.AnalyteGroups.Where(x => x.id_analyte_group == _analyte.id_analyte_group).FirstOrDefaultAsync();
                                if (_groupAnalyte != null)
                                {
                                    _has_group = true;
                                    if (analyteGroup.Count > 0)
                                    {
                                        // The check is substring-based: a group counts as already
                                        // headed when any earlier name contains the new name.
                                        // Example: once "QUIMICA SANGUINEA" is headed, a group
                                        // named "QUIMICA" gets no heading of its own. Both
                                        // branches add the name and a full-width heading row in
                                        // TableBodyGroup.
                                        List<string> _search_group = analyteGroup.Where(x => x.Contains(_groupAnalyte.name)).ToList();

                                        if (_search_group.Count == 0)
                                        {
                                            analyteGroup.Add(_groupAnalyte.name);
                                            _cellGroup = new PdfPCell(new Phrase(new Paragraph(_groupAnalyte.name, TableBodyGroup))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, PaddingTop = 7f, PaddingLeft = 5f };
                                            _table.AddCell(_cellGroup);
                                        }
                                    }
                                    else
                                    {
                                        analyteGroup.Add(_groupAnalyte.name);
                                        _cellGroup = new PdfPCell(new Phrase(new Paragraph(_groupAnalyte.name, TableBodyGroup))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, PaddingTop = 7f, PaddingLeft = 5f };
                                        _table.AddCell(_cellGroup);
                                    }
                                }
                            }

                            if (_analyte.is_required == true || _analyte.is_required == false)
                            {
                                // An analyte with an empty result prints nothing at all: no name,
                                // unit or range.
                                if (_analyte.result != "")
                                {
                                    // Curve analytes print one row per curve point: name, result,
                                    // a blank arrow column, the unit, then a cell in the range
                                    // column.
                                    if (_analyte.is_curve)
                                    {
                                        var i = 0;
                                        foreach (AnalytePrintCurve analyteCurve in _analyte.analyteCurves)
                                        {
                                            // print_format_transform 0 keeps the name as stored, 1
                                            // upper-cases it, and any other value lower-cases it;
                                            // for example "Glucosa" with 2 becomes "glucosa". An
                                            // empty name stays empty.
                                            PdfPCell _cellAnalyte = new PdfPCell(new Phrase(new Paragraph(analyteCurve.name != "" ? (_analyte.print_format_transform == 0 ? analyteCurve.name : (_analyte.print_format_transform == 1 ? analyteCurve.name.ToUpper() : analyteCurve.name.ToLower())) : "", TableBodyAnalyteTest))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, PaddingLeft = 5 };
                                            _table.AddCell(_cellAnalyte);

                                            // alert is set only in the plain-result branch, so
                                            // curve results here are printed in the normal result
                                            // font.
                                            PdfPCell _cellResult = new PdfPCell(new Phrase(new Paragraph(analyteCurve.result, alert ? TableBodyAnormalResult : TableBodyResult))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
                                            _table.AddCell(_cellResult);


                                            PdfPCell _cellSpace = new PdfPCell(new Phrase(new Paragraph("", TableBodyUnity))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT };
                                            _table.AddCell(_cellSpace);

                                            PdfPCell _cellunity = new PdfPCell(new Phrase(new Paragraph(analyteCurve.unit, TableBodyUnity))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT };
                                            _table.AddCell(_cellunity);


                                            // Only the first point's row can show the range. What
                                            // its range-column cell holds depends on whether the
                                            // range and the curve's alert texts are present. Alert
                                            // texts are joined into one cell, each followed by a
                                            // newline: ["BAJO","ALTO"] gives "BAJO\nALTO\n". When
                                            // both are present, the range closes the row, and the
                                            // alerts get a new row after a blank cell spanning
                                            // four columns.
                                            if (i == 0)
                                            {
                                                if (string.IsNullOrEmpty(analyteCurve.range) && analyteCurve.text_alerts_curve.Length == 0)
                                                {
                                                    PdfPCell _cellSpace3 = new PdfPCell(new Phrase(new Paragraph("", TableBodyRange))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
                                                    _table.AddCell(_cellSpace3);
                                                }
                                                else if (!string.IsNullOrEmpty(analyteCurve.range) && analyteCurve.text_alerts_curve.Length == 0)
                                                {
                                                    PdfPCell _cellrango = new PdfPCell(new Phrase(new Paragraph((i == 0 ? analyteCurve.range : ""), TableBodyRange))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
                                                    _table.AddCell(_cellrango);
                                                }
                                                else if (string.IsNullOrEmpty(analyteCurve.range) && analyteCurve.text_alerts_curve.Length != 0)
                                                {
                                                    string _list_text_alert = "";
                                                    foreach (string text_alert in analyteCurve.text_alerts_curve)
                                                    {
                                                        _list_text_alert += text_alert + "\n";
                                                    }
                                                    PdfPCell _cellText_alert = new PdfPCell(new Phrase(new Paragraph(_list_text_alert, TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, ExtraParagraphSpace = 2.5f };
                                                    _table.AddCell(_cellText_alert);

                                                }
                                                else if (!string.IsNullOrEmpty(analyteCurve.range) && analyteCurve.text_alerts_curve.Length != 0)
                                                {
                                                    PdfPCell _cellrango = new PdfPCell(new Phrase(new Paragraph((i == 0 ? analyteCurve.range : ""), TableBodyRange))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
                                                    _table.AddCell(_cellrango);

                                                    string _list_text_alert = "";
                                                    foreach (string text_alert in analyteCurve.text_alerts_curve)
                                                    {
                                                        _list_text_alert += text_alert + "\n";
                                                    }

                                                    PdfPCell _cellSpace21 = new PdfPCell(new Phrase(new Paragraph("", TableBodyAlternativeMethod))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 4 };
                                                    _table.AddCell(_cellSpace21);

                                                    PdfPCell _cellText_alert = new PdfPCell(new Phrase(new Paragraph(_list_text_alert, TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, ExtraParagraphSpace = 2.5f };
                                                    _table.AddCell(_cellText_alert);
                                                }
                                            }
                                            else
                                            {
                                                // Later points put their joined alert texts, which
                                                // may be an empty string, in the range column, and
                                                // that always completes their row.
                                                string _list_text_alert = "";
                                                foreach (string text_alert in analyteCurve.text_alerts_curve)
                                                {
                                                    _list_text_alert += text_alert + "\n";
                                                }
                                                PdfPCell _cellText_alert = new PdfPCell(new Phrase(new Paragraph(_list_text_alert, TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, PaddingTop = 0, ExtraParagraphSpace = 2.5f };
                                                _table.AddCell(_cellText_alert);
                                            }

                                            // A point's own chart follows its row as a full-width,
                                            // centered image scaled to 20 percent of its natural
                                            // size.
                                            if (!string.IsNullOrEmpty(analyteCurve.url_chart))
                                            {
                                                Image grafica = Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" + analyteCurve.url_chart);
                                                grafica.ScalePercent(20f);
                                                _table.AddCell(new PdfPCell(grafica) { Border = 0, Colspan = 5, HorizontalAlignment = Element.ALIGN_CENTER });
                                            }

                                            i++;
                                        }
                                        // The analyte-level chart comes after all the points,
                                        // followed by an 8-point blank spacer row.
                                        if (!string.IsNullOrEmpty(_analyte.url_chart))
                                        {
                                            Image grafica = Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" + _analyte.url_chart);
                                            grafica.ScalePercent(20f);
                                            _table.AddCell(new PdfPCell(grafica) { Border = 0, Colspan = 5, HorizontalAlignment = Element.ALIGN_CENTER });
                                        }

                                        PdfPCell _cellComment = new PdfPCell(new Phrase(new Paragraph("", TableBodyResult))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8f };
                                        _table.AddCell(_cellComment);
                                    }
                                    else if (_analyte.result != "")
                                    {
                                        // For file analytes, the result holds a file name. The
                                        // name is queued for merging, and the result cell shows
                                        // "Resultado capturado" in its place.
                                        if (_analyte.is_file)
                                        {
                                            documentsAnalytesFiles.Add(_analyte.result);
                                        }

                                        // "warning" draws arrow_down-bg.png and "danger" draws
                                        // arrow_up_bg.png, both at 20 percent. Either value
                                        // switches the result to the abnormal font and sets
                                        // is_alertResult. Any other alert value leaves the row
                                        // unflagged.
                                        switch (_analyte.alert)
                                        {
                                            case "warning":
                                                alert = true;
                                                is_alertResult = true;
                                                imgAlert = iTextSharp.text.Image.GetInstance(Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Results", "arrow_down-bg.png" })));
                                                imgAlert.ScalePercent(20f);
                                                break;
                                            case "danger":
                                                alert = true;
                                                is_alertResult = true;
                                                imgAlert = iTextSharp.text.Image.GetInstance(Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Results", "arrow_up_bg.png" })));
                                                imgAlert.ScalePercent(20f);
                                                break;
                                            default:
                                                break;

                                        }

                                        // Simple exams leave the name column blank, and every cell
                                        // of their row uses -10 top padding to pull the row up
                                        // under the exam name.
                                        if (_examp.is_simple)
                                        {
                                            PdfPCell _cellAnalyte = new PdfPCell(new Phrase(new Paragraph("", TableBodyAnalyteTest))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT };
                                            _table.AddCell(_cellAnalyte);
                                        }
                                        else
                                        {
                                            // Uses the same case transform as the curve names.
                                            // Analytes under a group heading get 7 points of left
                                            // padding instead of 5.
                                            PdfPCell _cellAnalyte = new PdfPCell(new Phrase(new Paragraph((_analyte.name != "" ? (_analyte.print_format_transform == 0 ? _analyte.name : (_analyte.print_format_transform == 1 ? _analyte.name.ToUpper() : _analyte.name.ToLower())) : ""), TableBodyAnalyteTest))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, PaddingLeft = _has_group ? 7 : 5 };
                                            _table.AddCell(_cellAnalyte);
                                        }

                                        // Observations print only the result, across the four
                                        // remaining columns, with no arrow, unit, range, note or
                                        // chart.
                                        if (_analyte.is_observation)
                                        {
                                            PdfPCell _cellResult = new PdfPCell(new Phrase(new Paragraph(_analyte.result, alert ? TableBodyAnormalResult : TableBodyResult))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, PaddingTop = _examp.is_simple ? -10 : 0, Colspan = 4 };
                                            _table.AddCell(_cellResult);
                                        }
                                        else
                                        {
                                            // Alignment 1 is Element.ALIGN_CENTER and 0 is
                                            // ALIGN_LEFT, so only the third host centers the
                                            // result.
                                            PdfPCell _cellResult = new PdfPCell(new Phrase(new Paragraph((_analyte.is_file ? "Resultado capturado" : _analyte.result), alert ? TableBodyAnormalResult : TableBodyResult))) { Border = 0, HorizontalAlignment = (serverUlr == "https://site-three.example" ? 1 : 0), PaddingTop = _examp.is_simple ? -10 : 0 };
                                            _table.AddCell(_cellResult);

                                            // The arrow column always receives a cell, either the
                                            // image or an empty phrase, so the row stays five
                                            // cells wide.
                                            if (alert)
                                            {
                                                PdfPCell _cellImgAlert = new PdfPCell(imgAlert) { HorizontalAlignment = Element.ALIGN_MIDDLE, VerticalAlignment = 0, Border = 0, PaddingTop = _examp.is_simple ? -10 : 0 };
                                                _table.AddCell(_cellImgAlert);
                                            }
                                            else
                                            {
                                                PdfPCell _cellImgAlert = new PdfPCell(new Phrase(new Paragraph("", alert ? TableBodyAnormalResult : TableBodyResult))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, PaddingTop = _examp.is_simple ? -10 : 0 };
                                                _table.AddCell(_cellImgAlert);
                                            }


                                            PdfPCell _cellUnit = new PdfPCell(new Phrase(new Paragraph(_analyte.unit, TableBodyUnity))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, PaddingTop = _examp.is_simple ? -10 : 0 };
                                            _table.AddCell(_cellUnit);

                                            // The range column follows the same four cases as the
                                            // curve rows. The difference is that text_alerts is a
                                            // list tested for null, not an array tested for
                                            // length.
                                            if (string.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts == null)
                                            {
                                                PdfPCell _cellSpace = new PdfPCell(new Phrase(new Paragraph("", TableBodyRange))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, PaddingTop = _examp.is_simple ? -10 : 0 };
                                                _table.AddCell(_cellSpace);
                                            }
                                            else if (!string.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts == null)
                                            {
                                                PdfPCell _cellrango = new PdfPCell(new Phrase(new Paragraph(_analyte.range, TableBodyRange))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, PaddingTop = _examp.is_simple ? -10 : 0 };
                                                _table.AddCell(_cellrango);
                                            }
                                            else if (string.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts != null)
                                            {
                                                // The first alert fills this row's range column, and
                                                // each further alert starts its own row after a
                                                // blank cell spanning four columns. Example:
                                                // ["A","B"] ends row one with "A" and adds a second
                                                // row holding only "B" in the range column.
                                                var h = 0;
                                                foreach (string text_alert in _analyte.text_alerts)
                                                {
                                                    if (h == 0)
                                                    {
                                                        PdfPCell _cellText_alert = new PdfPCell(new Phrase(new Paragraph(text_alert, TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, ExtraParagraphSpace = 2.5f, PaddingTop = _examp.is_simple ? -10 : 0 };
                                                        _table.AddCell(_cellText_alert);
                                                    }
                                                    else
                                                    {

                                                        PdfPCell _cellSpace = new PdfPCell(new Phrase(new Paragraph("", TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 4 };
                                                        _table.AddCell(_cellSpace);
                                                        PdfPCell _cellText_alert = new PdfPCell(new Phrase(new Paragraph(text_alert, TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, ExtraParagraphSpace = 2.5f };
                                                        _table.AddCell(_cellText_alert);
                                                    }
                                                    h++;
                                                }
                                            }
                                            else if (!string.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts != null)
                                            {
                                                // The range closes the current row, so every alert,
                                                // including the first, goes on its own row after a
                                                // four-column blank.
                                                PdfPCell _cellrango = new PdfPCell(new Phrase(new Paragraph(_analyte.range, TableBodyRange))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, PaddingTop = _examp.is_simple ? -10 : 0 };
                                                _table.AddCell(_cellrango);

                                                foreach (string text_alert in _analyte.text_alerts)
                                                {
                                                    PdfPCell _cellSpace = new PdfPCell(new Phrase(new Paragraph("", TableBodyAlternativeMethod))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 4 };
                                                    _table.AddCell(_cellSpace);
                                                    PdfPCell _cellText_alert = new PdfPCell(new Phrase(new Paragraph(text_alert, TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, ExtraParagraphSpace = 2.5f };
                                                    _table.AddCell(_cellText_alert);
                                                }
                                            }


                                            // A note row always spans five columns. On the third
                                            // host it is a "NOTA: " label, the comment over three
                                            // columns, and a blank cell. On other hosts it is
                                            // "NOTA: " plus the comment over two columns, then a
                                            // three-column blank.
                                            if (_analyte.comment != "")
                                            {
                                                if (serverUlr == "https://site-three.example")
                                                {
                                                    PdfPCell _cellSpace = new PdfPCell(new Phrase(new Paragraph("NOTA: ", TableBodyTextComments))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, PaddingLeft = 5f };
                                                    _table.AddCell(_cellSpace);
                                                    PdfPCell _cellComment = new PdfPCell(new Phrase(new Paragraph(_analyte.comment, TableBodyTextComments))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 3, PaddingLeft = 5f };
                                                    _table.AddCell(_cellComment);
                                                    PdfPCell _cellSpace2 = new PdfPCell(new Phrase(new Paragraph("", TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
                                                    _table.AddCell(_cellSpace2);
                                                }
                                                else
                                                {
                                                    PdfPCell _cellComment = new PdfPCell(new Phrase(new Paragraph("NOTA: " + _analyte.comment, TableBodyTextComments))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 2, PaddingLeft = 5f };
                                                    _table.AddCell(_cellComment);
                                                    PdfPCell _cellSpace = new PdfPCell(new Phrase(new Paragraph("", TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 3 };
                                                    _table.AddCell(_cellSpace);
                                                }

                                            }

                                            // A chart for a plain analyte follows its note as a
                                            // full-width image row.
                                            if (!string.IsNullOrEmpty(_analyte.url_chart))
                                            {
                                                Image grafica = Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" + _analyte.url_chart);
                                                grafica.ScalePercent(20f);
                                                _table.AddCell(new PdfPCell(grafica) { Border = 0, Colspan = 5, HorizontalAlignment = Element.ALIGN_CENTER });
                                            }

                                        }
                                    }
                                }
                            }
                            // Cleared after each analyte; the arrow image is loaded again for the
                            // next flagged analyte.
                            imgAlert = null;
                        }
                        // The label cell sits in the first column and spans two rows per organism.
                        // Beside it, each organism adds its name and result (two columns each),
                        // then an identification row of four columns. Example: two organisms give
                        // a rowspan of 4 and 17 points of top padding; one organism gives a
                        // rowspan of 2 and 4.5 points.
                        if (_examp.ListIsolatedMicroorganims != null)
                        {
                            var _cellMicroorganism = new PdfPCell();
                            _cellMicroorganism = new PdfPCell(new Phrase(new Paragraph("MICROORGANISMOS AISLADOS:", TableBodyTestIsolatedMicroorganism))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Rowspan = _examp.ListIsolatedMicroorganims.Count * 2, PaddingTop = _examp.ListIsolatedMicroorganims.Count > 1 ? 17f : 4.5f };
                            _table.AddCell(_cellMicroorganism);
                            foreach (ListIsolatedMicroorganism value in _examp.ListIsolatedMicroorganims)
                            {
                                _cellMicroorganism = new PdfPCell(new Phrase(new Paragraph(value.name_bacterium, TableBodyBacteriumIsolated))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 2, PaddingTop = 4.5f };
                                _table.AddCell(_cellMicroorganism);

                                _cellMicroorganism = new PdfPCell(new Phrase(new Paragraph(value.result, TableBodyResultIsolatedMicroorganism))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 2, PaddingTop = 4.5f };
                                _table.AddCell(_cellMicroorganism);

                                // The identification row is added even when the test name is
                                // empty, as a blank four-column cell, so the label's rowspan is
                                // always filled.
                                if (value.name_mic_identification_test != "")
                                {
                                    _cellMicroorganism = new PdfPCell(new Phrase(new Paragraph("Pueba de identificacón: " + value.name_mic_identification_test, TableBodyResultIsolatedMicroorganism))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 4, PaddingTop = 1.5f };
                                    _table.AddCell(_cellMicroorganism);
                                }
                                else
                                {
                                    _cellMicroorganism = new PdfPCell(new Phrase(new Paragraph("", TableBodyResultIsolatedMicroorganism))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 4, PaddingTop = 0.5f };
                                    _table.AddCell(_cellMicroorganism);
                                }

                            }

                        }
                    }
                    // An 8-point blank row ends the exam's result rows, before the antibiograms,
                    // reference values and validation line.
                    PdfPCell _cellSpaceEnd = new PdfPCell(new Phrase(new Paragraph("", TableBodyTest))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8f };
                    _table.AddCell(_cellSpaceEnd);

                    if (_examp.ListMicAntibiograms != null && _examp.ListMicAntibiograms.Count > 0)
                    {
                        foreach (ListMicAntibiogram antibiogram in _examp.ListMicAntibiograms)
                        {
                            // Each antibiogram costs two lookups, but only the bacterium name is
                            // printed. A missing bacterium prints an empty cell.
                            Bacterium name_bacterium = await _context.Bacteriums.Where(x => x.id_mic_bacterium == antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                            Antibiogram express_results_antibiogram = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();

                            var _cellAntibiogram = new PdfPCell();
                            // Adds a full-width "Antibiograma:" row, then a header row: the
                            // bacterium name in one column, and "Interpretación" and "CMI" over
                            // two columns each.
                            _cellAntibiogram = new PdfPCell(new Phrase(new Paragraph("Antibiograma: ", TableBodyWordAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5 };
                            _table.AddCell(_cellAntibiogram);

                            _cellAntibiogram = new PdfPCell(new Phrase(new Paragraph(name_bacterium == null ? "" : name_bacterium.bacterium, TableBodyBacteriumAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
                            _table.AddCell(_cellAntibiogram);

                            _cellAntibiogram = new PdfPCell(new Phrase(new Paragraph("Interpretación", TableBodyWordAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 2 };
                            _table.AddCell(_cellAntibiogram);

                            _cellAntibiogram = new PdfPCell(new Phrase(new Paragraph("CMI", TableBodyWordAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 2 };
                            _table.AddCell(_cellAntibiogram);

                            foreach (ListAntibiotics antibiotic in antibiogram.antibiotics)
                            {
                                // Antibiotics that have neither a MIC nor an interpretation are
                                // skipped. In this pass an empty MIC prints as empty; the
                                // standalone pass prints "--".
                                if (antibiotic.cim != null || antibiotic.interpretacion != null)
                                {
                                    var _cellAntibiogram2 = new PdfPCell();
                                    _cellAntibiogram = new PdfPCell(new Phrase(new Paragraph(antibiotic.antibiotic, TableBodyNameAntibiotics))) { Border = 0, HorizontalAlignment = Element.ALIGN_JUSTIFIED };
                                    _table.AddCell(_cellAntibiogram);

                                    _cellAntibiogram = new PdfPCell(new Phrase(new Paragraph(antibiotic.interpretacion, TableBodyResultAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 2 };
                                    _table.AddCell(_cellAntibiogram);

                                    _cellAntibiogram = new PdfPCell(new Phrase(new Paragraph(antibiotic.cim, TableBodyResultAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 2 };
                                    _table.AddCell(_cellAntibiogram);
                                }
                            }
                        }
                    }

                    if (_examp.ListGlobalReferenceValues != null && _examp.ListGlobalReferenceValues.Count > 0)
                    {
                        foreach (ListGlobalReferenceValue GlobalValues in _examp.ListGlobalReferenceValues)
                        {
                            // Each reference text is wrapped in a minimal HTML document with a
                            // leading line break. Here the body and paragraph styles use a 0px
                            // font size and a 50px table width; the standalone pass uses 7px and
                            // 100 percent.
                            string htmlText = "<html>\n"
                                                     + "                                <head>\n"
                                                     + "                                </head>\n"
                                                     + "                                <body style='font-size: 0px;'>\n"
                                                     + "                                    <br />" + GlobalValues.text + "</body>\n" + "                            </html>";
                            var styles = new StyleSheet();
                            styles.LoadTagStyle("p", "style", "font-size: 0px;");
                            styles.LoadTagStyle("table", "style", "width: 50px;");
                            using (StringReader sr = new StringReader(htmlText))
                            {
                                string _html = "";
                                List<string> _images = new List<string>();
                                // The reference HTML is scanned line by line. On any line containing
                                // "<img" the image tags are removed and the rest of the line is kept
                                // in the HTML. The part after the first comma of its data:image
                                // attribute is kept as base64 image bytes. Splitting on the double
                                // quote isolates attribute values, so only images whose src is in
                                // double quotes are picked up.
                                while (sr.Peek() > -1)
                                {
                                    String line;
                                    line = sr.ReadLine()
                                        ;
                                    // The opening table tag is rewritten to a fixed tag with table
                                    // classes. The pattern "<table[^>]*>?" consumes the whole
                                    // original opening tag, attributes included.
                                    if (line.Contains("<table"))
                                    {
                                        line = System.Text.RegularExpressions.Regex.Replace(line, "<table[^>]*>?", "<table class='table table-bordered table-xs'>");
                                    }
                                    if (line.Contains("<img"))
                                    {
                                        // Worked example: for the line <p>T<img
                                        // src="data:image/png;base64,XYZ" /></p>, the quote split
                                        // yields <p>T<img src=, then data:image/png;base64,XYZ,
                                        // then  /></p>. The second part matches, its comma split
                                        // gives XYZ as the payload, and the line continues in the
                                        // HTML as <p>T</p>. Only the first data:image value of a
                                        // line is kept, even when the regex strips several images
                                        // from that line.
                                        var _list_img = line.Split("\"");
                                        var _string_img = "";
                                        if (_list_img.Length > 0)
                                        {
                                            foreach (var x in _list_img)
                                            {
                                                if (x.Contains("data:image"))
                                                {
                                                    _string_img = x;
                                                    break;
                                                }
                                            }
                                        }
                                        if (_string_img != "")
                                        {
                                            var _strnig_base = _string_img.Split(",");
                                            if (_strnig_base.Length > 1)
                                            {
                                                _images.Add(_strnig_base[1]);
                                            }
                                        }
                                        _html += System.Text.RegularExpressions.Regex.Replace(line, "<img[^>]*>", "");
                                    }
                                    else
                                    {
                                        // Lines are joined without newlines, so the HTML parser
                                        // sees the whole reference text as one line.
                                        _html += line;
                                    }

                                }

                                // Extracted images are added before any parsed HTML, so they
                                // always appear above the reference text, wherever they stood in
                                // it. An invalid base64 payload makes Convert.FromBase64String
                                // throw a FormatException.
                                foreach (var img_Analytes in _images)
                                {
                                    var _cellImgSelect = new PdfPCell();

                                    iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(Convert.FromBase64String(img_Analytes));
                                    gif.ScaleToFit(4f, 300f);
                                    _cellImgSelect = new PdfPCell(gif) { HorizontalAlignment = Element.ALIGN_CENTER, VerticalAlignment = Element.ALIGN_MIDDLE, Border = 0, PaddingTop = 0, Colspan = 5 };

                                    _table.AddCell(_cellImgSelect);
                                }

                                // HTMLWorker, iTextSharp's older HTML parser, parses the
                                // image-free HTML with the tag styles above. It is separate from
                                // the XMLWorker used for imaging interpretations.
                                var htmlarraylist = HTMLWorker.ParseToList(new StringReader(_html), styles);

                                foreach (IElement htmlElement in htmlarraylist)
                                {
                                    PdfPCell _cellGlobalValue = new PdfPCell();

                                    // The element's type is recognized from its ToString name. A
                                    // parsed table gets a default one-column cell, while any other
                                    // element spans all five columns.
                                    if (htmlElement.ToString() == "iTextSharp.text.pdf.PdfPTable")
                                    {
                                        _cellGlobalValue.AddElement(htmlElement);
                                        _cellGlobalValue.Border = 0;
                                        _cellGlobalValue.HorizontalAlignment = Element.ALIGN_LEFT;
                                        _cellGlobalValue.PaddingLeft = 0f;
                                        _table.AddCell(_cellGlobalValue);
                                    }
                                    else
                                    {
                                        _cellGlobalValue.AddElement(htmlElement);
                                        _cellGlobalValue.Border = 0;
                                        _cellGlobalValue.HorizontalAlignment = Element.ALIGN_LEFT;
                                        _cellGlobalValue.PaddingLeft = 0f;
                                        _cellGlobalValue.Colspan = 5;
                                        _table.AddCell(_cellGlobalValue);
                                    }



                                }

                            }
                        }
                    }

                    // The validation line is printed only for non-imaging exams that have analyte
                    // configuration and a release user.
                    if ((_examp.release_user != "" && _examp.release_user != null) && _examp.enable_config_analyte && !_examp.is_imagenology)
                    {
                        var _cellValidated = new PdfPCell(new Phrase(new Paragraph("ESTUDIO VALIDADO POR: " + _examp.release_user, TableBodyReleaseUser))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 3, MinimumHeight = 8f };
                        _table.AddCell(_cellValidated);
                    }

                    // Page breaks: the entry's last exam is simply added. For any other exam, a
                    // break follows it when it or the next exam by position_print has
                    // print_new_page. Example with exams A, B (flagged) and C: a break comes after
                    // A because B is flagged, and another after B, so B stands alone on its page.
                    if (_counterExams == _totalExams)
                    {
                        _document.Add(_table);
                    }
                    else
                    {
                        if (_examp.print_new_page || (listIndividualExamsProfile[_counterExams]).print_new_page == true)
                        {
                            _document.Add(_table);
                            _document.Add(Chunk.NEXTPAGE);
                        }
                        else
                        {
                            _document.Add(_table);
                        }
                    }
                    _counterExams++;
                }//END FOREACH

                // Only the second host splits the profile validation line, with "VALIDADO POR"
                // over three columns and a right-aligned "LIBERADO POR" over two. Other hosts give
                // "VALIDADO POR" the whole row.
                int _colspaceanalyte = 5;
                bool _align_letf = false;
                if (serverUlr == "https://site-two.example")
                {
                    _colspaceanalyte = 3;
                    _align_letf = true;
                }
                else
                {
                    _colspaceanalyte = 5;
                    _align_letf = false;
                }

                // A profile's validation block is its own table, added after all its exams and
                // followed by a blank full-width row. Entries that are not profiles, or have no
                // release user, get no block.
                if (_valueProfile.isProfile && _valueProfile.release_user != "" && _valueProfile.release_user != null)
                {
                    _table = new PdfPTable(new[] { 40f, 18f, 3f, 10f, 29f }) { WidthPercentage = 100, PaddingTop = 10 };
                    _table.DefaultCell.Border = 0;
                    var _cellSpace2 = new PdfPCell();

                    _cellSpace2 = new PdfPCell(new Phrase(new Paragraph("VALIDADO POR: " + _valueProfile.release_user, TableBodyReleaseUser))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = _colspaceanalyte, MinimumHeight = 8f, PaddingLeft = 5f };
                    _table.AddCell(_cellSpace2);

                    if (_align_letf)
                    {
                        // An empty valid_user prints an empty right-hand cell, so the row still
                        // totals five columns.
                        var _cellSpace3 = new PdfPCell(new Phrase(new Paragraph(_valueProfile.valid_user != "" ? "LIBERADO POR: " + _valueProfile.valid_user : "", TableBodyReleaseUser))) { Border = 0, HorizontalAlignment = Element.ALIGN_RIGHT, Colspan = 2, MinimumHeight = 8f, PaddingRight = 5f };
                        _table.AddCell(_cellSpace3);
                    }
                    _cellSpace2 = new PdfPCell(new Phrase(new Paragraph("", TableBodyReleaseUser))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8f, PaddingLeft = 5f };
                    _table.AddCell(_cellSpace2);
                    _document.Add(_table);
                }
            }

            // A flagged first standalone exam gets a page break before it, so it does not continue
            // on the page of the last profile.
            if (_testResults.ListExams.Count > 0)
            {
                if (_testResults.ListExams[0].print_new_page)
                {
                    _document.Add(Chunk.NEXTPAGE);
                }
            }


            int totalExams = _testResults.ListExams.Count;
            int counterExams = 1;
            foreach (var item in _testResults.ListExams)
            {
                ExamCapturePrint _valueProfile = item;
                // A standalone exam is printed only if it is an imaging exam or has analytes. The
                // counter that drives the page-break check advances only for printed exams.
                if (_valueProfile.is_imagenology || (_valueProfile.listAnalytes != null && _valueProfile.listAnalytes.Count != 0))
                {
                    _table = new PdfPTable(new[] { 40f, 18f, 3f, 10f, 29f }) { WidthPercentage = 100, PaddingTop = 10 };
                    _table.DefaultCell.Border = 0;

                    var _cellName = new PdfPCell();
                    _cellName = new PdfPCell(new Phrase(new Paragraph(_valueProfile.name, TableBodyTest))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5 };
                    _table.AddCell(_cellName);

                    if (_valueProfile.method != "")
                    {
                        // Here the method is upper-cased before printing.
                        _cellName = new PdfPCell(new Phrase(new Paragraph("MÉTODO: " + _valueProfile.method.ToUpper(), TableBodyMethod))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5 };
                        _table.AddCell(_cellName);
                    }

                    if (serverUlr == "https://site-two.example" && _valueProfile.name_specimen != "")
                    {
                        _cellName = new PdfPCell(new Phrase(new Paragraph(_valueProfile.name_specimen, TableBodyMethod))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5 };
                        _table.AddCell(_cellName);
                    }



                    // Uses the same imaging layout as the profile pass: "CAPTURADO", optional
                    // images, then either an inline interpretation or a queued external document.
                    if ((!_valueProfile.enable_config_analyte && _valueProfile.is_imagenology))
                    {
                        var _cellSpace = new PdfPCell();
                        _cellSpace = new PdfPCell(new Phrase(new Paragraph("", TableBodyResult))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT };
                        _table.AddCell(_cellSpace);
                        var _cellImagenologyOut = new PdfPCell();
                        _cellImagenologyOut = new PdfPCell(new Phrase(new Paragraph("CAPTURADO", TableBodyResult))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 4, PaddingTop = -10 };
                        _table.AddCell(_cellImagenologyOut);
                        if (_valueProfile.examImagenology != null)
                        {
                            // Images are scaled to 8 percent and gathered into one inline
                            // paragraph in a full-width cell, the same way as in the profile pass.
                            if (_valueProfile.examImagenology.list_images_imagenology != null && _valueProfile.examImagenology.list_images_imagenology.Count() > 0)
                            {
                                var _paragraph = new Paragraph();
                                foreach (var item2 in _valueProfile.examImagenology.list_images_imagenology)
                                {
                                    iTextSharp.text.Image png = iTextSharp.text.Image.GetInstance(item2);
                                    png.ScalePercent(8.00f);
                                    _paragraph.Add(new Chunk(png, 5, 5, true) { });
                                }
                                _cellImagenologyOut = new PdfPCell(new Phrase(_paragraph)) { Border = 0, PaddingTop = 5f, PaddingRight = 5f, Colspan = 5 };
                                _table.AddCell(_cellImagenologyOut);
                            }

                            if (_valueProfile.examImagenology.is_interfaced)
                            {
                                _cellImagenologyOut = new PdfPCell(new Phrase(new Paragraph("INTERPRETACIÓN", TableBodyMethod))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5 };
                                _table.AddCell(_cellImagenologyOut);


                                // As in the profile pass, the interpretation HTML is passed
                                // through FixHtmlTags and rendered with the same CSS into one cell
                                // with a top border.
                                string _string_result_imagenology = FixHtmlTags(_valueProfile.examImagenology.result_imagenology);

                                var _html_imagenology_result = @"<!DOCTYPE html> <html>
                                <head></head>
                                <body>
                                     " + _string_result_imagenology + @"
                                </body>
                            </html>";

                                var _css_html_imagenology_result = @"
                                body{
                                    font-size: 8px;
                                }
                                img{
                                    text-align: center !important;
                                    padding-left: 150px !important;
                                    width: 85px;
                                    height: 85px;
                                }
                                .title_study{  
                                    font-size: 9px;
                                    font-weight: 600;
                                }
                                .ql-align-justify{
                                    text-align: justify !important;
                                    padding-top: 3pt;
                                }
                                .ql-align-center{
                                    text-align: center !important;
                                }
                                #cedulas{
                                    padding-top: 15pt;
                                    margin: 25;                                            
                                    font-size: 9px;
                                }
                                #cedulas > p{
                                    text-align: center !important;
                                }
                                .pie{  
                                    font-size: 9px;
                                    font-weight: 700;
                                    text-align: center;
                                }
                            ";

                                PdfPCell _cellImagenology = new PdfPCell();
                                foreach (var el in XMLWorkerHelper.ParseToElementList(_html_imagenology_result, _css_html_imagenology_result))
                                {
                                    _cellImagenology.AddElement(el);
                                    _cellImagenology.Border = 1;
                                    _cellImagenology.PaddingLeft = 8f;
                                    _cellImagenology.Colspan = 5;
                                    _cellImagenology.Right = 8f;
                                    _cellImagenology.Top = 25f;
                                }
                                _table.AddCell(_cellImagenology);
                            }
                            else
                            {
                                // Non-interfaced standalone imaging studies join the same
                                // external-document list as those from profiles.
                                _testResults.ListImaaginingDocuments.Add(_valueProfile.examImagenology.name_document);
                            }
                        }
                    }
                    else
                    {
                        // Group headings restart for each standalone exam and use the same
                        // substring test as in the profile pass.
                        var analyteGroup = new List<string>();
                        foreach (AnalytePrint analyte in _valueProfile.listAnalytes)
                        {
                            bool alert = false;
                            // Uses the same eight-way style mapping as the profile pass, written
                            // here as a chain of conditional expressions.
                            var TableBodyAnalyteTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, tableBodyAnalyteTest,
                                analyte.print_bold_font && analyte.print_italics_font && analyte.print_underline_font ? iTextSharp.text.Font.BOLDITALIC | iTextSharp.text.Font.UNDERLINE
                                : analyte.print_bold_font && analyte.print_italics_font ? iTextSharp.text.Font.BOLDITALIC
                                : analyte.print_bold_font && analyte.print_underline_font ? iTextSharp.text.Font.BOLD | iTextSharp.text.Font.UNDERLINE
                                : analyte.print_bold_font && !analyte.print_italics_font && !analyte.print_underline_font ? iTextSharp.text.Font.BOLD
                                : analyte.print_italics_font && analyte.print_underline_font ? iTextSharp.text.Font.ITALIC | iTextSharp.text.Font.UNDERLINE
                                : analyte.print_italics_font && !analyte.print_underline_font ? iTextSharp.text.Font.ITALIC
                                : analyte.print_underline_font && !analyte.print_bold_font && !analyte.print_italics_font ? iTextSharp.text.Font.UNDERLINE
                                : iTextSharp.text.Font.NORMAL,
                                new iTextSharp.text.BaseColor(0, 0, 0, 255));


                            // In this pass an analyte is skipped entirely unless print_pdf_analyte
                            // is set; the profile pass has no such check.
                            if (analyte.print_pdf_analyte)
                            {
                                bool has_group = false;
                                iTextSharp.text.Image imgAlert = null;

                                var _cellGroup = new PdfPCell();
                                if (analyte.id_analyte_group != null)
                                {
                                    var _groupAnalyte = await _context.AnalyteGroups.Where(x => x.id_analyte_group == analyte.id_analyte_group).FirstOrDefaultAsync();
                                    if (_groupAnalyte != null)
                                    {
                                        // In this pass, alert means the analyte belongs to a group
                                        // that was found, and its only effect is to shift the name
                                        // 6 points to the right. Abnormal-result styling is
                                        // carried by has_group further down.
                                        alert = true;
                                        if (analyteGroup.Count() > 0)
                                        {
                                            if (analyteGroup.Where(x => x.Contains(_groupAnalyte.name)).ToList().Count() == 0)
                                            {
                                                analyteGroup.Add(_groupAnalyte.name);
                                                _cellGroup = new PdfPCell(new Phrase(new Paragraph(_groupAnalyte.name, TableBodyGroup))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, PaddingTop = 7f, PaddingLeft = 2f };
                                                _table.AddCell(_cellGroup);
                                            }
                                        }
                                        else
                                        {
                                            analyteGroup.Add(_groupAnalyte.name);
                                            _cellGroup = new PdfPCell(new Phrase(new Paragraph(_groupAnalyte.name, TableBodyGroup))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, PaddingTop = 7f, PaddingLeft = 2f };
                                            _table.AddCell(_cellGroup);
                                        }

                                    }
                                }

                                // Curve rows here differ from the profile pass. The result spans
                                // two columns while has_group is false, the unit sits in the
                                // fourth column, the first point's range is left-aligned, and
                                // alert texts are not printed. Each row fills 1+2+1+1 columns.
                                if (analyte.is_curve)
                                {
                                    var i = 0;
                                    foreach (AnalytePrintCurve analyteCurve in analyte.analyteCurves)
                                    {
                                        var _cellAnalyte = new PdfPCell(new Phrase(new Paragraph(analyteCurve.name != "" ? (analyte.print_format_transform == 0 ? analyteCurve.name : (analyte.print_format_transform == 1 ? analyteCurve.name.ToUpper() : analyteCurve.name.ToLower())) : "", TableBodyAnalyteTest))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, };
                                        _table.AddCell(_cellAnalyte);
                                        var _cellResult = new PdfPCell(new Phrase(new Paragraph(analyteCurve.result, has_group ? TableBodyAnormalResult : TableBodyResult))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = has_group ? 0 : 2 };
                                        _table.AddCell(_cellResult);
                                        var _cellSpace = new PdfPCell(new Phrase(new Paragraph(analyteCurve.unit, TableBodyUnity))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, };
                                        _table.AddCell(_cellSpace);
                                        var _cellrango = new PdfPCell(new Phrase(new Paragraph((i == 0 ? analyteCurve.range : ""), TableBodyRange))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT };
                                        _table.AddCell(_cellrango);
                                        i++;
                                    }
                                    if (!string.IsNullOrEmpty(analyte.url_chart))
                                    {
                                        // The analyte chart follows all the curve rows; in this
                                        // pass, curve points have no charts of their own.
                                        Image grafica = Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" + analyte.url_chart);
                                        grafica.ScalePercent(20f);
                                        _table.AddCell(new PdfPCell(grafica) { Border = 0, Colspan = 5, HorizontalAlignment = Element.ALIGN_CENTER });
                                    }
                                    var _cellComment = new PdfPCell(new Phrase(new Paragraph("", TableBodyTest))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8f };
                                    _table.AddCell(_cellComment);
                                }
                                else if (analyte.result != "")
                                {
                                    // As in the profile pass, a file analyte is queued for merging
                                    // and shows "Resultado capturado".
                                    if (analyte.is_file)
                                    {
                                        documentsAnalytesFiles.Add(analyte.result);
                                    }

                                    // In this pass, has_group is the abnormal-result flag.
                                    // "warning" and "danger" set it together with is_alertResult
                                    // and load the matching arrow image.
                                    switch (analyte.alert)
                                    {
                                        case "warning":
                                            has_group = true;
                                            is_alertResult = true;
                                            imgAlert = iTextSharp.text.Image.GetInstance(Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Results", "arrow_down-bg.png" })));
                                            imgAlert.ScalePercent(20f);
                                            break;
                                        case "danger":
                                            has_group = true;
                                            is_alertResult = true;
                                            imgAlert = iTextSharp.text.Image.GetInstance(Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Results", "arrow_up_bg.png" })));
                                            imgAlert.ScalePercent(20f);
                                            break;
                                        default:
                                            break;
                                    }

                                    if (_valueProfile.is_simple)
                                    {
                                        var _cellAnalyte = new PdfPCell(new Phrase(new Paragraph("", TableBodyAnalyteTest))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, };
                                        _table.AddCell(_cellAnalyte);
                                    }
                                    else
                                    {
                                        // Analytes found in a group (alert true) get 6 points of
                                        // left padding; all others get none.
                                        var _cellAnalyte = new PdfPCell(new Phrase(new Paragraph((analyte.name != "" ? (analyte.print_format_transform == 0 ? analyte.name : (analyte.print_format_transform == 1 ? analyte.name.ToUpper() : analyte.name.ToLower())) : ""), TableBodyAnalyteTest))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, PaddingLeft = alert ? 6 : 0 };
                                        _table.AddCell(_cellAnalyte);
                                    }

                                    if (analyte.is_observation)
                                    {
                                        // Observations in this pass always use the normal result
                                        // font, even when the analyte carries an alert.
                                        var _cellObservation = new PdfPCell(new Phrase(new Paragraph(analyte.result, TableBodyResult))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, PaddingTop = _valueProfile.is_simple ? -10 : 0, Colspan = 4 };
                                        _table.AddCell(_cellObservation);
                                    }
                                    else
                                    {
                                        var _cellResult = new PdfPCell(new Phrase(new Paragraph((analyte.is_file ? "Resultado capturado" : analyte.result), has_group ? TableBodyAnormalResult : TableBodyResult))) { Border = 0, HorizontalAlignment = (serverUlr == "https://site-three.example" ? 1 : 0), PaddingTop = _valueProfile.is_simple ? -10 : 0 };
                                        _table.AddCell(_cellResult);

                                        // A flagged row gets its arrow image in the third column;
                                        // otherwise an empty cell keeps the row five cells wide.
                                        if (has_group)
                                        {
                                            var _cellGlag = new PdfPCell(imgAlert) { HorizontalAlignment = Element.ALIGN_MIDDLE, VerticalAlignment = 0, Border = 0, PaddingTop = _valueProfile.is_simple ? -10 : 0 };
                                            _table.AddCell(_cellGlag);
                                        }
                                        else
                                        {
                                            var _cellSpace = new PdfPCell(new Phrase(new Paragraph("", has_group ? TableBodyAnormalResult : TableBodyResult))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, PaddingTop = _valueProfile.is_simple ? -10 : 0 };
                                            _table.AddCell(_cellSpace);
                                        }

                                        var _cellUnidad = new PdfPCell(new Phrase(new Paragraph(analyte.unit, TableBodyUnity))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, PaddingTop = _valueProfile.is_simple ? -10 : 0 };
                                        _table.AddCell(_cellUnidad);

                                        // Follows the same four range and alert-text cases as the
                                        // profile pass.
                                        if (string.IsNullOrEmpty(analyte.range) && analyte.text_alerts == null)
                                        {
                                            var _cellSpace = new PdfPCell(new Phrase(new Paragraph("", TableBodyRange))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, PaddingTop = _valueProfile.is_simple ? -10 : 0 };
                                            _table.AddCell(_cellSpace);
                                        }
                                        else if (!string.IsNullOrEmpty(analyte.range) && analyte.text_alerts == null)
                                        {
                                            var cellrango = new PdfPCell(new Phrase(new Paragraph(analyte.range, TableBodyRange))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, PaddingTop = _valueProfile.is_simple ? -10 : 0 };
                                            _table.AddCell(cellrango);
                                        }
                                        else if (string.IsNullOrEmpty(analyte.range) && analyte.text_alerts != null)
                                        {
                                            var i = 0;
                                            foreach (string text_alert in analyte.text_alerts)
                                            {
                                                if (i == 0)
                                                {
                                                    var cellText_alert = new PdfPCell(new Phrase(new Paragraph(text_alert, TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, PaddingTop = _valueProfile.is_simple ? -10 : 0, ExtraParagraphSpace = 2.5f };
                                                    _table.AddCell(cellText_alert);
                                                }
                                                else
                                                {
                                                    var _cellSpace = new PdfPCell(new Phrase(new Paragraph("", TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 4 };
                                                    _table.AddCell(_cellSpace);
                                                    var cellText_alert = new PdfPCell(new Phrase(new Paragraph(text_alert, TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, ExtraParagraphSpace = 2.5f };
                                                    _table.AddCell(cellText_alert);
                                                }

                                                i++;
                                            }
                                        }
                                        else if (!string.IsNullOrEmpty(analyte.range) && analyte.text_alerts != null)
                                        {
                                            var cellrango = new PdfPCell(new Phrase(new Paragraph(analyte.range, TableBodyRange))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, PaddingTop = _valueProfile.is_simple ? -10 : 0 };
                                            _table.AddCell(cellrango);

                                            foreach (string text_alert in analyte.text_alerts)
                                            {

                                                var _cellSpace = new PdfPCell(new Phrase(new Paragraph("", TableBodyAlternativeMethod))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 4 };
                                                _table.AddCell(_cellSpace);
                                                var cellText_alert = new PdfPCell(new Phrase(new Paragraph(text_alert, TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, ExtraParagraphSpace = 2.5f };
                                                _table.AddCell(cellText_alert);
                                            }
                                        }

                                        // Note rows work as in the profile pass, except that
                                        // outside the third host the comment cell has no left
                                        // padding here.
                                        if (analyte.comment != "")
                                        {
                                            if (serverUlr == "https://site-three.example")
                                            {
                                                var _cellSpace = new PdfPCell(new Phrase(new Paragraph("NOTA: ", TableBodyTextComments))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, PaddingLeft = 5f };
                                                _table.AddCell(_cellSpace);
                                                var _cellComment = new PdfPCell(new Phrase(new Paragraph(analyte.comment, TableBodyTextComments))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 3, PaddingLeft = 5f };
                                                _table.AddCell(_cellComment);
                                                var _cellSpace2 = new PdfPCell(new Phrase(new Paragraph("", TableBodyTextAlert))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
                                                _table.AddCell(_cellSpace2);
                                            }
                                            else
                                            {
                                                var _cellComment = new PdfPCell(new Phrase(new Paragraph("NOTA: " + analyte.comment, TableBodyTextComments))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 2 };
                                                _table.AddCell(_cellComment);
                                                var _cellSpace = new PdfPCell(new Phrase(new Paragraph("", TableBodyTextComments))) { Border = 0, HorizontalAlignment = Element.ALIGN_RIGHT, Colspan = 3 };
                                                _table.AddCell(_cellSpace);
                                            }

                                        }

                                        // A plain analyte's chart follows its note as a full-width
                                        // image row.
                                        if (!string.IsNullOrEmpty(analyte.url_chart))
                                        {
                                            Image grafica = Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" + analyte.url_chart);
                                            grafica.ScalePercent(20f);
                                            _table.AddCell(new PdfPCell(grafica) { Border = 0, Colspan = 5, HorizontalAlignment = Element.ALIGN_CENTER });
                                        }

                                    }
                                }
                                imgAlert = null;
                            }
                        }

                        // Uses the same microorganism layout as the profile pass. The empty
                        // identification row here has 0.1 points of top padding instead of 0.5.
                        if (_valueProfile.ListIsolatedMicroorganims != null)
                        {
                            var _cellMicroorganism = new PdfPCell();
                            _cellMicroorganism = new PdfPCell(new Phrase(new Paragraph("MICROORGANISMOS AISLADOS:", TableBodyTestIsolatedMicroorganism))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Rowspan = _valueProfile.ListIsolatedMicroorganims.Count * 2, PaddingTop = _valueProfile.ListIsolatedMicroorganims.Count > 1 ? 17f : 4.5f };
                            _table.AddCell(_cellMicroorganism);

                            foreach (ListIsolatedMicroorganism value in _valueProfile.ListIsolatedMicroorganims)
                            {
                                _cellMicroorganism = new PdfPCell(new Phrase(new Paragraph(value.name_bacterium, TableBodyBacteriumIsolated))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 2, PaddingTop = 4.5f };
                                _table.AddCell(_cellMicroorganism);

                                _cellMicroorganism = new PdfPCell(new Phrase(new Paragraph(value.result, TableBodyResultIsolatedMicroorganism))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 2, PaddingTop = 4.5f };
                                _table.AddCell(_cellMicroorganism);

                                if (value.name_mic_identification_test != "")
                                {
                                    _cellMicroorganism = new PdfPCell(new Phrase(new Paragraph("Pueba de identificacón: " + value.name_mic_identification_test, TableBodyResultIsolatedMicroorganism))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 4, PaddingTop = 1.5f };
                                    _table.AddCell(_cellMicroorganism);
                                }
                                else
                                {
                                    _cellMicroorganism = new PdfPCell(new Phrase(new Paragraph("", TableBodyResultIsolatedMicroorganism))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 4, PaddingTop = 0.1f };
                                    _table.AddCell(_cellMicroorganism);
                                }
                            }
                        }
                    }

                    var _cellSpaceBody = new PdfPCell(new Phrase(new Paragraph("", TableBodyTest))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8f };
                    _table.AddCell(_cellSpaceBody);


                    // Uses the same antibiogram layout as the profile pass, except for how an
                    // empty MIC is printed.
                    if (_valueProfile.ListMicAntibiograms != null && _valueProfile.ListMicAntibiograms.Count > 0)
                    {
                        foreach (var antibiogram in _valueProfile.ListMicAntibiograms)
                        {
                            Bacterium name_bacterium = await _context.Bacteriums.Where(x => x.id_mic_bacterium == antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                            Antibiogram express_results_antibiogram = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                            var _cellAnitiobiogram = new PdfPCell();
                            _cellAnitiobiogram = new PdfPCell(new Phrase(new Paragraph("Antibiograma: ", TableBodyWordAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5 };
                            _table.AddCell(_cellAnitiobiogram);

                            _cellAnitiobiogram = new PdfPCell(new Phrase(new Paragraph(name_bacterium == null ? "" : name_bacterium.bacterium, TableBodyBacteriumAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER };
                            _table.AddCell(_cellAnitiobiogram);
                            _cellAnitiobiogram = new PdfPCell(new Phrase(new Paragraph("Interpretación", TableBodyWordAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 2 };
                            _table.AddCell(_cellAnitiobiogram);
                            _cellAnitiobiogram = new PdfPCell(new Phrase(new Paragraph("CMI", TableBodyWordAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 2 };
                            _table.AddCell(_cellAnitiobiogram);

                            foreach (var antibiotic in antibiogram.antibiotics)
                            {
                                // Each printed antibiotic fills one row: the name in one column,
                                // and the interpretation and MIC over two columns each.
                                if (antibiotic.cim != null || antibiotic.interpretacion != null)
                                {
                                    var _cellAntibiogram = new PdfPCell();
                                    _cellAntibiogram = new PdfPCell(new Phrase(new Paragraph(antibiotic.antibiotic, TableBodyNameAntibiotics))) { Border = 0, HorizontalAlignment = Element.ALIGN_JUSTIFIED };
                                    _table.AddCell(_cellAntibiogram);

                                    _cellAntibiogram = new PdfPCell(new Phrase(new Paragraph(antibiotic.interpretacion, TableBodyResultAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 2 };
                                    _table.AddCell(_cellAntibiogram);

                                    // An empty MIC prints as "--". A null MIC with an
                                    // interpretation passes this check and prints as an empty
                                    // cell.
                                    _cellAntibiogram = new PdfPCell(new Phrase(new Paragraph((antibiotic.cim == "" ? "--" : antibiotic.cim), TableBodyResultAntibiogram))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 2 };
                                    _table.AddCell(_cellAntibiogram);
                                }
                            }
                        }
                    }


                    // Reference values in this pass use 7px text and a full-width table style.
                    if (_valueProfile.ListGlobalReferenceValues.Count > 0 && _valueProfile.ListGlobalReferenceValues.Count > 0)
                    {
                        foreach (ListGlobalReferenceValue GlobalValues in _valueProfile.ListGlobalReferenceValues)
                        {
                            string htmlText = "<html>\n"
                                                     + "                                <head>\n"
                                                     + "                                </head>\n"
                                                     + "                                <body style='font-size: 7px;'>\n"
                                                     + "                                    <br />" + GlobalValues.text + "</body>\n" + "                            </html>";

                            var styles = new StyleSheet();
                            styles.LoadTagStyle("p", "style", "font-size: 7px;");
                            styles.LoadTagStyle("table", "style", "width: 100%;");
                            using (StringReader sr = new StringReader(htmlText))
                            {
                                string _html = "";
                                List<string> _images = new List<string>();
                                // Same line scan as in the profile path. Lines with "<img" keep
                                // their other text and yield the base64 payload. The opening
                                // "<table" tag is replaced by a fixed bordered table tag and the
                                // rest of the line kept, so any attributes on the source table are discarded.
                                while (sr.Peek() > -1)
                                {
                                    String line;
                                    line = sr.ReadLine()
                                        ;
                                    // Self-closing empty paragraph tags are rewritten as closing
                                    // tags before the line is parsed.
                                    if (line.Contains("<p />"))
                                    {
                                        line = line.Replace("<p />", "</p>");
                                    }
                                    if (line.Contains("<table"))
                                    {
                                        // The rewritten table tag here carries a border, cell
                                        // padding and a 6px font in an inline style, and any
                                        // attributes on the source table are discarded.
                                        line = System.Text.RegularExpressions.Regex.Replace(line, "<table[^>]*>?", "<table border='1' bordercolor='#ccc' cellpadding='2' cellspacing='0' style='max-width: 30%; border-collapse:collapse; font-size: 6px; border: 1px solid #000;' >");
                                    }
                                    if (line.Contains("<img"))
                                    {
                                        var _list_img = line.Split("\"");
                                        var _string_img = "";
                                        if (_list_img.Length > 0)
                                        {
                                            foreach (var x in _list_img)
                                            {
                                                if (x.Contains("data:image"))
                                                {
                                                    _string_img = x;
                                                    break;
                                                }
                                            }
                                        }
                                        if (_string_img != "")
                                        {
                                            var _strnig_base = _string_img.Split(",");
                                            if (_strnig_base.Length > 1)
                                            {
                                                _images.Add(_strnig_base[1]);
                                            }
                                        }
                                        _html += System.Text.RegularExpressions.Regex.Replace(line, "<img[^>]*>", "");
                                    }
                                    else
                                    {
                                        _html += line;
                                    }
                                }

                                foreach (var img_Analytes in _images)
                                {
                                    var _cellImgSelect = new PdfPCell();

                                    iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(Convert.FromBase64String(img_Analytes));
                                    // ScaleToFit followed by both ScaleAbsolute calls leaves every
                                    // image at 550 by 350 points, whatever its aspect ratio. The
                                    // negative left padding pulls the image 25 points to the left.
                                    gif.ScaleToFit(600f, 400f);
                                    gif.ScaleAbsoluteWidth(550f);
                                    gif.ScaleAbsoluteHeight(350f);
                                    _cellImgSelect = new PdfPCell(gif) { HorizontalAlignment = Element.ALIGN_CENTER, VerticalAlignment = 0, Border = 0, PaddingTop = 0, Colspan = 5, PaddingLeft = -25f };

                                    _table.AddCell(_cellImgSelect);
                                }

                                var htmlarraylist = HTMLWorker.ParseToList(new StringReader(_html), styles);

                                foreach (IElement htmlElement in htmlarraylist)
                                {
                                    PdfPCell _cellGlobalValue = new PdfPCell();

                                    // Here parsed tables take two centered columns, and other
                                    // elements take all five.
                                    if (htmlElement.ToString() == "iTextSharp.text.pdf.PdfPTable")
                                    {
                                        _cellGlobalValue.AddElement(htmlElement);
                                        _cellGlobalValue.Border = 0;
                                        _cellGlobalValue.HorizontalAlignment = Element.ALIGN_CENTER;
                                        _cellGlobalValue.PaddingLeft = 0f;
                                        _cellGlobalValue.Colspan = 2;
                                        _table.AddCell(_cellGlobalValue);
                                    }
                                    else
                                    {
                                        _cellGlobalValue.AddElement(htmlElement);
                                        _cellGlobalValue.Border = 0;
                                        _cellGlobalValue.HorizontalAlignment = Element.ALIGN_CENTER;
                                        _cellGlobalValue.PaddingLeft = 0f;
                                        _cellGlobalValue.Colspan = 5;
                                        _table.AddCell(_cellGlobalValue);
                                    }



                                }
                            }
                        }
                    }

                    // Applies the same host split to the validation line as the profile footer:
                    // three plus two columns on the second host, five columns elsewhere.
                    int _colspancell = 5;
                    bool _isColspancell = false;
                    if (serverUlr == "https://site-two.example")
                    {
                        _colspancell = 3;
                        _isColspancell = true;
                    }
                    else
                    {
                        _colspancell = 5;
                        _isColspancell = false;
                    }
                    if (_valueProfile.release_user != "" && _valueProfile.release_user != null && _valueProfile.enable_config_analyte && !_valueProfile.is_imagenology)
                    {
                        var _cellSpace = new PdfPCell();
                        _cellSpace = new PdfPCell(new Phrase(new Paragraph("ESTUDIO VALIDADO POR: " + _valueProfile.release_user, TableBodyReleaseUser))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = _colspancell, MinimumHeight = 8f };
                        _table.AddCell(_cellSpace);
                        if (_isColspancell)
                        {
                            // On the second host, the right-hand cell reads "ESTUDIO LIBERADO POR"
                            // with valid_user, or stays empty when valid_user is empty.
                            var _cellSpace2 = new PdfPCell(new Phrase(new Paragraph((_valueProfile.valid_user != "" ? "ESTUDIO LIBERADO POR: " + _valueProfile.valid_user : ""), TableBodyReleaseUser))) { Border = 0, HorizontalAlignment = Element.ALIGN_RIGHT, Colspan = 2, MinimumHeight = 8f, PaddingRight = 5f };
                            _table.AddCell(_cellSpace2);
                        }
                        var _cellSpace3 = new PdfPCell(new Phrase(new Paragraph("", TableBodyReleaseUser))) { Border = 0, HorizontalAlignment = Element.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8f };
                        _table.AddCell(_cellSpace3);
                    }

                    // Applies the same page-break rule as for profile exams, looking at the next
                    // entry of ListExams.
                    if (counterExams == totalExams)
                    {
                        _document.Add(_table);
                    }
                    else
                    {
                        if (_valueProfile.print_new_page || (_testResults.ListExams[counterExams]).print_new_page == true)
                        {
                            _document.Add(_table);
                            _document.Add(Chunk.NEXTPAGE);
                        }
                        else
                        {
                            _document.Add(_table);
                        }
                    }
                    counterExams++;
                }
            }

            // The order's global print comment comes last in the body, centered in bold across the
            // full width.
            if (_work_order.comments_print_result != null && _work_order.comments_print_result != "")
            {
                _table = new PdfPTable(new[] { 40f, 18f, 3f, 10f, 29f }) { WidthPercentage = 100f, PaddingTop = 10f };
                _table.DefaultCell.Border = 0;
                var _cellGlobalComments = new PdfPCell();
                _cellGlobalComments = new PdfPCell(new Phrase(new Paragraph(_work_order.comments_print_result, TableBodyGlobalTextComments))) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = 5 };
                _table.AddCell(_cellGlobalComments);

                _document.Add(_table);
            }



            // Helvetica Bold in CP1252 encoding is used for all footer text.
            iTextSharp.text.pdf.BaseFont customfont = iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.HELVETICA_BOLD, iTextSharp.text.pdf.BaseFont.CP1252, true);
            // The footer is a template 120 points high and as wide as the page. It is placed once,
            // through the writer's direct content, on the page that is current at this point: the
            // last body page. Its x is 150 points, except 10 on the fifth host. Its y is the
            // bottom margin plus a host offset: 55 by default, 135 for the first host, 170-80=90
            // for the second, 55+15=70 for the fifth, 170-105=65 for the sixth. Content added to
            // pie after AddTemplate still appears, because a template's content is written when
            // the document closes.
            PdfContentByte tem = _writer.DirectContent;
            PdfTemplate pie = null;
            switch (serverUlr)
            {
                case "https://site-two.example":
                    pie = tem.CreateTemplate(_document.PageSize.Width, 120);
                    tem.AddTemplate(pie, 150, _writer.PageSize.GetBottom(_document.BottomMargin) - 80);
                    break;
                case "https://site-one.example":
                    pie = tem.CreateTemplate(_document.PageSize.Width, 120);
                    tem.AddTemplate(pie, 150, _writer.PageSize.GetBottom(_document.BottomMargin));
                    break;
                case "https://site-five.example":
                    pie = tem.CreateTemplate(_document.PageSize.Width, 120);
                    tem.AddTemplate(pie, 10, _writer.PageSize.GetBottom(_document.BottomMargin) + 15);
                    break;

                case "https://site-six.example":
                    pie = tem.CreateTemplate(_document.PageSize.Width, 120);
                    tem.AddTemplate(pie, 150, _writer.PageSize.GetBottom(_document.BottomMargin) - 105);
                    break;

                default:
                    pie = tem.CreateTemplate(_document.PageSize.Width, 120);
                    tem.AddTemplate(pie, 150, _writer.PageSize.GetBottom(_document.BottomMargin));
                    break;
            }



            //FIRMA DEL ENCARGADO SANITARIO
            if (is_printed_firm_responsible_sanitary)
            {
                // The signature path comes from the branch's image_firm. With an empty name the
                // path points at the Firmas folder, File.Exists returns false for a folder, and no
                // signature is drawn.
                var _routeFirmDefinitive = Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Branches", "Firmas", _routeFirm }));
                if (File.Exists(_routeFirmDefinitive))
                {
                    var firma = iTextSharp.text.Image.GetInstance(_routeFirmDefinitive);
                    // Signature size and position are given in the template's own coordinates. The
                    // sixth host fits the image within 100 by 90 points at (270, 25); other hosts
                    // fit it within 130 by 150 at (270, 40). With the template offset of 150, x
                    // 270 lands at page x 420.
                    if (serverUlr == "https://site-six.example")
                    {
                        firma.ScaleToFit(100f, 90f);
                        firma.SetAbsolutePosition(270f, 25f);
                    }
                    else
                    {
                        firma.ScaleToFit(130f, 150f);
                        firma.SetAbsolutePosition(270f, 40f);
                    }

                    firma.Alignment = Image.ALIGN_RIGHT;
                    pie.AddImage(firma);
                }
            }

            if (is_alertResult)
            {
                // The legend shows arrow_up_bg.png, with arrow_down-bg.png 10 points to its right:
                // at x 0 and 10 on most hosts, and at 250 and 260 on the third. Both are drawn at
                // 21 percent, at template y 4 on the second and fifth hosts and at y 8 elsewhere.
                iTextSharp.text.Image imgAbajo = iTextSharp.text.Image.GetInstance(Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Results", "arrow_up_bg.png" })));
                imgAbajo.ScalePercent(21f);
                if (serverUlr == "https://site-three.example")
                {
                    imgAbajo.SetAbsolutePosition(250f, 8f);
                }
                else if (serverUlr == "https://site-two.example")
                {
                    imgAbajo.SetAbsolutePosition(0f, 4f);
                }
                else if (serverUlr == "https://site-five.example")
                {
                    imgAbajo.SetAbsolutePosition(0f, 4f);
                }
                else
                {
                    imgAbajo.SetAbsolutePosition(0f, 8f);
                }

                imgAbajo.Alignment = Image.ALIGN_LEFT;
                pie.AddImage(imgAbajo);

                iTextSharp.text.Image imgArriba = iTextSharp.text.Image.GetInstance(Path.GetFullPath(Path.Combine(new string[] { "Storage", "Images", "Results", "arrow_down-bg.png" })));
                imgArriba.ScalePercent(21f);
                if (serverUlr == "https://site-three.example")
                {
                    imgArriba.SetAbsolutePosition(260f, 8f);
                }
                else if (serverUlr == "https://site-two.example")
                {
                    imgArriba.SetAbsolutePosition(10f, 4f);
                }
                else if (serverUlr == "https://site-five.example")
                {
                    imgArriba.SetAbsolutePosition(10f, 4f);
                }
                else
                {
                    imgArriba.SetAbsolutePosition(10f, 8f);
                }

                imgArriba.Alignment = Image.ALIGN_RIGHT;
                pie.AddImage(imgArriba);

            }

            // The legend text sits at template y 6 on the second and fifth hosts and at y 10
            // elsewhere. It starts at x 250 on the third host and at x 0 on the others, so the
            // blank space inside its opening parentheses falls where the two arrow images are
            // drawn.
            if (is_alertResult == true)
            {
                if (serverUlr == "https://site-three.example")
                {
                    pie.BeginText();
                    pie.SetFontAndSize(customfont, 7);
                    pie.ShowTextAligned(Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 250, 10, 0);
                    pie.EndText();
                }
                else if (serverUlr == "https://site-two.example")
                {
                    pie.BeginText();
                    pie.SetFontAndSize(customfont, 7);
                    pie.ShowTextAligned(Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 0, 6, 0);
                    pie.EndText();
                }
                else if (serverUlr == "https://site-five.example")
                {
                    pie.BeginText();
                    pie.SetFontAndSize(customfont, 7);
                    pie.ShowTextAligned(Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 0, 6, 0);
                    pie.EndText();
                }
                else
                {
                    pie.BeginText();
                    pie.SetFontAndSize(customfont, 7);
                    pie.ShowTextAligned(Element.ALIGN_LEFT, "(    -    ) RESULTADOS FUERA DEL RANGO NORMAL", 0, 10, 0);
                    pie.EndText();
                }
            }


            // Writes three centered lines at template x 330: a fixed title, the branch's
            // responsible name (empty when null), and "CEDULA PROFESIONAL:" followed by the
            // certificate, which C# concatenation prints as nothing when it is null. The sixth
            // host places them at y 20, 10 and 0; other hosts at 31, 19 and 6, below the signature
            // image.
            if (is_printed_firm_responsible_sanitary)
            {
                pie.BeginText();
                pie.SetFontAndSize(customfont, 7);
                if (serverUlr == "https://site-six.example")
                {
                    pie.ShowTextAligned(Element.ALIGN_CENTER, "RESPONSABLE SANITARIO", 330, 20, 0);
                    pie.ShowTextAligned(Element.ALIGN_CENTER, _work_order.branch.name_responsible == null ? "" : _work_order.branch.name_responsible, 330, 10, 0);
                    pie.ShowTextAligned(Element.ALIGN_CENTER, "CEDULA PROFESIONAL:" + _work_order.branch.certificate, 330, 0, 0);
                }
                else
                {
                    pie.ShowTextAligned(Element.ALIGN_CENTER, "RESPONSABLE SANITARIO", 330, 31, 0);
                    pie.ShowTextAligned(Element.ALIGN_CENTER, _work_order.branch.name_responsible == null ? "" : _work_order.branch.name_responsible, 330, 19, 0);
                    pie.ShowTextAligned(Element.ALIGN_CENTER, "CEDULA PROFESIONAL:" + _work_order.branch.certificate, 330, 6, 0);
                }

                pie.EndText();
            }

            // Closing the document finishes the last page and the PDF output. The writer is closed
            // after it, once nothing more is drawn.
            _document.Close();
            _writer.Close();

            // A merge is needed when any imaging study was queued or any file analyte was printed.
            if (_testResults.ListImaaginingDocuments.Count > 0 || documentsAnalytesFiles.Count > 0)
            {
                // The merged name uses "resultado" where the base file uses "resultados", so the
                // two files in Storage/Temp never share a name, even within the same millisecond.
                var _name_document_merged = $"{nim}_resultado_{DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond}";
                var route_document_imagenology = Path.GetFullPath(Path.Combine(new string[2] { "Storage", "Temp" }.Append(_name_document_merged + ".pdf").ToArray()));
                var _string_route_merger = Path.GetFullPath(Path.Combine(new string[2] { "Storage", "ExternalDocuments" }));
                // Imaging documents are appended after the analyte files. The list handed over
                // therefore holds the analyte files in print order, followed by the imaging
                // documents in the order they were queued.
                foreach(string documentFile in _testResults.ListImaaginingDocuments){
                    documentsAnalytesFiles.Add(documentFile);
                }
                // CreateMergedPdf receives the merged output path, the Storage/ExternalDocuments
                // folder, the base PDF's file name and that list.
                CreateMergedPdf(route_document_imagenology, _string_route_merger, _name_document + ".pdf", documentsAnalytesFiles);

                // The caller gets the merged file's name; the base PDF remains in Storage/Temp.
                return _name_document_merged + ".pdf";
            }

            // Without external documents, the base PDF's file name, not its full path, is
            // returned.
            return _name_document + ".pdf";
        }
    }
}
