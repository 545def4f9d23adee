/*
 * Builds two printable laboratory documents and resolves file paths that must stay inside a given
 * folder. The work-sheet routine fills an HTML template, loaded with HtmlAgilityPack, with one
 * bordered block per section. It saves the result under Storage/Temp and passes a header body and
 * the base file name to ExecutePdfByHeaderWithMargin. The consent routine draws its PDF directly
 * with iTextSharp: a date, time and NIM strip, a three-per-row grid of questions and answers,
 * fixed declaration texts, an optional signature image and an optional page of responsibilities.
 * Both routines name their output with a millisecond timestamp, and the consent routine resolves
 * its output and signature paths through GetPathInsideFolder.
 */
using HtmlAgilityPack;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Sample;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Entities.Command;
using Microsoft.Extensions.Configuration;
using System.IO.Compression;

namespace Kernel.Domain.Utilities
{
    public partial class ICreatePdfUtility
    {
        /// <summary>
        /// Builds the day work sheet and returns the name of the PDF file. Each value in
        /// lista_secciones must be non-null and carry an examenes list, since both are read without
        /// checks. When checkTypePrint is exactly "list", the compact layout is used; any other
        /// value, including null, gives the per-analyte grid.
        /// </summary>
        public string CreateWorkSheetDay(
            Dictionary<string, ListExamSpecimenCheck?> lista_secciones,
            List<ExamSpecimenCheck> lista,
            string name_branch,
            string name_section,
            DateTime date,
            string checkTypePrint,
            IConfiguration _config,
            string? logo = null
            )
        {
            // A relative path resolved against the process working directory, so the template must
            // be at Storage/Templates/WorkOrders/WorkSheet_Template.html there.
            string templateHtmlPath = Path.Combine("Storage", "Templates", "WorkOrders", "WorkSheet_Template.html");
            var document = new HtmlDocument();
            document.Load(templateHtmlPath);

            // The template must contain an element whose class attribute contains mainHeader, or
            // SelectSingleNode returns null and the AppendChild calls below throw. The XPath
            // contains() is a substring match, so a class such as "mainHeaderTop" also qualifies.
            var headTag = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'mainHeader')]");

            // These links are relative to the HTML file saved later under Storage/Temp, so
            // "../Templates" resolves to Storage/Templates when that file is read from its folder.
            string icomoonStyleLink = Path.Combine("../Templates", "Icons", "icomoon.css");
            string bootstrapStyleLink = Path.Combine("../Templates", "Bootstrap", "bootstrap.css");
            string appStyleLink = Path.Combine("../Templates", "Bootstrap", "app.css");

            headTag.AppendChild(HtmlNode.CreateNode($"<link rel='stylesheet' href='{icomoonStyleLink}' />"));
            headTag.AppendChild(HtmlNode.CreateNode($"<link rel='stylesheet' href='{bootstrapStyleLink}' />"));
            headTag.AppendChild(HtmlNode.CreateNode($"<link rel='stylesheet' href='{appStyleLink}' />"));

            // Gathers the generated section blocks so they can be attached to the content element
            // in one call after the loop.
            HtmlNodeCollection collection = new HtmlNodeCollection(null);

            // Uses the same substring lookup on dataWorkSheet. This element is only used when
            // there is at least one section, so an empty dictionary leaves the template body
            // unchanged apart from the stylesheet links.
            var contentTag = document.DocumentNode.SelectSingleNode("//*[contains(@class, 'dataWorkSheet')]");


            if (lista_secciones.Count > 0)
            {
                foreach (var item in lista_secciones)
                {

                    string section_name = item.Key;
                    // Patient fields default to empty strings and are filled from the first exam
                    // of the section. A section with no exams still gets a block, but with blank
                    // patient data and an empty body.
                    string name_patient = "";
                    string age = "";
                    string gender = "";
                    string type_income = "";
                    string listExamCheck = "";
                    if (item.Value.examenes.Count > 0)
                    {
                        name_patient = item.Value.examenes[0].name_patient;
                        age = item.Value.examenes[0].age.ToString();
                        gender = item.Value.examenes[0].gender;
                        type_income = item.Value.examenes[0].income_type;
                    }
                    var collapse = "";

                    // Compact layout: each exam abbreviation becomes an inline label followed by a
                    // blank line to write on, all inside a single table row.
                    if (checkTypePrint == "list")
                    {
                        // Pairs each exam with its index so the last one can be recognised. For
                        // abbreviations A, B and C the row reads "A ___, B ___, C ___", with no
                        // comma after C.
                        var examsIndexed = item.Value.examenes.Select((value, i) => new { i, value }).ToList();
                        foreach (var examIndexed in examsIndexed)
                        {
                            listExamCheck += $"<div style=\"display: inline-block;\" class='text-bold-600 mr-1'> {examIndexed.value.abbreviation_exam} _____________{(examIndexed.i == examsIndexed.Count - 1 ? "" : ",")} </div>";
                        }
                        collapse = "<tr><td colspan='5'>" + listExamCheck + "</td></tr>";
                    }
                    else
                    {
                        // Grid layout: each exam gets a title row with its name, then one or more
                        // rows of analyte cells, each showing a code and a blank.
                        foreach (var item2 in item.Value.examenes)
                        {
                            string analyte = "";
                            int count_tr = 0;
                            collapse += $"<tr class='m-0'>\n" +
                                $"                                    <td class='pt-0 pb-0' colspan='6'>\n" +
                                $"                                        <div class='row'>\n" +
                                $"                                            <div class='col-sm-12 col-md-12 col-xs-12 text-xs-left'>\n" +
                                $"                                                <p class='text-bold-600 text-info font-medium-2 m-0'>{item2.name_exam}</p>\n" +
                                $"                                            </div>\n" +
                                $"                                        </div>\n" +
                                $"                                    </td>\n" +
                                $"                                </tr>\n" +
                                $"                            ";
                            // Drops complex analytes before layout. This reassigns
                            // item2.list_analytes on the passed exam object, so the caller's
                            // object holds the filtered list afterwards.
                            item2.list_analytes = item2.list_analytes.Where(x=>x.id_type_analyte != AnalyteType.Complex).ToList();
                            foreach (var analytesFromExam in item2.list_analytes)
                            {
                                int columns = 1;
                                string width = "";
                                // Colspan and width come from the filtered analyte count N so that
                                // a row fills the six grid columns. N=1 gives 6, N=2 gives 3+3,
                                // N=3 gives 2+2+2, and N=6 gives six cells of 1. For N=4, count_tr
                                // passes 1 after the second cell, giving 2+2+1+1. Counts above 6
                                // keep colspan 1 and no width style.
                                switch (item2.list_analytes.Count)
                                {
                                    case 1:
                                        columns = 6;
                                        width = "style='width: 100%'";
                                        break;
                                    case 2:
                                        columns = 3;
                                        width = "style='width: 50%'";
                                        break;
                                    case 3:
                                        columns = 2;
                                        width = "style='width: 33%'";
                                        break;
                                    case 4:
                                        columns = count_tr > 1 ? 1 : 2;
                                        width = "style='width: 25%'";
                                        break;
                                    case 5:
                                        columns = count_tr > 1 ? 1 : 2;
                                        width = "style='width: 20%'";
                                        break;
                                    case 6:
                                        columns = 1;
                                        width = "style='width: 16%'";
                                        break;

                                }
                                analyte += $"\n" +
                                    $"                                    <td {width} colspan='{columns}' >\n" +
                                    $"                                        <div class='row'>\n" +
                                    $"                                            <div class='col-sm-12 col-md-12 col-xs-12 text-xs-left'>\n" +
                                    $"                                                <span class='text-bold-500 font-small-2'>({analytesFromExam.code}) __________</span>\n" +
                                    $"                                            </div>\n" +
                                    $"                                        </div>\n" +
                                    $"                                    </td>\n" +
                                    $"                                ";

                                // count_tr counts the cells already pending in the current row.
                                // The first cell opens a row, and that row is flushed at once only
                                // when it holds the exam's single analyte.
                                if (count_tr == 0)
                                {
                                    count_tr++;

                                    if (item2.list_analytes.Count == 1)
                                    {
                                        collapse += $"<tr>{analyte}</tr>";
                                        count_tr = 0;
                                        analyte = "";
                                    }
                                }
                                else if (count_tr == 5)
                                {
                                    // Reaching this branch means five cells were pending and a
                                    // sixth has just been appended, so no row ever holds more than
                                    // six cells.
                                    collapse += $"<tr>{analyte}</tr>";
                                    analyte = "";
                                    count_tr = 0; ;
                                }
                                else
                                {
                                    // Compares the total N with the per-row counter, so this can
                                    // only match in the first row, when the pending cell is the
                                    // exam's last. For example, N=3 flushes at the third analyte,
                                    // when count_tr is 2.
                                    if ((item2.list_analytes.Count - count_tr) == 1)
                                    {
                                        collapse += $"<tr>{analyte}</tr>";
                                        analyte = "";
                                        count_tr = 0;
                                    }
                                    else
                                    {
                                        count_tr++;
                                    }
                                }
                            }

                            // Flushes any cells left when the analytes run out. For N=7 the first
                            // row holds six cells and this flush emits the seventh alone; for N=8
                            // it emits cells seven and eight.
                            if(count_tr > 0)
                            {
                                collapse += $"<tr>{analyte}</tr>";
                                analyte = "";
                                count_tr = 0;
                            }
                        }
                    }

                    // Each section becomes one block: a header table with the section label,
                    // patient name, age and gender plus two columns left blank for hand entry,
                    // then the body table holding collapse, then a one-row observation table.
                    collection.Append(HtmlNode.CreateNode($"\n" +
                        $"                        <div class='row'>\n" +
                        $"                            <div class='col-sm-12 col-md-12 col-xs-12'>\n" +
                        $"                                <table class='table table-bordered table-sm mb-0' style='width: 100%;'>    \n" +
                        $"                                    <thead>\n" +
                        $"                                        <tr>\n" +
                        $"                                            <th style='width: 57%;' colspan='2'>\n" +
                        $"                                                <p>\n" +
                        $"                                                    <b>{section_name}, {name_patient}</b>, Edad: {age}, Genero: {gender}\n" +
                        $"                                                </p>\n" +
                        $"                                            </th>\n" +
                        $"                                            <th class='text-xs-center' style='width: 25%;' colspan='2'>\n" +
                        $"                                                <p class='f-10'>Muestra conforme ( Si / No  )</p>\n" +
                        $"                                            </th>\n" +
                        $"                                            <th class='text-xs-center' style='width: 18%;' colspan='2'>\n" +
                        $"                                                <p>Procesada por</p>\n" +
                        $"                                            </th>\n" +
                        $"                                        </tr>                                    \n" +
                        $"                                    </thead>                                   \n" +
                        $"                                </table>\n" +
                        $"                                <table class='table table-bordered table-sm mb-1' style='width: 100%'>\n" +
                        $"                                     <tbody>{collapse}</tbody>\n" +
                        $"                                </table>\n" +
                        $"                                <table class='table table-bordered table-sm mb-1' style='width: 100%'>\n" +
                        $"                                    <tr>\n" +
                        $"                                        <th style='width: 100%; text-align: left;'>\n" +
                        $"                                            <p>\n" +
                        $"                                                <b>Observación: </b>\n" +
                        $"                                            </p>\n" +
                        $"                                        </th>\n" +
                        $"                                    </tr>\n" +
                        $"                                </table>\n" +
                        $"                            </div>\n" +
                        $"                        </div>\n" +
                        $"                    "));
                }

                // All section blocks are appended in one call, in dictionary enumeration order.
                contentTag.AppendChildren(collection);
            }

            string[] pages = { "Storage", "Temp" };

            string fileName = "";

            // The name uses the current local time in milliseconds since the DateTime epoch. For
            // example, 638000000000000000 ticks divided by 10000 gives "hoja_dia_63800000000000".
            fileName = "hoja_dia_" + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);

            var lista_paginas = pages.ToList();
            lista_paginas.Add(fileName + ".html");

            // Builds Storage/Temp/<name>.html relative to the working directory.
            string relativeHtmlFile = Path.Combine(lista_paginas.ToArray());


            // The HTML is written to disk before the conversion call below, which receives the
            // same base name.
            document.Save(relativeHtmlFile);

            // The header markup is built separately from the branch, section, date and optional
            // logo, and is passed as body together with the base name and true.
            string body = CreateHeaderWorkSheetDay(name_branch, name_section, date, logo);

            ExecutePdfByHeaderWithMargin(body, fileName, _config, true);
            // Returns only the base name with ".pdf" appended, not a full path.
            return $"{fileName}.pdf";
        }

        /// <summary>
        /// Writes the consent PDF into Storage/Temp and returns its file name. When
        /// print_page_responsability is true, a second page of responsibilities is added.
        /// </summary>
        public string MakeSampleConsent(PrintSampleConsentModel consentModel, IConfiguration _config, bool print_page_responsability = false)
        {
            string[] pages = { "Storage", "Temp" };
            // The name combines the NIM and the current time in milliseconds. It then passes
            // through GetPathInsideFolder, so a NIM that leads out of Storage/Temp throws
            // UnauthorizedAccessException before any file is created.
            var name_archive = "consentimiento_" + consentModel.nim + "_" + System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            var list_routes = pages.ToList();

            // The Server:UrlHost key must be present, because ToString is called on the indexer
            // result. Its value decides which page the signature is drawn on.
            string host = _config["Server:UrlHost"].ToString();

            list_routes.Add(name_archive);

            string filePath = GetPathInsideFolder(Path.Combine(pages), name_archive);

            Document document = null!;
            // Letter page size with margins, in points, of left 5, right 5, top 86 and bottom 20.
            document = new(PageSize.LETTER, 5, 5, 86, 20);
            FileStream output = new FileStream(filePath, FileMode.Create);
            // The writer is bound and its page event set before Open, so the event is in place
            // from the first page. The event receives the branch logo and page_web.
            PdfWriter writer = PdfWriter.GetInstance(document, output);
            writer.PageEvent = new IPageHeaderSampleConsent(consentModel.name_branch_logo, consentModel.page_web);
            document.Open();

            var color_input = new BaseColor(70, 175, 229);
            var color_span = new BaseColor(70, 175, 229);
            var color_texto = new BaseColor(0, 119, 195);
            // The third Font argument is the iText style: 0 is normal and 1 is bold.
            // header_questions uses 7, which is bold, italic and underline combined (1+2+4).
            var header_font_kernel = new Font(Font.FontFamily.UNDEFINED, 8f, 1, new BaseColor(0, 0, 0));

            var header_font_kernel2 = new Font(Font.FontFamily.UNDEFINED, 8f, 1, new BaseColor(0, 0, 0));
            var header_font_kernel3 = new Font(Font.FontFamily.UNDEFINED, 8f, 1, new BaseColor(0, 0, 0));
            var data_font_kernel = new Font(Font.FontFamily.UNDEFINED, 8f, 0, new BaseColor(0, 0, 0));
            var data_font_kernel2 = new Font(Font.FontFamily.UNDEFINED, 8f, 0, new BaseColor(0, 0, 0));
            var data_font_kernel3 = new Font(Font.FontFamily.UNDEFINED, 8f, 0, new BaseColor(0, 0, 0));

            var title_list = new Font(Font.FontFamily.UNDEFINED, 9f, 1, color_texto);
            var title_responsabilitie = new Font(Font.FontFamily.UNDEFINED, 8f, 0, new BaseColor(0, 0, 0));
            var header_questions = new Font(Font.FontFamily.UNDEFINED, 8f, 7, new BaseColor(0, 0, 0));
            var text_declaration = new Font(Font.FontFamily.UNDEFINED, 8f, 0, new BaseColor(0, 0, 0));
            var text_title_list = new Font(Font.FontFamily.UNDEFINED, 9f, 1, new BaseColor(0, 0, 0));
            var text_signature = new Font(Font.FontFamily.UNDEFINED, 9f, 1, new BaseColor(0, 0, 0));
            var text_patient = new Font(Font.FontFamily.UNDEFINED, 8f, 0, new BaseColor(0, 0, 0));
            //container 1
            PdfPTable tableDate = new(new float[] { 30f, 30f, 40f }) { WidthPercentage = 100, PaddingTop = 1 };
            // Relative column widths of 30/30/40. The six cells below fill two rows, labels first
            // and values second.
            tableDate.DefaultCell.Border = 0;

            PdfPCell row = new PdfPCell(new Paragraph("FECHA", header_font_kernel)) { Border = 0, BorderWidthBottom = 1.5f, BorderColorBottom = new BaseColor(70, 175, 229), HorizontalAlignment = Element.ALIGN_CENTER, VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 7 };
            tableDate.AddCell(row);

            row = new PdfPCell(new Paragraph("HORA", header_font_kernel2)) { Border = 0, BorderWidthBottom = 1.5f, BorderColorBottom = new BaseColor(70, 175, 229), HorizontalAlignment = Element.ALIGN_CENTER, VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 7 };
            tableDate.AddCell(row);

            row = new PdfPCell(new Paragraph("NIM", header_font_kernel3)) { Border = 0, BorderWidthBottom = 1.5f, BorderColorBottom = new BaseColor(70, 175, 229), HorizontalAlignment = Element.ALIGN_CENTER, VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 7 };
            tableDate.AddCell(row);

            row = new PdfPCell(new Paragraph(consentModel.date_work_order, data_font_kernel)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, BorderWidthBottom = 1.5f, BorderColorBottom = new BaseColor(70, 175, 229), VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 7 };
            tableDate.AddCell(row);

            row = new PdfPCell(new Paragraph(consentModel.hour_work_order, data_font_kernel2)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, BorderWidthBottom = 1.5f, BorderColorBottom = new BaseColor(70, 175, 229), VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 7 };
            tableDate.AddCell(row);

            row = new PdfPCell(new Paragraph(consentModel.nim, data_font_kernel3)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, BorderWidthBottom = 1.5f, BorderColorBottom = new BaseColor(70, 175, 229), VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 7 };
            tableDate.AddCell(row);
            document.Add(tableDate);

            //container 2
            var table = new PdfPTable(new float[] { 33f, 33f, 34f }) { WidthPercentage = 100, PaddingTop = 10 };
            // The question grid has three near-equal columns. Each group of up to three questions
            // produces three rows: titles, selected answers, then unselected options.
            table.DefaultCell.BorderWidthBottom = 2;
            table.DefaultCell.BorderColorBottom = color_input;
            table.SpacingBefore = 10;
            // count is the 1-based position of the current question within its group of three.
            // count_total is its 1-based position in the whole list and is compared with total to
            // detect the last question.
            int count = 1;
            int count_total = 1;
            List<string> list_response = new();
            List<string> list_title = new();
            int total = consentModel.List_questions.Count;

            // An empty List_questions adds no cells, and an empty grid table is still added to the
            // document.
            foreach (var item in consentModel.List_questions)
            {
                // On the last question the title cell is widened to finish the row. If it stands
                // alone it spans 3 columns, and if it is second it spans 2. If it is third, it
                // spans 1 column.
                if (count_total == total)
                {
                    row = new PdfPCell(new Paragraph(item.question, title_list)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 8, BorderWidthBottom = 1.5f, BorderColorBottom = color_input, Colspan = count == 1 ? 3 : (count == 2 ? 2 : 1) };
                    table.AddCell(row);

                }
                else
                {
                    row = new PdfPCell(new Paragraph(item.question, title_list)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 8, BorderWidthBottom = 1.5f, BorderColorBottom = color_input };
                    table.AddCell(row);
                }
                // A free-text question must have at least one response, since responses[0] is
                // read. Its text goes in the answer row and an empty string in the options row.
                // Questions that are neither free nor choice add a title cell but no entries to
                // either list.
                if (item.is_free)
                {
                    list_title.Add("");
                    list_response.Add(item.responses[0].response);
                }

                else if (item.is_single || item.is_multiple)
                {
                    // For choice questions, selected responses form the answer cell and unselected
                    // ones form the options cell, each followed by a run of spaces. For example,
                    // "Si" selected and "No" not gives answer "Si" and options "No".
                    string response_disabled = "";
                    string response_checked = "";
                    foreach (var question in item.responses)
                    {
                        if (!question.selected)
                        {
                            response_disabled = response_disabled + question.response + "           ";
                        }
                        else
                        {
                            response_checked = response_checked + question.response + "           ";
                        }
                    }
                    list_title.Add(response_disabled);
                    list_response.Add(response_checked);
                }

                // The third question completes a group. Its answers row and options row are
                // emitted, then the lists and count are reset for the next group.
                if (count == 3)
                {

                    foreach (var item2 in list_response)
                    {
                        row = new PdfPCell(new Paragraph(item2, header_questions)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Padding = 7 };
                        table.AddCell(row);
                    }
                    foreach (var item2 in list_title)
                    {
                        row = new PdfPCell(new Paragraph(item2, title_responsabilitie)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Padding = 7 };
                        table.AddCell(row);
                    }
                    list_response = new List<string>();
                    list_title = new List<string>();
                    count = 1;
                }
                else
                {
                    // The last question of a partial group widens its cells to finish the row.
                    // With count 1 each cell spans 3 columns. With count 2, ++cell runs once per
                    // cell, so the first cell spans 1 and the second spans 2. For total=5,
                    // questions 4 and 5 therefore give colspans 1 and 2.
                    if (count_total == total)
                    {
                        int cell = 0;
                        foreach (var item2 in list_response)
                        {
                            row = new PdfPCell(new Paragraph(item2, header_questions)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = count == 1 ? 3 : (++cell == count ? 2 : 1), Padding = 7 };
                            table.AddCell(row);
                        }
                        cell = 0;
                        foreach (var item2 in list_title)
                        {
                            row = new PdfPCell(new Paragraph(item2, title_responsabilitie)) { Border = 0, HorizontalAlignment = Element.ALIGN_CENTER, Colspan = count == 1 ? 3 : (++cell == count ? 2 : 1), Padding = 7 };
                            table.AddCell(row);
                        }
                        list_response = new List<string>();
                        list_title = new List<string>();
                        count = 1;
                    }
                    else
                    {
                        // A group that is neither full nor final keeps accumulating cells.
                        count++;
                    }
                }
                count_total++;
            }

            document.Add(table);

            //container 3 - 4 - 5 
            var table2 = new PdfPTable(new float[] { 100f }) { WidthPercentage = 100, PaddingTop = 1 };
            // table2 is reused for containers 3, 4 and 5. Each table is added to the document
            // before the variable is reassigned, so earlier content is kept.
            table2.DefaultCell.Border = 0;
            table2.SpacingBefore = 10;

            // container 3
            row = new PdfPCell(new Paragraph("Declaro haber recibido toda la información relacionada con los exámenes a los que seré sometido(a) y que ha sido clara y precisa; se me explica el procedimiento que se me realizará, y he tenido la ocasión de formular todas las preguntas que he creído convenientes en relación al procedimiento. Así mismo, dislindo al laboratorio de cualquier decisión que yo tome derivado de mis resultados. En conocimiento a lo anterior DOY MI CONSENTIMIENTO para la realización de estos exámenes.", text_declaration)) { Border = 0, HorizontalAlignment = Element.ALIGN_JUSTIFIED, VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 5, BorderWidthTop = 1.5f, BorderColorTop = color_input };
            table2.AddCell(row);

            document.Add(table2);

            //container 4
            table2 = new PdfPTable(new float[] { 100f }) { WidthPercentage = 100, PaddingTop = 1 };
            table2.DefaultCell.Border = 0;

            // The test list is rendered as one bold 9-point justified paragraph with a bottom
            // rule.
            row = new PdfPCell(new Paragraph(consentModel.list_test, text_title_list)) { Border = 0, HorizontalAlignment = Element.ALIGN_JUSTIFIED, VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 5, BorderWidthBottom = 1.5f, BorderColorBottom = color_input };
            table2.AddCell(row);
            document.Add(table2);

            //container 5
            table2 = new PdfPTable(new float[] { 100f }) { WidthPercentage = 100, PaddingTop = 1 };
            table2.DefaultCell.Border = 0;
            table2.SpacingBefore = 5;
            // page_web is inserted into the notice text, and the same value is given to the page
            // event.
            row = new PdfPCell(new Paragraph("Nombre de la Persona Autorizada para recoger el Informe de Resultados, en caso necesario: En este caso acepto las políticas del servicio de mensajería contratado y entiendo los riesgos que se deriven de este servicio. Declaro que recibí la información sobre el aviso de privacidad para la protección de mis datos personales, declarada en " + consentModel.page_web + " 4.4.2 NOM07SSA3. Se notificaron de los Eventos Adversos del Procedimiento de Toma", text_declaration)) { Border = 0, HorizontalAlignment = Element.ALIGN_JUSTIFIED, VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 7, BorderWidthBottom = 1.5f, BorderColorBottom = color_input };
            table2.AddCell(row);
            document.Add(table2);

            //container 7
            if (consentModel.file_firm != "" && consentModel.file_firm != null && host != "https://lab-client.example")
            {
                // The signature is drawn on the first page only when file_firm is non-empty and
                // the configured host differs from the compared host string. The image is resolved
                // under Storage/SampleFirm through GetPathInsideFolder and scaled to 40%.
                iTextSharp.text.Image logo = iTextSharp.text.Image.GetInstance(GetPathInsideFolder(Path.Combine("Storage", "SampleFirm"), consentModel.file_firm));
                logo.ScalePercent(40f);
                // Columns of 15/70/15 centre the image between two empty cells. The patient name
                // then spans all three columns below it.
                table2 = new PdfPTable(new float[] { 15f, 70f, 15f }) { WidthPercentage = 100, PaddingTop = 1 };
                table2.DefaultCell.Border = 0;

                PdfPCell cell_image = new PdfPCell(new Paragraph("", text_title_list)) { HorizontalAlignment = Element.ALIGN_MIDDLE, VerticalAlignment = Element.ALIGN_MIDDLE, Border = 0 };
                table2.AddCell(cell_image);

                cell_image = new PdfPCell(logo) { HorizontalAlignment = Element.ALIGN_MIDDLE, VerticalAlignment = Element.ALIGN_MIDDLE, Border = 0 };
                table2.AddCell(cell_image);

                cell_image = new PdfPCell(new Paragraph("", text_title_list)) { HorizontalAlignment = Element.ALIGN_MIDDLE, VerticalAlignment = Element.ALIGN_MIDDLE, Border = 0 };
                table2.AddCell(cell_image);

                cell_image = new PdfPCell(new Paragraph(consentModel.name_patient, text_signature)) { HorizontalAlignment = Element.ALIGN_CENTER, Border = 0, Colspan = 3, Padding = 7 };
                table2.AddCell(cell_image);

                document.Add(table2);

            }

            if (print_page_responsability)
            {
                // Starts a new page. Each text from list_responsabilities fills one cell of a
                // two-column table, two texts per row.
                document.Add(Chunk.NEXTPAGE);
                table2 = new PdfPTable(new float[] { 50f, 50f }) { WidthPercentage = 100, PaddingTop = 1 };
                table2.DefaultCell.Border = 0;

                foreach (var item in list_responsabilities())
                {
                    PdfPCell cell_resp = new PdfPCell(new Paragraph(item, text_patient)) { Border = 0, HorizontalAlignment = Element.ALIGN_JUSTIFIED, VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 5 };
                    table2.AddCell(cell_resp);
                }

                document.Add(table2);

                // Mirrors the first-page condition. When the host equals the compared string, the
                // signature is drawn here at 45% instead. This means it appears at most once, and
                // not at all for that host when print_page_responsability is false.
                if (consentModel.file_firm != "" && consentModel.file_firm != null && host == "https://lab-client.example")
                {
                    iTextSharp.text.Image logo = iTextSharp.text.Image.GetInstance(GetPathInsideFolder(Path.Combine("Storage", "SampleFirm"), consentModel.file_firm));
                    logo.ScalePercent(45f);
                    table2 = new PdfPTable(new float[] { 15f, 70f, 15f }) { WidthPercentage = 100, PaddingTop = 1 };
                    table2.DefaultCell.Border = 0;

                    PdfPCell cell_image = new PdfPCell(new Paragraph("", text_title_list)) { HorizontalAlignment = Element.ALIGN_MIDDLE, VerticalAlignment = Element.ALIGN_MIDDLE, Border = 0 };
                    table2.AddCell(cell_image);

                    cell_image = new PdfPCell(logo) { HorizontalAlignment = Element.ALIGN_MIDDLE, VerticalAlignment = Element.ALIGN_MIDDLE, Border = 0 };
                    table2.AddCell(cell_image);

                    cell_image = new PdfPCell(new Paragraph("", text_title_list)) { HorizontalAlignment = Element.ALIGN_MIDDLE, VerticalAlignment = Element.ALIGN_MIDDLE, Border = 0 };
                    table2.AddCell(cell_image);

                    cell_image = new PdfPCell(new Paragraph(consentModel.name_patient, text_signature)) { HorizontalAlignment = Element.ALIGN_CENTER, Border = 0, Colspan = 3, Padding = 7 };
                    table2.AddCell(cell_image);

                    document.Add(table2);
                }
            }

            // Closing the document finishes the PDF content before the writer is closed. The
            // returned name has no extension, matching the file path that was created.
            document.Close();
            writer.Close();
            return name_archive;
        }

        /// <summary>
        /// Combines fileName with baseFolder and returns the absolute path, or throws
        /// UnauthorizedAccessException when the result lies outside that folder.
        /// </summary>
        private static string GetPathInsideFolder(string baseFolder, string fileName)
        {
            // A relative baseFolder is resolved against the process working directory.
            string basePath = Path.GetFullPath(baseFolder);
            // GetFullPath collapses ".." segments, so "../x" under /app/Storage/Temp becomes
            // /app/Storage/x and fails the check below. A rooted fileName replaces the base in
            // Path.Combine, so it is checked as given.
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The trailing separator stops a sibling such as /app/Storage/Temp2/x from passing as
            // if it were inside /app/Storage/Temp.
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar) ? basePath : basePath + Path.DirectorySeparatorChar;
            // The comparison is ordinal and therefore case-sensitive. The folder itself, or a name
            // that resolves to it, fails because it lacks the trailing separator.
            if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException("The file name points outside of its folder.");
            }
            return fullPath;
        }
    }
}
