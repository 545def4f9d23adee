using System.Globalization;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Document = iTextSharp.text.Document;
using Image = iTextSharp.text.Image;
using Path = System.IO.Path;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {
        /// <summary>
        /// The printed value of one capture: the precoded text, the number in the analyte's digits
        /// (format_result_analyte_number) or the free text; its normal range and whether it falls
        /// below ("warning") or above ("danger") it; and the texts of the alerts chosen at capture.
        /// </summary>
        private async Task<(string result, string range, string alert, string[] text_alerts)> AnalyteLine(Analyte config, WorkOrderExamAnalyte capture, int age_days, int id_gender)
        {
            string number = capture.number == null ? null : Convert.ToString(capture.number.Value, CultureInfo.InvariantCulture);
            string result = capture.PrecodedText != null ? capture.PrecodedText.text
                : number != null ? (config.AnalyteNumber != null ? format_result_analyte_number(config.AnalyteNumber.integers, config.AnalyteNumber.decimals, number) : number)
                : capture.text ?? "";

            int? id_range = capture.id_analyte_age_gender_range;
            if (id_range == null)
                id_range = await _context.AnalyteAgeGenderRanges
                    .Where(x => x.id_analyte == config.id_analyte && x.is_active == true && (x.id_gender == null || x.id_gender == id_gender)
                        && (x.days_from == null || x.days_from <= age_days) && (x.days_to == null || x.days_to >= age_days))
                    .OrderByDescending(x => x.id_gender).Select(x => (int?)x.id_analyte_age_gender_range).FirstOrDefaultAsync();
            AnalyteNumberAlert number_alert = capture.id_analyte_number_alert != null
                ? await _context.AnalyteNumberAlerts.Where(x => x.id_analyte_number_alert == capture.id_analyte_number_alert).FirstOrDefaultAsync()
                : id_range == null ? null : await _context.AnalyteNumberAlerts.Where(x => x.id_analyte_age_gender_range == id_range && x.is_active == true).FirstOrDefaultAsync();
            string range = number_alert == null ? "" : number_alert.normal_min + " - " + number_alert.normal_max;
            string alert = number_alert == null || capture.number == null ? ""
                : capture.number < number_alert.normal_min ? "warning" : capture.number > number_alert.normal_max ? "danger" : "";

            // The alert ids are stored as "[3,7]"; they print in that order.
            var ids = (capture.ids_analyte_text_alerts ?? "").Trim('[', ']').Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x.Trim())).ToList();
            var texts = await _context.AnalyteTextAlerts.Where(x => ids.Contains(x.id_analyte_text_alert) && x.is_active == true).ToListAsync();
            string[] text_alerts = ids.Select(id => texts.FirstOrDefault(x => x.id_analyte_text_alert == id)).Where(x => x != null).Select(x => x.text).ToArray();
            return (result, range, alert, text_alerts);
        }

        /// <summary>
        /// Full name of the user who validated the exam's latest result (its analytes, else its
        /// imaging capture); empty when nobody has.
        /// </summary>
        private async Task<string> GetUserValidateExam(int id_work_order, int id_work_order_exam)
        {
            var user = await _context.WorkOrderExamAnalyte
                .Where(x => x.WorkOrderExamResult.id_work_order_exam == id_work_order_exam && x.WorkOrderExamResult.WorkOrderExam.id_work_order == id_work_order && x.id_user_validation != null)
                .OrderByDescending(x => x.id_work_order_exam_analyte).Select(x => x.UserValidation).FirstOrDefaultAsync()
                ?? await _context.WorkOrderExamImagenology
                .Where(x => x.WorkOrderExamResult.id_work_order_exam == id_work_order_exam && x.WorkOrderExamResult.WorkOrderExam.id_work_order == id_work_order && x.id_user_validation != null)
                .OrderByDescending(x => x.id_work_order_exam_imagenology).Select(x => x.UserValidation).FirstOrDefaultAsync();
            return user == null ? "" : user.name + " " + user.paternal_surname + " " + user.maternal_surname;
        }

        /// <summary>
        /// The exam's global reference text, kept as its ExamTextAlert (ExamService.SaveGlobalReferenceValue).
        /// </summary>
        private async Task<List<ListGlobalReferenceValue>> GetGlobalReferenceValue(int id_exam)
        {
            return await _context.ExamTextAlerts.Where(x => x.id_exam == id_exam)
                .Select(x => new ListGlobalReferenceValue { id_exam = x.id_exam, name_exam = x.Exam.name, text = x.text })
                .ToListAsync();
        }

        /// <summary>
        /// The latest validated imaging capture of a result: its interpretation (interfaced) or the
        /// name of its document. Null when none is validated.
        /// </summary>
        private async Task<ExamImagenology> CreateResultImagenology(int id_work_order_exam_result)
        {
            var imagenology = await _context.WorkOrderExamImagenology
                .Where(x => x.id_work_order_exam_result == id_work_order_exam_result && x.id_user_validation != null)
                .OrderByDescending(x => x.id_work_order_exam_imagenology).FirstOrDefaultAsync();
            if (imagenology == null)
                return null;
            return new ExamImagenology
            {
                is_interfaced = imagenology.is_interface == true,
                result_imagenology = imagenology.text,
                name_document = imagenology.document
            };
        }

        /// <summary>
        /// Writes to _FinalOutputPath the report name_document (in the output's folder) followed by
        /// each document named in documents, read from _InputPath: a PDF adds its pages, any other
        /// file is taken as an image and gets a letter page of its own.
        /// </summary>
        private void CreateMergedPdf(string _FinalOutputPath, string _InputPath, string name_document, List<string> documents)
        {
            using var output = new FileStream(_FinalOutputPath, FileMode.Create);
            var merged = new Document(PageSize.LETTER);
            var copy = new PdfCopy(merged, output);
            merged.Open();
            foreach (var path in documents.Select(x => Path.Combine(_InputPath, x)).Prepend(Path.Combine(Path.GetDirectoryName(_FinalOutputPath), name_document)))
            {
                byte[] pdf;
                if (Path.GetExtension(path).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    pdf = File.ReadAllBytes(path);
                else
                {
                    using var page = new MemoryStream();
                    var imageDocument = new Document(PageSize.LETTER, 20, 20, 20, 20);
                    PdfWriter.GetInstance(imageDocument, page);
                    imageDocument.Open();
                    var image = Image.GetInstance(path);
                    image.ScaleToFit(imageDocument.PageSize.Width - 40, imageDocument.PageSize.Height - 40);
                    imageDocument.Add(image);
                    imageDocument.Close();
                    pdf = page.ToArray();
                }
                var reader = new PdfReader(pdf);
                for (int i = 1; i <= reader.NumberOfPages; i++)
                    copy.AddPage(copy.GetImportedPage(reader, i));
                reader.Close();
            }
            merged.Close();
        }
    }
}
