/*
 * Gathers the data that a result printout needs for two kinds of content: the list of isolated
 * microorganisms for a microbiology result, and a line chart of one analyte's values across a
 * patient's history. Both methods run async EF Core queries on _context and use only analyte rows
 * that have a validating user. The microorganism loader turns each matching row into a display
 * entry. The chart loader walks the patient's work orders from oldest to newest, takes at most one
 * value per order, and returns the chart configuration as a JSON string built with
 * Newtonsoft.Json.
 */
using CsvHelper;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Kernel.Data;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.Chart;
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.Micro;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utils;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Commons;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using Document = iTextSharp.text.Document;
using Image = iTextSharp.text.Image;
using Font = iTextSharp.text.Font;
using QRCoder;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {
        /// <summary>
        /// Returns one entry for each validated analyte row of the given result that names a
        /// bacterium, or an empty list if there are none. The Include calls load the bacterium, its
        /// morphology and the identification test in the same query that fetches the rows.
        /// </summary>
        private async Task<List<ListIsolatedMicroorganism>> LoadDataPrintMicro(int id_work_order_exam_result)
        {
            List<ListIsolatedMicroorganism> result = new List<ListIsolatedMicroorganism>();
            List<WorkOrderExamAnalyte> result_analyte = await _context.WorkOrderExamAnalyte.Include(x => x.Bacterium).ThenInclude(x => x.Morphology).Include(x => x.IdentificationTest).Where(x => x.id_work_order_exam_result == id_work_order_exam_result).Where(x => x.id_mic_bacterium != null).Where(x => x.id_user_validation != null).ToListAsync();
            foreach (WorkOrderExamAnalyte workOrderExamAnalyte in result_analyte)
            {
                // The Gram check ignores case. Morphology "Cocos" with gram "positivo" gives
                // "COCOS GRAM POSITIVO", while gram "n/a" keeps the morphology exactly as stored.
                // A linked test appears as "name[description]", and an empty string is used when
                // no test is linked.
                result.Add(new ListIsolatedMicroorganism
                {
                    name_isolated_microorganism = workOrderExamAnalyte.Bacterium.gram.ToUpper() == "N/A" ? workOrderExamAnalyte.Bacterium.Morphology.morphology : workOrderExamAnalyte.Bacterium.Morphology.morphology.ToUpper() + " GRAM " + workOrderExamAnalyte.Bacterium.gram.ToUpper(),
                    name_bacterium = workOrderExamAnalyte.Bacterium.bacterium,
                    result = workOrderExamAnalyte.text,
                    name_mic_identification_test = workOrderExamAnalyte.id_mic_identification_test != null ? workOrderExamAnalyte.IdentificationTest.name + "[" + workOrderExamAnalyte.IdentificationTest.description + "]" : ""
                });
            }
            return result;
        }
        /// <summary>
        /// Builds a single-series line chart of the numeric value of id_analyte for id_exam over
        /// all of the patient's orders, and returns it as JSON.
        /// </summary>
        private async Task<string> LoadDataPrintChart(int id_patient, int id_exam, int id_analyte)
        {
            List<ChartPointViewModel> array_analjson = new List<ChartPointViewModel>();
            List<ChartDataDataSetsViewModel> datasets = new List<ChartDataDataSetsViewModel>();
            ChartOptions options = new ChartOptions { scales = new ChartScales() };
            List<string> labels = new List<string>();
            List<float> data = new List<float>();
            // Counts the points added so far. It picks the colour from SeriesAnalytesColors and
            // forms the suffix of id_analj.
            int indexcolor = 0;
            // Non-deleted orders are sorted ascending by created_at, so points and labels run from
            // oldest to newest.
            List<WorkOrder> result_work_order = await _context.WorkOrder.Where(x => x.id_patient == id_patient).Where(x => x.deleted_at == null).OrderBy(x => x.created_at).ToListAsync();
            foreach (WorkOrder workOrder in result_work_order)
            {
                // For each order only the exam row with the highest id counts, and orders without
                // this exam add no point.
                WorkOrderExam result_work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order == workOrder.id_work_order).Where(x => x.id_exam == id_exam).OrderBy(x => x.id_work_order_exam).LastOrDefaultAsync();
                if (result_work_order_exam != null)
                {
                    // In the same way, only the result with the highest id for that exam is used.
                    WorkOrderExamResult result_work_order_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == result_work_order_exam.id_work_order_exam).OrderBy(x => x.id_work_order_exam_result).LastOrDefaultAsync();
                    if (result_work_order_exam_result != null)
                    {
                        // Only validated rows of this analyte count. An order with none is
                        // skipped, so there can be fewer points than orders.
                        WorkOrderExamAnalyte result_work_order_exam_analyte = await _context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == result_work_order_exam_result.id_work_order_exam_result).Where(x => x.id_analyte == id_analyte).Where(x => x.id_user_validation != null).OrderByDescending(x => x.id_work_order_exam_analyte).LastOrDefaultAsync();
                        if (result_work_order_exam_analyte != null)
                        {
                            Analyte result_analyte = await _context.Analytes.Where(x => x.id_analyte == id_analyte).SingleOrDefaultAsync();
                            array_analjson.Add(new ChartPointViewModel
                            {
                                id_analj = "analj_" + result_work_order_exam_analyte.id_work_order_exam_analyte.ToString() + "_" + indexcolor,
                                created_at = workOrder.created_at,
                                color = CommonConstants.SeriesAnalytesColors[indexcolor]
                            });
                            // Keeps the text before the first space of the date's ToString output,
                            // which is its date part in the current culture's format.
                            labels.Add(workOrder.created_at.Date.ToString().Split(' ')[0]);
                            // Labels and data are appended together, so index i in both lists
                            // refers to the same order.
                            data.Add((float)result_work_order_exam_analyte.number);
                            indexcolor++;
                        }
                    }
                }
            }
            // A single dataset with an empty label and fixed line and point colours holds every
            // value.
            ChartDataDataSetsViewModel dataset = new ChartDataDataSetsViewModel();
            dataset.data = data;
            dataset.label = "";
            dataset.borderColor = "#05E4B2";
            dataset.pointRadius = 4;
            dataset.pointBackgroundColor = "#42a5f5";
            dataset.fill = false;
            datasets.Add(dataset);
            // The y-axis range is fixed at 0 to 15 and is not derived from the data.
            options.scales.y.min = 0;
            options.scales.y.max = 15;
            options.scales.y.grid.color = "rgba(201, 203, 207, 0.3)";
            options.scales.x.grid.color = "rgba(201, 203, 207, 0.3)";
            ChartLineViewModel chart = new ChartLineViewModel { data = new ChartData() };
            chart.type = "line";
            chart.data.datasets = datasets;
            chart.data.labels = labels;
            chart.options = options;
            // Still returns a chart when no value matched, with empty data and labels lists.
            return JsonConvert.SerializeObject(chart);
        }
    }
}
