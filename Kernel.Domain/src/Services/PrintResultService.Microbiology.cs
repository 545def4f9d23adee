/*
 * Builds the microbiology test report PDF for one work order, found by its nim, and returns the
 * name of the file to hand back. It loads the order with its branch, patient, company and income
 * type, then gets the captured exam results from GetListCapturesPrintNew. Each exam is joined to
 * its sample detail and becomes its own sample section. A header configuration goes to the page
 * event, and each section's tables are written before PaintResultsInPdf renders that section's
 * exams. The footer follows, the document is closed, and if any external documents were gathered,
 * CreateMergedPdf writes a second combined file whose name is returned instead.
 */
using CsvHelper;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Primitives;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.MicroSanitary;
using Kernel.Entities.Configuration.Micro;
using QRCoder;
using Font = iTextSharp.text.Font;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {
        /// <summary>
        /// Returns only a file name under Storage/Temp, not a full path. is_printed is passed to
        /// GetListCapturesPrintNew and also becomes show_background in the header configuration.
        /// </summary>
        public async Task<string> MakeResultMicrobiology(string nim, bool is_printed = false)
        {
            string NameDocument = "";
            string FirstImpresion = "";
            string DateIssue = "";
            string DateSampling = "";
            string NumberQuoter = "";
            string AddressCompany = "";

            FooterPrintResultsModel footerDocument = new FooterPrintResultsModel();
            ReturnPainResults resultResponse = new ReturnPainResults();

            // Only orders flagged is_micro qualify, and only the first match is used. The related
            // data is eager-loaded because the header and footer read the branch, patient, company
            // and income type later on.
            WorkOrder _WorkOrder = await _context.WorkOrder
                                            .Where(x => x.nim == nim && x.is_micro == true)
                                            .Include(x => x.branch)
                                            .Include(x => x.patient)
                                            .Include(x => x.company).ThenInclude(x => x.CompanyBusinessName)
                                            .Include(x => x.IncomeType)
                                            .FirstOrDefaultAsync();

            // An unknown or non-micro nim fails here, before any file is created on disk.
            if (_WorkOrder == null)
            {
                throw new KernelNotFoundException($"La admisión con el siguiente NIM {nim} no existe");
            }

            string[] _FolderResults = new string[] { "Storage", "Temp" };
            // The suffix is the current time in whole milliseconds, so repeated reports for the
            // same nim get different names. Two calls in the same millisecond would produce the
            // same name, and the FileMode.Create below would then replace the earlier file.
            NameDocument = $"{nim}_informe_ensayo_" + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
            List<string> _NewFolderResults = _FolderResults.ToList();
            _NewFolderResults.Add(NameDocument + ".pdf");
            // The path is relative, so GetFullPath resolves it against the process's current
            // working directory, not the application's folder.
            string _rt = System.IO.Path.Combine(_NewFolderResults.ToArray());
            string _StringRoute = Path.GetFullPath(_rt);

            // A null or empty background gives "". Path.Combine then yields just the Background
            // folder path, and that path is what gets passed as the watermark.
            string _StringNameBackGround = (_WorkOrder.branch.background_image != "" && _WorkOrder.branch.background_image != null) ? _WorkOrder.branch.background_image : "";
            string _ImgWaterMark = Path.GetFullPath(Path.Combine("Storage", "Images", "Branches", "Background", _StringNameBackGround));

            if (_WorkOrder.company != null)
            {
                // Only the business name marked is_default supplies the address. With no company,
                // or no default entry, the company address stays empty.
                var busines = _WorkOrder.company.CompanyBusinessName.Where(x => x.is_default).FirstOrDefault();
                if (busines != null)
                {
                    AddressCompany = $"{busines.address} {busines.colony} {busines.cp}";
                }
            }

            //Variables de la muestra
            List<InformationSample> informationSamples = new List<InformationSample> { };
            // An order without a patient passes id 0, the current time as the birthday and gender
            // 0. The fixed 0 and null arguments are passed through unchanged.
            ListTestPrintResults _testResults = await GetListCapturesPrintNew(
                             _WorkOrder.id_work_order,
                             _WorkOrder.id_patient.GetValueOrDefault(),
                            _WorkOrder.id_patient == null ? DateTime.Now : _WorkOrder.patient.birthday,
                            _WorkOrder.id_patient == null ? 0 : _WorkOrder.patient.id_gender.GetValueOrDefault(),
                            is_printed,
                            0,
                            null);

            // The first-print value comes from the capture lookup and is reused both in the header
            // configuration and as a separate argument to the page event.
            FirstImpresion = _testResults.FirstImpresion;

            if (_testResults.ListExams.Count > 0)
            {
                foreach (var _examR in _testResults.ListExams)
                {
                    DetailSample _detailSamples = new DetailSample();
                    // The sample detail is loaded again for each exam, together with its quote,
                    // site, area, sampling, type and sample records. The sample section is built
                    // from these records.
                    _detailSamples = await _context.DetailSamples.Where(x => x.id_mic_detail_sample == _examR.id_mic_detail_sample)
                                                                 .Include(x => x.QuoterTypeSample).ThenInclude(x => x.Quoter)
                                                                 .Include(x => x.Sites)
                                                                 .Include(x => x.Sampling)
                                                                 .Include(x => x.SitesAreas)
                                                                 .Include(x => x.TypeSamples)
                                                                 .Include(x => x.SampleMic)
                                                                 .FirstOrDefaultAsync();

                    // Each exam gets its own InformationSample holding a one-element exam list.
                    // Two exams on the same detail sample therefore print as two separate sections
                    // with identical sample data. A missing related record shows as an empty
                    // string.
                    informationSamples.Add(new InformationSample
                    {
                        Id_mic_detail_sample = _examR.id_mic_detail_sample.Value,
                        FolioQuoter = _detailSamples.QuoterTypeSample != null ? _detailSamples.QuoterTypeSample.Quoter.code : "",
                        Folio = _detailSamples.QuoterTypeSample != null ? _detailSamples.QuoterTypeSample.folio : "",
                        NameTypeSample = _detailSamples.TypeSamples != null ? _detailSamples.TypeSamples.name : "",
                        NameSample = _detailSamples.SampleMic != null ? _detailSamples.SampleMic.name : "",
                        NameSite = _detailSamples.Sites != null ? _detailSamples.Sites.name : "",
                        NameArea = _detailSamples.SitesAreas != null ? _detailSamples.SitesAreas.name : "",
                        Tempture = _detailSamples.temperature,
                        Quantity = _detailSamples.quantity,
                        Observations = _detailSamples.observations,
                        ListExamsMicroSan = new List<ExamCapturePrint> { _examR }
                    });

                }

                // Every exam was moved into a sample, so these removals empty
                // _testResults.ListExams. From here on, exams are reached only through
                // informationSamples.
                foreach (var item in informationSamples)
                {
                    foreach (var item2 in item.ListExamsMicroSan) { _testResults.ListExams.Remove(item2); }
                }

            }

            // The quote number in the header comes from the first sample only. It stays empty when
            // the order has no exams.
            if (informationSamples.Count > 0)
            {
                NumberQuoter = informationSamples[0].FolioQuoter;
            }

            // This object carries everything the page event needs to draw the page header, built
            // once and shared by every page of the document.
            ConfigHeaderPrintResults _ConfigHeaderPrintResults = new ConfigHeaderPrintResults();
            _ConfigHeaderPrintResults._waterMark = _ImgWaterMark;
            _ConfigHeaderPrintResults._first_impresion = FirstImpresion;
            _ConfigHeaderPrintResults.show_background = is_printed;
            _ConfigHeaderPrintResults._name_branch = _WorkOrder.branch.name;
            _ConfigHeaderPrintResults._address_branch = _WorkOrder.branch.address;
            _ConfigHeaderPrintResults._telephone_branch = _WorkOrder.branch.number_phone;
            // The maternal surname is optional. When it is missing, the name ends with a trailing
            // space, not a third word.
            _ConfigHeaderPrintResults._name_patient = _WorkOrder.patient == null ? "" : $"{_WorkOrder.patient.name} {_WorkOrder.patient.paternal_surname} {(_WorkOrder.patient.maternal_surname != "" && _WorkOrder.patient.maternal_surname != null ? _WorkOrder.patient.maternal_surname : "")}";
            _ConfigHeaderPrintResults._type_client = _WorkOrder.IncomeType.name;
            _ConfigHeaderPrintResults._nim = _WorkOrder.nim;
            _ConfigHeaderPrintResults._password = _WorkOrder.password;
            _ConfigHeaderPrintResults._name_company = _WorkOrder.company?.name;
            _ConfigHeaderPrintResults._address_company = AddressCompany;
            _ConfigHeaderPrintResults._date_issue = DateIssue;
            _ConfigHeaderPrintResults._date_sampling = DateSampling;
            _ConfigHeaderPrintResults._number_quoter = NumberQuoter;

            //CONFIGURACION DEL DOCUMENTO
            Document _document = new Document(PageSize.LETTER);
            // iTextSharp takes margins as left, right, top, bottom in points. The 180-point top
            // margin keeps body content out of the upper band of each page.
            _document.SetMargins(12, 12, 180, 12);

            // The page event is attached before _document.Open() so that it is already in place
            // when the first page starts.
            FileStream _file = new FileStream(_StringRoute, FileMode.Create);
            PdfWriter _writer = PdfWriter.GetInstance(_document, _file);
            _writer.PageEvent = new Utilities.MicrobiologyUtilities.IPageHeaderPrintResultsMicro(
                    _config,
                    _ConfigHeaderPrintResults,
                    FirstImpresion
                );

            //INICIALIZO EL PDF
            _document.Open();

            //PINTO LA INFORMACION DE LAS MUESTRAS
            Font tblFontInformationSample = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD, new CMYKColor(0, 0, 0, 0));
            // The sample title font is bold 8 pt with a zero CMYK colour, meaning white text,
            // shown over the filled title band. Column headers are bold and values are regular, at
            // the same size.
            Font tblHeader = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            Font tblDescriptionSample = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            PdfPCell data;

            foreach (var sample in informationSamples)
            {

                // The six relative widths add up to 100 and match the six header cells. The detail
                // table below reuses the same widths so that values line up under their headers.
                PdfPTable tblInformationSample = new PdfPTable(new[] { 30f, 19f, 19f, 10f, 10f, 12f })
                {
                    WidthPercentage = 100,
                    PaddingTop = 5
                };

                tblInformationSample.DefaultCell.Border = 0;
                // The title row spans all six columns and shows the sample's folio, and
                // HorizontalAlignment 0 is left alignment. The header cells set only a thin top
                // rule, because Border = 0 removes the other sides.
                data = new PdfPCell(new Phrase(new Paragraph("DATOS DE LA MUESTRA - " + sample.Folio, tblFontInformationSample))) { Border = 0, Colspan = 6, HorizontalAlignment = 0, BackgroundColor = new CMYKColor(100, 39, 0, 22), PaddingBottom = 9, PaddingTop = 7 };
                tblInformationSample.AddCell(data);

                data = new PdfPCell(new Phrase(new Paragraph("TIPO DE MUESTRA", tblHeader))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 7, PaddingBottom = 9, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100) };
                tblInformationSample.AddCell(data);
                data = new PdfPCell(new Phrase(new Paragraph("MUESTRA", tblHeader))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 7, PaddingBottom = 9, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100) };
                tblInformationSample.AddCell(data);
                data = new PdfPCell(new Phrase(new Paragraph("SITIO", tblHeader))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 7, PaddingBottom = 9, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100) };
                tblInformationSample.AddCell(data);
                data = new PdfPCell(new Phrase(new Paragraph("ÁREA", tblHeader))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 7, PaddingBottom = 9, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100) };
                tblInformationSample.AddCell(data);
                data = new PdfPCell(new Phrase(new Paragraph("CANTIDAD", tblHeader))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 7, PaddingBottom = 9, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100) };
                tblInformationSample.AddCell(data);
                data = new PdfPCell(new Phrase(new Paragraph("TEMPERATURA", tblHeader))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 7, PaddingBottom = 9, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100) };
                tblInformationSample.AddCell(data);
                _document.Add(tblInformationSample);

                // The values sit in a separate table with the same columns. Each value cell has a
                // thin rule above and below it.
                PdfPTable tblDetailSample = new PdfPTable(new[] { 30f, 19f, 19f, 10f, 10f, 12f })
                {
                    WidthPercentage = 100,
                    PaddingTop = 5
                };
                data = new PdfPCell(new Phrase(new Paragraph(sample.NameTypeSample, tblDescriptionSample))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 5, PaddingBottom = 7, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100), BorderWidthBottom = 0.5f, BorderColorBottom = new CMYKColor(0, 0, 0, 100) };
                tblDetailSample.AddCell(data);
                data = new PdfPCell(new Phrase(new Paragraph(sample.NameSample, tblDescriptionSample))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 5, PaddingBottom = 7, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100), BorderWidthBottom = 0.5f, BorderColorBottom = new CMYKColor(0, 0, 0, 100) };
                tblDetailSample.AddCell(data);
                data = new PdfPCell(new Phrase(new Paragraph(sample.NameSite, tblDescriptionSample))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 5, PaddingBottom = 7, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100), BorderWidthBottom = 0.5f, BorderColorBottom = new CMYKColor(0, 0, 0, 100) };
                tblDetailSample.AddCell(data);
                data = new PdfPCell(new Phrase(new Paragraph(sample.NameArea, tblDescriptionSample))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 5, PaddingBottom = 7, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100), BorderWidthBottom = 0.5f, BorderColorBottom = new CMYKColor(0, 0, 0, 100) };
                tblDetailSample.AddCell(data);
                // Quantity and temperature appear in this order to match the CANTIDAD and
                // TEMPERATURA headers. The property name Tempture holds the temperature.
                data = new PdfPCell(new Phrase(new Paragraph(sample.Quantity, tblDescriptionSample))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 5, PaddingBottom = 7, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100), BorderWidthBottom = 0.5f, BorderColorBottom = new CMYKColor(0, 0, 0, 100) };
                tblDetailSample.AddCell(data);
                data = new PdfPCell(new Phrase(new Paragraph(sample.Tempture, tblDescriptionSample))) { Border = 0, HorizontalAlignment = 0, PaddingTop = 5, PaddingBottom = 7, BorderWidthTop = 0.5f, BorderColorTop = new CMYKColor(0, 0, 0, 100), BorderWidthBottom = 0.5f, BorderColorBottom = new CMYKColor(0, 0, 0, 100) };
                tblDetailSample.AddCell(data);
                // A blank row spanning all six columns separates the sample data from the exam
                // results rendered next.
                data = new PdfPCell(new Phrase(new Paragraph("  ", tblDescriptionSample))) { Border = 0, HorizontalAlignment = 0, Colspan = 6 };
                tblDetailSample.AddCell(data);
                _document.Add(tblDetailSample);


                // The results for this sample's exams are written into the same open document,
                // right after its data tables. The alert flag is OR-ed across samples. The first
                // non-null document list becomes the accumulator, and later lists are appended to
                // it.
                ReturnPainResults sampleResponse = await PaintResultsInPdf(_document, true, sample.ListExamsMicroSan);
                resultResponse.is_alertResult = resultResponse.is_alertResult || sampleResponse.is_alertResult;
                if (sampleResponse.ListImaaginingDocuments != null)
                {
                    if (resultResponse.ListImaaginingDocuments == null) resultResponse.ListImaaginingDocuments = sampleResponse.ListImaaginingDocuments;
                    else resultResponse.ListImaaginingDocuments.AddRange(sampleResponse.ListImaaginingDocuments);
                }

            }

            // The footer takes the order's print comments, the branch's signature image (empty
            // when it has none) and the branch's responsible-person name and certificate.
            footerDocument.comments_work_order = _WorkOrder.comments_print_result;
            footerDocument.IsPrintFirmResponsibleSanitary = true;
            footerDocument.RouteFirm = (_WorkOrder.branch.image_firm != "" && _WorkOrder.branch.image_firm != null) ? _WorkOrder.branch.image_firm : "";
            // The alert flag and the external document list both gather the results of every
            // PaintResultsInPdf call made in the loop.
            footerDocument.IsShowAlertResult = resultResponse.is_alertResult;
            footerDocument.NameResponsibleSanitary = _WorkOrder.branch.name_responsible;
            footerDocument.CertificateResponsibleSanitary = _WorkOrder.branch.certificate;
            // The footer is written while the document is still open. It must come before Close,
            // or nothing more can be added.
            PrintFooterDocument(footerDocument, _document, _writer);

            //CIERRO EL PDF
            _document.Close();
            // The document is closed first so that its content is completed, and only then is the
            // writer closed.
            _writer.Close();


            // A merged file is produced only when at least one external document was collected.
            // Otherwise the report created above is the final result.
            if (resultResponse.ListImaaginingDocuments != null && resultResponse.ListImaaginingDocuments.Count > 0)
            {
                string[] _FolderFilesPrints = new string[] { "Storage", "Temp" };
                // A different prefix and a fresh timestamp keep the merged file apart from the
                // report, which stays in Storage/Temp next to it.
                string _NameFinalDocument = $"{nim}_resultado_" + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
                List<string> _NewFilesPrints = _FolderFilesPrints.ToList();
                _NewFilesPrints.Add(_NameFinalDocument + ".pdf");
                string _FinalOutputPath = Path.GetFullPath(Path.Combine(_NewFilesPrints.ToArray()));

                // External documents are looked up under Storage/ExternalDocuments. The report is
                // passed by file name together with the collected document list.
                string _InputPath = Path.GetFullPath(Path.Combine("Storage", "ExternalDocuments"));
                CreateMergedPdf(_FinalOutputPath, _InputPath, NameDocument + ".pdf", resultResponse.ListImaaginingDocuments);

                // The caller receives the merged file's name, not the report's.
                return _NameFinalDocument + ".pdf";

            }
            else
            {
                return NameDocument + ".pdf";
            }

        }

    }
}
