/*
 * Builds a patient's lab result PDF for the work order whose NIM is given and returns the
 * generated file name. MakeResult loads the work order with its branch, patient, company and
 * income type, plus its doctors, then gets the exams and profiles to print from
 * GetListCapturesPrintNew. The configured Server:UrlHost value drives every per-host choice:
 * footer and signature flags, specimen-name printing, page margins and which page-event class
 * draws the header. The order of calls matters: the page event is attached before the document
 * opens, results are painted, the footer is printed, and only then are document and writer closed.
 * When painting reports imaging documents, they are merged with the generated PDF into a second
 * file, and that file's name is returned instead.
 */
using iTextSharp.text.pdf.draw;
using iTextSharp.text.pdf;
using Kernel.Data;
using Kernel.Domain.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using iTextSharp.text;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using System.Security.Cryptography.X509Certificates;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {

        /// <summary>
        /// Supplies Server:UrlHost for the host switches below and is also handed to every
        /// page-event class.
        /// </summary>
        readonly IConfiguration _config;
        /// <summary>
        /// Used to load the work order and its doctors, and passed to one of the page-event
        /// classes.
        /// </summary>
        readonly DbContextKernel _context;
        readonly IEmailService _emailService;
        readonly IExamService _examService;

        public PrintResultService(DbContextKernel context, IConfiguration config, IEmailService emailService, IExamService examService)
        {
            this._examService = examService;
            this._context = context;
            this._config = config;
            this._emailService = emailService;
        }


        /// <summary>
        /// Returns only a file name under Storage/Temp, not a full path. ban, is_printed and
        /// ListExams go to GetListCapturesPrintNew. is_printed also decides whether the background
        /// is shown, and letter can turn that background off.
        /// </summary>
        public async Task<string> MakeResult(string nim, int ban, bool is_printed = false, List<ListExamPrintView> ListExams = null, bool? letter = false)
        {
            string NameDocument = "", _first_impression_content = "";
            // The key must exist: the indexer yields null for a missing key, and calling ToString
            // on it would throw before any work is done.
            string serverUlr = _config["Server:UrlHost"].ToString();

            // Only the first two host cases set this to true. It is passed to PaintResultsInPdf.
            bool isPrintNameSpeciment = false;
            FooterPrintResultsModel footerDocument = new FooterPrintResultsModel();

            ReturnPainResults returnPainResults = new ReturnPainResults();

            // buscar workorder
            WorkOrder _work_order = await _context.WorkOrder.Where(x => x.nim == nim).Include(x => x.branch).Include(x => x.patient).Include(x => x.company).Include(x => x.IncomeType).FirstOrDefaultAsync();

           

            // No PDF or file is created for an unknown NIM. The caller gets
            // KernelNotFoundException instead.
            if (_work_order is null)
            {
                throw new KernelNotFoundException("La admisión con el siguiente NIM: " + nim + ", no existe");
            }


                        // buscar workordoctor
                        List<WorkOrderDoctors> _list_doctors = await _context.WorkOrderDoctors.Where(x => x.id_work_order == _work_order.id_work_order).Include(x => x.Doctor).ToListAsync();



            string[] components = new string[] { "Storage", "Temp" };

            // Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds. For
            // example, NIM "A1" at 638000000000000000 ticks becomes
            // "A1_resultados_63800000000000".
            NameDocument = nim + "_resultados_" + ((DateTime.Now.Ticks / 10000).ToString());

            var _route = components.ToList();
            _route.Add(NameDocument + ".pdf");

            var path = System.IO.Path.Combine(_route.ToArray());

            // The relative Storage/Temp path is resolved against the process's current directory.
            string _string_route = System.IO.Path.GetFullPath(path);


            // A null or empty branch value becomes "" here, and the same holds on the next two
            // lines.
            var logo = _work_order.branch.logo != "" && _work_order.branch.logo != null ? _work_order.branch.logo : "";
            var _routeFirm = _work_order.branch.image_firm != "" && _work_order.branch.image_firm != null ? _work_order.branch.image_firm : "";
            var img_background = _work_order.branch.background_image != "" && _work_order.branch.background_image != null ? _work_order.branch.background_image : "";
            // With an empty background name, Combine returns the Background folder path itself,
            // not a file.
            var _imgWaterMark = System.IO.Path.GetFullPath(System.IO.Path.Combine("Storage", "Images", "Branches", "Background", img_background));
            
            var _imgLogo = System.IO.Path.GetFullPath(System.IO.Path.Combine("Storage", "Images", "Branches", "Logos", logo));
            // If the patient is missing, this passes today's date as birthday and 0 as gender. A
            // null patient id becomes 0.
            var profilesAndGroups = await GetListCapturesPrintNew(_work_order.id_work_order, _work_order.id_patient.GetValueOrDefault(), _work_order.patient != null ? _work_order.patient.birthday : DateTime.Now, _work_order.patient == null ? 0 : (int)_work_order.patient.id_gender, is_printed, ban, ListExams);
            _first_impression_content = profilesAndGroups.FirstImpresion;

            bool showFooter = false;
            bool is_printed_firm_responsible_sanitary = true;
            // The default case shows the footer and the sanitary signature. An unlisted host
            // behaves like the fourth and sixth hosts for these two flags.
            switch (serverUlr)
            {
                case "https://lab-one.example":
                    showFooter = false;
                    is_printed_firm_responsible_sanitary = true;
                    isPrintNameSpeciment = true;
                    break;
                case "https://lab-two.example":
                    showFooter = false;
                    is_printed_firm_responsible_sanitary = true;
                    isPrintNameSpeciment = true;
                    break;
                case "https://lab-three.example":
                    showFooter = false;
                    is_printed_firm_responsible_sanitary = false;
                    break;
                case "https://lab-four.example":
                    showFooter = true;
                    is_printed_firm_responsible_sanitary = true;
                    break;
                case "https://lab-five.example":
                    showFooter = false;
                    is_printed_firm_responsible_sanitary = true;
                    break;
                case "https://lab-six.example":
                    showFooter = true;
                    is_printed_firm_responsible_sanitary = true;
                    break;
                default:
                    showFooter = true;
                    is_printed_firm_responsible_sanitary = true;
                    break;
            }




            ConfigHeaderPrintResults _config_header = new ConfigHeaderPrintResults();

            // Truth table: printed with letter true gives no background. Printed with letter false
            // or null gives a background. Not printed gives no background.
            if (is_printed && letter == true)
            {
                _config_header.show_background = false;
            }
            else
            {
                _config_header.show_background = is_printed;
            }


            _config_header._waterMark = _imgWaterMark;
            _config_header._logo = _imgLogo;
            _config_header._first_impresion = _first_impression_content;
            _config_header._name_branch = _work_order.branch.name;
            _config_header._address_branch = _work_order.branch.address;
            _config_header._telephone_branch = _work_order.branch.number_phone;

            // showFooter controls only whether branch data appears in the header config. The
            // document footer gets its own flags further down.
            _config_header.view_data_branch = showFooter;
            _config_header.view_data_patient = true;

            // A null or empty maternal surname adds nothing, but the space after the paternal
            // surname stays. "ANA" and "LOPEZ" give "ANA LOPEZ ".
            _config_header._name_patient = _work_order.patient == null ? "" : _work_order.patient.name + " " + _work_order.patient.paternal_surname + " " + (_work_order.patient.maternal_surname != "" && _work_order.patient.maternal_surname != null ? _work_order.patient.maternal_surname : "");
            _config_header._age_patient = "";
            // With no patient, today's date stands in so the header field is never empty.
            _config_header._birthday_patient = _work_order.patient == null ? DateTime.Now.ToString("yyyy-MM-dd") : _work_order.patient.birthday.ToString("yyyy-MM-dd");
            // Only id_gender 1 maps to "FEM". Every other value, including 0, prints "MASC".
            _config_header._gender_patient = _work_order.patient == null ? "" : _work_order.patient.id_gender == 1 ? "FEM" : "MASC";
            _config_header._phone_patient = _work_order.patient == null ? "" : _work_order.patient.phone;

            _config_header._type_client = _work_order.IncomeType.name;
            _config_header._nim = _work_order.nim;
            _config_header._password = _work_order.password;

            // Uses a 12-hour clock with an AM/PM marker, so both timestamps need "tt" to be
            // unambiguous.
            _config_header._date_reception = _work_order.created_at.ToString("dd/MM/yyyy hh:mm tt");
            _config_header._date_print = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt");

            // Joins the doctor names with ", " and trims the last separator, so two doctors give
            // "X, Y". With no doctors, a generic addressee is used.
            if (_list_doctors != null && _list_doctors.Any())
            {
                string _name_doctor = "";
                foreach (var item in _list_doctors)
                {
                    _name_doctor += item.Doctor.name + ", ";
                }
                // Each loop pass adds two characters, so a non-empty list always passes this
                // check.
                if (_name_doctor.Length >= 2)
                {
                    _name_doctor = _name_doctor.Substring(0, _name_doctor.Length - 2);
                }
                _config_header._name_doctor = _name_doctor;
            }
            else
            {
                _config_header._name_doctor = "A QUIEN CORRESPONDA";
            }

            // US Letter page size; the margins are set per host right after.
            var _document = new Document(PageSize.LETTER);

            switch (serverUlr)
            {
                case "https://lab-one.example":
                    // SetMargins takes left, right, top and bottom in points. The large top and
                    // bottom values keep body text clear of the header and footer that the page
                    // event draws.
                    _document.SetMargins(5, 5, 185, 135);
                    break;
                case "https://lab-two.example":
                    _document.SetMargins(12, 12, 170, 170);
                    break;
                case "https://lab-three.example":
                    _document.SetMargins(32, 5, 235, 55);
                    break;
                case "https://lab-six.example":
                    _document.SetMargins(10, 5, 185, 170);
                    break;
                case "https://lab-five.example":
                    _document.SetMargins(12, 12, 168, 55);
                    break;
                default:
                    _document.SetMargins(12, 12, 165, 55);
                    break;
            }

            // FileMode.Create overwrites any file already at this path.
            var file = new System.IO.FileStream(_string_route, System.IO.FileMode.Create);
            var _writer = PdfWriter.GetInstance(_document, file);
            

            // The page event must be attached before Open so the header is also drawn on the first
            // page. Unlisted hosts get the generic header class.
            switch (serverUlr)
            {
                case "https://lab-one.example":
                    _writer.PageEvent = new IPageHeaderPrintResultTorrerel(_context, _config, _config_header, _first_impression_content);
                    break;
                case "https://lab-four.example":
                    _writer.PageEvent = new IPageHeaderPrintResultDna(_config, _config_header, _first_impression_content);
                    break;
                case "https://lab-two.example":
                    _writer.PageEvent = new IPageHeaderPrintResultJalviBex(_config, _config_header, _first_impression_content);
                    break;
                case "https://lab-three.example":
                    _writer.PageEvent = new IPageHeaderPrintResultPelnovia(_config, _config_header, _first_impression_content);
                    break;
                case "https://lab-five.example":
                    _writer.PageEvent = new IPageHeaderPrintResultGarlenor(_config, _config_header, _first_impression_content);
                    break;
                case "https://lab-six.example":
                    _writer.PageEvent = new IPageHeaderPrintResultCydenor(_config, _config_header, _first_impression_content);
                    break;
                default:
                    _writer.PageEvent = new IPageHeaderPrintResult(_config, _config_header, _first_impression_content);
                    break;

            }

                        

            // Content can be added only after Open, which is why the writer and page event are set
            // up first.
            _document.Open();


             // The result carries the alert flag used by the footer and any imaging documents to
             // merge.
             returnPainResults = await PaintResultsInPdf(_document, isPrintNameSpeciment, profilesAndGroups.ListExams, profilesAndGroups.ListProfiles);

            footerDocument.comments_work_order = _work_order.comments_print_result;
            footerDocument.IsPrintFirmResponsibleSanitary = is_printed_firm_responsible_sanitary;
            footerDocument.RouteFirm = _routeFirm;
            footerDocument.IsShowAlertResult = returnPainResults.is_alertResult;

            footerDocument.NameResponsibleSanitary = _work_order.branch.name_responsible;
            footerDocument.CertificateResponsibleSanitary = _work_order.branch.certificate;

            // Runs after the body is painted and before Close, so the footer content follows the
            // results.
            PrintFooterDocument(footerDocument, _document, _writer);

            // Closing the document writes the PDF to the file stream. The writer is closed after
            // it.
            _document.Close();
            _writer.Close();

            if (returnPainResults.ListImaaginingDocuments != null && returnPainResults.ListImaaginingDocuments.Count > 0)
            {
                string[] componentsListDocument = new string[] { "Storage", "Temp" };

                // Uses the singular "_resultado_" and a fresh timestamp, so the merged file never
                // has the same name as the base PDF.
                string NameListDocuments = nim + "_resultado_" + ((DateTime.Now.Ticks / 10000).ToString());

                var _routeListDocuments = componentsListDocument.ToList();
                _routeListDocuments.Add(NameListDocuments + ".pdf");


                string pathListDocuments = System.IO.Path.GetFullPath(System.IO.Path.Combine(_routeListDocuments.ToArray()));


                // Folder from which the external imaging documents are read for the merge.
                string rutaExternalListDocument = System.IO.Path.GetFullPath(System.IO.Path.Combine("Storage", "ExternalDocuments"));

                // Receives the output path, the external folder, the base PDF's file name and the
                // document list.
                CreateMergedPdf(pathListDocuments, rutaExternalListDocument, NameDocument + ".pdf", returnPainResults.ListImaaginingDocuments);

                return NameListDocuments + ".pdf";

            }

            // Reached only when there are no imaging documents to merge.
            return NameDocument + ".pdf";
        }



    }
}
