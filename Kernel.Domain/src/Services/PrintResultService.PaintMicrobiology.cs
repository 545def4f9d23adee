/*
 * Draws the result section of a lab report into an iTextSharp Document. Each exam becomes a
 * five-column table holding analyte rows, imaging output, isolated microorganisms, antibiograms
 * and reference-value HTML. The method first walks the profiles dictionary, adding a heading table
 * per real profile and then one table per member exam. It then walks the stand-alone exam list the
 * same way, with its own indents. Font sizes and server URLs come from configuration, and group
 * and bacterium names from the database context. The returned object carries the file names met
 * while drawing and whether any result raised a warning or danger alert.
 */
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.Micro;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Micro;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using Kernel.Domain.DTO.Configuration;
using Microsoft.EntityFrameworkCore;
using System.Text.RegularExpressions;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {
        /// <summary>
        /// Writes every drawable profile exam and stand-alone exam to _document in order, then
        /// returns a ReturnPainResults whose document list and alert flag were filled during
        /// drawing. Each exam table is added to the document as soon as it is complete, so the
        /// document must already be open. PaintNameSpecimen adds the specimen name under each exam
        /// heading. ListProfiles may be null or empty, which skips the profile pass. ListExams,
        /// however, has its Count read unconditionally after that pass, so callers must pass a list
        /// even when it is empty.
        /// </summary>
        private async Task<ReturnPainResults> PaintResultsInPdfMicrobiology(Document _document, bool PaintNameSpecimen = false,
            List<ExamCapturePrint> ListExams = null, Dictionary<int, ExamCapturePrint> ListProfiles = null)
        {
            // Set to true by any analyte whose alert is warning or danger, in either pass, and
            // copied into the result at the end. Nothing sets it back to false, so one alerted
            // analyte anywhere marks the whole report.
            bool is_alertResult = false;
            // Both server settings are read with ToString, so a missing key throws here before
            // anything is drawn. serverUlr is compared against fixed host values to pick per-site
            // layouts for notes and signatures. urlChartServer is the base for every chart image
            // request below.
            string serverUlr = _config["Server:UrlHost"].ToString();
            string urlChartServer = _config["Server:ChartServer"].ToString();
            // Collects the stored names of file results and non-interfaced imaging documents while
            // exams are drawn; the caller gets it back together with is_alertResult.
            ReturnPainResults responseObject = new ReturnPainResults();
            #region font sizes
            // Every size is parsed from the ConfigFontsResults section with Single.Parse, which
            // uses the current culture. Each key must therefore exist and hold a number written in
            // that culture's format, otherwise the method throws before drawing anything. For
            // example, a value of 8 gives an 8-point font in the matching style below.
            float _TableBodyTest = Single.Parse(_config["ConfigFontsResults:TableBodyTest"]);
            float _TableBodyTestIsolatedMicoorganism = Single.Parse(_config["ConfigFontsResults:TableBodyTestIsolatedMicroorganism"]);
            float _TableBodyProfile = Single.Parse(_config["ConfigFontsResults:TableBodyProfile"]);
            float _TableBodymethod = Single.Parse(_config["ConfigFontsResults:TableBodyMethod"]);
            float _TableBodyGroup = Single.Parse(_config["ConfigFontsResults:TableBodyGroup"]);
            float _TableBodyResult = Single.Parse(_config["ConfigFontsResults:TableBodyResult"]);
            // TableBodyAnalyteTest is not turned into a shared Font here. Each analyte builds its
            // own font from this size inside the loops, because the style depends on that
            // analyte's bold, italic and underline flags.
            float TableBodyAnalyteTest = Single.Parse(_config["ConfigFontsResults:TableBodyAnalyteTest"]);
            float _TableBodyGramMorphology = Single.Parse(_config["ConfigFontsResults:TableBodyGramMorphology"]);
            float _TableBodyBacteriumIsolated = Single.Parse(_config["ConfigFontsResults:TableBodyBacteriumIsolated"]);
            float _TableBodyResultIsolatedMicroorganism = Single.Parse(_config["ConfigFontsResults:TableBodyResultIsolatedMicroorganism"]);
            float _TableBodyNameAntibiogram = Single.Parse(_config["ConfigFontsResults:TableBodyNameAntibiogram"]);
            float _TableBodyBacteriumAntibiogram = Single.Parse(_config["ConfigFontsResults:TableBodyBacteriumAntibiogram"]);
            float _TableBodyWordAntibiogram = Single.Parse(_config["ConfigFontsResults:TableBodyWordAntibiogram"]);
            float _TableBodyNameAntibiotics = Single.Parse(_config["ConfigFontsResults:TableBodyNameAntibiotics"]);
            float _TableBodyResultAntibiogram = Single.Parse(_config["ConfigFontsResults:TableBodyResultAntibiogram"]);
            float _TableBodyAnormalResult = Single.Parse(_config["ConfigFontsResults:TableBodyAnormalResult"]);
            float _TableBodyUnity = Single.Parse(_config["ConfigFontsResults:TableBodyUnity"]);
            float _TableBodyRange = Single.Parse(_config["ConfigFontsResults:TableBodyRange"]);
            float _TableBodyTextAlert = Single.Parse(_config["ConfigFontsResults:TableBodyTextAlert"]);
            float _TableBodyTextComments = Single.Parse(_config["ConfigFontsResults:TableBodyTextComments"]);
            float _TableBodyGlobalTextComments = Single.Parse(_config["ConfigFontsResults:TableBodyGlobalTextComments"]);
            float _TableBodyAlternativeMethod = Single.Parse(_config["ConfigFontsResults:TableBodyAlternativeMethod"]);
            #endregion

            #region New Fonts
            // All fonts use the UNDEFINED family, leaving the face to iText's default. Only size,
            // style and colour differ: for example, profile names are bold and underlined, group
            // headings bold italic, and abnormal results bold.
            Font tableBodyTest = new Font(Font.FontFamily.UNDEFINED, _TableBodyTest, Font.BOLD, new BaseColor(0, 0, 0));
            Font tableBodyTestIsolatedMicroorganism = new Font(Font.FontFamily.UNDEFINED, _TableBodyTestIsolatedMicoorganism, Font.NORMAL, new BaseColor(0, 0, 0));
            Font tableBodyProfile = new Font(Font.FontFamily.UNDEFINED, _TableBodyProfile, Font.BOLD | Font.UNDERLINE, new BaseColor(0, 0, 0));
            Font tableBodyGroup = new Font(Font.FontFamily.UNDEFINED, _TableBodyGroup, Font.BOLDITALIC, new BaseColor(0, 0, 0));
            Font tableBodyResult = new Font(Font.FontFamily.UNDEFINED, _TableBodyResult, Font.NORMAL, new BaseColor(0, 0, 0));
            // The validation lines use a fixed 7-point italic font rather than a configured size.
            Font tableBodyReleaseUser = new Font(Font.FontFamily.UNDEFINED, 7, Font.ITALIC, new BaseColor(0, 0, 0));
            Font tableBodyGramMorphology = new Font(Font.FontFamily.UNDEFINED, _TableBodyGramMorphology, Font.NORMAL, new BaseColor(0, 0, 0));
            Font tableBodyBacteriumIsolated = new Font(Font.FontFamily.UNDEFINED, _TableBodyBacteriumIsolated, Font.ITALIC, new BaseColor(0, 0, 0));
            Font tableBodyResultIsolatedMicroorganism = new Font(Font.FontFamily.UNDEFINED, _TableBodyResultIsolatedMicroorganism, Font.NORMAL, new BaseColor(0, 0, 0));
            Font tableBodyNameAntibioigram = new Font(Font.FontFamily.UNDEFINED, _TableBodyNameAntibiogram, Font.BOLD, new BaseColor(0, 0, 0));
            Font tableBodyBacteriumAntibiogram = new Font(Font.FontFamily.UNDEFINED, _TableBodyBacteriumAntibiogram, Font.BOLDITALIC, new BaseColor(0, 0, 0));
            Font tableBodyWordAntibiogram = new Font(Font.FontFamily.UNDEFINED, _TableBodyWordAntibiogram, Font.BOLD, new BaseColor(0, 0, 0));
            Font tableBodyNameAntibiotics = new Font(Font.FontFamily.UNDEFINED, _TableBodyNameAntibiotics, Font.NORMAL, new BaseColor(0, 0, 0));
            Font tableBodyResultAntibiogram = new Font(Font.FontFamily.UNDEFINED, _TableBodyResultAntibiogram, Font.NORMAL, new BaseColor(0, 0, 0));
            Font tableBodyAnormalResult = new Font(Font.FontFamily.UNDEFINED, _TableBodyAnormalResult, Font.BOLD, new BaseColor(0, 0, 0));
            Font tableBodyUnity = new Font(Font.FontFamily.UNDEFINED, _TableBodyUnity, Font.NORMAL, new BaseColor(0, 0, 0));
            Font tableBodyRange = new Font(Font.FontFamily.UNDEFINED, _TableBodyRange, Font.NORMAL, new BaseColor(0, 0, 0));
            Font tableBodyTextAlert = new Font(Font.FontFamily.UNDEFINED, _TableBodyTextAlert, Font.UNDERLINE, new BaseColor(0, 0, 0));
            // Notes, the method line and the alternative-method filler use CMYKColor with only the
            // black channel set, on iText's 0–255 integer scale. The values 170, 140 and 150
            // therefore print as greys of different depth rather than pure black.
            Font tableBodyTextCommets = new Font(Font.FontFamily.UNDEFINED, _TableBodyTextComments, Font.BOLDITALIC, new CMYKColor(0, 0, 0, 170));
            Font tableBodyGlobalTextCommets = new Font(Font.FontFamily.UNDEFINED, _TableBodyGlobalTextComments, Font.BOLD, new BaseColor(0, 0, 0));
            Font tableBodyMethod = new Font(Font.FontFamily.UNDEFINED, _TableBodymethod, Font.NORMAL, new CMYKColor(0, 0, 0, 140));
            Font tableBodyAlternativeMethod = new Font(Font.FontFamily.UNDEFINED, _TableBodyAlternativeMethod, Font.NORMAL, new CMYKColor(0, 0, 0, 150));
            #endregion

            // Every table created in this method uses these five relative widths, which add up to
            // 100. A value row is laid out as name (40), result (18), alert icon (3), unit (10)
            // and range or alert text (29). Colspan and Rowspan values below are counted against
            // these five columns. Once a row's cells reach five columns, the next AddCell starts a
            // new row.
            PdfPTable _table = new PdfPTable(new float[] { 40f, 18f, 3f, 10f, 29f }) { WidthPercentage = 100, PaddingTop = 10 };
            // DefaultCell only applies to cells added without an explicit PdfPCell; every cell in
            // this method is built as a PdfPCell with its own Border value.
            _table.DefaultCell.Border = PdfPCell.NO_BORDER;

            // Profile pass. Each dictionary value either is a real profile, which gets its own
            // heading table, or simply holds exams; in both cases its individualExams are drawn
            // one table per exam. The int keys are not used for ordering, so profiles appear in
            // the dictionary's enumeration order.
            if (ListProfiles != null && ListProfiles.Count > 0)
            {
                foreach (KeyValuePair<int, ExamCapturePrint> profileItem in ListProfiles)
                {
                    ExamCapturePrint _valueProfile = profileItem.Value;
                    // _totalExams counts all exams in the profile, while _counterExams starts at 1
                    // and advances once per drawn exam. When the two are equal, the current table
                    // is added without looking ahead. Otherwise _counterExams also serves as the
                    // index of the following exam, because the list is 0-based.
                    var _totalExams = _valueProfile.individualExams.Count();
                    int _counterExams = 1;
                    // A real profile's heading is a one-row table added to the document
                    // immediately, before any of its exams, so it sits directly above the first
                    // exam table.
                    if (_valueProfile.isProfile == true)
                    {
                        _table = new PdfPTable(new float[] { 40f, 18f, 3f, 10f, 29f }) { WidthPercentage = 100, PaddingTop = 10 };
                        _table.DefaultCell.Border = PdfPCell.NO_BORDER;
                        PdfPCell cell = new PdfPCell(new Phrase(_valueProfile.name, tableBodyProfile)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, Colspan = 5, PaddingBottom = 5 };
                        _table.AddCell(cell);
                        _document.Add(_table);
                    }
                    // Exams are drawn in ascending position_print order; OrderBy is stable, so
                    // exams sharing a position keep their stored order. The look-ahead for page
                    // breaks indexes into this sorted list, not into individualExams.
                    List<IndividualExam> _ListIndividualExamsProfile = _valueProfile.individualExams.OrderBy(x => x.position_print).ToList();


                    foreach (var _examp in _ListIndividualExamsProfile)
                    {
                        // An exam is drawn only if it is imaging or has at least one analyte. A
                        // non-imaging exam with a null or empty analyte list adds nothing, not
                        // even its heading, and does not advance _counterExams.
                        if (_examp.is_imagenology || (_examp.analytes != null && _examp.analytes.Count != 0))
                        {
                            // Each exam starts a fresh table so it can be added to the document on
                            // its own, optionally followed by a page break. The exam name row
                            // spans all five columns with a 9-point left indent.
                            _table = new PdfPTable(new float[] { 40f, 18f, 3f, 10f, 29f }) { WidthPercentage = 100, PaddingTop = 10 };
                            _table.DefaultCell.Border = PdfPCell.NO_BORDER;
                            PdfPCell cell = new PdfPCell(new Phrase(_examp.name, tableBodyTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, Colspan = 5, PaddingLeft = 9 };
                            _table.AddCell(cell);

                            // The method line is shown only when a method is set and is printed
                            // upper-cased; for example, "elisa" prints as "MÉTODO: ELISA".
                            if (!string.IsNullOrEmpty(_examp.method))
                            {
                                cell = new PdfPCell(new Phrase("MÉTODO: " + _examp.method.ToUpper(), tableBodyMethod)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, Colspan = 9, PaddingLeft = 9 };
                                _table.AddCell(cell);
                            }


                            // The specimen row needs both the PaintNameSpecimen flag and a
                            // non-empty name_specimen, and is printed in the grey method font.
                            if (PaintNameSpecimen)
                                if (!string.IsNullOrEmpty(_examp.name_specimen))
                                {
                                    cell = new PdfPCell(new Phrase(_examp.name_specimen, tableBodyMethod)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, Colspan = 5, PaddingLeft = 9 };
                                    _table.AddCell(cell);
                                }

                            // Imaging exams with analyte configuration off are drawn as a captured
                            // result instead of analyte rows. The row has a blank first column and
                            // then "RESULTADO CAPTURADO" across the other four, with a negative
                            // top padding that pulls it 10 points toward the heading. Imaging
                            // exams with enable_config_analyte set go to the analyte loop in the
                            // else branch, like any other exam.
                            if (!_examp.enable_config_analyte && _examp.is_imagenology)
                            {
                                var skipResult = new PdfPCell(new Phrase(" ", tableBodyResult)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0 };
                                _table.AddCell(skipResult);
                                cell = new PdfPCell(new Phrase("RESULTADO CAPTURADO", tableBodyResult)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 4, PaddingTop = -10 };
                                _table.AddCell(cell);

                                // Without examImagenology data, only the captured-result row
                                // remains for this exam.
                                if (_examp.examImagenology != null)
                                {
                                    // All images of the study go into one Paragraph as inline
                                    // Chunks offset by 5 points, so they flow side by side and
                                    // wrap inside a single full-width cell. Each entry is passed
                                    // to Image.GetInstance as a file name or URL and scaled to 8
                                    // percent of its natural size. An entry that cannot be loaded
                                    // throws, and the exception leaves the method.
                                    if (_examp.examImagenology.list_images_imagenology != null && _examp.examImagenology.list_images_imagenology.Count > 0)
                                    {

                                        iTextSharp.text.Paragraph paragraphImagenology = new iTextSharp.text.Paragraph();
                                        foreach (var _nameImagenology in _examp.examImagenology.list_images_imagenology)
                                        {
                                            Image ImagenologyIMG = iTextSharp.text.Image.GetInstance(_nameImagenology);
                                            ImagenologyIMG.ScalePercent(8);
                                            paragraphImagenology.Add(new Chunk(ImagenologyIMG, 5, 5, true));
                                        }
                                        cell = new PdfPCell(paragraphImagenology) { Border = PdfPCell.NO_BORDER, PaddingTop = 5, PaddingRight = 5, Colspan = 5 };
                                        _table.AddCell(cell);
                                    }

                                    // Interfaced studies carry their interpretation as HTML in
                                    // result_imagenology; it is cleaned by FixHtmlTags, wrapped in
                                    // a full page and rendered under an "INTERPRETACIÓN" heading.
                                    // Other studies are not rendered here; only their
                                    // name_document is added to the returned list.
                                    if (_examp.examImagenology.is_interfaced == true)
                                    {
                                        cell = new PdfPCell(new Phrase("INTERPRETACIÓN", tableBodyMethod)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 5 };
                                        _table.AddCell(cell);

                                        // The cleaned markup is inserted unescaped between the
                                        // body tags, so it must be markup that XMLWorker can
                                        // parse.
                                        var resultNoHtml = FixHtmlTags(_examp.examImagenology.result_imagenology);

                                        string html = @"<!DOCTYPE html> <html>
                                    <head></head>
                                    <body>" + resultNoHtml + "</body>" +
                                              "</html>";

                                        // XMLWorker applies this stylesheet while parsing. Body
                                        // text is 8px, the title_study and pie classes give 9px
                                        // bold headings and footers, and the ql-align classes map
                                        // to justified and centred text. The element with id
                                        // cedulas gets 15pt of top padding, and img elements are
                                        // sized 85 by 85.
                                        string css = @"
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
                                        // Every parsed element goes into the same cell, so the
                                        // whole interpretation becomes one full-width row with a
                                        // top border as separator. The layout properties are set
                                        // on each pass through the loop, with the same values
                                        // every time.
                                        PdfPCell cellHtlm = new PdfPCell();
                                        foreach (IElement element in iTextSharp.tool.xml.XMLWorkerHelper.ParseToElementList(html, css))
                                        {
                                            cellHtlm.AddElement(element);
                                            cellHtlm.Border = PdfPCell.TOP_BORDER;
                                            cellHtlm.PaddingLeft = 8;
                                            cellHtlm.Colspan = 5;
                                            cellHtlm.Right = 8;
                                            cellHtlm.Top = 25;
                                        }
                                        _table.AddCell(cellHtlm);
                                    }
                                    else
                                    {
                                        // The document name is only recorded in the returned list;
                                        // nothing is drawn for it in this table.
                                        responseObject.ListImaaginingDocuments.Add(_examp.examImagenology.name_document);
                                    }
                                }
                            }
                            else
                            {
                                // analyteGroup holds the group names already headed in this exam,
                                // so each group heading is printed once, before the first printed
                                // analyte of that group. The list is recreated per exam, so the
                                // same group can head analytes again in the next exam.
                                List<string> analyteGroup = new List<string>();
                                foreach (AnalytePrint _analyte in _examp.analytes)
                                {
                                    bool has_group = false;

                                    // The style comes from the first flag combination that
                                    // matches. All three flags give BOLDITALIC|UNDERLINE; bold and
                                    // italic give BOLDITALIC; bold and underline give
                                    // BOLD|UNDERLINE. Bold with the other two false gives BOLD,
                                    // italic and underline give ITALIC|UNDERLINE, italic with
                                    // underline false gives ITALIC, and underline with the other
                                    // two false gives UNDERLINE. Anything else is NORMAL. For
                                    // example, bold false, italics true and underline true yields
                                    // ITALIC|UNDERLINE.
                                    var tableBodyAnalyteTest = new Font(Font.FontFamily.UNDEFINED, TableBodyAnalyteTest, _analyte.print_bold_font == true && _analyte.print_italics_font == true && _analyte.print_underline_font == true ? Font.BOLDITALIC | Font.UNDERLINE : _analyte.print_bold_font == true && _analyte.print_italics_font == true ? Font.BOLDITALIC : _analyte.print_bold_font == true && _analyte.print_underline_font == true ? Font.BOLD | Font.UNDERLINE : _analyte.print_bold_font == true && _analyte.print_italics_font == false && _analyte.print_underline_font == false ? Font.BOLD : _analyte.print_italics_font == true && _analyte.print_underline_font == true ? Font.ITALIC | Font.UNDERLINE : _analyte.print_italics_font == true && _analyte.print_underline_font == false ? Font.ITALIC : _analyte.print_underline_font == true && _analyte.print_bold_font == false && _analyte.print_italics_font == false ? Font.UNDERLINE : Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0, 255));

                                    // Analytes whose print_pdf_analyte is not true are skipped
                                    // entirely, including their group heading, so a group whose
                                    // analytes are all hidden gets no heading in this exam.
                                    if (_analyte.print_pdf_analyte == true)
                                    {
                                        // _alert and _imgAlert are per analyte. They are set from
                                        // the alert string further down and then choose the result
                                        // font and the icon placed in the narrow third column.
                                        bool _alert = false;
                                        Image _imgAlert = null;
                                        PdfPCell analyteGroupCell = new PdfPCell();

                                        // The group is looked up in the database, one awaited
                                        // query per printed analyte that has a group id. An id
                                        // with no matching row leaves has_group false, and the
                                        // analyte is then drawn unindented as if ungrouped.
                                        if (_analyte.id_analyte_group != null)
                                        {
                                            AnalyteGroup groupAnalyte = await _context.AnalyteGroups.Where(x => x.id_analyte_group == _analyte.id_analyte_group).FirstOrDefaultAsync();
                                            if (groupAnalyte != null)
                                            {
                                                has_group = true;
                                                // A heading is added only when none of the
                                                // remembered names contains this group's name. The
                                                // first grouped analyte of an exam always gets one
                                                // through the else branch, because the list is still
                                                // empty.
                                                if (analyteGroup.Count > 0)
                                                {
                                                    List<string> getGroupexists = analyteGroup.Where(x => x.Contains(groupAnalyte.name)).ToList();
                                                    if (getGroupexists.Count == 0)
                                                    {
                                                        analyteGroup.Add(groupAnalyte.name);
                                                        analyteGroupCell = new PdfPCell(new Phrase(groupAnalyte.name, tableBodyGroup)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, Colspan = 5, PaddingTop = 7, PaddingLeft = 9 };
                                                        _table.AddCell(analyteGroupCell);
                                                    }
                                                }
                                                else
                                                {
                                                    analyteGroup.Add(groupAnalyte.name);
                                                    analyteGroupCell = new PdfPCell(new Phrase(groupAnalyte.name, tableBodyGroup)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, Colspan = 5, PaddingTop = 7, PaddingLeft = 9 };
                                                    _table.AddCell(analyteGroupCell);
                                                }
                                            }
                                        }

                                        // The pattern matches either boolean value, so an analyte
                                        // is skipped here only if is_required has no value.
                                        if (_analyte.is_required is true or false)
                                        {
                                            // Only an empty-string result suppresses the analyte's
                                            // rows; a null result still passes this check.
                                            if (_analyte.result != "")
                                            {
                                                // Curve analytes print one row per
                                                // AnalytePrintCurve: curve name, result across
                                                // columns 2 and 3, unit, and then a fifth cell
                                                // chosen from the first curve's range and alert
                                                // texts. A per-curve chart can follow each row, an
                                                // analyte chart follows all of them, and an 8-point
                                                // spacer row closes the block.
                                                if (_analyte.is_curve == true)
                                                {
                                                    int curveCounter = 0;
                                                    foreach (AnalytePrintCurve _curve in _analyte.analyteCurves)
                                                    {
                                                        // Curve names follow print_format_transform: 0 keeps
                                                        // the text, 1 upper-cases it, and any other value
                                                        // lower-cases it. For example, "Glucosa 60 min" with
                                                        // 2 prints "glucosa 60 min". Names under a group
                                                        // heading are indented 11 points instead of 9.
                                                        cell = new PdfPCell(new Phrase(!String.IsNullOrEmpty(_curve.name) ? _analyte.print_format_transform == 0 ? _curve.name : _analyte.print_format_transform == 1 ? _curve.name.ToUpper() : _curve.name.ToLower() : "", tableBodyAnalyteTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, PaddingLeft = has_group == true ? 11 : 9 };
                                                        _table.AddCell(cell);
                                                        cell = new PdfPCell(new Phrase(_curve.result, _alert == true ? tableBodyAnormalResult : tableBodyResult)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = _alert == true ? 0 : 2 };
                                                        _table.AddCell(cell);
                                                        cell = new PdfPCell(new Phrase(_curve.unit, tableBodyUnity)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                                        _table.AddCell(cell);
                                                        // The first curve fills column 5 in one of four
                                                        // ways. With no range and no alerts, the cell is
                                                        // empty. With a range only, it shows the range. With
                                                        // alerts only, the alerts are joined with newlines
                                                        // in a cell whose Rowspan equals the number of
                                                        // curves, so it runs down beside all of them.
                                                        if (curveCounter == 0)
                                                        {
                                                            // text_alerts_curve is read through Length, so each
                                                            // curve needs a non-null array here.
                                                            if (String.IsNullOrEmpty(_curve.range) && _curve.text_alerts_curve.Length == 0)
                                                            {
                                                                cell = new PdfPCell(new Phrase("", tableBodyRange)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                                                _table.AddCell(cell);
                                                            }
                                                            else if (!String.IsNullOrEmpty(_curve.range) && _curve.text_alerts_curve.Length == 0)
                                                            {
                                                                cell = new PdfPCell(new Phrase(_curve.range, tableBodyRange)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                                                _table.AddCell(cell);
                                                            }
                                                            else if (String.IsNullOrEmpty(_curve.range) && _curve.text_alerts_curve.Length != 0)
                                                            {
                                                                // Each alert is followed by a newline, so alerts "A"
                                                                // and "B" become "A\nB\n" in one cell, with 2.7
                                                                // points of extra paragraph spacing.
                                                                string textAlerts = "";
                                                                foreach (var item in _curve.text_alerts_curve)
                                                                {
                                                                    textAlerts += item + "\n";
                                                                }
                                                                cell = new PdfPCell(new Phrase(textAlerts, tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, ExtraParagraphSpace = 2.7f, Rowspan = _analyte.analyteCurves.Count };
                                                                _table.AddCell(cell);
                                                            }
                                                            else if (!String.IsNullOrEmpty(_curve.range) && _curve.text_alerts_curve.Length != 0)
                                                            {
                                                                // With both a range and alerts, the range fills
                                                                // column 5 of the curve row. A new row then starts
                                                                // with a blank four-column cell, followed by the
                                                                // joined alerts cell, which places the alerts under
                                                                // the range in column 5.
                                                                cell = new PdfPCell(new Phrase(_curve.range, tableBodyRange)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                                                _table.AddCell(cell);
                                                                string textAlerts = "";
                                                                foreach (var item in _curve.text_alerts_curve)
                                                                {
                                                                    textAlerts += item + "\n";
                                                                }
                                                                cell = new PdfPCell(new Phrase("", tableBodyAlternativeMethod)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 4 };
                                                                _table.AddCell(cell);
                                                                cell = new PdfPCell(new Phrase(textAlerts, tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, ExtraParagraphSpace = 2.7f, Rowspan = _analyte.analyteCurves.Count };
                                                                _table.AddCell(cell);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // On later curves, a blank fifth cell is added only
                                                            // when that curve's own alert list is empty.
                                                            if (_curve.text_alerts_curve.Length == 0)
                                                            {
                                                                cell = new PdfPCell(new Phrase("", tableBodyRange)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                                                _table.AddCell(cell);
                                                            }
                                                        }
                                                        // Charts are fetched from the chart server while
                                                        // drawing. The url_chart value is appended as-is
                                                        // after "c=" in a 650-by-300 request, and the image
                                                        // is shrunk to 20 percent and centred across all
                                                        // five columns. Image.GetInstance waits for the
                                                        // download, and a failed request throws out of the
                                                        // method.
                                                        if (!string.IsNullOrEmpty(_curve.url_chart))
                                                        {
                                                            Image ImagenologyIMG = iTextSharp.text.Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" + _curve.url_chart); ImagenologyIMG.ScalePercent(20);
                                                            PdfPCell _cellImage = new PdfPCell(ImagenologyIMG) { Border = PdfPCell.NO_BORDER, Colspan = 5, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                                            _table.AddCell(_cellImage);
                                                        }
                                                        curveCounter++;
                                                    }

                                                    if (!string.IsNullOrEmpty(_analyte.url_chart))
                                                    {
                                                        Image ImagenologyIMG = iTextSharp.text.Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" + _analyte.url_chart); ImagenologyIMG.ScalePercent(20);
                                                        PdfPCell _cellImage = new PdfPCell(ImagenologyIMG) { Border = PdfPCell.NO_BORDER, Colspan = 5, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                                        _table.AddCell(_cellImage);
                                                    }

                                                    // A spacer row at least 8 points high separates the
                                                    // curve block from the next analyte.
                                                    cell = new PdfPCell(new Phrase(" ", tableBodyResult)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8 };
                                                    _table.AddCell(cell);
                                                }
                                                else if (_analyte.result != "")
                                                {
                                                    // For a file result, the stored result text is added
                                                    // to the returned document list, and the result cell
                                                    // shows "RESULTADO CAPTURADO" instead of that text.
                                                    if (_analyte.is_file == true)
                                                    {
                                                        responseObject.ListImaaginingDocuments.Add(_analyte.result);
                                                    }

                                                    // "warning" loads arrow_down-bg.png and "danger"
                                                    // loads arrow_up_bg.png from Storage/Images/Results,
                                                    // resolved against the process's current directory
                                                    // and scaled to 20 percent. Both make the result
                                                    // bold and set the report-wide flag. Any other
                                                    // value, including null, falls to default and leaves
                                                    // the row unmarked.
                                                    switch (_analyte.alert)
                                                    {
                                                        case "warning":
                                                            _alert = true;
                                                            is_alertResult = true;
                                                            _imgAlert = iTextSharp.text.Image.GetInstance(Path.GetFullPath(Path.Combine("Storage", "Images", "Results", "arrow_down-bg.png"))); _imgAlert.ScalePercent(20);
                                                            break;
                                                        case "danger":
                                                            _alert = true;
                                                            is_alertResult = true;
                                                            _imgAlert = iTextSharp.text.Image.GetInstance(Path.GetFullPath(Path.Combine("Storage", "Images", "Results", "arrow_up_bg.png"))); _imgAlert.ScalePercent(20);
                                                            break;
                                                        default:
                                                            break;
                                                    }

                                                    // Simple exams show only the exam heading, so the
                                                    // name cell is blank. Every following cell of the
                                                    // row gets a top padding of -10, pulling the values
                                                    // up by 10 points toward the heading.
                                                    if (_examp.is_simple == true)
                                                    {
                                                        cell = new PdfPCell(new Phrase(" ", tableBodyAnalyteTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0 };
                                                        _table.AddCell(cell);
                                                    }
                                                    else
                                                    {
                                                        // The analyte name uses the same transform rule as
                                                        // curve names and falls back to a single space when
                                                        // empty.
                                                        cell = new PdfPCell(new Phrase(!String.IsNullOrEmpty(_analyte.name) ? _analyte.print_format_transform == 0 ? _analyte.name : _analyte.print_format_transform == 1 ? _analyte.name.ToUpper() : _analyte.name.ToLower() : " ", tableBodyAnalyteTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, PaddingLeft = has_group == true ? 11 : 9 };
                                                        _table.AddCell(cell);
                                                    }

                                                    // Observations print their result as left-aligned
                                                    // text across columns 2 to 5 and end the analyte
                                                    // with continue. No unit, range, note or chart is
                                                    // drawn for them.
                                                    if (_analyte.is_observation == true)
                                                    {
                                                        cell = new PdfPCell(new Phrase(_analyte.result, tableBodyResult)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, PaddingTop = _examp.is_simple == true ? -10 : 0, Colspan = 4 };
                                                        _table.AddCell(cell);
                                                        continue;
                                                    }

                                                    // Regular rows fill the remaining four columns in
                                                    // order: result, alert icon or empty placeholder,
                                                    // unit, then column 5. The placeholder is added even
                                                    // without an alert, because leaving it out would
                                                    // shift the unit into the icon column.
                                                    cell = new PdfPCell(new Phrase(_analyte.is_file == true ? "RESULTADO CAPTURADO" : _analyte.result, _alert == true ? tableBodyAnormalResult : tableBodyResult)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _examp.is_simple == true ? -10 : 0 };
                                                    _table.AddCell(cell);
                                                    if (_alert == true)
                                                    {
                                                        cell = new PdfPCell(_imgAlert) { HorizontalAlignment = PdfPCell.ALIGN_MIDDLE, VerticalAlignment = PdfPCell.ALIGN_LEFT, Border = PdfPCell.NO_BORDER, PaddingTop = _examp.is_simple == true ? -10 : 0 };
                                                        _table.AddCell(cell);
                                                    }
                                                    else
                                                    {
                                                        cell = new PdfPCell(new Phrase("", tableBodyResult)) { HorizontalAlignment = PdfPCell.ALIGN_MIDDLE, VerticalAlignment = PdfPCell.ALIGN_LEFT, Border = PdfPCell.NO_BORDER, PaddingTop = _examp.is_simple == true ? -10 : 0 };
                                                        _table.AddCell(cell);
                                                    }
                                                    cell = new PdfPCell(new Phrase(_analyte.unit, tableBodyUnity)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _examp.is_simple == true ? -10 : 0 };
                                                    _table.AddCell(cell);

                                                    // Column 5 depends on range and text_alerts, tested
                                                    // as four combinations. With alerts only, the first
                                                    // alert sits beside the result, and each further
                                                    // alert starts a new row with a blank four-column
                                                    // cell. For example, alerts "A" and "B" give "A" in
                                                    // this row and "B" alone in column 5 of the next
                                                    // row.
                                                    if (String.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts == null)
                                                    {
                                                        cell = new PdfPCell(new Phrase(" ", tableBodyRange)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _examp.is_simple == true ? -10 : 0 };
                                                        _table.AddCell(cell);
                                                    }
                                                    else if (!String.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts == null)
                                                    {
                                                        cell = new PdfPCell(new Phrase(_analyte.range, tableBodyRange)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _examp.is_simple == true ? -10 : 0 };
                                                        _table.AddCell(cell);
                                                    }
                                                    else if (String.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts != null)
                                                    {
                                                        int counterItem = 0;
                                                        foreach (var _textAlert in _analyte.text_alerts)
                                                        {
                                                            if (counterItem == 0)
                                                            {
                                                                cell = new PdfPCell(new Phrase(_textAlert, tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _examp.is_simple == true ? -10 : 0, ExtraParagraphSpace = 2.7f };
                                                                _table.AddCell(cell);
                                                            }
                                                            else
                                                            {
                                                                cell = new PdfPCell(new Phrase("", tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 4 };
                                                                _table.AddCell(cell);
                                                                cell = new PdfPCell(new Phrase(_textAlert, tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, ExtraParagraphSpace = 2.7f };
                                                                _table.AddCell(cell);
                                                            }
                                                            counterItem++;
                                                        }
                                                    }
                                                    else if (!String.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts != null)
                                                    {
                                                        // With a range, the range stays beside the result,
                                                        // and every alert, including the first, goes on its
                                                        // own following row under column 5.
                                                        cell = new PdfPCell(new Phrase(_analyte.range, tableBodyRange)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _examp.is_simple == true ? -10 : 0 };
                                                        _table.AddCell(cell);

                                                        foreach (var _textAlert in _analyte.text_alerts)
                                                        {
                                                            cell = new PdfPCell(new Phrase(" ", tableBodyAlternativeMethod)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 4 };
                                                            _table.AddCell(cell);
                                                            cell = new PdfPCell(new Phrase(_textAlert, tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, ExtraParagraphSpace = 2.7f };
                                                            _table.AddCell(cell);
                                                        }
                                                    }
                                                    // Notes follow the value row. For one configured
                                                    // host, the label "NOTA: " sits in column 1 and the
                                                    // note spans columns 2 to 4. Otherwise the label and
                                                    // note share columns 1 to 3. In both layouts, blank
                                                    // cells complete the five columns, so the next
                                                    // analyte starts on a fresh row.
                                                    if (_analyte.comment != "")
                                                    {
                                                        if (serverUlr == "https://client-a.example")
                                                        {
                                                            cell = new PdfPCell(new Phrase("NOTA: ", tableBodyTextCommets)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, PaddingLeft = 5 };
                                                            _table.AddCell(cell);
                                                            cell = new PdfPCell(new Phrase(_analyte.comment, tableBodyTextCommets)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 3, PaddingLeft = 5 };
                                                            _table.AddCell(cell);
                                                            cell = new PdfPCell(new Phrase("", tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                                            _table.AddCell(cell);
                                                        }
                                                        else
                                                        {
                                                            cell = new PdfPCell(new Phrase("NOTA: " + _analyte.comment, tableBodyTextCommets)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 3, PaddingLeft = has_group == true ? 7 : 9 };
                                                            _table.AddCell(cell);
                                                            cell = new PdfPCell(new Phrase("", tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 2 };
                                                            _table.AddCell(cell);
                                                        }
                                                    }

                                                    // An analyte chart is drawn after the value row and
                                                    // its note, fetched and scaled the same way as curve
                                                    // charts.
                                                    if (!string.IsNullOrEmpty(_analyte.url_chart))
                                                    {

                                                        Image ImagenologyIMG = iTextSharp.text.Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" + _analyte.url_chart);
                                                        ImagenologyIMG.ScalePercent(20);
                                                        PdfPCell _cellImage = new PdfPCell(ImagenologyIMG) { Border = PdfPCell.NO_BORDER, Colspan = 5, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                                        _table.AddCell(_cellImage);
                                                    }

                                                }
                                            }
                                        }
                                        _imgAlert = null;
                                    }
                                }

                                // Each isolated microorganism takes two rows. The first holds the
                                // bacterium name in columns 2–3 and the result in columns 4–5; the
                                // second holds the identification test in columns 2–5. The label
                                // in column 1 spans Count*2 rows to cover them, so three organisms
                                // give a six-row label. With more than one organism, the label
                                // gets 17 points of top padding instead of 4.5.
                                if (_examp.ListIsolatedMicroorganims != null)
                                {
                                    cell = new PdfPCell() { };
                                    cell = new PdfPCell(new Phrase("MICROORGANISMOS AISLADOS: ", tableBodyTestIsolatedMicroorganism)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Rowspan = _examp.ListIsolatedMicroorganims.Count * 2, PaddingTop = _examp.ListIsolatedMicroorganims.Count > 1 ? 17f : 4.5f };
                                    _table.AddCell(cell);
                                    foreach (var item in _examp.ListIsolatedMicroorganims)
                                    {
                                        cell = new PdfPCell(new Phrase(item.name_bacterium, tableBodyBacteriumIsolated)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 2, PaddingTop = 4.5f };
                                        _table.AddCell(cell);
                                        cell = new PdfPCell(new Phrase(item.result, tableBodyResultIsolatedMicroorganism)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 2, PaddingTop = 4.5f };
                                        _table.AddCell(cell);
                                        // An organism without an identification test still gets an
                                        // empty four-column cell. This completes its second row,
                                        // which keeps the label's row count matching the rows
                                        // actually used.
                                        if (item.name_mic_identification_test != "")
                                        {
                                            cell = new PdfPCell(new Phrase("Pueba de identificacón: " + item.name_mic_identification_test, tableBodyResultIsolatedMicroorganism)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 4, PaddingTop = 1.5f };
                                            _table.AddCell(cell);
                                        }
                                        else
                                        {
                                            cell = new PdfPCell(new Phrase("", tableBodyResultIsolatedMicroorganism)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 4, PaddingTop = 0.5f };
                                            _table.AddCell(cell);
                                        }
                                    }
                                }
                            }
                            // Each antibiogram adds an "Antibiograma:" title row, then a header
                            // row. The header has the bacterium name in column 1, "Interpretación"
                            // over columns 2–3 and "CMI" over columns 4–5. Two database lookups
                            // run per antibiogram, and a bacterium id with no matching row prints
                            // an empty name.
                            if (_examp.ListMicAntibiograms != null && _examp.ListMicAntibiograms.Count > 0)
                            {
                                foreach (ListMicAntibiogram _antibiogram in _examp.ListMicAntibiograms)
                                {
                                    var _nameBacterium = await _context.Bacteriums.Where(x => x.id_mic_bacterium == _antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                                    var _nameAntibiogam = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == _antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                                    cell = new PdfPCell();
                                    cell = new PdfPCell(new Phrase("Antibiograma: ", tableBodyWordAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 5 };
                                    _table.AddCell(cell);
                                    cell = new PdfPCell(new Phrase(_nameBacterium == null ? "" : _nameBacterium.bacterium, tableBodyBacteriumAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                    _table.AddCell(cell);
                                    cell = new PdfPCell(new Phrase("Interpretación", tableBodyWordAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 2 };
                                    _table.AddCell(cell);
                                    cell = new PdfPCell(new Phrase("CMI", tableBodyWordAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 2 };
                                    _table.AddCell(cell);
                                    // An antibiotic is listed only if it has a MIC value or an
                                    // interpretation. Its row holds the name, the interpretation
                                    // and the MIC, with an empty MIC string shown as "--".
                                    foreach (var item in _antibiogram.antibiotics)
                                    {
                                        if (item.cim != null || item.interpretacion != null)
                                        {
                                            var skipResult = new PdfPCell();
                                            cell = new PdfPCell(new Phrase(item.antibiotic, tableBodyNameAntibiotics)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_JUSTIFIED };
                                            _table.AddCell(cell);
                                            cell = new PdfPCell(new Phrase(item.interpretacion, tableBodyResultAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 2 };
                                            _table.AddCell(cell);
                                            cell = new PdfPCell(new Phrase(item.cim == "" ? "--" : item.cim, tableBodyResultAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 2 };
                                            _table.AddCell(cell);
                                        }
                                    }
                                }
                            }

                            // Each global reference value is a free HTML block. It is wrapped in a
                            // 7px body after a line break, cleaned line by line, parsed with
                            // HTMLWorker and added below the exam's results. An 8-point spacer
                            // ends the section. ListGlobalReferenceValues is read through Count,
                            // so it must not be null.
                            if (_examp.ListGlobalReferenceValues.Count > 0)
                            {
                                foreach (ListGlobalReferenceValue _value in _examp.ListGlobalReferenceValues)
                                {
                                    var htmlNoParse = @"<html>
                                    <head></head>
                                    <body style='font-size: 7px;'>
                                        <br />" + _value.text + "</body>" +
                                     "</html>";

                                    // HTMLWorker applies these tag styles to the parsed block: 7px
                                    // paragraphs and tables at 100 percent width.
                                    StyleSheet styleTest = new StyleSheet();
                                    styleTest.LoadTagStyle("p", "style", "font-size: 7px;");
                                    styleTest.LoadTagStyle("table", "style", "width: 100%;");


                                    using (StringReader sr = new StringReader(htmlNoParse))
                                    {
                                        // The block is rebuilt line by line into html. Self-closed
                                        // "<p />" tags become closing tags, table tags are
                                        // replaced, and inline images are pulled out. base64Images
                                        // collects the image payloads in order of appearance, at
                                        // most one per line, because the scan stops at the first
                                        // data image.
                                        String line;
                                        String html = String.Empty;
                                        List<string> base64Images = new List<string>();
                                        while (sr.Peek() > -1)
                                        {
                                            line = sr.ReadLine();

                                            if (line.Contains("<p />"))
                                                line = line.Replace("<p />", "</p>");
                                            // The opening "<table" tag on a line is replaced with
                                            // a fixed bordered table tag. Anything else on that
                                            // line, such as the first row, is kept.
                                            if (line.Contains("<table"))
                                                line = Regex.Replace(line, "<table[^>]*>?", "<table border='1' bordercolor='#ccc' cellpadding='2' cellspacing='0' style='max-width: 30%; border-collapse:collapse; font-size: 6px; border: 1px solid #000;' >");
                                            // Image tags are removed from the HTML and the rest of
                                            // the line is kept. The
                                            // line is split on double quotes, the first piece
                                            // containing "data:image" is kept, and the text after
                                            // its first comma is the base64 payload. For example,
                                            // src="data:image/png;base64,AAAA" yields "AAAA".
                                            // Single-quoted or linked images are dropped.
                                            if (line.Contains("<img"))
                                            {
                                                var srtBase64 = line.Split("\"");
                                                var base64 = "";
                                                if (srtBase64.Length > 0)
                                                    foreach (var item in srtBase64)
                                                    {
                                                        if (item.Contains("data:image"))
                                                        {
                                                            base64 = item;
                                                            break;
                                                        }
                                                    }
                                                if (base64 != "")
                                                {
                                                    var base64Split = base64.Split(",");

                                                    if (base64Split.Length > 1)
                                                        base64Images.Add(base64Split[1]);
                                                }
                                                html += Regex.Replace(line, "<img[^>]*>", "");
                                            }
                                            else
                                                html += line;
                                        }

                                        // html holds every line, with image tags removed, joined
                                        // without line breaks, so the parsed text loses the original line
                                        // breaks.
                                        List<IElement> htmlList = HTMLWorker.ParseToList(new StringReader(html.ToString()), styleTest);

                                        // Extracted images are drawn before the parsed text, each
                                        // in its own full-width cell. The two absolute scales
                                        // applied after ScaleToFit decide the final size, so each
                                        // image ends up 550 by 350 points whatever its
                                        // proportions, shifted left by the -25 padding.
                                        // Convert.FromBase64String throws on a payload that is not
                                        // valid base64.
                                        foreach (var item in base64Images)
                                        {
                                            var imgCell = new PdfPCell();
                                            var _loadImage = Image.GetInstance(Convert.FromBase64String(item));
                                            _loadImage.ScaleToFit(600, 400);
                                            _loadImage.ScaleAbsoluteWidth(550);
                                            _loadImage.ScaleAbsoluteHeight(350);
                                            imgCell = new PdfPCell(_loadImage) { HorizontalAlignment = PdfPCell.ALIGN_CENTER, VerticalAlignment = PdfPCell.ALIGN_LEFT, Border = PdfPCell.NO_BORDER, PaddingTop = 0, PaddingLeft = -25, Colspan = 5 };
                                            _table.AddCell(imgCell);
                                        }
                                        // Parsed elements follow the images. An element whose
                                        // string form equals the PdfPTable type name is placed in
                                        // a cell spanning two columns; any other element spans all
                                        // five.
                                        foreach (IElement htm in htmlList)
                                        {
                                            var cell4HTML = new PdfPCell();
                                            if (htm.ToString() == "iTextSharp.text.pdf.PdfPTable")
                                            {
                                                cell4HTML.AddElement(htm);
                                                cell4HTML.Border = PdfPCell.NO_BORDER;
                                                cell4HTML.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                                                cell4HTML.PaddingLeft = 2;
                                                cell4HTML.Colspan = 2;
                                                _table.AddCell(cell4HTML);
                                            }
                                            else
                                            {
                                                cell4HTML.AddElement(htm);
                                                cell4HTML.Border = PdfPCell.NO_BORDER;
                                                cell4HTML.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                                                cell4HTML.PaddingLeft = 2;
                                                cell4HTML.Colspan = 5;
                                                _table.AddCell(cell4HTML);
                                            }
                                        }

                                    }
                                }

                                // An 8-point spacer closes the reference section, added once after
                                // all values of this exam.
                                cell = new PdfPCell(new Phrase(" ", tableBodyTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8 };
                                _table.AddCell(cell);
                            }

                            // The finished exam table is added to the document. When it is not the
                            // last exam, a page break follows if this exam or the next one in
                            // position_print order has print_new_page set. For example, with three
                            // drawn exams, the first (counter 1) checks index 1 of the sorted
                            // list, which is the second exam.
                            if (_counterExams == _totalExams)
                            {
                                _document.Add(_table);
                            }
                            else
                            if (_examp.print_new_page == true || _ListIndividualExamsProfile[_counterExams].print_new_page == true)
                            {
                                _document.Add(_table);
                                _document.Add(Chunk.NEXTPAGE);
                            }
                            else
                            {
                                _document.Add(_table);
                            }


                            // The counter sits inside the draw check, so only drawn exams move it.
                            _counterExams++;

                        }
                    }

                    // Signature layout per site. For one configured host, the validation text
                    // takes three columns and a right-aligned "LIBERADO POR" cell takes the last
                    // two; otherwise the validation text spans all five.
                    int finalcellCols = 5;
                    bool aligmentCss = false;
                    if (serverUlr == "https://client-b.example")
                    {
                        finalcellCols = 3;
                        aligmentCss = true;
                    }
                    else
                    {
                        finalcellCols = 5;
                        aligmentCss = false;
                    }

                    // The profile signature belongs to the profile as a whole. It is added as its
                    // own table after all member exams, and only for real profiles with a
                    // non-empty release_user.
                    if (_valueProfile.isProfile == true && _valueProfile.release_user != "" && _valueProfile.release_user != null)
                    {
                        _table = new PdfPTable(new float[] { 40f, 18f, 3f, 10f, 29f }) { WidthPercentage = 100, PaddingTop = 10 };
                        _table.DefaultCell.Border = PdfPCell.NO_BORDER;
                        PdfPCell _cellEcv = new PdfPCell() { };
                        _cellEcv = new PdfPCell(new Phrase("VALIDADO POR: " + _valueProfile.release_user, tableBodyReleaseUser)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = finalcellCols, MinimumHeight = 8, PaddingLeft = 5 };
                        _table.AddCell(_cellEcv);
                        if (aligmentCss == true)
                        {
                            // When valid_user is empty, the right cell is blank but is still
                            // added, so the signature row fills its five columns.
                            _cellEcv = new PdfPCell(new Phrase(_valueProfile.valid_user != "" ? "LIBERADO POR: " + _valueProfile.valid_user : "", tableBodyReleaseUser)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_RIGHT, Colspan = 2, MinimumHeight = 8, PaddingRight = 5 };
                            _table.AddCell(_cellEcv);
                        }
                        // A blank full-width row adds space below the signature lines.
                        _cellEcv = new PdfPCell(new Phrase(" ", tableBodyReleaseUser)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8, PaddingLeft = 5 };
                        _table.AddCell(_cellEcv);
                        _document.Add(_table);
                    }
                }
            }
            // After the profile pass, a page break is forced before the stand-alone exams only
            // when profiles were present and the first exam asks for a new page. Without profiles,
            // the first exam starts wherever the document currently is.
            if (ListProfiles != null && ListProfiles.Count > 0 && ListExams.Count > 0)
                if (ListExams[0].print_new_page == true) _document.Add(Chunk.NEXTPAGE);

            // Stand-alone exam pass. It repeats the profile exam drawing using listAnalytes, with
            // its own indents, a simpler curve layout and a signature inside each exam table.
            // counterExams starts at 1 and, as in the profile pass, doubles as the index of the
            // next exam in ListExams.
            int totalExams = ListExams.Count;
            int counterExams = 1;
            foreach (ExamCapturePrint examItem in ListExams)
            {
                ExamCapturePrint _valueProfile = examItem;

                // The same entry check applies: only imaging exams or exams with analytes are
                // drawn, and only drawn exams move counterExams.
                if (_valueProfile.is_imagenology || (_valueProfile.listAnalytes != null && _valueProfile.listAnalytes.Count != 0))
                {
                    // Heading, method and specimen rows here have no left padding, unlike the
                    // profile pass, which indents them by 9.
                    _table = new PdfPTable(new float[] { 40f, 18f, 3f, 10f, 29f }) { WidthPercentage = 100, PaddingTop = 10 };
                    _table.DefaultCell.Border = PdfPCell.NO_BORDER;
                    PdfPCell cell = new PdfPCell(new Phrase(_valueProfile.name, tableBodyTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, Colspan = 5 };
                    _table.AddCell(cell);
                    if (_valueProfile.method != "" && _valueProfile.method != null)
                    {
                        cell = new PdfPCell(new Phrase("MÉTODO: " + _valueProfile.method.ToUpper(), tableBodyMethod)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, Colspan = 5 };
                        _table.AddCell(cell);
                    }
                    if (PaintNameSpecimen)
                        if (!string.IsNullOrEmpty(_valueProfile.name_specimen))
                        {
                            cell = new PdfPCell(new Phrase(_valueProfile.name_specimen, tableBodyMethod)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, Colspan = 5 };
                            _table.AddCell(cell);
                        }

                    // Captured imaging is drawn as in the profile pass: a captured-result row, the
                    // study images in one paragraph, then either the parsed interpretation or the
                    // document name recorded in the returned list.
                    if (!_valueProfile.enable_config_analyte && _valueProfile.is_imagenology)
                    {
                        var skipResult = new PdfPCell(new Phrase(" ", tableBodyResult)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0 };
                        _table.AddCell(skipResult);
                        cell = new PdfPCell(new Phrase("RESULTADO CAPTURADO", tableBodyResult)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 4, PaddingTop = -10 };
                        _table.AddCell(cell);
                        if (_valueProfile.examImagenology != null)
                        {
                            if (_valueProfile.examImagenology.list_images_imagenology != null && _valueProfile.examImagenology.list_images_imagenology.Count > 0)
                            {
                                iTextSharp.text.Paragraph paragraphImagenology = new iTextSharp.text.Paragraph();
                                foreach (var _nameImagenology in _valueProfile.examImagenology.list_images_imagenology)
                                {
                                    Image ImagenologyIMG = Image.GetInstance(_nameImagenology);
                                    ImagenologyIMG.ScalePercent(8);
                                    paragraphImagenology.Add(new Chunk(ImagenologyIMG, 5, 5, true));
                                }
                                cell = new PdfPCell(paragraphImagenology) { Border = PdfPCell.NO_BORDER, PaddingTop = 5, PaddingRight = 5, Colspan = 5 };
                                _table.AddCell(cell);
                            }

                            if (_valueProfile.examImagenology.is_interfaced)
                            {
                                cell = new PdfPCell(new Phrase("INTERPRETACIÓN", tableBodyMethod)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 5 };
                                _table.AddCell(cell);
                                var resultNoHtml = FixHtmlTags(_valueProfile.examImagenology.result_imagenology);

                                string html = @"<!DOCTYPE html> <html>
                                <head></head>
                                <body>" + resultNoHtml + "</body>" +
                                "</html>";

                                // The same page wrapper and stylesheet as in the profile pass, so
                                // interfaced interpretations look alike in both passes.
                                string css = @"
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
                                PdfPCell cellHtlm = new PdfPCell();
                                foreach (IElement element in iTextSharp.tool.xml.XMLWorkerHelper.ParseToElementList(html, css))
                                {
                                    cellHtlm.AddElement(element);
                                    cellHtlm.Border = PdfPCell.TOP_BORDER;
                                    cellHtlm.PaddingLeft = 8;
                                    cellHtlm.Colspan = 5;
                                    cellHtlm.Right = 8;
                                    cellHtlm.Top = 25;
                                }
                                _table.AddCell(cellHtlm);
                            }
                            else
                            {
                                responseObject.ListImaaginingDocuments.Add(_valueProfile.examImagenology.name_document);
                            }
                        }
                    }
                    else
                    {
                        // Group names are remembered per exam, as in the profile pass; headings
                        // here are indented 6 points instead of 9.
                        List<string> analyteGroup = new List<string>();
                        foreach (AnalytePrint _analyte in _valueProfile.listAnalytes)
                        {
                            bool has_group = false;

                            // The same flag-to-style chain as in the profile pass chooses the
                            // analyte name font.
                            var tableBodyAnalyteTest = new Font(Font.FontFamily.UNDEFINED, TableBodyAnalyteTest, _analyte.print_bold_font == true && _analyte.print_italics_font == true && _analyte.print_underline_font == true ? Font.BOLDITALIC | Font.UNDERLINE : _analyte.print_bold_font == true && _analyte.print_italics_font == true ? Font.BOLDITALIC : _analyte.print_bold_font == true && _analyte.print_underline_font == true ? Font.BOLD | Font.UNDERLINE : _analyte.print_bold_font == true && _analyte.print_italics_font == false && _analyte.print_underline_font == false ? Font.BOLD : _analyte.print_italics_font == true && _analyte.print_underline_font == true ? Font.ITALIC | Font.UNDERLINE : _analyte.print_italics_font == true && _analyte.print_underline_font == false ? Font.ITALIC : _analyte.print_underline_font == true && _analyte.print_bold_font == false && _analyte.print_italics_font == false ? Font.UNDERLINE : Font.NORMAL, new iTextSharp.text.BaseColor(0, 0, 0, 255));

                            if (_analyte.print_pdf_analyte == true)
                            {
                                bool _alert = false;
                                Image _imgAlert = null;
                                PdfPCell analyteGroupCell = new PdfPCell();

                                if (_analyte.id_analyte_group != null)
                                {
                                    // One awaited group query per printed analyte with a group id;
                                    // no matching row leaves the analyte ungrouped, and its name
                                    // gets the 2-point indent.
                                    AnalyteGroup groupAnalyte = await _context.AnalyteGroups.Where(x => x.id_analyte_group == _analyte.id_analyte_group).FirstOrDefaultAsync();
                                    if (groupAnalyte != null)
                                    {
                                        has_group = true;
                                        if (analyteGroup.Count > 0)
                                        {
                                            List<string> getGroupexists = analyteGroup.Where(x => x.Contains(groupAnalyte.name)).ToList();
                                            if (getGroupexists.Count == 0)
                                            {
                                                analyteGroup.Add(groupAnalyte.name);
                                                analyteGroupCell = new PdfPCell(new Phrase(groupAnalyte.name, tableBodyGroup)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, Colspan = 5, PaddingTop = 7, PaddingLeft = 6 };
                                                _table.AddCell(analyteGroupCell);
                                            }
                                        }
                                        else
                                        {
                                            analyteGroup.Add(groupAnalyte.name);
                                            analyteGroupCell = new PdfPCell(new Phrase(groupAnalyte.name, tableBodyGroup)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, Colspan = 5, PaddingTop = 7, PaddingLeft = 6 };
                                            _table.AddCell(analyteGroupCell);
                                        }
                                    }
                                }

                                // Curve analytes here skip the is_required and empty-result checks
                                // used in the profile pass and have a simpler layout. Column 5
                                // shows only the range on the first curve, with no alert texts and
                                // no per-curve charts.
                                if (_analyte.is_curve == true)
                                {
                                    int curveCounter = 0;
                                    foreach (AnalytePrintCurve _curve in _analyte.analyteCurves)
                                    {
                                        // Curve names follow the same transform rule but have no
                                        // left padding here.
                                        cell = new PdfPCell(new Phrase(!String.IsNullOrEmpty(_curve.name) ? _analyte.print_format_transform == 0 ? _curve.name : _analyte.print_format_transform == 1 ? _curve.name.ToUpper() : _curve.name.ToLower() : "", tableBodyAnalyteTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0 };
                                        _table.AddCell(cell);
                                        cell = new PdfPCell(new Phrase(_curve.result, _alert == true ? tableBodyAnormalResult : tableBodyResult)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = _alert == true ? 0 : 2 };
                                        _table.AddCell(cell);
                                        cell = new PdfPCell(new Phrase(_curve.unit, tableBodyUnity)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                        _table.AddCell(cell);
                                        // Only the first curve shows the range; for example, three
                                        // curves with range "70-100" print it beside the first
                                        // curve and blanks beside the other two.
                                        cell = new PdfPCell(new Phrase((curveCounter == 0 ? _curve.range : ""), tableBodyRange)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                        _table.AddCell(cell);
                                        curveCounter++;
                                    }

                                    if (!string.IsNullOrEmpty(_analyte.url_chart))
                                    {
                                        Image ImagenologyIMG = Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" + _analyte.url_chart); ImagenologyIMG.ScalePercent(20);
                                        PdfPCell _cellImage = new PdfPCell(ImagenologyIMG) { Border = PdfPCell.NO_BORDER, Colspan = 5, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                        _table.AddCell(_cellImage);
                                    }

                                    // A spacer row at least 8 points high closes the curve block.
                                    cell = new PdfPCell(new Phrase(" ", tableBodyTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8 };
                                    _table.AddCell(cell);
                                }
                                else if (_analyte.result != "")
                                {
                                    // Non-curve analytes with an empty result print nothing; file
                                    // results are recorded in the returned list before the row is
                                    // drawn.
                                    if (_analyte.is_file == true)
                                    {
                                        responseObject.ListImaaginingDocuments.Add(_analyte.result);
                                    }

                                    // The same alert mapping as in the profile pass: warning uses
                                    // the down arrow, danger the up arrow, and either one sets the
                                    // report-wide flag.
                                    switch (_analyte.alert)
                                    {
                                        case "warning":
                                            _alert = true;
                                            is_alertResult = true;
                                            _imgAlert = Image.GetInstance(Path.GetFullPath(Path.Combine("Storage", "Images", "Results", "arrow_down-bg.png"))); _imgAlert.ScalePercent(20);
                                            break;
                                        case "danger":
                                            _alert = true;
                                            is_alertResult = true;
                                            _imgAlert = Image.GetInstance(Path.GetFullPath(Path.Combine("Storage", "Images", "Results", "arrow_up_bg.png"))); _imgAlert.ScalePercent(20);
                                            break;
                                        default:
                                            break;
                                    }

                                    if (_valueProfile.is_simple == true)
                                    {
                                        cell = new PdfPCell(new Phrase(" ", tableBodyAnalyteTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0 };
                                        _table.AddCell(cell);
                                    }
                                    else
                                    {
                                        // Names are indented 6 points under a group heading and 2
                                        // points otherwise.
                                        cell = new PdfPCell(new Phrase(!String.IsNullOrEmpty(_analyte.name) ? _analyte.print_format_transform == 0 ? _analyte.name : _analyte.print_format_transform == 1 ? _analyte.name.ToUpper() : _analyte.name.ToLower() : " ", tableBodyAnalyteTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = 0, PaddingLeft = has_group == true ? 6 : 2 };
                                        _table.AddCell(cell);
                                    }

                                    // Observations again take columns 2 to 5 and skip unit, range,
                                    // note and chart through continue.
                                    if (_analyte.is_observation == true)
                                    {
                                        cell = new PdfPCell(new Phrase(_analyte.result, tableBodyResult)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, PaddingTop = _valueProfile.is_simple == true ? -10 : 0, Colspan = 4 };
                                        _table.AddCell(cell);
                                        continue;
                                    }

                                    // File results show "Resultado capturado" in mixed case here,
                                    // while the profile pass prints it in capitals.
                                    cell = new PdfPCell(new Phrase(_analyte.is_file == true ? "Resultado capturado" : _analyte.result, _alert == true ? tableBodyAnormalResult : tableBodyResult)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _valueProfile.is_simple == true ? -10 : 0 };
                                    _table.AddCell(cell);
                                    if (_alert == true)
                                    {
                                        cell = new PdfPCell(_imgAlert) { HorizontalAlignment = PdfPCell.ALIGN_MIDDLE, VerticalAlignment = PdfPCell.ALIGN_LEFT, Border = PdfPCell.NO_BORDER, PaddingTop = _valueProfile.is_simple == true ? -10 : 0 };
                                        _table.AddCell(cell);
                                    }
                                    else
                                    {
                                        cell = new PdfPCell(new Phrase("", tableBodyResult)) { HorizontalAlignment = PdfPCell.ALIGN_MIDDLE, VerticalAlignment = PdfPCell.ALIGN_LEFT, Border = PdfPCell.NO_BORDER, PaddingTop = _valueProfile.is_simple == true ? -10 : 0 };
                                        _table.AddCell(cell);
                                    }
                                    cell = new PdfPCell(new Phrase(_analyte.unit, tableBodyUnity)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _valueProfile.is_simple == true ? -10 : 0 };
                                    _table.AddCell(cell);

                                    // Column 5 follows the same four range and alert cases as the
                                    // profile pass, with further alerts placed on rows of their
                                    // own.
                                    if (String.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts == null)
                                    {
                                        cell = new PdfPCell(new Phrase(" ", tableBodyRange)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _valueProfile.is_simple == true ? -10 : 0 };
                                        _table.AddCell(cell);
                                    }
                                    else if (!String.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts == null)
                                    {
                                        cell = new PdfPCell(new Phrase(_analyte.range, tableBodyRange)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _valueProfile.is_simple == true ? -10 : 0 };
                                        _table.AddCell(cell);
                                    }
                                    else if (String.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts != null)
                                    {
                                        int counterItem = 0;
                                        foreach (var _textAlert in _analyte.text_alerts)
                                        {
                                            if (counterItem == 0)
                                            {
                                                cell = new PdfPCell(new Phrase(_textAlert, tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _valueProfile.is_simple == true ? -10 : 0, ExtraParagraphSpace = 2.7f };
                                                _table.AddCell(cell);
                                            }
                                            else
                                            {
                                                cell = new PdfPCell(new Phrase("", tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 4 };
                                                _table.AddCell(cell);
                                                cell = new PdfPCell(new Phrase(_textAlert, tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, ExtraParagraphSpace = 2.7f };
                                                _table.AddCell(cell);
                                            }
                                            counterItem++;
                                        }
                                    }
                                    else if (!String.IsNullOrEmpty(_analyte.range) && _analyte.text_alerts != null)
                                    {
                                        cell = new PdfPCell(new Phrase(_analyte.range, tableBodyRange)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, PaddingTop = _valueProfile.is_simple == true ? -10 : 0 };
                                        _table.AddCell(cell);

                                        foreach (var _textAlert in _analyte.text_alerts)
                                        {
                                            cell = new PdfPCell(new Phrase(" ", tableBodyAlternativeMethod)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 4 };
                                            _table.AddCell(cell);
                                            cell = new PdfPCell(new Phrase(_textAlert, tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, ExtraParagraphSpace = 2.7f };
                                            _table.AddCell(cell);
                                        }
                                    }
                                    // Notes use the same per-host layout. In the default layout,
                                    // the note is indented 11 points under a group and 7
                                    // otherwise, and the filler cell holds a space in the note
                                    // font.
                                    if (_analyte.comment != "")
                                    {
                                        if (serverUlr == "https://client-a.example")
                                        {
                                            cell = new PdfPCell(new Phrase("NOTA: ", tableBodyTextCommets)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, PaddingLeft = 5 };
                                            _table.AddCell(cell);
                                            cell = new PdfPCell(new Phrase(_analyte.comment, tableBodyTextCommets)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 3, PaddingLeft = 5 };
                                            _table.AddCell(cell);
                                            cell = new PdfPCell(new Phrase("", tableBodyTextAlert)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                            _table.AddCell(cell);
                                        }
                                        else
                                        {
                                            cell = new PdfPCell(new Phrase("NOTA: " + _analyte.comment, tableBodyTextCommets)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 3, PaddingLeft = has_group == true ? 11 : 7 };
                                            _table.AddCell(cell);
                                            cell = new PdfPCell(new Phrase(" ", tableBodyTextCommets)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_RIGHT, Colspan = 2 };
                                            _table.AddCell(cell);
                                        }
                                    }

                                    // The analyte chart follows the value row and note, fetched
                                    // from the chart server and scaled to 20 percent.
                                    if (!string.IsNullOrEmpty(_analyte.url_chart))
                                    {

                                        Image ImagenologyIMG = Image.GetInstance(urlChartServer + "/chart?width=650&height=300&c=" + _analyte.url_chart);
                                        ImagenologyIMG.ScalePercent(20);
                                        PdfPCell _cellImage = new PdfPCell(ImagenologyIMG) { Border = PdfPCell.NO_BORDER, Colspan = 5, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                                        _table.AddCell(_cellImage);
                                    }
                                }
                                _imgAlert = null;
                            }
                        }
                        // Isolated microorganisms use the same two-rows-per-organism layout. An
                        // organism without an identification test gets a one-space filler with 0.1
                        // points of top padding.
                        if (_valueProfile.ListIsolatedMicroorganims != null)
                        {
                            cell = new PdfPCell() { };
                            cell = new PdfPCell(new Phrase("MICROORGANISMOS AISLADOS: ", tableBodyTestIsolatedMicroorganism)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Rowspan = _valueProfile.ListIsolatedMicroorganims.Count * 2, PaddingTop = _valueProfile.ListIsolatedMicroorganims.Count > 1 ? 17f : 4.5f };
                            _table.AddCell(cell);
                            foreach (var item in _valueProfile.ListIsolatedMicroorganims)
                            {
                                cell = new PdfPCell(new Phrase(item.name_bacterium, tableBodyBacteriumIsolated)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 2, PaddingTop = 4.5f };
                                _table.AddCell(cell);
                                cell = new PdfPCell(new Phrase(item.result, tableBodyResultIsolatedMicroorganism)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 2, PaddingTop = 4.5f };
                                _table.AddCell(cell);
                                if (item.name_mic_identification_test != "")
                                {
                                    cell = new PdfPCell(new Phrase("Pueba de identificacón: " + item.name_mic_identification_test, tableBodyResultIsolatedMicroorganism)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 4, PaddingTop = 1.5f };
                                    _table.AddCell(cell);
                                }
                                else
                                {
                                    cell = new PdfPCell(new Phrase(" ", tableBodyResultIsolatedMicroorganism)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 4, PaddingTop = 0.1f };
                                    _table.AddCell(cell);
                                }
                            }

                        }
                    }

                    // Unlike the profile pass, a 5-point spacer is added after the analyte or
                    // imaging section of every drawn exam, before any antibiogram.
                    PdfPCell cellSpacer = new PdfPCell(new Phrase(" ", tableBodyTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 5, MinimumHeight = 5 };
                    _table.AddCell(cellSpacer);
                    // Antibiograms are drawn as in the profile pass, with the same two lookups per
                    // antibiogram and "--" in place of empty MIC values.
                    if (_valueProfile.ListMicAntibiograms != null && _valueProfile.ListMicAntibiograms.Count > 0)
                    {
                        foreach (ListMicAntibiogram _antibiogram in _valueProfile.ListMicAntibiograms)
                        {
                            var _nameBacterium = await _context.Bacteriums.Where(x => x.id_mic_bacterium == _antibiogram.id_mic_bacterium).FirstOrDefaultAsync();
                            var _nameAntibiogam = await _context.Antibiograms.Where(x => x.id_mic_antibiogram == _antibiogram.id_mic_antibiogram).FirstOrDefaultAsync();
                            cell = new PdfPCell();
                            cell = new PdfPCell(new Phrase("Antibiograma: ", tableBodyWordAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 5 };
                            _table.AddCell(cell);
                            cell = new PdfPCell(new Phrase(_nameBacterium == null ? "" : _nameBacterium.bacterium, tableBodyBacteriumAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER };
                            _table.AddCell(cell);
                            cell = new PdfPCell(new Phrase("Interpretación", tableBodyWordAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 2 };
                            _table.AddCell(cell);
                            cell = new PdfPCell(new Phrase("CMI", tableBodyWordAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 2 };
                            _table.AddCell(cell);
                            foreach (var item in _antibiogram.antibiotics)
                            {
                                if (item.cim != null || item.interpretacion != null)
                                {
                                    var skipResult = new PdfPCell();
                                    cell = new PdfPCell(new Phrase(item.antibiotic, tableBodyNameAntibiotics)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_JUSTIFIED };
                                    _table.AddCell(cell);
                                    cell = new PdfPCell(new Phrase(item.interpretacion, tableBodyResultAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 2 };
                                    _table.AddCell(cell);
                                    cell = new PdfPCell(new Phrase(item.cim == "" ? "--" : item.cim, tableBodyResultAntibiogram)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_CENTER, Colspan = 2 };
                                    _table.AddCell(cell);
                                }
                            }
                        }
                    }
                    // Reference values are processed as in the profile pass; the list must not be
                    // null here either.
                    if (_valueProfile.ListGlobalReferenceValues.Count > 0)
                    {

                        foreach (ListGlobalReferenceValue _value in _valueProfile.ListGlobalReferenceValues)
                        {
                            var htmlNoParse = @"<html>
                            <head></head>
                            <body style='font-size: 7px;'>
                                <br />" + _value.text + "</body>" +
                            "</html>";

                            StyleSheet styleTest = new StyleSheet();
                            styleTest.LoadTagStyle("p", "style", "font-size: 7px;");
                            styleTest.LoadTagStyle("table", "style", "width: 100%;");


                            using (StringReader sr = new StringReader(htmlNoParse))
                            {
                                String line;
                                String html = String.Empty;
                                List<string> base64Images = new List<string>();
                                // The same line cleanup as in the profile pass: "<p />" fixed,
                                // table tags replaced, and the first data-image payload on each
                                // line kept while img tags are removed.
                                while (sr.Peek() > -1)
                                {
                                    line = sr.ReadLine();

                                    if (line.Contains("<p />"))
                                        line = line.Replace("<p />", "</p>");
                                    // The opening table tag is replaced with the fixed table tag, the
                                    // same as in the profile loop.
                                    if (line.Contains("<table"))
                                        line = Regex.Replace(line, "<table[^>]*>?", "<table border='1' bordercolor='#ccc' cellpadding='2' cellspacing='0' style='max-width: 30%; border-collapse:collapse; font-size: 6px; border: 1px solid #000;' >");
                                    if (line.Contains("<img"))
                                    {
                                        var srtBase64 = line.Split("\"");
                                        var base64 = "";
                                        if (srtBase64.Length > 0)
                                            foreach (var item in srtBase64)
                                            {
                                                if (item.Contains("data:image"))
                                                {
                                                    base64 = item;
                                                    break;
                                                }
                                            }
                                        if (base64 != "")
                                        {
                                            var base64Split = base64.Split(",");

                                            if (base64Split.Length > 1)
                                                base64Images.Add(base64Split[1]);
                                        }
                                        html += Regex.Replace(line, "<img[^>]*>", "");
                                    }
                                    else
                                        html += line;
                                }

                                // The cleaned lines are parsed as one string with the same tag
                                // styles.
                                List<IElement> htmlList = HTMLWorker.ParseToList(new StringReader(html.ToString()), styleTest);

                                // Extracted images again come before the text, each forced to 550
                                // by 350 points in its own full-width cell.
                                foreach (var item in base64Images)
                                {
                                    var imgCell = new PdfPCell();
                                    var _loadImage = Image.GetInstance(Convert.FromBase64String(item));
                                    _loadImage.ScaleToFit(600, 400);
                                    _loadImage.ScaleAbsoluteWidth(550);
                                    _loadImage.ScaleAbsoluteHeight(350);
                                    imgCell = new PdfPCell(_loadImage) { HorizontalAlignment = PdfPCell.ALIGN_CENTER, VerticalAlignment = PdfPCell.ALIGN_LEFT, Border = PdfPCell.NO_BORDER, PaddingTop = 0, PaddingLeft = -25, Colspan = 5 };
                                    _table.AddCell(imgCell);
                                }
                                // Parsed tables go into two-column cells and other elements into
                                // full-width cells, as above.
                                foreach (IElement htm in htmlList)
                                {
                                    var cell4HTML = new PdfPCell();
                                    if (htm.ToString() == "iTextSharp.text.pdf.PdfPTable")
                                    {
                                        cell4HTML.AddElement(htm);
                                        cell4HTML.Border = PdfPCell.NO_BORDER;
                                        cell4HTML.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                                        cell4HTML.PaddingLeft = 2;
                                        cell4HTML.Colspan = 2;
                                        _table.AddCell(cell4HTML);
                                    }
                                    else
                                    {
                                        cell4HTML.AddElement(htm);
                                        cell4HTML.Border = PdfPCell.NO_BORDER;
                                        cell4HTML.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                                        cell4HTML.PaddingLeft = 2;
                                        cell4HTML.Colspan = 5;
                                        _table.AddCell(cell4HTML);
                                    }
                                }

                            }
                        }

                        // An 8-point spacer closes the reference section.
                        cell = new PdfPCell(new Phrase(" ", tableBodyTest)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8 };
                        _table.AddCell(cell);
                    }

                    // The same per-site signature split: three columns plus a two-column "LIBERADO
                    // POR" cell for one host, five columns otherwise.
                    int finalcellCols = 5;
                    bool aligmentCss = false;
                    if (serverUlr == "https://client-b.example")
                    {
                        finalcellCols = 3;
                        aligmentCss = true;
                    }
                    else
                    {
                        finalcellCols = 5;
                        aligmentCss = false;
                    }

                    // The exam signature goes inside the exam table, before the table is added. It
                    // is printed only for exams with a release_user, analyte configuration enabled
                    // and no imaging flag, and reads "ESTUDIO VALIDADO POR" rather than the
                    // profile's "VALIDADO POR".
                    if (_valueProfile.release_user != "" && _valueProfile.release_user != null && _valueProfile.enable_config_analyte && !_valueProfile.is_imagenology)
                    {
                        cell = new PdfPCell(new Phrase("ESTUDIO VALIDADO POR: " + _valueProfile.release_user, tableBodyReleaseUser)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = finalcellCols, MinimumHeight = 8 };
                        _table.AddCell(cell);
                        if (aligmentCss == true)
                        {
                            cell = new PdfPCell(new Phrase(_valueProfile.valid_user != "" ? "ESTUDIO LIBERADO POR: " + _valueProfile.valid_user : "", tableBodyReleaseUser)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_RIGHT, Colspan = 2, MinimumHeight = 8, PaddingRight = 5 };
                            _table.AddCell(cell);
                        }
                        cell = new PdfPCell(new Phrase(" ", tableBodyReleaseUser)) { Border = PdfPCell.NO_BORDER, HorizontalAlignment = PdfPCell.ALIGN_LEFT, Colspan = 5, MinimumHeight = 8 };
                        _table.AddCell(cell);
                    }

                    // The same add-and-break rule as the profile pass. The last drawn exam is
                    // added plainly; otherwise a page break follows when this exam or
                    // ListExams[counterExams], the next one in list order, has print_new_page set.
                    if (counterExams == totalExams)
                    {
                        _document.Add(_table);
                    }
                    else
                    if (_valueProfile.print_new_page == true || ListExams[counterExams].print_new_page == true)
                    {
                        _document.Add(_table);
                        _document.Add(Chunk.NEXTPAGE);
                    }
                    else
                    {
                        _document.Add(_table);
                    }
                    counterExams++;
                }
            }
            // The flag covers every analyte drawn in both passes; the document list was filled as
            // exams were drawn.
            responseObject.is_alertResult = is_alertResult;
            return responseObject;
        }
    }
}
