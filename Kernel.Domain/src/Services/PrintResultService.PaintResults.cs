/*
 * Draws laboratory results into an open iTextSharp document as five-column tables. It returns a
 * list of imaging document names and file results, plus a flag telling whether any result carried
 * an alert. PaintResultsInPdf reads font sizes and a dotted-line flag from _config, then walks
 * ListProfiles (heading, exams by print position, validation footer) and then ListExams in list
 * order. Each exam's table collects analyte or curve rows, imaging images and HTML interpretation,
 * isolated microorganisms, antibiograms and HTML reference values, and is added to the document
 * once complete, sometimes followed by a page break. Group and bacterium names are read through
 * _context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using iTextSharp.tool.xml;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.Micro;
using Kernel.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services;

public partial class PrintResultService : IPrintResultService
{
    #region Generar PDF de Impresion

    /// <summary>
    /// Profiles are drawn first, in dictionary enumeration order, then the entries of ListExams in
    /// list order. ListProfiles may be null because it is checked before use. PaintNameSpecimen
    /// appends the specimen name to the method line and, inside profiles, also prints it on its own
    /// row. Each finished table goes straight to _document.Add, so the document must already be
    /// open. The returned object carries ListImaaginingDocuments, filled with imaging document
    /// names and file results met along the way, and is_alertResult.
    /// </summary>
    async Task<ReturnPainResults> PaintResultsInPdf(iTextSharp.text.Document _document,
        bool PaintNameSpecimen = false, List<ExamCapturePrint> ListExams = null,
        Dictionary<int, ExamCapturePrint> ListProfiles = null)
    {
        // Turns true as soon as any drawn analyte, in a profile or a standalone exam, has a
        // warning or danger alert. Nothing sets it back to false, and it is copied into the
        // response just before returning.
        bool is_alertResult = false;
        // Host URL read from configuration. It is compared with fixed values later to choose the
        // comment layout, the validation footer layout and whether a GRAM row is printed. A
        // missing key gives null, and ToString then throws.
        var serverUlr = _config["Server:UrlHost"].ToString();
        // Base URL of the chart service. Chart images are requested from its chart path with a
        // fixed 650 by 300 size, and the analyte's url_chart value is appended as the c parameter.
        var urlChartServer = _config["Server:ChartServer"].ToString();
        // Response filled during the walk. Results of file analytes and names of non-interfaced
        // imaging documents are appended to its ListImaaginingDocuments, and is_alertResult is set
        // at the very end.
        var responseObject = new ReturnPainResults();

        #region Fuentes y tamaños para impresion

        // Each size under ConfigFontsResults is parsed with float.Parse, which follows the current
        // culture and throws on a missing or malformed value. One bad setting therefore stops the
        // render before anything is drawn. For example, "7.5" reads differently under a culture
        // whose decimal separator is a comma.
        var font_size_tablebody_test = float.Parse(_config["ConfigFontsResults:TableBodyTest"]);
        var font_size_tablebody_test_isolated_microorganism =
            float.Parse(_config["ConfigFontsResults:TableBodyTestIsolatedMicroorganism"]);
        var font_size_tablebody_profile = float.Parse(_config["ConfigFontsResults:TableBodyProfile"]);
        var font_size_tablebody_method = float.Parse(_config["ConfigFontsResults:TableBodyMethod"]);
        var font_size_tablebody_group = float.Parse(_config["ConfigFontsResults:TableBodyGroup"]);
        var font_size_tablebody_result = float.Parse(_config["ConfigFontsResults:TableBodyResult"]);
        // This is only a size: the analyte name font is rebuilt for every analyte from this size
        // and from the analyte's bold, italic and underline flags.
        var TableBodyAnalyteTest = float.Parse(_config["ConfigFontsResults:TableBodyAnalyteTest"]);
        var font_size_tablebody_gram_morphology = float.Parse(_config["ConfigFontsResults:TableBodyGramMorphology"]);
        var font_size_table_body_bacterium_isolated =
            float.Parse(_config["ConfigFontsResults:TableBodyBacteriumIsolated"]);
        var font_size_tablebody_result_isolated_microorganims =
            float.Parse(_config["ConfigFontsResults:TableBodyResultIsolatedMicroorganism"]);
        var font_size_tablebody_name_antibiogram =
            float.Parse(_config["ConfigFontsResults:TableBodyNameAntibiogram"]);
        var font_size_table_body_bacterium_antibiogram =
            float.Parse(_config["ConfigFontsResults:TableBodyBacteriumAntibiogram"]);
        var font_size_tablebody_word_antibiogram =
            float.Parse(_config["ConfigFontsResults:TableBodyWordAntibiogram"]);
        var font_size_tablebody_name_antibiotics =
            float.Parse(_config["ConfigFontsResults:TableBodyNameAntibiotics"]);
        var font_size_tablebody_result_antibiogram =
            float.Parse(_config["ConfigFontsResults:TableBodyResultAntibiogram"]);
        var font_size_tablebody_anormal_result = float.Parse(_config["ConfigFontsResults:TableBodyAnormalResult"]);
        var font_size_tablebody_unity = float.Parse(_config["ConfigFontsResults:TableBodyUnity"]);
        var font_size_tablebody_range = float.Parse(_config["ConfigFontsResults:TableBodyRange"]);
        var font_size_tablebody_textalert = float.Parse(_config["ConfigFontsResults:TableBodyTextAlert"]);
        var font_size_tablebody_textcomments = float.Parse(_config["ConfigFontsResults:TableBodyTextComments"]);
        var font_size_table_body_globaltextcomments =
            float.Parse(_config["ConfigFontsResults:TableBodyGlobalTextComments"]);
        var font_size_tablebody_alternative_method =
            float.Parse(_config["ConfigFontsResults:TableBodyAlternativeMethod"]);
        //
        var linea_punteada_entreevaluaciones = bool.Parse(_config["ConfigFontsResults:DottedLine"]);
        // The font family is left UNDEFINED for iTextSharp to resolve. The size comes from the
        // parsed settings and the style from the constant passed, with black text for this font
        // and most of those below.
        var tableBodyTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, font_size_tablebody_test,
            iTextSharp.text.Font.BOLD, new BaseColor(0, 0, 0));
        var tableBodyTestIsolatedMicroorganism =
            new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
                font_size_tablebody_test_isolated_microorganism, iTextSharp.text.Font.NORMAL,
                new BaseColor(0, 0, 0));
        // Profile headings combine BOLD and UNDERLINE with a bitwise OR, because iTextSharp style
        // constants are bit flags.
        var tableBodyProfile = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_profile, iTextSharp.text.Font.BOLD | iTextSharp.text.Font.UNDERLINE, new BaseColor(0, 0, 0));
        var tableBodyGroup = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_group, iTextSharp.text.Font.BOLDITALIC, new BaseColor(0, 0, 0));
        var tableBodyResult = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_result, iTextSharp.text.Font.NORMAL, new BaseColor(0, 0, 0));
        // The validation footer font has a fixed size of 7 and an italic style, independent of
        // configuration.
        var tableBodyReleaseUser = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            7, iTextSharp.text.Font.ITALIC, new BaseColor(0, 0, 0));


        // Microbiology fonts follow: Gram morphology, isolated bacterium in italics, isolated
        // result, and the antibiogram title, bacterium, header words, antibiotic names and
        // results.
        var tableBodyGramMorphology = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_gram_morphology, iTextSharp.text.Font.NORMAL, new BaseColor(0, 0, 0));
        var tableBodyBacteriumIsolated = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_table_body_bacterium_isolated, iTextSharp.text.Font.ITALIC, new BaseColor(0, 0, 0));
        var tableBodyResultIsolatedMicroorganims = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_result_isolated_microorganims, iTextSharp.text.Font.NORMAL, new BaseColor(0, 0, 0));
        var tableBodyNameAntibiogram = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_name_antibiogram, iTextSharp.text.Font.BOLD, new BaseColor(0, 0, 0));
        var tableBodyBacteriumAntibiogram = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_table_body_bacterium_antibiogram, iTextSharp.text.Font.BOLDITALIC, new BaseColor(0, 0, 0));
        var tableBodyWordAntibiogram = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_word_antibiogram, iTextSharp.text.Font.BOLD, new BaseColor(0, 0, 0));
        var tableBodyNameAntibiotics = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_name_antibiotics, iTextSharp.text.Font.NORMAL, new BaseColor(0, 0, 0));
        var tableBodyResultAntibiogram = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_result_antibiogram, iTextSharp.text.Font.NORMAL, new BaseColor(0, 0, 0));
        // Results with a warning or danger alert switch to this bold font so abnormal values stand
        // out against tableBodyResult.
        var tableBodyAnormalResult = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_anormal_result, iTextSharp.text.Font.BOLD, new BaseColor(0, 0, 0));
        var tableBodyUnity = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_unity, iTextSharp.text.Font.NORMAL, new BaseColor(0, 0, 0));
        var tableBodyRange = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_range, iTextSharp.text.Font.NORMAL, new BaseColor(0, 0, 0));
        // Used for text alerts in the last column, both for plain analytes and for curve points.
        var tableBodyTextAlert = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_textalert, iTextSharp.text.Font.NORMAL, new BaseColor(0, 0, 0));
        var tableBodyGlobalTextComments = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_table_body_globaltextcomments, iTextSharp.text.Font.BOLD, new BaseColor(0, 0, 0));
        // Comments, method lines and the alternative-method spacer use CMYK colours with only the
        // black channel set, unlike the RGB black of the other fonts.
        var tableBodyTextComments = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_textcomments, iTextSharp.text.Font.BOLDITALIC, new CMYKColor(0, 0, 0, 170));
        var tableBodyMethod = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
            font_size_tablebody_method, iTextSharp.text.Font.NORMAL, new CMYKColor(0, 0, 0, 110));
        var tableBodyAlternativeMethod =
            new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED, font_size_tablebody_alternative_method,
                iTextSharp.text.Font.NORMAL, new CMYKColor(0, 0, 0, 150));

        #endregion

        #region Tabla de impresion  

        // Five columns with relative widths 40, 18, 3, 10 and 29, which sum to 100. Analyte rows
        // use them as name, result, alert icon, unit, and range or alert text. Every row built
        // below must add cells whose spans total five; a row short of five shifts later cells into
        // the wrong columns.
        var _table = new PdfPTable(new float[] { 40, 18, 3, 10, 29 })
        {
            // WidthPercentage 100 stretches the table across the full width between the page
            // margins, and PaddingTop adds space above it.
            WidthPercentage = 100,
            PaddingTop = 10f
        };
        // DefaultCell only governs cells added from plain text or phrases. The cells in this
        // method are built explicitly and set their own Border.
        _table.DefaultCell.Border = iTextSharp.text.Rectangle.NO_BORDER;

        #endregion

        //Recorrer los examenes y empezar a paginar en base a las especificaciones

        #region Perfiles

        if (ListProfiles != null && ListProfiles.Count > 0)
        {
            // Each dictionary value is drawn in enumeration order; the integer key is never read.
            foreach (var ti in ListProfiles)
            {
                // _valueProfile is the profile entry. Its individualExams hold the exams drawn
                // under it, and isProfile decides whether a heading and a validation footer are
                // printed.
                ExamCapturePrint _valueProfile = ti.Value;
                // _totalExams counts every individual exam, while _counterExams is 1-based and
                // advances only for exams that are actually drawn. The two are compared to find
                // the profile's last table.
                int _totalExams = _valueProfile.individualExams.Count;
                int _counterExams = 1;

                // Entries not marked isProfile print their exams with no heading and get no
                // footer.
                if (_valueProfile.isProfile)
                {
                    //AGREGAR ESPACIO LIBRE PARA EL NOMBRE DEL ESTUDIO
                    _table = new PdfPTable(new float[] { 40, 18, 3, 10, 29 })
                    {
                        WidthPercentage = 100,
                        PaddingTop = 10f
                    };
                    _table.DefaultCell.Border = iTextSharp.text.Rectangle.NO_BORDER;
                    // KeepTogether makes iTextSharp move the table to a new page, rather than
                    // split it, when it fits on one page.
                    _table.KeepTogether = true;
                    // The heading spans all five columns, so this single cell completes the row.
                    // HorizontalAlignment 0 is left, and PaddingBottom separates the heading from
                    // the first exam.
                    PdfPCell _cellProfile = new PdfPCell(new Paragraph(_valueProfile.name, tableBodyProfile))
                    {
                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                        HorizontalAlignment = 0,
                        Colspan = 5,
                        PaddingBottom = 5f
                    };

                    _table.AddCell(_cellProfile);
                    // The heading table is written immediately, ahead of the exam tables, which
                    // leaves _table free to be replaced for each exam.
                    _document.Add(_table);
                }

                // Exams are drawn in ascending position_print. OrderBy is stable, so exams with
                // equal positions keep their stored order.
                var _ListIndividualExamsProfile = _valueProfile.individualExams
                    .OrderBy(x => x.position_print)
                    .ToList();

                // Each exam is drawn into a table of its own, which is added to the document at
                // the end of the iteration.
                foreach (var _examp in _ListIndividualExamsProfile)
                {
                    // Only imaging exams or exams with at least one analyte are drawn. Anything
                    // else is skipped without touching _counterExams and takes no part in the
                    // page-break decision.
                    if (_examp.is_imagenology || (_examp.analytes != null && _examp.analytes.Count > 0))
                    {
                        //AGREGAR ESPACIO LIBRE PARA EL NOMBRE DEL ESTUDIO
                        _table = new PdfPTable(new float[] { 40, 18, 3, 10, 29 })
                        {
                            WidthPercentage = 100,
                            PaddingTop = 10f
                        };
                        _table.DefaultCell.Border = iTextSharp.text.Rectangle.NO_BORDER;
                        _table.KeepTogether = true;

                        // The exam name row spans all five columns and is indented 9 points so it
                        // sits under the profile heading.
                        PdfPCell _cellGroup = new PdfPCell(new Paragraph(_examp.name, tableBodyTest))
                        {
                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                            HorizontalAlignment = 0,
                            Colspan = 5,
                            PaddingLeft = 9
                        };
                        _table.AddCell(_cellGroup);

                        // The method line is printed only when method is non-empty. Without a
                        // method, the specimen still shows on its own row when PaintNameSpecimen
                        // is set.
                        if (!string.IsNullOrEmpty(_examp.method))
                        {
                            // ToUpper follows the current culture.
                            var nm = _examp.method.ToUpper();

                            if (PaintNameSpecimen && !string.IsNullOrEmpty(_examp.name_specimen))
                            {
                                // For example, method "elisa" with specimen "Serum" becomes "ELISA
                                // - Serum", and the printed line reads "MÉTODO: ELISA - Serum".
                                nm = nm + " - " + _examp.name_specimen;
                            }

                            // The prefixed method text goes through AddLineBreaks with 45 as its
                            // second argument before it is drawn in the grey method font.
                            _cellGroup = new PdfPCell(new Paragraph(AddLineBreaks("MÉTODO: " + nm, 45), tableBodyMethod))
                            {
                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                HorizontalAlignment = 0,
                                Colspan = 9,
                                PaddingLeft = 9
                            };
                            _table.AddCell(_cellGroup);
                        }

                        // With PaintNameSpecimen on, the specimen appears a second time, on its
                        // own full-width row below the method line.
                        if (PaintNameSpecimen && !string.IsNullOrEmpty(_examp.name_specimen))
                        {
                            _cellGroup = new PdfPCell(new Paragraph(_examp.name_specimen, tableBodyMethod))
                            {
                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                HorizontalAlignment = 0,
                                Colspan = 5,
                                PaddingLeft = 9
                            };
                            _table.AddCell(_cellGroup);
                        }

                        // Imaging exams without analyte configuration print a captured-result
                        // label followed by images and interpretation. Every other drawn exam goes
                        // to the analyte branch, which also handles isolated microorganisms.
                        if (_examp.enable_config_analyte == false && _examp.is_imagenology == true)
                        {
                            // A blank name cell and the four-column label together complete one
                            // row.
                            var _separatedThin = new PdfPCell(new Paragraph(" ", tableBodyResult))
                            {
                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                HorizontalAlignment = 0,
                            };
                            _table.AddCell(_separatedThin);

                            // The negative top padding of 10 pulls the label up toward the exam
                            // name.
                            var _cellBody2 = new PdfPCell(new Paragraph("RESULTADO CAPTURADO", tableBodyResult))
                            {
                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                HorizontalAlignment = 1,
                                Colspan = 4,
                                PaddingTop = -10
                            };
                            _table.AddCell(_cellBody2);

                            // Without examImagenology data, the label row is all this exam shows
                            // before its antibiograms and reference values.
                            if (_examp.examImagenology != null)
                            {
                                // An image row is added only when the image list is non-null and
                                // non-empty.
                                if (_examp.examImagenology.list_images_imagenology != null &&
                                    _examp.examImagenology.list_images_imagenology.Count > 0)
                                {
                                    // All images go into one paragraph as inline chunks, so they
                                    // line up side by side and wrap within a single full-width
                                    // cell.
                                    Paragraph _paragraph = new Paragraph();

                                    foreach (var imageName_DB in _examp.examImagenology.list_images_imagenology)
                                    {
                                        // Image.GetInstance receives each stored entry as given,
                                        // as a file path or URL. An entry it cannot load throws
                                        // and aborts the whole render.
                                        Image _img =
                                            Image.GetInstance(imageName_DB);
                                        // Each image is shrunk to 8 percent of its native size.
                                        _img.ScalePercent(8.00f);

                                        // Chunk offsets 5 and 5 shift the image, and the true flag
                                        // lets the line leading grow to the image height so image
                                        // lines do not overlap.
                                        _paragraph.Add(new Chunk(_img, 5, 5, true));
                                    }

                                    // Border 0 means no border; the cell spans the whole row.
                                    _cellBody2 = new PdfPCell(_paragraph)
                                    {
                                        Border = 0,
                                        PaddingTop = 5,
                                        PaddingRight = 5,
                                        Colspan = 5,
                                    };

                                    _table.AddCell(_cellBody2);
                                }

                                // Interfaced results carry HTML interpretation, which is drawn
                                // below. Otherwise only the document name is added to the response
                                // list.
                                if (_examp.examImagenology.is_interfaced)
                                {
                                    _cellBody2 = new PdfPCell(new Paragraph("INTERPRETACIÓN", tableBodyMethod))
                                    {
                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                        HorizontalAlignment = 0,
                                        Colspan = 5
                                    };
                                    _table.AddCell(_cellBody2);

                                    // The stored result HTML is passed through a helper method and
                                    // then wrapped with doctype, html and body elements, so
                                    // XMLWorker receives a whole page.
                                    string html_sheet =
                                        FixHtmlTags(_examp.examImagenology.result_imagenology);
                                    string html =
                                        "<!DOCTYPE html> <html>\n" +
                                        "                             <head></head>\n" +
                                        "                             <body>" + html_sheet +
                                        "</body>\n" +
                                        "                         </html>";

                                    // These are the styles XMLWorker applies to the
                                    // interpretation: 8px body text, 85px images with left
                                    // padding, and the classes used in the stored markup for
                                    // titles, justified and centred text, the cedulas block and
                                    // the footer.
                                    string css =
                                        @"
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

                                    // One cell gathers every parsed element, so the whole
                                    // interpretation flows as one block across the table.
                                    var _cellBodydd2 = new PdfPCell();

                                    // ParseToElementList turns the html and css into iTextSharp
                                    // elements in document order.
                                    var elements =
                                        XMLWorkerHelper.ParseToElementList(html, css);

                                    // Border, padding, span and position are set inside the loop,
                                    // so they apply only once at least one element is parsed. With
                                    // no elements, a bare one-column cell is added.
                                    foreach (var element in elements)
                                    {
                                        _cellBodydd2.AddElement(element);
                                        // Border 1 is Rectangle's top-edge flag, so a line is
                                        // drawn only above the interpretation.
                                        _cellBodydd2.Border = 1;
                                        _cellBodydd2.PaddingLeft = 8f;
                                        _cellBodydd2.Colspan = 5;
                                        // Right and Top set the cell rectangle's coordinates, not
                                        // its padding.
                                        _cellBodydd2.Right = 8;
                                        _cellBodydd2.Top = 25;
                                    }

                                    _table.AddCell(_cellBodydd2);
                                }
                                else
                                {
                                    //si el resultado no fue interfazado se guarda el nombre del documento en esta lista
                                    responseObject.ListImaaginingDocuments.Add(_examp.examImagenology
                                        .name_document);
                                }
                            }
                        }
                        else
                        {
                            // Holds the names of group headings already printed for this exam. A
                            // heading appears once per exam, before its first drawn analyte.
                            var analyteGroup = new List<string>();
                            foreach (var _analyte in _examp.analytes)
                            {
                                // has_group marks that the analyte's group was found. It indents
                                // the analyte's name and curve rows to 11 instead of 9, under the
                                // heading.
                                var has_group = false;
                                // The style bits come from the three print flags, and all eight
                                // combinations map to the matching mix. For example, bold and
                                // underline without italic gives BOLD | UNDERLINE, italic alone
                                // gives ITALIC, and no flag gives NORMAL.
                                var tableBodyAnalyteTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
                                    TableBodyAnalyteTest,
                                    _analyte.print_bold_font && _analyte.print_italics_font &&
                                    _analyte.print_underline_font
                                        ? iTextSharp.text.Font.BOLD | iTextSharp.text.Font.ITALIC | iTextSharp.text.Font.UNDERLINE
                                        : _analyte.print_bold_font && _analyte.print_italics_font
                                            ? iTextSharp.text.Font.BOLDITALIC
                                            : _analyte.print_bold_font && _analyte.print_underline_font
                                                ? iTextSharp.text.Font.BOLD | iTextSharp.text.Font.UNDERLINE
                                                : _analyte.print_bold_font &&
                                                  (!_analyte.print_italics_font &&
                                                   !_analyte.print_underline_font)
                                                    ? iTextSharp.text.Font.BOLD
                                                    : _analyte.print_italics_font &&
                                                      _analyte.print_underline_font
                                                        ? iTextSharp.text.Font.ITALIC | iTextSharp.text.Font.UNDERLINE
                                                        : _analyte.print_italics_font &&
                                                          !_analyte.print_underline_font
                                                            ? iTextSharp.text.Font.ITALIC
                                                            : _analyte.print_underline_font &&
                                                              (!_analyte.print_bold_font &&
                                                               !_analyte.print_italics_font)
                                                                ? iTextSharp.text.Font.UNDERLINE
                                                                : iTextSharp.text.Font.NORMAL,
                                   new BaseColor(0, 0, 0)
                                );

                                // Analytes with print_pdf_analyte false draw nothing, not even
                                // their group heading.
                                if (_analyte.print_pdf_analyte)
                                {
                                    // _alert selects the abnormal font and the arrow icon. It
                                    // starts false for every analyte, and only the alert switch in
                                    // the non-curve branch sets it.
                                    var _alert = false;
                                    Image _imgAlert = null;

                                    var _cellBody2 = new PdfPCell();
                                    // A null id_analyte_group means no heading and no group
                                    // indent.
                                    if (_analyte.id_analyte_group != null)
                                    {
                                        // The group is looked up through _context by id, with one
                                        // awaited query per grouped analyte, run in sequence.
                                        var groupAnalyte = await _context.AnalyteGroups.Where(x =>
                                                x.id_analyte_group == _analyte.id_analyte_group)
                                            .FirstOrDefaultAsync();
                                        // A group id with no matching row is treated as no group.
                                        if (groupAnalyte != null)
                                        {
                                            has_group = true;
                                            // Matching uses Contains, so a name counts as already
                                            // printed when any earlier name contains it. For
                                            // example, "HEMA" is not printed after "HEMATOLOGIA".
                                            if (analyteGroup.Count() > 0)
                                            {
                                                var f = analyteGroup.Where(x => x.Contains(groupAnalyte.name))
                                                    .ToList();
                                                if (f.Count() == 0)
                                                {
                                                    analyteGroup.Add(groupAnalyte.name);
                                                    // Bold italic heading across all five columns,
                                                    // padded 7 above and indented 9.
                                                    _cellBody2 = new PdfPCell(new Paragraph(groupAnalyte.name,
                                                        tableBodyGroup))
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 0,
                                                        Colspan = 5,
                                                        PaddingTop = 7,
                                                        PaddingLeft = 9
                                                    };
                                                    _table.AddCell(_cellBody2);
                                                }
                                            }
                                            else
                                            {
                                                // The first grouped analyte of an exam always prints
                                                // its heading, because the list is still empty.
                                                analyteGroup.Add(groupAnalyte.name);
                                                _cellBody2 = new PdfPCell(new Paragraph(groupAnalyte.name,
                                                    tableBodyGroup))
                                                {
                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                    HorizontalAlignment = 0,
                                                    Colspan = 5,
                                                    PaddingTop = 7,
                                                    PaddingLeft = 9
                                                };
                                                _table.AddCell(_cellBody2);
                                            }
                                        }
                                    }

                                    if (_analyte.is_required == true ||
                                        _analyte.is_required == false)
                                    {
                                        // A result equal to "" adds no rows, although its group
                                        // heading has already been printed by this point. A null
                                        // result still reaches the curve branch; the non-curve
                                        // branch filters it out with IsNullOrEmpty.
                                        if (_analyte.result != "")
                                        {
                                            #region Curvas

                                            // Curve analytes print one row per entry in
                                            // analyteCurves, then an optional analyte chart and a
                                            // spacer row that closes the block.
                                            if (_analyte.is_curve)
                                            {
                                                //mandar a construir filas y se pintan desde aqui y no afuerita
                                                var index_analiteCurves = 0;
                                                // index_analiteCurves counts the points. Points 0
                                                // and 1 choose among four last-column layouts, while
                                                // later points add a blank range cell only when they
                                                // have no alerts.
                                                foreach (var _analiteCurve in _analyte.analyteCurves)
                                                {
                                                    // print_format_transform picks the case: 0 keeps the
                                                    // name, 1 upper-cases it, and any other value
                                                    // lower-cases it. A null or empty name prints as
                                                    // empty.
                                                    _cellBody2 = new PdfPCell(new Paragraph(
                                                        !string.IsNullOrEmpty(_analiteCurve.name)
                                                            ? _analyte.print_format_transform == 0
                                                                ? _analiteCurve.name
                                                                : _analyte.print_format_transform == 1
                                                                    ? _analiteCurve.name.ToUpper()
                                                                    : _analiteCurve.name.ToLower()
                                                            : "", tableBodyAnalyteTest))
                                                    {
                                                        // Curve point names are indented 11 under a group
                                                        // heading and 9 otherwise.
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 0,
                                                        PaddingLeft = has_group ? 11 : 9
                                                    };
                                                    _table.AddCell(_cellBody2);

                                                    // For curve analytes _alert is still false here, so
                                                    // the result uses the normal font and spans two
                                                    // columns (result and icon). The row then totals
                                                    // name 1 + result 2 + unit 1 + range 1 = 5.
                                                    _cellBody2 = new PdfPCell(new Paragraph(_analiteCurve.result,
                                                        _alert ? tableBodyAnormalResult : tableBodyResult))
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 1,
                                                        Colspan = _alert ? 0 : 2
                                                    };
                                                    _table.AddCell(_cellBody2);

                                                    // Unit in the fourth column, centred.
                                                    _cellBody2 = new PdfPCell(
                                                        new Paragraph(_analiteCurve.unit, tableBodyUnity))
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 1
                                                    };
                                                    _table.AddCell(_cellBody2);

                                                    // The first two points choose among four cases. With
                                                    // no range and no alerts the cell is empty; with a
                                                    // range only, the range is shown; with alerts only,
                                                    // one alert cell is shown; with both, the range is
                                                    // shown plus a further row holding the alerts.
                                                    if (index_analiteCurves == 0 || index_analiteCurves == 1)
                                                    {
                                                        // text_alerts_curve is read through Length, so each
                                                        // point must carry a non-null array, possibly empty.
                                                        if (string.IsNullOrEmpty(_analiteCurve.range) &&
                                                            _analiteCurve.text_alerts_curve.Length == 0)
                                                        {
                                                            _cellBody2 = new PdfPCell(
                                                                new Paragraph("", tableBodyRange))
                                                            {
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                HorizontalAlignment = 1
                                                            };
                                                            _table.AddCell(_cellBody2);
                                                        }
                                                        else if (!string.IsNullOrEmpty(_analiteCurve.range) &&
                                                                 _analiteCurve.text_alerts_curve.Length == 0)
                                                        {
                                                            _cellBody2 = new PdfPCell(new Paragraph(
                                                                _analiteCurve.range, tableBodyRange))
                                                            {
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                HorizontalAlignment = 1
                                                            };
                                                            _table.AddCell(_cellBody2);
                                                        }
                                                        else if (string.IsNullOrEmpty(_analiteCurve.range) &&
                                                                 _analiteCurve.text_alerts_curve.Length != 0)
                                                        {
                                                            // Alerts are joined with a newline after each one.
                                                            // For example, ["High", "Recheck"] becomes
                                                            // "High\nRecheck\n" in a single cell.
                                                            var alerts_text = "";

                                                            foreach (var _alertText in _analiteCurve
                                                                         .text_alerts_curve)
                                                            {
                                                                alerts_text = alerts_text + _alertText + "\n";
                                                            }

                                                            // The alert cell spans as many rows as there are
                                                            // points, which keeps the last column reserved for
                                                            // it on the later points' rows.
                                                            _cellBody2 = new PdfPCell(
                                                                new Paragraph(alerts_text, tableBodyTextAlert))
                                                            {
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                HorizontalAlignment = 1,
                                                                ExtraParagraphSpace = 2.7f,
                                                                Rowspan = _analyte.analyteCurves.Count
                                                            };
                                                            _table.AddCell(_cellBody2);
                                                        }
                                                        else if (!string.IsNullOrEmpty(_analiteCurve.range) &&
                                                                 _analiteCurve.text_alerts_curve.Length != 0)
                                                        {
                                                            // The range comes first and completes the point's
                                                            // row.
                                                            _cellBody2 = new PdfPCell(new Paragraph(
                                                                _analiteCurve.range, tableBodyRange))
                                                            {
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                HorizontalAlignment = 1
                                                            };
                                                            _table.AddCell(_cellBody2);

                                                            var alerts_text = "";

                                                            foreach (var _alertText in _analiteCurve
                                                                         .text_alerts_curve)
                                                            {
                                                                alerts_text = alerts_text + _alertText + "\n";
                                                            }

                                                            // A blank cell across four columns moves the alert
                                                            // text into the last column of a new row.
                                                            _cellBody2 = new PdfPCell(
                                                                new Paragraph("", tableBodyAlternativeMethod))
                                                            {
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                HorizontalAlignment = 0,
                                                                Colspan = 4
                                                            };
                                                            _table.AddCell(_cellBody2);

                                                            // This alert cell also spans one row per point.
                                                            _cellBody2 = new PdfPCell(
                                                                new Paragraph(alerts_text, tableBodyTextAlert))
                                                            {
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                HorizontalAlignment = 1,
                                                                ExtraParagraphSpace = 2.7f,
                                                                Rowspan = _analyte.analyteCurves.Count
                                                            };
                                                            _table.AddCell(_cellBody2);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // From the third point on, a point with alerts adds
                                                        // no last cell and leaves that column to a spanning
                                                        // alert cell. Otherwise a blank range cell completes
                                                        // the row.
                                                        if (_analiteCurve.text_alerts_curve.Length == 0)
                                                        {
                                                            _cellBody2 = new PdfPCell(
                                                                new Paragraph("", tableBodyRange))
                                                            {
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                HorizontalAlignment = 1
                                                            };
                                                            _table.AddCell(_cellBody2);
                                                        }
                                                    }

                                                    // A point with url_chart gets a centred, full-width
                                                    // chart image fetched from the chart server. If the
                                                    // server cannot be reached, Image.GetInstance throws
                                                    // and the render stops.
                                                    if (!string.IsNullOrEmpty(_analiteCurve.url_chart))
                                                    {
                                                        //link chart
                                                        Image _imageChart =
                                                            Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" +
                                                                              _analiteCurve.url_chart);
                                                        // The chart image is scaled to 20 percent of its
                                                        // size.
                                                        _imageChart.ScalePercent(20.0f);
                                                        PdfPCell _cellImg =
                                                            new PdfPCell(_imageChart)
                                                            {
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                Colspan = 5,
                                                                HorizontalAlignment = 1
                                                            };
                                                        _table.AddCell(_cellImg);
                                                    }

                                                    // A point comment prints as "NOTA:" plus the text in
                                                    // one first-column cell, which starts the following
                                                    // row.
                                                    if (_analiteCurve.comment != "" && _analiteCurve.comment != null)
                                                    {
                                                        _cellBody2 = new PdfPCell(
                                                            new Paragraph("NOTA:" + _analiteCurve.comment,
                                                                tableBodyTextComments))
                                                        {
                                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                            HorizontalAlignment = 0,
                                                            PaddingLeft = 5
                                                        };
                                                        _table.AddCell(_cellBody2);
                                                    }


                                                    // Advanced for every point, so the first-two-points
                                                    // rule counts all points.
                                                    index_analiteCurves++;
                                                }

                                                // The analyte-level chart comes after all points and
                                                // uses the same URL form and scale as the point
                                                // charts.
                                                if (!string.IsNullOrEmpty(_analyte.url_chart))
                                                {
                                                    //link chart
                                                    Image _imageChart =
                                                        Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" +
                                                                          _analyte.url_chart);
                                                    _imageChart.ScalePercent(20.0f);
                                                    PdfPCell _cellImg =
                                                        new PdfPCell(_imageChart)
                                                        {
                                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                            Colspan = 5,
                                                            HorizontalAlignment = 1
                                                        };
                                                    _table.AddCell(_cellImg);
                                                }

                                                // A spacer row of at least 8 points closes the curve
                                                // block.
                                                _cellBody2 = new PdfPCell(new Paragraph(" ", tableBodyResult))
                                                {
                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                    HorizontalAlignment = 0,
                                                    Colspan = 5,
                                                    MinimumHeight = 8f
                                                };
                                                _table.AddCell(_cellBody2);
                                            }

                                            #endregion
                                            else
                                            {
                                                //is simple es para agregar espacio entre el header y el result
                                                if (_analyte != null && !string.IsNullOrEmpty(_analyte.result))
                                                {
                                                    // File analytes hand their result to the response
                                                    // list and print "RESULTADO CAPTURADO" in the result
                                                    // column instead of the stored value.
                                                    if (_analyte.is_file)
                                                    {
                                                        // The list is created on first use when the response
                                                        // has none.
                                                        if (responseObject.ListImaaginingDocuments == null)
                                                        {
                                                            responseObject.ListImaaginingDocuments =
                                                                new List<string>();
                                                        }

                                                        responseObject.ListImaaginingDocuments.Add(_analyte.result);
                                                    }

                                                    // Only the exact, case-sensitive values "warning"
                                                    // and "danger" raise an alert. Any other value, null
                                                    // included, leaves the result normal.
                                                    switch (_analyte.alert)
                                                    {
                                                        case "warning":
                                                            _alert = true;
                                                            is_alertResult = true;
                                                            // warning loads the down-arrow image and danger the
                                                            // up-arrow image, both from Storage/Images/Results.
                                                            // Path.GetFullPath resolves that folder against the
                                                            // current directory, so the process must run where
                                                            // it is reachable; a missing file throws.
                                                            _imgAlert =
                                                                Image.GetInstance(
                                                                    Path.GetFullPath(Path.Combine("Storage", "Images",
                                                                        "Results",
                                                                        "arrow_down-bg.png")));
                                                            // Icons are shrunk to 20 percent to fit the narrow
                                                            // third column.
                                                            _imgAlert.ScalePercent(20.0f);
                                                            break;
                                                        case "danger":
                                                            _alert = true;
                                                            is_alertResult = true;
                                                            _imgAlert =
                                                                Image.GetInstance(
                                                                    Path.GetFullPath(Path.Combine("Storage", "Images",
                                                                        "Results", "arrow_up_bg.png")));
                                                            _imgAlert.ScalePercent(20.0f);
                                                            break;
                                                        default:
                                                            break;
                                                    }

                                                    // Simple exams leave the name column blank, and
                                                    // their result cells use a top padding of -10 so
                                                    // they sit closer to the exam name.
                                                    if (_examp.is_simple)
                                                    {
                                                        _cellBody2 = new PdfPCell(new Paragraph(" ",
                                                            tableBodyAnalyteTest))
                                                        {
                                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                            HorizontalAlignment = 0,
                                                        };
                                                        _table.AddCell(_cellBody2);
                                                    }
                                                    else
                                                    {
                                                        // The analyte name follows the same case rule as
                                                        // curve points; a null or empty name prints as a
                                                        // single space.
                                                        _cellBody2 = new PdfPCell(new Paragraph(
                                                            !string.IsNullOrEmpty(_analyte.name)
                                                                ? _analyte.print_format_transform == 0
                                                                    ? _analyte.name
                                                                    : _analyte.print_format_transform == 1
                                                                        ? _analyte.name.ToUpper()
                                                                        : _analyte.name.ToLower()
                                                                : " ", tableBodyAnalyteTest))
                                                        {
                                                            // Indented 11 under a group heading, 9 otherwise.
                                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                            HorizontalAlignment = 0,
                                                            PaddingLeft = has_group ? 11 : 9
                                                        };
                                                        _table.AddCell(_cellBody2);
                                                    }

                                                    // Observations place the result as left-aligned text
                                                    // across the result, icon, unit and range columns
                                                    // (Colspan 4), completing the row with the name
                                                    // cell. No unit, range, comment or chart cells
                                                    // follow.
                                                    if (_analyte.is_observation)
                                                    {
                                                        _cellBody2 = new PdfPCell(
                                                            new Paragraph(_analyte.result,
                                                                tableBodyResult))
                                                        {
                                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                            HorizontalAlignment = 0,
                                                            PaddingTop = _examp.is_simple ? -10 : 0,
                                                            Colspan = 4
                                                        };
                                                        _table.AddCell(_cellBody2);
                                                    }
                                                    else
                                                    {
                                                        // The result column holds the file label or the
                                                        // stored result, in bold when alerted.
                                                        _cellBody2 = new PdfPCell(new Paragraph(
                                                            _analyte.is_file
                                                                ? "RESULTADO CAPTURADO"
                                                                : _analyte.result,
                                                            _alert ? tableBodyAnormalResult : tableBodyResult))
                                                        {
                                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                            HorizontalAlignment = 1,
                                                            PaddingTop = _examp.is_simple ? -10 : 0
                                                        };

                                                        _table.AddCell(_cellBody2);
                                                        // The third column holds the arrow image when
                                                        // alerted and an empty cell otherwise, so the row
                                                        // keeps its five cells.
                                                        if (_alert)
                                                        {
                                                            _cellBody2 = new PdfPCell(_imgAlert)
                                                            {
                                                                HorizontalAlignment = 5,
                                                                VerticalAlignment = 0,
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                PaddingTop = _examp.is_simple ? -10 : 0
                                                            };
                                                            _table.AddCell(_cellBody2);
                                                        }
                                                        else
                                                        {
                                                            _cellBody2 = new PdfPCell(new Paragraph("",
                                                                tableBodyResult))
                                                            {
                                                                HorizontalAlignment = 5,
                                                                VerticalAlignment = 0,
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                PaddingTop = _examp.is_simple ? -10 : 0
                                                            };
                                                            _table.AddCell(_cellBody2);
                                                        }

                                                        // Unit in the fourth column.
                                                        _cellBody2 = new PdfPCell(new Paragraph(_analyte.unit,
                                                            tableBodyUnity))
                                                        {
                                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                            HorizontalAlignment = 1,
                                                            PaddingTop = _examp.is_simple ? -10 : 0
                                                        };

                                                        _table.AddCell(_cellBody2); //aqui se pinta la unidad
                                                        // The last column has four cases, covering range set
                                                        // or empty against text_alerts null or not null;
                                                        // exactly one of them matches any analyte.
                                                        if (string.IsNullOrEmpty(_analyte.range) &&
                                                            _analyte.text_alerts == null)
                                                        {
                                                            // With no range and no alerts, a blank cell
                                                            // completes the row.
                                                            _cellBody2 = new PdfPCell(new Paragraph(" ",
                                                                tableBodyRange))
                                                            {
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                HorizontalAlignment = 1,
                                                                PaddingTop = _examp.is_simple ? -10 : 0

                                                            };
                                                            _table.AddCell(_cellBody2);
                                                        }
                                                        else if (!string.IsNullOrEmpty(_analyte.range) &&
                                                                 _analyte.text_alerts == null)
                                                        {
                                                            // With a range only, it is printed centred in the
                                                            // last column.
                                                            _cellBody2 = new PdfPCell(new Paragraph(_analyte.range,
                                                                tableBodyRange))
                                                            {
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                HorizontalAlignment = 1,
                                                                PaddingTop = _examp.is_simple ? -10 : 0

                                                            };
                                                            _table.AddCell(_cellBody2);
                                                        }
                                                        else if (string.IsNullOrEmpty(_analyte.range) &&
                                                                 _analyte.text_alerts != null)
                                                        {
                                                            //resultado tecnico - El analito no tiene rango, pero si tiene alertas
                                                            var cont_text_alerts = 0;
                                                            // The first alert fills the row's last column. Each
                                                            // further alert gets its own row made of a blank
                                                            // four-column cell and the alert. For example,
                                                            // ["A","B"] prints A beside the result and B on the
                                                            // next row.
                                                            foreach (var _textAlert in _analyte.text_alerts)
                                                            {
                                                                if (cont_text_alerts == 0)
                                                                {
                                                                    _cellBody2 = new PdfPCell(
                                                                        new Paragraph(_textAlert, tableBodyTextAlert))
                                                                    {
                                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                        HorizontalAlignment = 1,
                                                                        PaddingTop = _examp.is_simple ? -10 : 0,
                                                                        ExtraParagraphSpace = 2.7f
                                                                    };
                                                                    _table.AddCell(_cellBody2);
                                                                }
                                                                else
                                                                {
                                                                    // A blank cell across the name, result, icon and
                                                                    // unit columns pushes this alert into the last
                                                                    // column.
                                                                    _cellBody2 = new PdfPCell(
                                                                        new Paragraph("", tableBodyTextAlert))
                                                                    {
                                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                        HorizontalAlignment = 1,
                                                                        Colspan = 4
                                                                    };
                                                                    _table.AddCell(_cellBody2);

                                                                    _cellBody2 = new PdfPCell(
                                                                        new Paragraph(_textAlert, tableBodyTextAlert))
                                                                    {
                                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                        HorizontalAlignment = 1,
                                                                        ExtraParagraphSpace = 2.7f
                                                                    };
                                                                    _table.AddCell(_cellBody2);
                                                                }

                                                                cont_text_alerts++;
                                                            }
                                                        }
                                                        else if (!string.IsNullOrEmpty(_analyte.range) &&
                                                                 _analyte.text_alerts != null)
                                                        {
                                                            //resultado tecnico - El analito tiene rango, y tiene alertas
                                                            _cellBody2 = new PdfPCell(new Paragraph(_analyte.range,
                                                                tableBodyRange))
                                                            {
                                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                HorizontalAlignment = 1,
                                                                PaddingTop = _examp.is_simple ? -10 : 0
                                                            };
                                                            // The range completes the analyte row, and each
                                                            // alert then goes on a row of its own below it.
                                                            _table.AddCell(_cellBody2);

                                                            foreach (var _textAlert in _analyte.text_alerts)
                                                            {
                                                                // This blank four-column cell in the spacer font
                                                                // places the alert in the last column.
                                                                _cellBody2 = new PdfPCell(
                                                                    new Paragraph(" ", tableBodyAlternativeMethod))
                                                                {
                                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                    HorizontalAlignment = 0,
                                                                    Colspan = 4
                                                                };
                                                                _table.AddCell(_cellBody2);

                                                                _cellBody2 = new PdfPCell(
                                                                    new Paragraph(_textAlert, tableBodyTextAlert))
                                                                {
                                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                    HorizontalAlignment = 1,
                                                                    ExtraParagraphSpace = 2.7f
                                                                };
                                                                _table.AddCell(_cellBody2);
                                                            }
                                                        }

                                                        //aqui se valida el serverurl para pintar los comment de otra forma
                                                        if (_analyte.comment != "")
                                                        {
                                                            // On one fixed host value, the comment is split into
                                                            // a "NOTA: " label in the first column, the text
                                                            // across three columns and a blank last cell. Other
                                                            // hosts put "NOTA: " and the text together across
                                                            // three columns, plus a blank two-column cell. Both
                                                            // layouts total five.
                                                            if (serverUlr == "https://lis-alpha.example")
                                                            {
                                                                _cellBody2 = new PdfPCell(
                                                                    new Paragraph("NOTA: ", tableBodyTextComments))
                                                                {
                                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                    HorizontalAlignment = 0,
                                                                    PaddingLeft = 5
                                                                };

                                                                _table.AddCell(_cellBody2);

                                                                // The comment text is centred across the result,
                                                                // icon and unit columns.
                                                                _cellBody2 = new PdfPCell(new Paragraph(
                                                                    _analyte.comment, tableBodyTextComments))
                                                                {
                                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                    HorizontalAlignment = 1,
                                                                    Colspan = 3,
                                                                    PaddingLeft = 5
                                                                };
                                                                _table.AddCell(_cellBody2);

                                                                // A blank last cell completes the comment row.
                                                                _cellBody2 = new PdfPCell(
                                                                    new Paragraph("", tableBodyTextAlert))
                                                                {
                                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                    HorizontalAlignment = 1
                                                                };
                                                                _table.AddCell(_cellBody2);
                                                            }
                                                            else
                                                            {
                                                                // A null comment passes the != "" test and prints as
                                                                // a bare "NOTA: ", because concatenating null adds
                                                                // nothing.
                                                                _cellBody2 = new PdfPCell(
                                                                    new Paragraph("NOTA: " + _analyte.comment,
                                                                        tableBodyTextComments))
                                                                {
                                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                    HorizontalAlignment = 0,
                                                                    Colspan = 3,
                                                                    PaddingLeft = has_group ? 7 : 9
                                                                };
                                                                _table.AddCell(_cellBody2);

                                                                // A blank cell across the unit and range columns
                                                                // completes the row.
                                                                _cellBody2 = new PdfPCell(new Paragraph("",
                                                                    tableBodyTextAlert))
                                                                {
                                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                    HorizontalAlignment = 1,
                                                                    Colspan = 2
                                                                };
                                                                _table.AddCell(_cellBody2);
                                                            }
                                                        }

                                                        // The chart for a plain analyte comes after its
                                                        // comment, full width and centred.
                                                        if (!string.IsNullOrEmpty(_analyte.url_chart))
                                                        {
                                                            //link chart
                                                            Image _imageChart =
                                                                Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" +
                                                                                  _analyte.url_chart);
                                                            _imageChart.ScalePercent(20.0f);
                                                            PdfPCell _cellImg =
                                                                new PdfPCell(_imageChart)
                                                                {
                                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                                    Colspan = 5,
                                                                    HorizontalAlignment = 1
                                                                };
                                                            _table.AddCell(_cellImg);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The icon is cleared before the next analyte; _alert is
                                    // declared inside the loop, so it resets as well.
                                    _imgAlert = null;
                                }
                            }

                            #region Microorganismos Aislados

                            // Drawn for analyte exams whose list is non-null; a non-null but empty
                            // list still prints the label.
                            if (_examp.ListIsolatedMicroorganims != null)
                            {
                                var _cellBody2 = new PdfPCell();
                                // The label occupies the first column over two rows per organism,
                                // so three organisms give a row span of 6. Its top padding is 17
                                // with more than one organism and 4.5 with one.
                                _cellBody2 = new PdfPCell(new Paragraph("MICROORGANISMOS AISLADOS: ",
                                    tableBodyTestIsolatedMicroorganism))
                                {
                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                    HorizontalAlignment = 0,
                                    Rowspan = _examp.ListIsolatedMicroorganims.Count * 2,
                                    PaddingTop = _examp.ListIsolatedMicroorganims.Count > 1 ? 17 : 4.5f
                                };
                                _table.AddCell(_cellBody2);

                                // For each organism, the bacterium and the result (two columns
                                // each) fill columns two to five of the first row, and the
                                // identification cell fills them on the second row.
                                foreach (var img in _examp.ListIsolatedMicroorganims)
                                {
                                    // The bacterium name is printed in italics.
                                    _cellBody2 = new PdfPCell(new Paragraph(img.name_bacterium,
                                        tableBodyBacteriumIsolated))
                                    {
                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                        HorizontalAlignment = 0,
                                        Colspan = 2,
                                        PaddingTop = 4.5f
                                    };
                                    _table.AddCell(_cellBody2);

                                    // The result of the isolated organism sits next to its name.
                                    _cellBody2 = new PdfPCell(new Paragraph(img.result, tableBodyResultIsolatedMicroorganims))
                                    {
                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                        HorizontalAlignment = 0,
                                        Colspan = 2,
                                        PaddingTop = 4.5f
                                    };
                                    _table.AddCell(_cellBody2);

                                    // A non-empty identification test name prints with its label.
                                    // An empty name still adds a four-column cell, so the label's
                                    // row span stays aligned.
                                    if (img.name_mic_identification_test != "")
                                    {
                                        _cellBody2 = new PdfPCell(new Paragraph("Pueba de identificacón: " + img.name_mic_identification_test, tableBodyResultIsolatedMicroorganims))
                                        {
                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                            HorizontalAlignment = 0,
                                            Colspan = 4,
                                            PaddingTop = 1.5f
                                        };
                                        _table.AddCell(_cellBody2);
                                    }
                                    else
                                    {
                                        // An empty four-column placeholder with minimal padding.
                                        _cellBody2 = new PdfPCell(new Paragraph("", tableBodyResultIsolatedMicroorganims))
                                        {
                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                            HorizontalAlignment = 0,
                                            Colspan = 4,
                                            PaddingTop = 0.5f
                                        };
                                        _table.AddCell(_cellBody2);
                                    }
                                }
                            }

                            #endregion
                        }

                        #region Antibiogramas

                        // Antibiograms follow for any drawn exam: a full-width title, a header
                        // row, then one row per reported antibiotic.
                        if (_examp.ListMicAntibiograms != null && _examp.ListMicAntibiograms.Count > 0)
                        {
                            foreach (var _antibiogram in _examp.ListMicAntibiograms)
                            {
                                // The bacterium row is read from _context by id; when none is
                                // found, the header shows an empty name.
                                var name_bacterium = await
                                    _context.Bacteriums.Where(x =>
                                            x.id_mic_bacterium == _antibiogram.id_mic_bacterium)
                                        .FirstOrDefaultAsync();

                                var data_antibiogram = await
                                    _context.Antibiograms.Where(x =>
                                            x.id_mic_antibiogram == _antibiogram.id_mic_antibiogram)
                                        .FirstOrDefaultAsync();

                                var _cellBody2fs = new PdfPCell();


                                // The title row spans all five columns.
                                _cellBody2fs = new PdfPCell(new Paragraph("Antibiograma: ",
                                            tableBodyWordAntibiogram))
                                    { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 0, Colspan = 5 };
                                _table.AddCell(_cellBody2fs);

                                // The bacterium (one column) plus "Interpretación" and "CMI" (two
                                // columns each) make a five-column header row.
                                _cellBody2fs = new PdfPCell(new Paragraph(
                                    name_bacterium == null ? "" : name_bacterium.bacterium,
                                    tableBodyBacteriumAntibiogram)) { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 1 };
                                _table.AddCell(_cellBody2fs);

                                _cellBody2fs = new PdfPCell(
                                    new Paragraph("Interpretación", tableBodyWordAntibiogram))
                                    { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 1, Colspan = 2 };
                                _table.AddCell(_cellBody2fs);

                                _cellBody2fs = new PdfPCell(
                                    new Paragraph("CMI", tableBodyWordAntibiogram))
                                    { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 1, Colspan = 2 };
                                _table.AddCell(_cellBody2fs);

                                // antibiotics is iterated directly, so each antibiogram must carry
                                // a non-null list.
                                foreach (var _antibiotic in _antibiogram.antibiotics)
                                {
                                    // Antibiotics whose cim and interpretacion are both null are
                                    // left out. The rest get name, interpretation and CMI across 1
                                    // + 2 + 2 columns.
                                    if (_antibiotic.cim != null || _antibiotic.interpretacion != null)
                                    {
                                        var _cellBody2fsDinamico = new PdfPCell();
                                        _cellBody2fsDinamico = new PdfPCell(
                                            new Paragraph(_antibiotic.antibiotic,
                                                tableBodyNameAntibiotics))
                                            { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 3 };
                                        _table.AddCell(_cellBody2fsDinamico);

                                        _cellBody2fsDinamico = new PdfPCell(
                                            new Paragraph(_antibiotic.interpretacion,
                                                tableBodyResultAntibiogram))
                                            { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 1, Colspan = 2 };
                                        _table.AddCell(_cellBody2fsDinamico);

                                        // An empty cim prints as "--"; a non-empty one prints as
                                        // stored.
                                        _cellBody2fsDinamico = new PdfPCell(
                                            new Paragraph(_antibiotic.cim == "" ? "--" : _antibiotic.cim,
                                                tableBodyResultAntibiogram))
                                            { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 1, Colspan = 2 };
                                        _table.AddCell(_cellBody2fsDinamico);
                                    }
                                }
                            }
                        }

                        #endregion

                        #region Valores de referencia global

                        // The list is used without a null check, so each drawn exam must carry
                        // ListGlobalReferenceValues, possibly empty.
                        if (_examp.ListGlobalReferenceValues.Count > 0) //datos de microbiología
                        {
                            foreach (var _globalReferenceValues in _examp.ListGlobalReferenceValues)
                            {
                                // Each entry's text is wrapped in a small HTML page written over
                                // several lines, so the reader below can process it line by line.
                                // The <br /> puts a line break before the text.
                                string cad =
                                    "<html>\n" +
                                    "                                 <head></head>\n" +
                                    "                                 <body style='font-size: 7px;'>\n" +
                                    "                                     <br />" + _globalReferenceValues.text +
                                    "</body>\n" +
                                    "                             </html>";
                                // Tag styles for HTMLWorker set paragraphs to 7px and tables to
                                // full width, unless the markup sets otherwise.
                                StyleSheet ST = new StyleSheet();

                                ST.LoadTagStyle("p", "style", "font-size: 7px;");
                                ST.LoadTagStyle("table", "style", "width: 100%;");

                                #region TABLA DE REFERENCIAS COMPARATIVAS

                                // The HTML is processed line by line before the HTMLWorker parse.
                                // Self-closing paragraphs are rewritten as closing tags, any line
                                // containing "<table" has its opening table tag replaced by a fixed
                                // styled table tag, and image tags are removed from the text with the
                                // rest of the line kept.
                                using (StringReader d = new StringReader(cad))
                                {
                                    // Rewritten lines are joined with nothing between them, so
                                    // lines "<p>a" and "b</p>" become "<p>ab</p>" and words split
                                    // across lines run together.
                                    string myString = "";
                                    // Holds the base64 payloads pulled out of <img> tags; they are
                                    // drawn as separate image rows before the parsed text.
                                    var array_img = new List<string>();
                                    // Peek returns -1 at the end of the string, which ends the
                                    // loop.
                                    while (d.Peek() > -1)
                                    {
                                        //paliativo
                                        string x = d.ReadLine();
                                        if (x.Contains("<p />"))
                                        {
                                            x = x.Replace("<p />", "</p>");
                                        }

                                        // Only the opening table tag is replaced, so anything else on
                                        // the same line as the opening table tag, such as text or other
                                        // cells, is kept.
                                        if (x.Contains("<table"))
                                        {
                                            x =
                                                System.Text.RegularExpressions.Regex.Replace(x, "<table[^>]*>?", "<table border='1' bordercolor='#ccc' cellpadding='2' cellspacing='0' style='max-width: 30%; border-collapse:collapse; font-size: 6px; border: 1px solid #000;' >");
                                        }

                                        // For an <img> line, the line is split on double quotes
                                        // and the first part containing "data:image" is kept.
                                        // Everything after its first comma is then taken as
                                        // base64, for example "data:image/png;base64,XXXX" gives
                                        // "XXXX". Single-quoted attributes or non-data URLs are
                                        // not found and give no image. The image tags are removed
                                        // and the rest of the line is kept.
                                        if (x.Contains("<img"))
                                        {
                                            string[] g = x.Split("\"");
                                            string _value = "";

                                            if (g.Length>0)
                                            {
                                                foreach (var _str in g)
                                                {
                                                    if (_str.Contains("data:image"))
                                                    {
                                                        _value = _str;
                                                        break;
                                                    }
                                                }
                                            }
                                            
                                            if (_value != "")
                                            {
                                                string[] _str = _value.Split(",");
                                                // A value without a comma splits into a single part
                                                // and adds no image.
                                                if (_str.Length > 1)
                                                {
                                                    array_img.Add(_str[1]);
                                                }
                                            }
                                            myString += System.Text.RegularExpressions.Regex.Replace(x, "<img[^>]*>", "");
                                        }
                                        else
                                        {
                                            myString += x;
                                        }
                                    }

                                    // HTMLWorker turns the joined markup, styled by ST, into a
                                    // list of elements.
                                    List<IElement> p3 = HTMLWorker.ParseToList(
                                        new StringReader(myString.ToString()), ST);

                                    // Sets the exam table's own alignment to left; it is set
                                    // again, to the same value, for each reference value.
                                    _table.HorizontalAlignment = 0;
                                    
                                    // Images come before all text elements from the same entry,
                                    // wherever they stood in the HTML.
                                    foreach (var cima in array_img)
                                    {
                                        PdfPCell _cell2 = new PdfPCell();
                                        // Convert.FromBase64String throws on a malformed payload,
                                        // which aborts the render.
                                        var _image = Image.GetInstance(Convert.FromBase64String(cima));
                                        // ScaleToFit is followed by absolute width and height, so
                                        // each image ends up 550 by 350 whatever its proportions.
                                        _image.ScaleToFit(600f, 400f);
                                        _image.ScaleAbsoluteWidth(550f);
                                        _image.ScaleAbsoluteHeight(350f);
                                        // Each image fills a full row, with no border or padding.
                                        _cell2 = new PdfPCell(_image)
                                        {
                                            HorizontalAlignment = 0, VerticalAlignment = 0, Border = 0,
                                            PaddingTop = 0, PaddingLeft = 0, Colspan = 5
                                        };
                                        _table.AddCell(_cell2);
                                    }

                                    // Each parsed element gets a cell of its own.
                                    foreach (IElement e in p3)
                                    {
                                        PdfPCell _cell2 = new PdfPCell();

                                        // Parsed tables are recognised by the text ToString
                                        // returns and are placed in a two-column cell; other
                                        // elements get a full-width cell.
                                        if (e.ToString() == "iTextSharp.text.pdf.PdfPTable")
                                        {
                                            _cell2.AddElement(e);
                                            _cell2.Border = 0;
                                            _cell2.HorizontalAlignment = 2;
                                            _cell2.PaddingLeft = 0;
                                            _cell2.Colspan = 2;
                                            _table.AddCell(_cell2);
                                        }
                                        else
                                        {
                                            // Elements other than tables, such as paragraphs, take
                                            // the whole row.
                                            _cell2.AddElement(e);
                                            _cell2.Border = 0;
                                            _cell2.HorizontalAlignment = 2;
                                            _cell2.PaddingLeft = 0;
                                            _cell2.Colspan = 5;
                                            _table.AddCell(_cell2);
                                        }
                                    }
                                }

                                #endregion
                            }

                            // A spacer of at least 8 points follows all reference values of the
                            // exam.
                            var _separatedEnd = new PdfPCell(new Paragraph(" ", tableBodyTest))
                            {
                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                HorizontalAlignment = 2,
                                Colspan = 5,
                                MinimumHeight = 8f
                            };
                            _table.AddCell(_separatedEnd);
                        }

                        #endregion

                        // The table is added in every branch; the branches only decide whether a
                        // page break follows. With drawn exams [A, B, C] where only B has
                        // print_new_page, A is followed by a break because the next exam is
                        // flagged, B by one because it is flagged itself, and C, which reaches the
                        // total count, by none.
                        if (_counterExams == _totalExams)
                        {
                            // For the last exam of the profile there is no page break, so the
                            // footer or the next profile can follow on the same page.
                            _document.Add(_table);
                        }
                        else if (_examp.print_new_page ||
                                 _ListIndividualExamsProfile[_counterExams].print_new_page)
                        {
                            // The next exam is read from the ordered list using the 1-based
                            // counter, which at this point equals its index. Chunk.NEXTPAGE then
                            // starts a new page.
                            _document.Add(_table);
                            _document.Add(Chunk.NEXTPAGE);
                        }
                        else
                        {
                            _document.Add(_table);
                        }

                        // Advanced only for exams that were drawn.
                        _counterExams++;
                    }
                }

                // Footer layout: on one fixed host value, "VALIDADO POR" takes three columns and a
                // right-aligned "LIBERADO POR" takes two. Elsewhere, the validation line spans all
                // five columns and no release line is shown.
                int span_colspan = 5;
                var if_has_comment = false;
                if (serverUlr == "https://lis-beta.example")
                {
                    span_colspan = 3;
                    if_has_comment = true;
                }
                else
                {
                    span_colspan = 5;
                    if_has_comment = false;
                }

                // The footer is drawn only for real profiles with a non-empty release_user, as its
                // own table after the last exam.
                if (_valueProfile.isProfile && _valueProfile.release_user != "" &&
                    _valueProfile.release_user != null)
                {
                    // A new table holds the footer, so it is placed after the exam tables already
                    // written.
                    _table = new PdfPTable(new float[] { 40, 18, 3, 10, 29 })
                    {
                        WidthPercentage = 100,
                        PaddingTop = 10f
                    };
                    _table.DefaultCell.Border = iTextSharp.text.Rectangle.NO_BORDER;
                    var _releaseEnd = new PdfPCell();
                    // The validation line is indented 5, in the fixed 7-point italic footer font.
                    _releaseEnd = new PdfPCell(new Paragraph("VALIDADO POR: " + _valueProfile.release_user,
                            tableBodyReleaseUser))
                    {
                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                        HorizontalAlignment = 0,
                        Colspan = span_colspan,
                        MinimumHeight = 8f,
                        PaddingLeft = 5
                    };
                    _table.AddCell(_releaseEnd);

                    // Only the host that narrows the validation line adds the release line beside
                    // it.
                    if (if_has_comment)
                    {
                        // An empty valid_user leaves the right cell blank, but the cell still
                        // fills the last two columns.
                        _releaseEnd = new PdfPCell(new Paragraph(
                            _valueProfile.valid_user != ""
                                ? "LIBERADO POR: " + _valueProfile.valid_user
                                : "", tableBodyReleaseUser))
                        {
                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                            HorizontalAlignment = 2,
                            Colspan = 2,
                            MinimumHeight = 8f,
                            PaddingRight = 5
                        };
                        _table.AddCell(_releaseEnd);
                    }


                    // A blank full-width row ends the footer.
                    _releaseEnd = new PdfPCell(new Paragraph(" ", tableBodyReleaseUser))
                    {
                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                        HorizontalAlignment = 0,
                        Colspan = 5,
                        MinimumHeight = 8f,
                        PaddingLeft = 5
                    };
                    _table.AddCell(_releaseEnd);


                    // Written straight away, before the next profile starts.
                    _document.Add(_table);
                }
            }
        }

        #endregion

        // After the profiles, a page break comes before the standalone exams when the first entry
        // of ListExams has print_new_page.
        if (ListProfiles != null && ListProfiles.Count > 0 && ListExams.Count > 0 &&
            ListExams[0].print_new_page == true)
        {
            _document.Add(Chunk.NEXTPAGE);
        }

        #region Examenes

        // ListExams is read without a null check, so callers pass a list, possibly empty.
        // counterExams is 1-based and is compared with totalExams for the page-break rule.
        int totalExams = ListExams.Count;
        int counterExams = 1;

        // Standalone exams are drawn in list order, each into its own table.
        foreach (var _examPrint in ListExams)
        {
            // Here _valueProfile is the standalone exam being drawn, not a profile.
            ExamCapturePrint _valueProfile = _examPrint;

            _table = new PdfPTable(new float[] { 40, 18, 3, 10, 29 })
            {
                WidthPercentage = 100,
                PaddingTop = 10f
            };

            _table.DefaultCell.Border = iTextSharp.text.Rectangle.NO_BORDER;
            // KeepTogether keeps the exam's table on one page when it fits.
            _table.KeepTogether = true;

            // Unlike the per-analyte flag inside profiles, has_group here is true when any analyte
            // is a file. Such exams print no name, method or analyte rows and only send non-empty
            // file results to the response list. They still get the spacer, antibiograms and
            // reference values, but no validation footer.
            bool has_group = _valueProfile.listAnalytes != null &&
                             _valueProfile.listAnalytes.Any(a => a.is_file == true);

            // Regular exams get a name, an optional method, then either imaging content or analyte
            // rows, followed by isolated microorganisms.
            if (!has_group)
            {
                // Non-imaging exams with no analytes are skipped with continue, which also skips
                // the counter increment, so no table is added for them.
                if (!_valueProfile.is_imagenology &&
                    (_valueProfile.listAnalytes == null || _valueProfile.listAnalytes.Count == 0))
                {
                    continue;
                }

                // The exam name spans all five columns, without the indent used inside profiles.
                var _cellBody2 = new PdfPCell(new Paragraph(_valueProfile.name, tableBodyTest))
                {
                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                    HorizontalAlignment = 0,
                    Colspan = 5,
                };
                _table.AddCell(_cellBody2);

                // The method line is printed when method is non-empty. The specimen is appended as
                // in profiles, but it is not printed on a separate row.
                if (_valueProfile.method != "" && _valueProfile.method != null)
                {
                    var nm = _valueProfile.method.ToUpper();

                    if (PaintNameSpecimen && !string.IsNullOrEmpty(_valueProfile.name_specimen))
                    {
                        nm = nm + " - " + _valueProfile.name_specimen;
                    }

                    // The same AddLineBreaks call with 45, spanning the five columns.
                    _cellBody2 = new PdfPCell(new Paragraph(AddLineBreaks("MÉTODO: " + nm, 45),
                            tableBodyMethod))
                    {
                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                        HorizontalAlignment = 0,
                        Colspan = 5
                    };
                    _table.AddCell(_cellBody2);
                }

                // Imaging exams without analyte configuration show a captured-result label, the
                // images and, when interfaced, the HTML interpretation.
                if (_valueProfile.enable_config_analyte == false && _valueProfile.is_imagenology == true)
                {
                    _cellBody2 = new PdfPCell(new Paragraph(" ", tableBodyResult))
                    {
                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                        HorizontalAlignment = 0,
                    };
                    _table.AddCell(_cellBody2);

                    // The label spans four columns beside a blank first cell and is pulled up by a
                    // negative top padding.
                    _cellBody2 = new PdfPCell(new Paragraph("RESULTADO CAPTURADO", tableBodyResult))
                    {
                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                        HorizontalAlignment = 1,
                        Colspan = 4,
                        PaddingTop = -10
                    };
                    _table.AddCell(_cellBody2);

                    // Without examImagenology, only the label is shown.
                    if (_valueProfile.examImagenology != null)
                    {
                        if (_valueProfile.examImagenology.list_images_imagenology != null &&
                            _valueProfile.examImagenology.list_images_imagenology.Count > 0)
                        {
                            // The images are placed inline in one paragraph, each scaled to 8
                            // percent, as in profiles.
                            Paragraph _paragraph = new Paragraph();

                            foreach (var imageName_DB in _valueProfile.examImagenology.list_images_imagenology)
                            {
                                Image _img =
                                    Image.GetInstance(imageName_DB);
                                _img.ScalePercent(8.00f);
                                _paragraph.Add(new Chunk(_img, 5, 5, true));
                            }

                            _cellBody2 = new PdfPCell(_paragraph)
                            {
                                Border = 0,
                                PaddingTop = 5,
                                PaddingRight = 5,
                                Colspan = 5,
                            };

                            _table.AddCell(_cellBody2);
                        }

                        // Interfaced results get an interpretation heading and the parsed HTML;
                        // others add their document name to the response list.
                        if (_valueProfile.examImagenology.is_interfaced == true)
                        {
                            _cellBody2 = new PdfPCell(new Paragraph("INTERPRETACIÓN", tableBodyMethod))
                            {
                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                HorizontalAlignment = 0,
                                Colspan = 5
                            };
                            _table.AddCell(_cellBody2);

                            // The stored HTML passes through the same helper and is wrapped in a
                            // page skeleton for XMLWorker.
                            string html_sheet =
                                FixHtmlTags(_valueProfile.examImagenology.result_imagenology);
                            string html =
                                "<!DOCTYPE html> <html>\n" +
                                "                             <head></head>\n" +
                                "                             <body>" + html_sheet + "</body>\n" +
                                "                         </html>";

                            string css =
                                @"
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

                            // A single cell holds all parsed elements. Its border, padding, span
                            // and coordinates are set in the loop, so an empty parse leaves a
                            // one-column cell.
                            var _cellBodydd2 = new PdfPCell();

                            var elements =
                                XMLWorkerHelper.ParseToElementList(html, css);

                            foreach (var element in elements)
                            {
                                _cellBodydd2.AddElement(element);
                                _cellBodydd2.Border = 1;
                                _cellBodydd2.PaddingLeft = 8f;
                                _cellBodydd2.Colspan = 5;
                                _cellBodydd2.Right = 8;
                                _cellBodydd2.Top = 25;
                            }

                            // The cell is added after all elements are in it.
                            _table.AddCell(_cellBodydd2);
                        }
                        else
                        {
                            // For non-interfaced imaging, only the document name is recorded.
                            responseObject.ListImaaginingDocuments.Add(_valueProfile.examImagenology
                                .name_document);
                        }
                    }
                }
                else
                {
                    // Holds the names of group headings already printed for this exam.
                    var analyteGroup = new List<string>();
                    var controlTextCommentGeneral = new HashSet<string>();
                    // The exam's analytes are taken in stored order; listAnalytes is not re-sorted
                    // here.
                    foreach (var _analyte in _valueProfile.listAnalytes)
                    {
                        if (_analyte.is_file == true)
                        {
                            if (_analyte.is_file && !string.IsNullOrEmpty(_analyte.result))
                            {
                                if (responseObject.ListImaaginingDocuments == null)
                                {
                                    responseObject.ListImaaginingDocuments =
                                        new List<string>();
                                }

                                responseObject.ListImaaginingDocuments.Add(_analyte.result);
                            }
                        }
                        else
                        {
                            // Only the exact name "NOTA" is caught, because the second test
                            // requires it untrimmed and in upper case. Such an analyte prints no
                            // row; its name and result are only read into locals.
                            if (_analyte.name?.Trim().Equals("NOTA", StringComparison.OrdinalIgnoreCase) == true &&
                                _analyte.name == "NOTA")
                            {
                                var testclave = _analyte.name;
                                var testvalor = _analyte.result;
                            }
                            else
                            {
                                // Here _alert marks that the analyte's group was found, and it
                                // drives the name and comment indents. The result's alert styling
                                // uses _resultAlert instead.
                                var _alert = false;
                                // Uses the same flag-to-style mapping as in profiles.
                                var tableBodyAnalyteTest = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.UNDEFINED,
                                    TableBodyAnalyteTest,
                                    _analyte.print_bold_font && _analyte.print_italics_font &&
                                    _analyte.print_underline_font
                                        ? iTextSharp.text.Font.BOLD | iTextSharp.text.Font.ITALIC | iTextSharp.text.Font.UNDERLINE
                                        : _analyte.print_bold_font && _analyte.print_italics_font
                                            ? iTextSharp.text.Font.BOLDITALIC
                                            : _analyte.print_bold_font && _analyte.print_underline_font
                                                ? iTextSharp.text.Font.BOLD | iTextSharp.text.Font.UNDERLINE
                                                : _analyte.print_bold_font &&
                                                  (!_analyte.print_italics_font &&
                                                   !_analyte.print_underline_font)
                                                    ? iTextSharp.text.Font.BOLD
                                                    : _analyte.print_italics_font &&
                                                      _analyte.print_underline_font
                                                        ? iTextSharp.text.Font.ITALIC | iTextSharp.text.Font.UNDERLINE
                                                        : _analyte.print_italics_font &&
                                                          !_analyte.print_underline_font
                                                            ? iTextSharp.text.Font.ITALIC
                                                            : _analyte.print_underline_font &&
                                                              (!_analyte.print_bold_font &&
                                                               !_analyte.print_italics_font)
                                                                ? iTextSharp.text.Font.UNDERLINE
                                                                : iTextSharp.text.Font.NORMAL,
                                    new BaseColor(0, 0, 0)
                                );
                                // Analytes with print_pdf_analyte false print nothing.
                                if (_analyte.print_pdf_analyte)
                                {
                                    // _resultAlert selects the bold font and the arrow icon. Only
                                    // the alert switch in the non-curve branch sets it.
                                    var _resultAlert = false;
                                    Image _imgAlert = null;

                                    var _cellBody3 = new PdfPCell();
                                    // Analytes without a group id get no heading and the smaller
                                    // indents.
                                    if (_analyte.id_analyte_group != null)
                                    {
                                        // The group is looked up through _context for each grouped
                                        // analyte.
                                        var groupAnalyte = await _context.AnalyteGroups.Where(x =>
                                                x.id_analyte_group == _analyte.id_analyte_group)
                                            .FirstOrDefaultAsync();
                                        if (groupAnalyte != null)
                                        {
                                            // Set as soon as the group row exists, even when its
                                            // heading was already printed, so every member of the
                                            // group gets the wider indent.
                                            _alert = true;
                                            //verificar si es que existe el grupo principal
                                            if (analyteGroup.Count() > 0)
                                            {
                                                // Substring match through Contains, as in profiles:
                                                // a name found inside an earlier printed name is not
                                                // printed again.
                                                var f = analyteGroup.Where(x => x.Contains(groupAnalyte.name))
                                                    .ToList();
                                                if (f.Count() == 0)
                                                {
                                                    analyteGroup.Add(groupAnalyte.name);
                                                    // The heading is indented 6 here, against 9 inside
                                                    // profiles.
                                                    _cellBody3 = new PdfPCell(new Paragraph(groupAnalyte.name,
                                                        tableBodyGroup))
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 0,
                                                        Colspan = 5,
                                                        PaddingTop = 7,
                                                        PaddingLeft = 6
                                                    };
                                                    _table.AddCell(_cellBody3);
                                                }
                                            }
                                            else
                                            {
                                                analyteGroup.Add(groupAnalyte.name);
                                                _cellBody3 = new PdfPCell(new Paragraph(groupAnalyte.name,
                                                    tableBodyGroup))
                                                {
                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                    HorizontalAlignment = 0,
                                                    Colspan = 5,
                                                    PaddingTop = 7,
                                                    PaddingLeft = 6
                                                };
                                                _table.AddCell(_cellBody3);
                                            }
                                        }
                                    }

                                    // Each curve point fills one row: name, result across two
                                    // columns, unit, and the range on the first point only. There
                                    // are no per-point alerts, comments or charts here.
                                    if (_analyte.is_curve)
                                    {
                                        var index_analiteCurve = 0;
                                        // analyteCurves is iterated directly, so a curve analyte
                                        // must carry a non-null list.
                                        foreach (var _analiteCurve in _analyte.analyteCurves)
                                        {
                                            // The name follows the print_format_transform case
                                            // rule as elsewhere; no indent is set on curve names.
                                            _cellBody3 = new PdfPCell(new Paragraph(
                                                !string.IsNullOrEmpty(_analiteCurve.name)
                                                    ? _analyte.print_format_transform == 0
                                                        ? _analiteCurve.name
                                                        : _analyte.print_format_transform == 1
                                                            ? _analiteCurve.name.ToUpper()
                                                            : _analiteCurve.name.ToLower()
                                                    : "", tableBodyAnalyteTest))
                                            {
                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                HorizontalAlignment = 0,
                                            };
                                            _table.AddCell(_cellBody3);

                                            // _resultAlert is still false for curve analytes, so
                                            // results use the normal font across two columns.
                                            _cellBody3 = new PdfPCell(new Paragraph(_analiteCurve.result,
                                                _resultAlert ? tableBodyAnormalResult : tableBodyResult))
                                            {
                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                HorizontalAlignment = 1,
                                                Colspan = _resultAlert ? 0 : 2
                                            };
                                            _table.AddCell(_cellBody3);

                                            // Unit in the fourth column.
                                            _cellBody3 = new PdfPCell(
                                                new Paragraph(_analiteCurve.unit, tableBodyUnity))
                                            {
                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                HorizontalAlignment = 1
                                            };
                                            _table.AddCell(_cellBody3);

                                            // The range shows on the first point's row only. With
                                            // three points, the range prints once and the other
                                            // two rows get empty cells.
                                            _cellBody3 = new PdfPCell(new Paragraph(
                                                index_analiteCurve == 0 ? _analiteCurve.range : "",
                                                tableBodyRange))
                                            {
                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                HorizontalAlignment = 1
                                            };
                                            _table.AddCell(_cellBody3);

                                            // Advanced for every point.
                                            index_analiteCurve++;
                                        }


                                        // The analyte chart follows the points, at full width.
                                        if (!string.IsNullOrEmpty(_analyte.url_chart))
                                        {
                                            //link chart
                                            Image _imageChart =
                                                Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" +
                                                                  _analyte.url_chart);
                                            _imageChart.ScalePercent(20.0f);
                                            PdfPCell _cellImg =
                                                new PdfPCell(_imageChart)
                                                {
                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                    Colspan = 5,
                                                    HorizontalAlignment = 1
                                                };
                                            _table.AddCell(_cellImg);
                                        }

                                        // A spacer of at least 8 points closes the curve block.
                                        _cellBody3 = new PdfPCell(new Paragraph(" ", tableBodyTest))
                                        {
                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                            HorizontalAlignment = 0,
                                            Colspan = 5,
                                            MinimumHeight = 8f
                                        };
                                        _table.AddCell(_cellBody3);
                                    }
                                    else if (_analyte != null && !string.IsNullOrEmpty(_analyte.result))
                                    {
                                        // File analytes add their result to the response list and
                                        // print "Resultado capturado" in the result column.
                                        if (_analyte.is_file)
                                        {
                                            if (responseObject.ListImaaginingDocuments == null)
                                            {
                                                responseObject.ListImaaginingDocuments =
                                                    new List<string>();
                                            }

                                            responseObject.ListImaaginingDocuments.Add(_analyte.result);
                                        }

                                        // Exact, case-sensitive match on "warning" and "danger";
                                        // any other value leaves the result normal.
                                        switch (_analyte.alert)
                                        {
                                            // warning uses the down-arrow icon from
                                            // Storage/Images/Results, resolved against the current
                                            // directory.
                                            case "warning":
                                                _resultAlert = true;
                                                is_alertResult = true;
                                                _imgAlert =
                                                    Image.GetInstance(
                                                        Path.GetFullPath(Path.Combine("Storage", "Images",
                                                            "Results", "arrow_down-bg.png")));
                                                _imgAlert.ScalePercent(20.0f);
                                                break;
                                            // danger uses the up-arrow icon from the same folder.
                                            case "danger":
                                                _resultAlert = true;
                                                is_alertResult = true;
                                                _imgAlert =
                                                    Image.GetInstance(
                                                        Path.GetFullPath(Path.Combine("Storage", "Images",
                                                            "Results", "arrow_up_bg.png")));
                                                _imgAlert.ScalePercent(20.0f);
                                                break;
                                            default:
                                                break;
                                        }

                                        // Simple exams leave the name column blank and lift their
                                        // result cells with a top padding of -10.
                                        if (_valueProfile.is_simple)
                                        {
                                            _cellBody3 = new PdfPCell(new Paragraph(" ",
                                                tableBodyAnalyteTest))
                                            {
                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                HorizontalAlignment = 0,
                                            };
                                            _table.AddCell(_cellBody3);
                                        }
                                        else
                                        {
                                            // The name is printed in the configured case; a null
                                            // or empty name prints as a space.
                                            _cellBody3 = new PdfPCell(new Paragraph(
                                                !string.IsNullOrEmpty(_analyte.name)
                                                    ? _analyte.print_format_transform == 0
                                                        ? _analyte.name
                                                        : _analyte.print_format_transform == 1
                                                            ? _analyte.name.ToUpper()
                                                            : _analyte.name.ToLower()
                                                    : " ", tableBodyAnalyteTest))
                                            {
                                                // Indented 6 when the analyte's group was found, 2
                                                // otherwise.
                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                HorizontalAlignment = 0,
                                                PaddingLeft = _alert ? 6 : 2
                                            };
                                            _table.AddCell(_cellBody3);
                                        }

                                        // Observations take four columns as left-aligned text,
                                        // completing the row without unit, range, dotted line,
                                        // comment or chart.
                                        if (_analyte.is_observation)
                                        {
                                            _cellBody3 = new PdfPCell(new Paragraph(_analyte.result,
                                                   tableBodyResult))
                                            {
                                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                HorizontalAlignment = 0,
                                                PaddingTop = _valueProfile.is_simple ? -10 : 0,
                                                Colspan = 4
                                            };
                                            _table.AddCell(_cellBody3);
                                        }
                                        else
                                        {
                                            // The result, or the file label, is shown in the bold
                                            // abnormal font when alerted.
                                            _cellBody3 = new PdfPCell(new Paragraph(
                                                    _analyte.is_file ? "Resultado capturado" : _analyte.result,
                                                    _resultAlert ? tableBodyAnormalResult : tableBodyResult))
                                                {
                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                    HorizontalAlignment = 1,
                                                    PaddingTop = _valueProfile.is_simple ? -10 : 0
                                                }
                                                ;
                                            _table.AddCell(_cellBody3);

                                            // The third column holds the arrow icon or an empty
                                            // cell, keeping five cells in the row.
                                            if (_resultAlert)
                                            {
                                                _cellBody3 = new PdfPCell(_imgAlert)
                                                {
                                                    HorizontalAlignment = 5,
                                                    VerticalAlignment = 0,
                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                    PaddingTop = _valueProfile.is_simple ? -10 : 0
                                                };
                                                _table.AddCell(_cellBody3);
                                            }
                                            else
                                            {
                                                _cellBody3 = new PdfPCell(new Paragraph("",
                                                    tableBodyResult))
                                                {
                                                    HorizontalAlignment = 5,
                                                    VerticalAlignment = 0,
                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                    PaddingTop = _valueProfile.is_simple ? -10 : 0
                                                };
                                                _table.AddCell(_cellBody3);
                                            }

                                            // Unit in the fourth column.
                                            _cellBody3 = new PdfPCell(new Paragraph(_analyte.unit,
                                                    tableBodyUnity))
                                                {
                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                    HorizontalAlignment = 1,
                                                    PaddingTop = _valueProfile.is_simple ? -10 : 0
                                                }
                                                ; //aqui se pinta la unidad
                                            _table.AddCell(_cellBody3);
                                            //acá es donde se pintan las notificaciones
                                            if (string.IsNullOrEmpty(_analyte.range) &&
                                                _analyte.text_alerts == null)
                                            {
                                                // With no range and no alerts, the last cell is
                                                // blank.
                                                _cellBody3 = new PdfPCell(new Paragraph(" ",
                                                    tableBodyRange))
                                                {
                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                    HorizontalAlignment = 1,
                                                    PaddingTop = _valueProfile.is_simple ? -10 : 0
                                                };
                                                _table.AddCell(_cellBody3);
                                            }
                                            else if (!string.IsNullOrEmpty(_analyte.range) &&
                                                     _analyte.text_alerts == null)
                                            {
                                                // With a range only, it is centred in the last
                                                // column.
                                                _cellBody3 = new PdfPCell(new Paragraph(_analyte.range,
                                                    tableBodyRange))
                                                {
                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                    HorizontalAlignment = 1,
                                                    PaddingTop = _valueProfile.is_simple ? -10 : 0
                                                };
                                                _table.AddCell(_cellBody3);
                                            }
                                            else if (string.IsNullOrEmpty(_analyte.range) &&
                                                     _analyte.text_alerts != null)
                                            {
                                                //resultado tecnico - El analito no tiene rango, pero si tiene alertas
                                                var cont_text_alerts = 0;
                                                // The first alert sits beside the result; each later
                                                // alert goes on its own row after a blank
                                                // four-column cell.
                                                foreach (var _textAlert in _analyte.text_alerts)
                                                {
                                                    if (cont_text_alerts == 0)
                                                    {
                                                        _cellBody3 = new PdfPCell(
                                                            new Paragraph(_textAlert, tableBodyTextAlert))
                                                        {
                                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                            HorizontalAlignment = 1,
                                                            PaddingTop = _valueProfile.is_simple ? -10 : 0,
                                                            ExtraParagraphSpace = 2.7f
                                                        };
                                                        _table.AddCell(_cellBody3);
                                                    }
                                                    else
                                                    {
                                                        // A blank cell across the first four columns of a
                                                        // new row.
                                                        _cellBody3 = new PdfPCell(
                                                            new Paragraph("", tableBodyTextAlert))
                                                        {
                                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                            HorizontalAlignment = 1,
                                                            Colspan = 4
                                                        };
                                                        _table.AddCell(_cellBody3);

                                                        _cellBody3 = new PdfPCell(
                                                            new Paragraph(_textAlert, tableBodyTextAlert))
                                                        {
                                                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                            HorizontalAlignment = 1,
                                                            ExtraParagraphSpace = 2.7f
                                                        };
                                                        _table.AddCell(_cellBody3);
                                                    }

                                                    cont_text_alerts++;
                                                }
                                            }
                                            else if (!string.IsNullOrEmpty(_analyte.range) &&
                                                     _analyte.text_alerts != null)
                                            {
                                                //resultado tecnico - El analito tiene rango, y tiene alertas
                                                _cellBody3 = new PdfPCell(new Paragraph(_analyte.range,
                                                    tableBodyRange))
                                                {
                                                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                    HorizontalAlignment = 1,
                                                    PaddingTop = _valueProfile.is_simple ? -10 : 0
                                                };
                                                // The range completes the analyte row, and every
                                                // alert follows on its own row.
                                                _table.AddCell(_cellBody3);

                                                // One row per alert: four blank columns, then the
                                                // alert in the last column.
                                                foreach (var _textAlert in _analyte.text_alerts)
                                                {
                                                    _cellBody3 = new PdfPCell(
                                                        new Paragraph(" ", tableBodyAlternativeMethod))
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 0,
                                                        Colspan = 4
                                                    };
                                                    _table.AddCell(_cellBody3);

                                                    _cellBody3 = new PdfPCell(
                                                        new Paragraph(_textAlert, tableBodyTextAlert))
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 1,
                                                        ExtraParagraphSpace = 2.7f
                                                    };
                                                    _table.AddCell(_cellBody3);
                                                }
                                            }

                                            // When the DottedLine setting is on, a light grey row
                                            // of dashes spans the table after each
                                            // non-observation, non-curve analyte, before its
                                            // comment and chart. The profile section draws none.
                                            if (linea_punteada_entreevaluaciones)
                                            {
                                                BaseColor color = new BaseColor(192, 192, 192); // RGB color for light gray
                                                // A fixed dash string in 9-point Helvetica with no
                                                // padding or indent; its length is fixed rather than
                                                // fitted to the table width.
                                                PdfPCell _celllinea_punteada =
                                                    new PdfPCell(new Paragraph(
                                                            "----------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------",
                                                            new iTextSharp.text.Font(
                                                                iTextSharp.text.Font.FontFamily.HELVETICA, 9,
                                                                iTextSharp.text.Font.NORMAL, color))
                                                    )
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        Colspan = 5,
                                                        HorizontalAlignment = 0,
                                                        Padding = 0,
                                                        Indent = 0
                                                    };
                                                _table.AddCell(_celllinea_punteada);
                                            }

                                            //aqui se valida el serverurl para pintar los comment de otra forma
                                            if (_analyte.comment != "")
                                            {
                                                // On one fixed host value, the comment is split into
                                                // label, text and blank cells (1 + 3 + 1).
                                                // Elsewhere, the label and text share three columns
                                                // and a blank cell takes the other two.
                                                if (serverUlr == "https://lis-alpha.example")
                                                {
                                                    // The NOTA label stands alone in the first column,
                                                    // indented 5.
                                                    _cellBody3 = new PdfPCell(
                                                        new Paragraph("NOTA: ", tableBodyTextComments))
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 0,
                                                        PaddingLeft = 5
                                                    };
                                                    _table.AddCell(_cellBody3);

                                                    // The comment text is centred across three columns.
                                                    _cellBody3 = new PdfPCell(new Paragraph(_analyte.comment,
                                                        tableBodyTextComments))
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 1,
                                                        Colspan = 3,
                                                        PaddingLeft = 5
                                                    };
                                                    _table.AddCell(_cellBody3);

                                                    _cellBody3 = new PdfPCell(
                                                        new Paragraph("", tableBodyTextAlert))
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 1
                                                    };
                                                    _table.AddCell(_cellBody3);
                                                }
                                                else
                                                {
                                                    // Indented 11 when the analyte's group was found, 7
                                                    // otherwise.
                                                    _cellBody3 = new PdfPCell(
                                                        new Paragraph("NOTA: " + _analyte.comment,
                                                            tableBodyTextComments))
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 0,
                                                        Colspan = 3,
                                                        PaddingLeft = _alert ? 11 : 7
                                                    };
                                                    _table.AddCell(_cellBody3);

                                                    // A blank cell across the last two columns completes
                                                    // the comment row.
                                                    _cellBody3 = new PdfPCell(new Paragraph(" ",
                                                        tableBodyTextComments))
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        HorizontalAlignment = 2,
                                                        Colspan = 2
                                                    };
                                                    _table.AddCell(_cellBody3);
                                                }
                                            }

                                            // The chart comes last, after any comment.
                                            if (!string.IsNullOrEmpty(_analyte.url_chart))
                                            {
                                                //link chart
                                                Image _imageChart =
                                                    Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" +
                                                                      _analyte.url_chart);
                                                _imageChart.ScalePercent(20.0f);
                                                PdfPCell _cellImg =
                                                    new PdfPCell(_imageChart)
                                                    {
                                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                                        Colspan = 5,
                                                        HorizontalAlignment = 1
                                                    };
                                                _table.AddCell(_cellImg);
                                            }
                                        }
                                    }

                                    // Cleared before the next analyte; _resultAlert is declared
                                    // inside the loop, so it starts false again.
                                    _imgAlert = null;
                                }
                            }
                        }
                    }
                }

                // Isolated microorganisms follow for every exam without file analytes, imaging
                // exams included. Inside profiles, only analyte exams show them.
                if (_valueProfile.ListIsolatedMicroorganims != null)
                {
                    var _cellBody3 = new PdfPCell();
                    // The label spans two rows per organism and is padded 17 with several
                    // organisms, 4.5 with one.
                    _cellBody3 = new PdfPCell(new Paragraph("MICROORGANISMOS AISLADOS: ",
                        tableBodyTestIsolatedMicroorganism))
                    {
                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                        HorizontalAlignment = 0,
                        Rowspan = _valueProfile.ListIsolatedMicroorganims.Count * 2,
                        PaddingTop = _valueProfile.ListIsolatedMicroorganims.Count > 1 ? 17 : 4.5f
                    };
                    _table.AddCell(_cellBody3);

                    // Each organism fills columns two to five over two rows: first its name and
                    // result, then the identification line.
                    foreach (var img in _valueProfile.ListIsolatedMicroorganims)
                    {
                        _cellBody3 = new PdfPCell(new Paragraph(img.name_bacterium,
                            tableBodyBacteriumIsolated))
                        {
                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                            HorizontalAlignment = 0,
                            Colspan = 2,
                            PaddingTop = 4.5f
                        };
                        _table.AddCell(_cellBody3);

                        _cellBody3 = new PdfPCell(new Paragraph(img.result,
                            tableBodyResultIsolatedMicroorganims))
                        {
                            Border = iTextSharp.text.Rectangle.NO_BORDER,
                            HorizontalAlignment = 0,
                            Colspan = 2,
                            PaddingTop = 4.5f
                        };
                        _table.AddCell(_cellBody3);

                        // The identification line is shown when the name is non-empty; otherwise
                        // an empty four-column cell keeps the rows aligned with the label's span.
                        if (img.name_mic_identification_test != "")
                        {
                            _cellBody3 = new PdfPCell(new Paragraph("Pueba de identificacón: " + img.name_mic_identification_test, tableBodyResultIsolatedMicroorganims))
                            {
                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                HorizontalAlignment = 0,
                                Colspan = 4,
                                PaddingTop = 1.5f
                            };
                            _table.AddCell(_cellBody3);
                        }
                        else
                        {
                            _cellBody3 = new PdfPCell(new Paragraph("", tableBodyResultIsolatedMicroorganims))
                            {
                                Border = iTextSharp.text.Rectangle.NO_BORDER,
                                HorizontalAlignment = 0,
                                Colspan = 4,
                                PaddingTop = 0.5f
                            };
                            _table.AddCell(_cellBody3);
                        }
                    }
                }
            }
            else
            {
                // File-analyte exams only collect each non-empty file result; nothing from their
                // analytes is drawn.
                foreach (var _analyte in _valueProfile.listAnalytes)
                {
                    if (_analyte.is_file == true)
                    {
                        if (_analyte.is_file && !string.IsNullOrEmpty(_analyte.result))
                        {
                            if (responseObject.ListImaaginingDocuments == null)
                            {
                                responseObject.ListImaaginingDocuments =
                                    new List<string>();
                            }

                            responseObject.ListImaaginingDocuments.Add(_analyte.result);
                        }
                    }
                }
            }

            // A spacer of at least 5 points follows the exam body and is added for every exam that
            // reaches this point.
            var _cellSeparated = new PdfPCell(new Paragraph(" ", tableBodyTest))
            {
                Border = iTextSharp.text.Rectangle.NO_BORDER,
                HorizontalAlignment = 0,
                Colspan = 5,
                MinimumHeight = 5f
            };
            _table.AddCell(_cellSeparated);


            #region Antibiogramas

            // Antibiograms are drawn for any exam reaching this point, file-analyte exams
            // included.
            if (_valueProfile.ListMicAntibiograms != null && _valueProfile.ListMicAntibiograms.Count > 0)
            {
                foreach (var _antibiogram in _valueProfile.ListMicAntibiograms)
                {
                    // The bacterium is read from _context by id; null gives an empty name and an
                    // empty GRAM value.
                    var name_bacterium =
                        await _context.Bacteriums.Where(x => x.id_mic_bacterium == _antibiogram.id_mic_bacterium)
                            .FirstOrDefaultAsync();

                    var data_antibiogram = await _context.Antibiograms
                        .Where(x => x.id_mic_antibiogram == _antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();

                    //antibiograma Nombre del antibiograma

                    #region Interpretación de antibiograma

                    var _cellBody2fs = new PdfPCell();


                    // The title row spans the full width.
                    _cellBody2fs = new PdfPCell(new Paragraph("Antibiograma: ",
                                tableBodyWordAntibiogram))
                            { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 0, Colspan = 5 };
                    _table.AddCell(_cellBody2fs);




                    // Except on one fixed host value, a GRAM row holding the bacterium's gram
                    // value follows the title.
                    if (serverUlr != "https://lis-gamma.example")
                    {
                        // An unknown bacterium prints "GRAM: " with nothing after it.
                        var gram = name_bacterium == null ? "" : name_bacterium.gram;
                        _cellBody2fs = new PdfPCell(new Paragraph(
                                    "GRAM: " + gram,
                                    tableBodyWordAntibiogram))
                            { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 0, Colspan = 12 };
                        _table.AddCell(_cellBody2fs);
                    }



                    // The bacterium sits in the first column, followed by the two-column
                    // Interpretación and CMI headers.
                    _cellBody2fs = new PdfPCell(new Paragraph(
                            name_bacterium == null ? "" : name_bacterium.bacterium,
                            tableBodyBacteriumAntibiogram))
                        { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 1 };
                    _table.AddCell(_cellBody2fs);

                    _cellBody2fs = new PdfPCell(new Paragraph("Interpretación", tableBodyWordAntibiogram))
                        { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 1, Colspan = 2 };
                    _table.AddCell(_cellBody2fs);

                    _cellBody2fs = new PdfPCell(new Paragraph("CMI", tableBodyWordAntibiogram))
                        { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 1, Colspan = 2 };
                    _table.AddCell(_cellBody2fs);

                    // One row per antibiotic that has a cim or an interpretacion value; an empty
                    // cim shows "--".
                    foreach (var _antibiotic in _antibiogram.antibiotics)
                    {
                        // Antibiotics whose two values are both null add no row and no dotted
                        // line.
                        if (_antibiotic.cim != null || _antibiotic.interpretacion != null)
                        {
                            var _cellBody2fsDinamico = new PdfPCell();
                            _cellBody2fsDinamico = new PdfPCell(
                                    new Paragraph(_antibiotic.antibiotic, tableBodyNameAntibiotics))
                                    { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 3 }
                                ;
                            _table.AddCell(_cellBody2fsDinamico);

                            _cellBody2fsDinamico = new PdfPCell(
                                    new Paragraph(_antibiotic.interpretacion, tableBodyResultAntibiogram))
                                {
                                    Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 1,
                                    Colspan = 2
                                }
                                ;
                            _table.AddCell(_cellBody2fsDinamico);

                            _cellBody2fsDinamico = new PdfPCell(
                                    new Paragraph(_antibiotic.cim == "" ? "--" : _antibiotic.cim,
                                        tableBodyResultAntibiogram))
                                {
                                    Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 1,
                                    Colspan = 2
                                }
                                ;
                            _table.AddCell(_cellBody2fsDinamico);

                            // With DottedLine on, a grey dashed row follows every printed
                            // antibiotic.
                            if (linea_punteada_entreevaluaciones)
                            {
                                BaseColor color = new BaseColor(192, 192, 192); // RGB color for light gray
                                PdfPCell _celllinea_punteada =
                                    new PdfPCell(new Paragraph(
                                            "----------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------",
                                            new iTextSharp.text.Font(
                                                iTextSharp.text.Font.FontFamily.HELVETICA, 9,
                                                iTextSharp.text.Font.NORMAL, color))
                                    )
                                    {
                                        Border = iTextSharp.text.Rectangle.NO_BORDER,
                                        Colspan = 5,
                                        HorizontalAlignment = 0,
                                        Padding = 0,
                                        Indent = 0
                                    };
                                _table.AddCell(_celllinea_punteada);
                            }
                        }
                    }

                    #endregion
                }
            }

            #endregion

            #region Valores de referencia global

            // A spacer row is added before the reference values, even when the list is empty.
            var _cell = new PdfPCell(new Paragraph("", tableBodyTest))
            {
                Border = iTextSharp.text.Rectangle.NO_BORDER,
                HorizontalAlignment = 0,
                Colspan = 5,
                MinimumHeight = 5f
            };
            _table.AddCell(_cell);

            // ListGlobalReferenceValues must be non-null for every exam reaching this point.
            if (_valueProfile.ListGlobalReferenceValues.Count > 0) //datos de microbiología
            {
                foreach (var _globalReferenceValues in _valueProfile.ListGlobalReferenceValues)
                {
                    // The same multi-line HTML wrapper as in profiles, so the text is processed
                    // line by line.
                    string cad =
                        "<html>\n" +
                        "                         <head></head>\n" +
                        "                         <body style='font-size: 7px;'>\n" +
                        "                             <br />" + _globalReferenceValues.text + "</body>\n" +
                        "                     </html>";
                    
                    // A new StyleSheet is built for each reference value.
                    StyleSheet ST = new StyleSheet();

                    // Paragraphs here are styled at 10px, against 7px inside profiles.
                    ST.LoadTagStyle("p", "style", "font-size: 10px;");
                    ST.LoadTagStyle("table", "style", "width: 100%;");

                    #region TABLA DE REFERENCIAS COMPARATIVAS

                    // The line-by-line rewrite matches the profile section: self-closed paragraphs
                    // become closing tags, opening table tags get the fixed styled tag, and
                    // embedded data images are collected and stripped from the markup.
                    using (StringReader d = new StringReader(cad))
                    {
                        string myString = "";
                        var array_img = new List<string>();
                        while (d.Peek() > -1)
                        {
                            //paliativo
                            string x = d.ReadLine();
                            if (x.Contains("<p />"))
                            {
                                x = x.Replace("<p />", "</p>");
                            }

                            // The optional > in the pattern also matches an opening tag cut off at
                            // the end of the line.
                            if (x.Contains("<table"))
                            {
                                x =
                                    System.Text.RegularExpressions.Regex.Replace(x, "<table[^>]*>?", "<table border='1' bordercolor='#ccc' cellpadding='2' cellspacing='0' style='max-width: 30%; border-collapse:collapse; font-size: 6px; border: 1px solid #000;' >");
                            }

                            // Only double-quoted data:image sources are found; the base64 part is
                            // the text after the first comma.
                            if (x.Contains("<img"))
                            {
                                string[] g = x.Split("\"");
                                string _value = "";

                                if (g.Length>0)
                                {
                                    foreach (var _str in g)
                                    {
                                        if (_str.Contains("data:image"))
                                        {
                                            _value = _str;
                                            break;
                                        }
                                    }
                                }
                                
                                if (_value != "")
                                {
                                    string[] _str = _value.Split(",");
                                    if (_str.Length > 1)
                                    {
                                        array_img.Add(_str[1]);
                                    }
                                }
                                myString += System.Text.RegularExpressions.Regex.Replace(x, "<img[^>]*>", "");
                            }
                            else
                            {
                                myString += x;
                            }
                        }

                        // The joined markup is parsed with ST into elements.
                        List<IElement> p3 = HTMLWorker.ParseToList(
                            new StringReader(myString.ToString()), ST);

                        // Images come before the parsed text, as in profiles.
                        foreach (var cima in array_img)
                        {
                            PdfPCell _cell2 = new PdfPCell();
                            // Malformed base64 throws here; each image is then forced to 550 by
                            // 350.
                            var _image = Image.GetInstance(Convert.FromBase64String(cima));
                            _image.ScaleToFit(600f, 400f);
                            _image.ScaleAbsoluteWidth(550f);
                            _image.ScaleAbsoluteHeight(350f);
                            // PaddingLeft -25 pulls the image left of the cell edge, whereas
                            // profiles use 0.
                            _cell2 = new PdfPCell(_image)
                            {
                                HorizontalAlignment = 0, VerticalAlignment = 0, Border = 0,
                                PaddingTop = 0, PaddingLeft = -25, Colspan = 5
                            };
                            _table.AddCell(_cell2);
                        }
                        
                        // Each parsed element gets its own cell.
                        foreach (IElement e in p3)
                        {
                            PdfPCell _cell2 = new PdfPCell();

                            // A parsed table takes two centred columns padded 10 and is followed
                            // by a blank four-column cell; other elements take a full left-aligned
                            // row.
                            if (e.ToString() == "iTextSharp.text.pdf.PdfPTable")
                            {
                                _cell2.AddElement(e);
                                _cell2.Border = 0;
                                _cell2.HorizontalAlignment = 1;
                                _cell2.PaddingLeft = 10;
                                _cell2.Colspan = 2;
                                _table.AddCell(_cell2);

                                // A blank cell follows each parsed table.
                                _cell2 = new PdfPCell(new Paragraph(" "));
                                _cell2.Border = 0;
                                _cell2.HorizontalAlignment = 1;
                                _cell2.PaddingLeft = 10;
                                _cell2.Colspan = 4;
                                _table.AddCell(_cell2);
                            }
                            else
                            {
                                // Elements other than tables span all five columns.
                                _cell2.AddElement(e);
                                _cell2.Border = 0;
                                _cell2.HorizontalAlignment = 0;
                                _cell2.PaddingLeft = 0;
                                _cell2.Colspan = 5;
                                _table.AddCell(_cell2);
                            }
                        }
                    }

                    #endregion
                }

                // A spacer of at least 8 points follows the reference values.
                var _separatedEnd = new PdfPCell(new Paragraph(" ", tableBodyTest))
                {
                    Border = iTextSharp.text.Rectangle.NO_BORDER,
                    HorizontalAlignment = 0,
                    Colspan = 5,
                    MinimumHeight = 8f
                };
                _table.AddCell(_separatedEnd);
            }

            #endregion

            // The footer layout matches profiles: on one fixed host value, a three-column
            // validation line plus a two-column release line; elsewhere, a single five-column
            // validation line.
            var span_colspan = 5;
            var if_has_comment = false;
            if (serverUlr == "https://lis-beta.example")
            {
                span_colspan = 3;
                if_has_comment = true;
            }
            else
            {
                span_colspan = 5;
                if_has_comment = false;
            }

            // The standalone footer needs a non-empty release_user, analyte configuration enabled,
            // no imaging and no file analyte. It is added to the exam's own table rather than a
            // separate one.
            if (_valueProfile.release_user != "" && _valueProfile.release_user != null &&
                _valueProfile.enable_config_analyte && !_valueProfile.is_imagenology && !has_group)
            {
                // The validation line uses the fixed 7-point italic font.
                var _releaseEnd = new PdfPCell(new Paragraph(
                    "ESTUDIO VALIDADO POR: " + _valueProfile.release_user, tableBodyReleaseUser))
                {
                    Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 0, Colspan = span_colspan,
                    MinimumHeight = 8f
                };
                _table.AddCell(_releaseEnd);

                // The release line appears only with the narrowed layout; an empty valid_user
                // leaves it blank.
                if (if_has_comment)
                {
                    _releaseEnd = new PdfPCell(new Paragraph(
                        _valueProfile.valid_user != "" ? "ESTUDIO LIBERADO POR: " + _valueProfile.valid_user : "",
                        tableBodyReleaseUser))
                        { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 2, Colspan = 2, MinimumHeight = 8f, PaddingRight = 5 }
                        ;
                    _table.AddCell(_releaseEnd);
                }


                // A blank full-width row closes the footer.
                _releaseEnd = new PdfPCell(new Paragraph(" ", tableBodyReleaseUser))
                    { Border = iTextSharp.text.Rectangle.NO_BORDER, HorizontalAlignment = 0, Colspan = 5, MinimumHeight = 8f }
                    ;
                _table.AddCell(_releaseEnd);
            }

            // When the counter reaches totalExams, no page break follows. Otherwise a break
            // follows when this exam or the next list entry has print_new_page. For example, in
            // [A, B] with B flagged, a break follows A, so B starts a new page.
            if (counterExams == totalExams)
            {
                _document.Add(_table);
            }
            else
            {
                // The next entry is read using the 1-based counter, which equals its list index.
                if (_valueProfile.print_new_page == false &&
                    ListExams[counterExams].print_new_page == false)
                {
                    _document.Add(_table);
                }
                else
                {
                    _document.Add(_table);
                    _document.Add(Chunk.NEXTPAGE);
                }
            }

            // Advanced only for exams not skipped by continue.
            counterExams++;
        }

        #endregion

        // The alert flag is copied once, after all profiles and exams are drawn.
        responseObject.is_alertResult = is_alertResult;
        // The document has been filled in place; the response only carries the collected list and
        // the flag.
        return responseObject;
    }

    #endregion
}
