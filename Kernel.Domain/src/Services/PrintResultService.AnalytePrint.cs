/*
 * Builds the printable analyte lines for one exam result. It loads the exam's analytes in print
 * order and the validated captures of that result, then formats each analyte that has a capture
 * through AnalyteLine, using the reference analyte's configuration when one is set. Curve analytes
 * also get one sub-line per sampling, and non-curve captures flagged for charting get a history
 * chart URL from HistoryResultChart.
 */
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {
        /// <summary>
        /// The patient's birthday and gender select reference ranges, while id_patient is used only
        /// to fetch the history chart; the analyte prints as a curve only when is_curve is true and
        /// its newest capture is also marked as a curve.
        /// </summary>
        public async Task<List<AnalytePrint>> GetAnalytePrint(int id_work_order_exam_result, int id_exam, bool is_curve, bool is_sanitary_microbiology, DateTime birthday, int id_gender, int id_patient)
        {
            var data = new List<AnalytePrint>();

            try
            {
                // Ranges are kept by age in days (get_age) and gender; the one stored with the
                // capture wins, else the active one that fits the patient.
                int age_days = get_age(birthday);
                // Print order uses position_print when set, else position, with ties broken by
                // position; for example, an analyte at position 3 with position_print 1 comes
                // before one at position 2 with no print position.
                var analytes = await _context.Analytes
                    .Include(x => x.AnalyteNumber)
                    .Include(x => x.AnalyteReference).ThenInclude(x => x.AnalyteNumber)
                    .Where(x => x.id_exam == id_exam)
                    .OrderBy(x => x.position_print ?? x.position).ThenBy(x => x.position)
                    .ToListAsync();
                // Only validated captures print; the newest row of each analyte (and sampling) wins.
                var captures = await _context.WorkOrderExamAnalyte.Include(x => x.PrecodedText)
                    .Where(x => x.id_work_order_exam_result == id_work_order_exam_result && x.id_user_validation != null)
                    .OrderByDescending(x => x.id_work_order_exam_analyte)
                    .ToListAsync();

                foreach (var analyte in analytes)
                {
                    // The rows keep the descending id order of captures, so the first row is the
                    // newest capture of this analyte.
                    var rows = captures.Where(x => x.id_analyte == analyte.id_analyte).ToList();
                    // Analytes without a validated capture are left out of the output entirely.
                    if (rows.Count == 0)
                        continue;
                    // A referenced analyte takes its number format, unit and ranges from the reference.
                    var config = analyte.AnalyteReference ?? analyte;
                    var capture = rows.First();
                    var line = await AnalyteLine(config, capture, age_days, id_gender);

                    // The unit falls back from the analyte to its reference and then to an empty
                    // string, and a line with no number and no precoded text counts as an
                    // observation.
                    var print = new AnalytePrint
                    {
                        id_analyte = analyte.id_analyte,
                        id_analyte_references = analyte.id_analyte_references,
                        id_analyte_group = analyte.id_analyte_group,
                        name = analyte.name,
                        result = line.result,
                        unit = analyte.unit ?? config.unit ?? "",
                        range = line.range,
                        alert = line.alert,
                        text_alerts = line.text_alerts.Length > 0 ? line.text_alerts : null,
                        comment = capture.comments ?? "",
                        is_required = analyte.required,
                        is_curve = is_curve && capture.is_curve,
                        method = analyte.method ?? config.method,
                        print_pdf_analyte = analyte.print,
                        print_bold_font = analyte.print_bold_font,
                        print_italics_font = analyte.print_italics_font,
                        print_underline_font = analyte.print_underlined_font,
                        print_format_transform = analyte.print_format_transform,
                        is_file = analyte.id_type_analyte_alt == 14,
                        is_observation = capture.number == null && capture.id_precoded_text == null && analyte.id_type_analyte_alt != 14,
                        url_chart = capture.print_chart && !(is_curve && capture.is_curve) ? await HistoryResultChart(id_patient, id_exam, analyte.id_analyte) : null
                    };

                    // A curve prints one line per sampling, in sampling order.
                    if (print.is_curve)
                    {
                        print.analyteCurves = new List<AnalytePrintCurve>();
                        // Only curve rows are grouped by sampling; a null sampling sorts first and
                        // is printed as 0, and each group's first row is its newest capture.
                        foreach (var sampling in rows.Where(x => x.is_curve).GroupBy(x => x.number_sampling).OrderBy(x => x.Key))
                        {
                            var point = await AnalyteLine(config, sampling.First(), age_days, id_gender);
                            print.analyteCurves.Add(new AnalytePrintCurve
                            {
                                name = analyte.name + " " + sampling.Key,
                                result = point.result,
                                number_sampling = sampling.Key ?? 0,
                                unit = print.unit,
                                range = point.range,
                                text_alerts_curve = point.text_alerts,
                                comment = sampling.First().comments ?? ""
                            });
                        }
                    }
                    data.Add(print);
                }
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception whose message is built by
                // GetFullExceptionMessage, not the original exception type.
                throw new Exception(ex.GetFullExceptionMessage());
            }

            // The list is empty when the exam has no analytes or none has a validated capture.
            return data;
        }
    }
}
