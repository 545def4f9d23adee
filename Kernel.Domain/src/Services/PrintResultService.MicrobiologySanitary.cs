/*
 * Builds a microbiology test-report PDF for one work order, looked up by its NIM, and returns the
 * name of the file written under Storage/Temp. MakeResultMicrobiologySanitary loads the order with
 * its branch, patient and company and works out the client's contact data. It then asks
 * GetListCapturesPrintNew for the captured exams and groups them by the folio of the sample each
 * exam belongs to. Each group gets its own page section with a header band drawn at fixed
 * positions under the main content (QR code, branch data, optional background image), client and
 * sampling tables, results painted by PaintResultsInPdfMicrobiology, and a footer from
 * PrintFooterDocumentSanitary. When any painted group reports attached imaging documents,
 * CreateMergedPdf merges the report with them and the merged file's name is returned instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.MicroSanitary;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using QRCoder;

using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using Path = System.IO.Path;
using iTextSharp.text.pdf.draw;



namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {
        /// <summary>
        /// Returns only a bare file name, not a path; the file sits in Storage/Temp under the
        /// process's current directory. is_printed is passed on to the exam query and, when true,
        /// leaves out the branch background image. Throws KernelNotFoundException when no
        /// microbiology work order matches nim. Both the report and any merged file carry a
        /// millisecond stamp in their names, so repeated calls for one NIM write separate files
        /// unless two calls fall in the same millisecond.
        /// </summary>
        public async Task<string> MakeResultMicrobiologySanitary(string nim, bool is_printed = false)
        {
            // These locals hold values shared by every sample page. Client data is resolved once
            // before the loop. DateIssue and DateSampling start as the current time and are
            // replaced by values from the last exam whose detail sample has a quoter.
            var NameDocument = "";
            var DateIssue = DateTime.Now;
            var DateSampling = DateTime.Now;
            var NumberQuoter = "";
            var AddressCompany = "";
            var phone = "";
            var email = "";
            var dearsirmadam = "";
            string name_cliente = "";
            // Stays at the current time when no tracking row exists for the NIM.
            DateTime ReceptionDate = DateTime.Now;
            // One footer model is reused for every sample page, and the fields set near the end of
            // the loop are reassigned before each footer is printed.
            var footerDocument = new FooterPrintResultsModel();
            // Starts as an empty result rather than null so that the first page can read its
            // ListImaaginingDocuments before any result exists. After the loop it holds the last
            // group's result, with the documents of all groups joined into it.
            ReturnPainResults resultResponse = new ReturnPainResults();

            // Find
            var _WorkOrder = await _context.WorkOrder.Where(x => x.nim == nim && x.is_micro == true).Include(x => x.branch).Include(x => x.patient)
                                             .Include(x => x.company).ThenInclude(x => x.CompanyBusinessName).Include(x => x.IncomeType).FirstOrDefaultAsync();
            // Only orders flagged is_micro can match, and the first match wins if several share
            // the NIM.
            if (_WorkOrder == null)
                throw new KernelNotFoundException("La admisión con el siguiente NIM " + nim + " no existe");

            // Name document
            string[] _dirRoute = new string[] { "Storage", "Temp" };
            // DateTime.Ticks counts 100-nanosecond intervals, so dividing by 10000 gives whole
            // milliseconds. For example, nim N1 at tick 123456789012345678 yields
            // N1_informe_ensayo_12345678901234, with the remainder truncated.
            NameDocument = (nim + "_informe_ensayo_") + DateTime.Now.Ticks / 10000;
            var _listRoute = _dirRoute.ToList();
            _listRoute.Add(NameDocument + ".pdf");
            // Combines into Storage/Temp/<name>.pdf, and GetFullPath anchors that to the current
            // directory, so the Storage/Temp folder must exist there before the FileStream below
            // opens.
            string _route = System.IO.Path.Combine(_listRoute.ToArray());
            var _StringRoute = Path.GetFullPath(_route);

            // Logo
            var _logo = _WorkOrder.branch.background_image != "" && _WorkOrder.branch.background_image != null ? _WorkOrder.branch.background_image : "";
            // An empty or null background_image leaves _logo empty, so the combined path names the
            // Background folder itself. File.Exists returns false for a folder, which is how a
            // branch without an image ends up with no watermark.
            var _pathLogo = Path.GetFullPath(System.IO.Path.Combine("Storage", "Images", "Branches", "Background", _logo));
            // A company name takes priority. Otherwise the patient's name and both surnames are
            // joined with spaces, leaving a trailing space when the maternal surname is empty or
            // null. With neither a company nor a patient, the client name is empty.
            name_cliente = (_WorkOrder.company != null) ? _WorkOrder.company.name : (_WorkOrder.patient == null) ? "" : (_WorkOrder.patient.name + " " + _WorkOrder.patient.paternal_surname + " " + (_WorkOrder.patient.maternal_surname != "" && _WorkOrder.patient.maternal_surname != null ? _WorkOrder.patient.maternal_surname : ""));
            if (_WorkOrder.company != null)
            {
                // Only the business name marked is_default supplies address, phone, email and the
                // attention line; without one, all four stay empty even though the company exists.
                var SelectedCompany = _WorkOrder.company.CompanyBusinessName.Where(x => x.is_default == true).FirstOrDefault();
                if (SelectedCompany != null)
                {
                    // Joined with single spaces, so address A, colony B and cp C print as A B C.
                    AddressCompany = SelectedCompany.address + " " + SelectedCompany.colony + " " + SelectedCompany.cp;
                    phone = SelectedCompany.phone;
                    email = SelectedCompany.email;
                    // The first agreement for the company is used. Its seller's name becomes the
                    // attention line, falling back to the client name when there is no agreement
                    // or no seller.
                    var _agreement = await _context.Agreements.Where(x => x.id_company == SelectedCompany.id_company).FirstOrDefaultAsync();
                    dearsirmadam = _agreement != null ? _agreement.Seller != null ? _agreement.Seller.name : name_cliente : name_cliente;
                }
            }
            else if (_WorkOrder.patient != null)
            {
                // Orders that have only a patient use the patient's own contact data, and the
                // patient's first name becomes the attention line.
                AddressCompany = _WorkOrder.patient.address;
                phone = _WorkOrder.patient.phone;
                email = _WorkOrder.patient.email;
                dearsirmadam = _WorkOrder.patient.name;
            }

            // Informacion Samples
            List<InformationSample> informationSamples = new List<InformationSample>();

            // Fill exams
            ListTestPrintResults _testResults = await GetListCapturesPrintNew(_WorkOrder.id_work_order, (int)(_WorkOrder.id_patient != null ? _WorkOrder.id_patient : 0), _WorkOrder.id_patient == null ? DateTime.Now : _WorkOrder.patient.birthday, _WorkOrder.id_patient == null ? 0 : _WorkOrder.patient.id_gender.GetValueOrDefault(), is_printed, 0, null);

            // Check with samples
            if (_testResults.ListExams.Count > 0)
            {
                // Each exam is matched to its detail sample, and exams whose quoter-type samples
                // share a folio are gathered into one InformationSample, which later becomes one
                // page section. For exams A and C with folio F1 and B with folio F2, the result is
                // two groups, F1 holding A and C and F2 holding B, in first-seen order.
                foreach (var _examR in _testResults.ListExams)
                {
                    // Check sample
                    var findDetailSample = await _context.DetailSamples.Where(x => x.id_mic_detail_sample == _examR.id_mic_detail_sample)
                                    .Include(x => x.QuoterTypeSample).ThenInclude(x => x.Quoter)
                                    .Include(x => x.Sites).Include(x => x.Sampling).Include(x => x.SitesAreas)
                                    .Include(x => x.TypeSamples).Include(x => x.SampleMic).FirstOrDefaultAsync();

                    // DateSampling and DateIssue are overwritten for every exam that has a quoter,
                    // so the last such exam sets the dates printed on all pages. A quoter without
                    // date_sample sets DateSampling back to the current time.
                    if (findDetailSample != null && findDetailSample.QuoterTypeSample != null && findDetailSample.QuoterTypeSample.Quoter != null)
                    {
                        DateSampling = findDetailSample.QuoterTypeSample.Quoter.date_sample != null ? findDetailSample.QuoterTypeSample.Quoter.date_sample.Value : DateTime.Now;
                        DateIssue = findDetailSample.QuoterTypeSample.Quoter.created_at;
                    }
                    // Add new
                    if (informationSamples.Count() > 0)
                    {
                        // Exams whose detail sample has no quoter-type sample are keyed by the
                        // empty folio, so they all gather into one shared group.
                        var findSample = informationSamples.FirstOrDefault(item => item.Folio == (findDetailSample?.QuoterTypeSample != null ? findDetailSample.QuoterTypeSample.folio : ""));
                        if (findSample != null)
                        {
                            // On a match, every descriptive field is overwritten with the current
                            // exam's detail-sample data, so a group shows the data of its last
                            // exam. The exam itself is appended to the group's list.
                            findSample.Id_mic_detail_sample = _examR.id_mic_detail_sample.Value;
                            findSample.FolioQuoter = findDetailSample.QuoterTypeSample != null ? findDetailSample.QuoterTypeSample.Quoter.code : "";
                            findSample.Folio = findDetailSample.QuoterTypeSample != null ? findDetailSample.QuoterTypeSample.folio : "";
                            findSample.NameTypeSample = findDetailSample.TypeSamples != null ? findDetailSample.TypeSamples.name : "";
                            findSample.NameSample = findDetailSample.SampleMic != null ? findDetailSample.SampleMic.name : "";
                            findSample.NameSite = findDetailSample.Sites != null ? findDetailSample.Sites.name : "";
                            findSample.NameArea = findDetailSample.SitesAreas != null ? findDetailSample.SitesAreas.name : "";
                            findSample.Tempture = findDetailSample.temperature;
                            findSample.Quantity = findDetailSample.quantity;
                            findSample.Observations = findDetailSample.observations;
                            findSample.Tempture_Send = findDetailSample.temperature_send;
                            findSample.Quantity_Send = findDetailSample.quantity_send;
                            findSample.ListExamsMicroSan.Add(_examR);
                            findSample.sampling_plan = findDetailSample.Sampling != null ? findDetailSample.Sampling.sampling_plan : null;
                        }
                        else
                        {
                            // A folio not seen yet opens a new group that holds just this exam.
                            informationSamples.Add(new InformationSample
                            {
                                Id_mic_detail_sample = _examR.id_mic_detail_sample.Value,
                                FolioQuoter = findDetailSample.QuoterTypeSample != null ? findDetailSample.QuoterTypeSample.Quoter.code : "",
                                Folio = findDetailSample.QuoterTypeSample != null ? findDetailSample.QuoterTypeSample.folio : "",
                                NameTypeSample = findDetailSample.TypeSamples != null ? findDetailSample.TypeSamples.name : "",
                                NameSample = findDetailSample.SampleMic != null ? findDetailSample.SampleMic.name : "",
                                NameSite = findDetailSample.Sites != null ? findDetailSample.Sites.name : "",
                                NameArea = findDetailSample.SitesAreas != null ? findDetailSample.SitesAreas.name : "",
                                Tempture = findDetailSample.temperature,
                                Quantity = findDetailSample.quantity,
                                Observations = findDetailSample.observations,
                                Tempture_Send = findDetailSample.temperature_send,
                                Quantity_Send = findDetailSample.quantity_send,
                                ListExamsMicroSan = new List<ExamCapturePrint> { _examR },
                                sampling_plan = findDetailSample.Sampling != null ? findDetailSample.Sampling.sampling_plan : null
                            });
                        }
                    }
                    else
                    {
                        // The first exam always opens the first group, filled exactly as in the
                        // new-group branch above.
                        informationSamples.Add(new InformationSample
                        {
                            Id_mic_detail_sample = _examR.id_mic_detail_sample.Value,
                            FolioQuoter = findDetailSample.QuoterTypeSample != null ? findDetailSample.QuoterTypeSample.Quoter.code : "",
                            Folio = findDetailSample.QuoterTypeSample != null ? findDetailSample.QuoterTypeSample.folio : "",
                            NameTypeSample = findDetailSample.TypeSamples != null ? findDetailSample.TypeSamples.name : "",
                            NameSample = findDetailSample.SampleMic != null ? findDetailSample.SampleMic.name : "",
                            NameSite = findDetailSample.Sites != null ? findDetailSample.Sites.name : "",
                            NameArea = findDetailSample.SitesAreas != null ? findDetailSample.SitesAreas.name : "",
                            Tempture = findDetailSample.temperature,
                            Quantity = findDetailSample.quantity,
                            Observations = findDetailSample.observations,
                            Tempture_Send = findDetailSample.temperature_send,
                            Quantity_Send = findDetailSample.quantity_send,
                            ListExamsMicroSan = new List<ExamCapturePrint> { _examR },
                            sampling_plan = findDetailSample.Sampling != null ? findDetailSample.Sampling.sampling_plan : null
                        });
                    }
                }

                // Clear list
                foreach (var item in informationSamples)
                {
                    // Every grouped exam is removed from _testResults.ListExams by reference, so
                    // from here on the exams are reached only through their groups.
                    foreach (var _examChild in item.ListExamsMicroSan)
                    {
                        _testResults.ListExams.Remove(_examChild);
                    }
                }
            }

            // Folio quoter
            if (informationSamples.Count > 0)
            {
                // The quotation number printed on every page comes from the first group only, and
                // it is empty when that group's detail sample has no quoter-type sample.
                NumberQuoter = informationSamples[0].FolioQuoter;
            }

            // Reception date
            var _tracking = await _context.Trackings.Where(x => x.nim == _WorkOrder.nim).FirstOrDefaultAsync();
            // The first tracking row for the NIM supplies the reception date shown on every page.
            if (_tracking != null)
            {
                ReceptionDate = _tracking.created_at;
            }

            // US Letter is 612 by 792 points. The 80-point top margin keeps the flowing tables
            // below the header band, which is drawn at absolute positions starting 23 points below
            // the top edge.
            Document _document = new Document(PageSize.LETTER);
            _document.SetMargins(12, 12, 80, 12);
            // FileMode.Create overwrites any existing file with the same name.
            FileStream _file = new FileStream(_StringRoute, FileMode.Create);
            // The writer must be bound to the document before Open so that page content streams
            // into the file.
            PdfWriter _writer = PdfWriter.GetInstance(_document, _file);
            _document.Open();

            // Definición de tipos de letras
            Font tblFontInformationSample = new Font(Font.FontFamily.UNDEFINED, 8, Font.BOLD);
            // tblFontInformationSample is bold for section titles, and tblHeader and tblBody are
            // plain for labels and header lines. boldFont, 8-point Helvetica-Bold, sets off each
            // value after its label.
            Font tblHeader = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            Font tblBody = new Font(Font.FontFamily.UNDEFINED, 8, Font.NORMAL);
            Font boldFont = FontFactory.GetFont("Helvetica-Bold", 8);

            // DirectContentUnder paints beneath the document's flowing content, so the watermark
            // and the header band sit behind the tables added through _document.Add.
            PdfContentByte _cb = _writer.DirectContentUnder;
            // Base URL read from the configuration key Server:UrlHost; the QR code on each page
            // links under it.
            var _hostService = _config["Server:UrlHost"];

            // A 1-based index of the current sample group, used to build the sample ID printed on
            // its page.
            int contador_muestra = 0;

            foreach (var _informationSample in informationSamples)
            {
                // Each group starts its own page section, and its QR code, watermark and tables
                // are rebuilt for it.
                contador_muestra++;
                // Generador
                QRCoder.QRCodeGenerator _qrGenerator = new QRCoder.QRCodeGenerator();
                // Encodes the host, then /consultar-resultados/, the NIM, a slash and the work
                // order's password, with error-correction level Q, which tolerates about a quarter
                // of the modules being damaged.
                QRCodeData _eg = _qrGenerator.CreateQrCode(_hostService + "/consultar-resultados/" + _WorkOrder.nim + "/" + _WorkOrder.password, QRCodeGenerator.ECCLevel.Q);

                //Codigo qr
                var _qrCode = new PngByteQRCode(_eg);
                // GetGraphic(20, true) renders 20 pixels per module with a quiet zone, and scaling
                // to 5 percent turns each 20-pixel module into about one point on the page.
                var graphic_qr = iTextSharp.text.Image.GetInstance(_qrCode.GetGraphic(20, true));
                graphic_qr.ScalePercent(5f);

                // img water
                iTextSharp.text.Image imgLogo;
                // Revisar si existe marca de agua
                if (File.Exists(_pathLogo))
                {
                    // ScaleToFit keeps the aspect ratio while fitting the image inside 1190 by 800
                    // points, a box larger than the Letter page. Anchoring at 0,0 puts the image's
                    // lower-left corner at the page's lower-left corner.
                    imgLogo = iTextSharp.text.Image.GetInstance(_pathLogo);
                    imgLogo.ScaleToFit(1190f, 800f);
                    imgLogo.SetAbsolutePosition(0, 0);
                }
                else
                    imgLogo = null;

                // The 0.8 fill opacity is set on the under-content layer before the image is added
                // so the watermark is drawn partly transparent. The state stays in effect for the
                // later drawing on that layer.
                PdfGState gstate1 = new PdfGState();
                gstate1.FillOpacity = 0.8f;
                _cb.SetGState(gstate1);

                // Printed copies skip the background image but still get the QR code and the
                // branch header.
                if (imgLogo != null && !is_printed)
                    _cb.AddImage(imgLogo);

                // TotalWidth must be set for WriteSelectedRows, which draws at absolute
                // coordinates. On Letter with 12-point side margins it is 612 - 12 - 12 = 588
                // points.
                var table_qr = new PdfPTable(new float[] { 100f })
                {
                    WidthPercentage = 100,
                    TotalWidth = _document.PageSize.Width - _document.LeftMargin - _document.RightMargin

                };
                table_qr.DefaultCell.Border = 0;
                // The QR image is right-aligned with 15 points of right padding, sharing the
                // header band with the centered branch text drawn next.
                table_qr.AddCell(new PdfPCell(graphic_qr) { Border = 0, PaddingRight = 15, HorizontalAlignment = Rectangle.ALIGN_RIGHT });

                // Rows 0 up to 2 are requested, which covers the single row. The table's top edge
                // is placed at GetTop(23), that is 792 - 23 = 769 points on Letter, starting from
                // the left margin.
                table_qr.WriteSelectedRows(0, 2, _document.LeftMargin, _writer.PageSize.GetTop(23), _cb);

                var table_infoBranch = new PdfPTable(new float[] { 100f })
                {
                    WidthPercentage = 100,
                    TotalWidth = _document.PageSize.Width - _document.LeftMargin - _document.RightMargin

                };
                table_infoBranch.DefaultCell.Border = 0;
                // Branch name, address and phone sit on separate lines, followed by a blank line
                // and then the report title in bold.
                Phrase name = new Paragraph();
                name.Add(new Chunk(_WorkOrder.branch.name, tblFontInformationSample));
                name.Add(new Chunk("\n"));
                name.Add(new Chunk(_WorkOrder.branch.address, tblHeader));
                name.Add(new Chunk("\n"));
                name.Add(new Chunk(_WorkOrder.branch.number_phone, tblHeader));
                name.Add(new Chunk("\n"));
                name.Add(new Chunk("\n"));
                name.Add(new Chunk("INFORME DE ENSAYO", tblFontInformationSample));
                PdfPCell cellInfoBranch = new PdfPCell(name)
                {
                    Border = 0,
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoBranch.AddCell(cellInfoBranch);


                // Drawn at the same origin as the QR table, so the centered branch text and the
                // right-aligned QR share one band rather than stacking.
                table_infoBranch.WriteSelectedRows(0, 2, _document.LeftMargin, _writer.PageSize.GetTop(23), _cb);

                var table_logo = new PdfPTable(new float[] { 100f })
                {
                    WidthPercentage = 100,
                    TotalWidth = _document.PageSize.Width - _document.LeftMargin - _document.RightMargin

                };
                table_logo.DefaultCell.Border = 0;
                table_logo.AddCell(new PdfPCell(graphic_qr) { Border = 0, PaddingRight = 15, HorizontalAlignment = Rectangle.ALIGN_RIGHT });

                // I. Datos del cliente
                var table_infoClient = new PdfPTable(new float[] { 50, 50 })
                {
                    // Relative widths 50 and 50 give two equal columns. Cells fill left to right,
                    // so each pair of one-column cells forms a row, while Colspan 2 cells take a
                    // full row.
                    WidthPercentage = 100,
                    PaddingTop = 15
                };
                // Text a mostrar
                table_infoClient.DefaultCell.Border = PdfPCell.NO_BORDER;
                // The section title spans both columns with a colored background and black rules
                // above and below; the same title style is reused for sections 2.0, 3.0 and 4.0.
                PdfPCell cellInfoClient = new PdfPCell(new Paragraph("1.0 Datos del cliente", tblFontInformationSample))
                {
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    Border = PdfPCell.NO_BORDER,
                    BorderWidthTop = 1,
                    BorderWidthBottom = 1,
                    BorderColorBottom = BaseColor.BLACK,
                    BorderColorTop = BaseColor.BLACK,
                    PaddingBottom = 5,
                    Colspan = 2,
                    BackgroundColor = new CMYKColor(100, 39, 0, 22)
                };
                table_infoClient.AddCell(cellInfoClient);

                {
                    // The braces only limit the phrase's scope. cellInfoClient is declared outside
                    // the block, so the cell built here is still the one added below.
                    Phrase paragraph_info = new Paragraph();
                    paragraph_info.Add(new Chunk("Cliente/Empresa: ", tblBody));
                    // Each data cell pairs a plain label chunk with a bold value chunk; this
                    // pattern repeats for every data cell that follows.
                    paragraph_info.Add(new Chunk(name_cliente, boldFont));
                    cellInfoClient = new PdfPCell(paragraph_info)
                    {
                        Border = PdfPCell.NO_BORDER,
                        HorizontalAlignment = Element.ALIGN_LEFT,
                        PaddingTop = 7,
                        PaddingBottom = 9,
                        BorderWidthTop = .5f,
                        BorderColorTop = new CMYKColor(0, 0, 0, 100)
                    };
                }
                table_infoClient.AddCell(cellInfoClient);

                Phrase name_ = new Paragraph();
                name_.Add(new Chunk("Fecha de emisión: ", tblBody));
                // The issue date is the last quoter's created_at, or the current time when no exam
                // had a quoter, formatted day-month-year.
                name_.Add(new Chunk(DateIssue.ToString("dd-MM-yyyy"), boldFont));
                cellInfoClient = new PdfPCell(name_)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoClient.AddCell(cellInfoClient);

                Phrase address_ = new Paragraph();
                address_.Add(new Chunk("Dirección: ", tblBody));
                // Empty when the company has no default business name.
                address_.Add(new Chunk(AddressCompany, boldFont));
                cellInfoClient = new PdfPCell(address_)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoClient.AddCell(cellInfoClient);

                Phrase quoter = new Paragraph();
                quoter.Add(new Chunk("No. De Cotización: ", tblBody));
                quoter.Add(new Chunk(NumberQuoter, boldFont));
                cellInfoClient = new PdfPCell(quoter)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoClient.AddCell(cellInfoClient);

                Phrase _NumberInform = new Paragraph();
                _NumberInform.Add(new Chunk("No. De Informe: ", tblBody));
                // The report number printed is the NIM itself.
                _NumberInform.Add(new Chunk(_WorkOrder.nim, boldFont));
                cellInfoClient = new PdfPCell(_NumberInform)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoClient.AddCell(cellInfoClient);

                Phrase _Attention = new Paragraph();
                _Attention.Add(new Chunk("Con atención a: ", tblBody));
                // The seller's name, the client name or the patient's first name, as resolved
                // before the loop.
                _Attention.Add(new Chunk(dearsirmadam, boldFont));
                cellInfoClient = new PdfPCell(_Attention)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoClient.AddCell(cellInfoClient);

                Phrase _Email = new Paragraph();
                _Email.Add(new Chunk("Email: ", tblBody));
                _Email.Add(new Chunk(email, boldFont));
                cellInfoClient = new PdfPCell(_Email)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoClient.AddCell(cellInfoClient);

                Phrase _Phone = new Paragraph();
                _Phone.Add(new Chunk("Télefono: ", tblBody));
                _Phone.Add(new Chunk(phone, boldFont));
                cellInfoClient = new PdfPCell(_Phone)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100),
                    Colspan = 2
                };
                table_infoClient.AddCell(cellInfoClient);

                // Adding the table to the document flows it below the top margin, after any
                // content already on the page.
                _document.Add(table_infoClient);

                // II. Información de muestreo
                var table_infoSampling = new PdfPTable(new float[] { 50, 50 })
                {
                    WidthPercentage = 100,
                    PaddingTop = 5
                };
                // Text a mostrar
                table_infoSampling.DefaultCell.Border = PdfPCell.NO_BORDER;
                // Sections 2.0 and 3.0 sit side by side in one header row, each one column wide.
                // The data cells that follow fill the two columns in the order they are added.
                PdfPCell cellInfoSampling = new PdfPCell(new Paragraph("2.0 Datos de muestreo", tblFontInformationSample))
                {
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    Border = PdfPCell.NO_BORDER,
                    BorderWidthTop = 1,
                    BorderWidthBottom = 1,
                    BorderColorBottom = BaseColor.BLACK,
                    BorderColorTop = BaseColor.BLACK,
                    PaddingBottom = 5,
                    Colspan = 1,
                    BackgroundColor = new CMYKColor(100, 39, 0, 22)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                // III. Informacion de recepcion
                PdfPCell cellInfoSeccion3 = new PdfPCell(new Paragraph("3.0 Datos de recepción", tblFontInformationSample))
                {
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    Border = PdfPCell.NO_BORDER,
                    BorderWidthTop = 1,
                    BorderWidthBottom = 1,
                    BorderColorBottom = BaseColor.BLACK,
                    BorderColorTop = BaseColor.BLACK,
                    PaddingBottom = 5,
                    Colspan = 1,
                    BackgroundColor = new CMYKColor(100, 39, 0, 22)
                };
                table_infoSampling.AddCell(cellInfoSeccion3);

                Phrase sample = new Paragraph();
                sample.Add(new Chunk("Descripción de la muestra: ", tblBody));
                // The sample description spans both columns as its own row.
                sample.Add(new Chunk(_informationSample.NameSample, boldFont));
                cellInfoSampling = new PdfPCell(sample)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100),
                    Colspan = 2
                };
                table_infoSampling.AddCell(cellInfoSampling);

                Phrase brand = new Paragraph();
                brand.Add(new Chunk("Marca y lote: ", tblBody));
                // Brand and lot is fixed text N/A, as is the expiry further down.
                brand.Add(new Chunk("N/A", boldFont));
                cellInfoSampling = new PdfPCell(brand)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                // Name Seccion 3
                Phrase receptionDate = new Paragraph();
                receptionDate.Add(new Chunk("Fecha de recepción: ", tblBody));
                // The same reception date, taken from tracking, appears on every sample page.
                receptionDate.Add(new Chunk(ReceptionDate.ToString("dd-MM-yyyy"), boldFont));
                cellInfoSampling = new PdfPCell(receptionDate)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                Phrase sampleSite = new Paragraph();
                sampleSite.Add(new Chunk("Lugar de la toma: ", tblBody));
                // Area and site are joined with a hyphen, so area A and site B print as A-B, and a
                // sample with neither prints just a hyphen.
                sampleSite.Add(new Chunk(_informationSample.NameArea + "-" + _informationSample.NameSite, boldFont));
                cellInfoSampling = new PdfPCell(sampleSite)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                // Temparture Reception
                Phrase tempature_reception = new Paragraph();
                tempature_reception.Add(new Chunk("Temperatura de recepción (°C): ", tblBody));
                // The reception temperature shows temperature_send, while the sample temperature
                // further down shows temperature.
                tempature_reception.Add(new Chunk(_informationSample.Tempture_Send, boldFont));
                cellInfoSampling = new PdfPCell(tempature_reception)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                Phrase _Sampling = new Paragraph();
                _Sampling.Add(new Chunk("Fecha de muestreo: ", tblBody));
                // The sampling date is shared by all pages and comes from the last exam that has a
                // quoter.
                _Sampling.Add(new Chunk(DateSampling.ToString("dd-MM-yyyy"), boldFont));
                cellInfoSampling = new PdfPCell(_Sampling)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                Phrase caducy = new Paragraph();
                caducy.Add(new Chunk("Caducidad: ", tblBody));
                caducy.Add(new Chunk("N/A", boldFont));
                cellInfoSampling = new PdfPCell(caducy)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                // Temperature sample
                Phrase tempature = new Paragraph();
                tempature.Add(new Chunk("Temperatura de muestra (°C): ", tblBody));
                tempature.Add(new Chunk(_informationSample.Tempture, boldFont));
                cellInfoSampling = new PdfPCell(tempature)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                Phrase _qualification = new Paragraph();
                _qualification.Add(new Chunk("Fecha de ensayo: ", tblBody));
                // The test date is the work order's creation date.
                _qualification.Add(new Chunk(_WorkOrder.created_at.ToString("dd-MM-yyyy"), boldFont));
                cellInfoSampling = new PdfPCell(_qualification)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                Phrase _samplingPlan = new Paragraph();
                _samplingPlan.Add(new Chunk("Plan de muestreo: ", tblBody));
                // Comes from the detail sample's Sampling record and is null when that record is
                // absent.
                _samplingPlan.Add(new Chunk(_informationSample.sampling_plan, boldFont));
                cellInfoSampling = new PdfPCell(_samplingPlan)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                Phrase tryName = new Paragraph();
                tryName.Add(new Chunk("Lugar de ensayo: ", tblBody));
                // The test location is the branch name.
                tryName.Add(new Chunk(_WorkOrder.branch.name, boldFont));
                cellInfoSampling = new PdfPCell(tryName)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                Phrase _IDSample = new Paragraph();
                _IDSample.Add(new Chunk("ID de la Muestra: ", tblBody));
                // Built from the last four characters of the NIM plus this page's counter, so NIM
                // MX001234 gives 1234-1 for the first group and 1234-2 for the second. A NIM
                // shorter than four characters makes Substring throw ArgumentOutOfRangeException.
                _IDSample.Add(new Chunk(_WorkOrder.nim.Substring(_WorkOrder.nim.Length - 4) + "-" + contador_muestra.ToString(), boldFont));
                cellInfoSampling = new PdfPCell(_IDSample)
                {
                    Border = PdfPCell.NO_BORDER,
                    HorizontalAlignment = Element.ALIGN_LEFT,
                    PaddingTop = 7,
                    PaddingBottom = 9,
                    BorderWidthTop = .5f,
                    Colspan = 2,
                    BorderColorTop = new CMYKColor(0, 0, 0, 100)
                };
                table_infoSampling.AddCell(cellInfoSampling);

                // The results section title uses the plain body font and closes this table across
                // both columns.
                PdfPCell cellResult = new PdfPCell(new Paragraph("4.0 Tabla de resultados", tblBody))
                {
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    Border = PdfPCell.NO_BORDER,
                    BorderWidthTop = 1,
                    BorderWidthBottom = 1,
                    BorderColorBottom = BaseColor.BLACK,
                    BorderColorTop = BaseColor.BLACK,
                    PaddingBottom = 5,
                    Colspan = 2,
                    BackgroundColor = new CMYKColor(100, 39, 0, 22)
                };
                table_infoSampling.AddCell(cellResult);

                // The results painted next follow this table in the flowing content.
                _document.Add(table_infoSampling);

                // CANTIDAD DE COLUMNAS PARA RESULTADOS
                var table = new PdfPTable(new float[] { 30, 19, 19, 10, 10, 12 })
                {
                    WidthPercentage = 100,
                    PaddingTop = 5
                };
                // Check approved/ not approved exam

                var earlierDocuments = resultResponse.ListImaaginingDocuments;
                // PaintResultsInPdfMicrobiology writes this group's exams into the document and
                // returns a new result object. The documents gathered from earlier groups are
                // therefore saved beforehand.
                resultResponse = await PaintResultsInPdfMicrobiology(_document, true, _informationSample.ListExamsMicroSan);
                // Earlier lists come first. If group 1 returned a and group 2 returned b, the
                // combined list is a then b, and a null list from the current group counts as
                // empty.
                if (earlierDocuments != null) resultResponse.ListImaaginingDocuments = earlierDocuments.Concat(resultResponse.ListImaaginingDocuments ?? new List<string>()).ToList();

                // Footer fields come from the work order and branch and are the same on every
                // page, except IsShowAlertResult, which follows the current group's result.
                footerDocument.comments_work_order = _WorkOrder.comments_print_result;
                footerDocument.IsPrintFirmResponsibleSanitary = true;
                // An empty or null firm image becomes an empty route.
                footerDocument.RouteFirm = _WorkOrder.branch.image_firm != "" && _WorkOrder.branch.image_firm != null ? _WorkOrder.branch.image_firm : "";
                footerDocument.IsShowAlertResult = resultResponse.is_alertResult;
                footerDocument.NameResponsibleSanitary = _WorkOrder.branch.name_responsible;
                footerDocument.CertificateResponsibleSanitary = _WorkOrder.branch.certificate;

                // The footer is printed after the group's results and before the page break.
                PrintFooterDocumentSanitary(footerDocument, _document, _writer);

                // Forces the next group onto a fresh page.
                _document.NewPage();
            }

            // Closing the document completes the report file before the optional merge below reads
            // it, and the writer is closed afterwards.
            _document.Close();
            _writer.Close();


            //Get all the uploaded images for the work order
            if (resultResponse.ListImaaginingDocuments != null && resultResponse.ListImaaginingDocuments.Count > 0)
            {
                // File Destination route temp
                string[] _dirRouteToMerge = new string[] { "Storage", "Temp" };
                // Output destination
                var nameFileToMerge = (nim + "_resultado_") + DateTime.Now.Ticks / 10000;
                // Imaging documents from any group trigger a merge. A second file, nim_resultado_
                // plus milliseconds, is created in Storage/Temp, and its name is returned instead
                // of the report's.
                var _listRouteMerge = _dirRouteToMerge.ToList();
                _listRouteMerge.Add(nameFileToMerge + ".pdf");
                string _routeMerge = System.IO.Path.Combine(_listRouteMerge.ToArray());
                var _StringRouteMerge = Path.GetFullPath(_routeMerge);

                // Fusion source route temp
                string[] _dirRouteMerge = new string[] { "Storage", "ExternalDocuments" };
                // The source folder is left relative here and resolved to a full path in the call
                // below.
                string _routeMergeSource = System.IO.Path.Combine(_dirRouteMerge.ToList().ToArray());

                // Receives the merged file's full path, the external-documents folder, the
                // report's bare file name and the collected document list.
                CreateMergedPdf(_StringRouteMerge, Path.GetFullPath(_routeMergeSource), NameDocument + ".pdf", resultResponse.ListImaaginingDocuments);
                //Return merge
                return nameFileToMerge + ".pdf";
            }

            //Return Doc
            return NameDocument + ".pdf";

        }
    }
}
