/*
 * Builds a line-chart description of one analyte's past numeric results for a patient and returns
 * it as URL-encoded JSON. It walks the patient's work orders newest first. For each order it
 * follows the non-canceled exam, then its released result, then the validated analyte value, and
 * adds that value as a point labelled with the order's short date. The chart objects are then
 * filled with fixed styling and serialized with Newtonsoft.Json.
 */
using Kernel.Domain.DTO.Configuration.PrintResultCaptures.Chart;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {
		public async Task<string> HistoryResultChart(int id_patient, int id_exam, int id_analyte)
		{
			var chartLine = new ChartLineViewModel();
			var ChartData = new ChartData();
			var ChartDataDs = new List<ChartDataDataSetsViewModel>();
			var ChartOptions = new ChartOptions();
			var optionsTitle = new OptionsTitleModel();
			var optionsLegend = new OptionsLegendModel();
			var optionsPlugins = new OptionsPlugins();
			var labels = new List<string>();
			var values = new List<float>();
			var title = "";

			// Sorting by created_at descending makes the points run from newest to oldest. Each
			// order then costs several separate queries.
			var worker = await _context.WorkOrder.OrderByDescending(x => x.created_at).Where(x => x.id_patient == id_patient).ToListAsync();
			// i starts at 1 and rises only when a point is added, so the check after each order
			// stops the loop once ten points exist (i reaches 11).
			var i = 1;
			foreach (var item in worker)
			{
				var ver = await _context.WorkOrderExam.Include(x => x.exam).Include(x => x.workOrderProfile).ThenInclude(x => x.profile).Where(x => x.id_work_order == item.id_work_order && x.id_exam == id_exam && x.is_canceled == false).FirstOrDefaultAsync();
				if(ver != null)
				{
					// A result counts only when it has both a release date and a user.
					if (await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == ver.id_work_order_exam && x.id_exam == ver.id_exam && x.release_date != null && x.id_user != null).FirstOrDefaultAsync() is var WorkOrderExamResult && WorkOrderExamResult != null)
					{
						// Only analyte values that carry a validation user are charted.
						var analyte = await _context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == WorkOrderExamResult.id_work_order_exam_result && x.id_analyte == id_analyte && x.id_user_validation != null).FirstOrDefaultAsync();

						if(analyte != null)
						{
							var ana = await _context.Analytes.Include(x => x.AnalyteReference).Where(x => x.id_exam == ver.id_exam && x.id_analyte == id_analyte).FirstOrDefaultAsync();
							if (ana != null)
							{
								// title is reassigned for every order that reaches here, even when
								// no point is added. It ends with the name from the last such
								// order and stays empty if none qualify.
								if (ana.id_analyte_references != null)
								{
									title = ana.AnalyteReference.name;
								}
								else
								{
									title = ana.name;
								}

								// Only these three type codes add a point; other analyte types
								// contribute only the title.
								if (ana.id_type_analyte_alt == 2 || ana.id_type_analyte_alt == 3 || ana.id_type_analyte_alt == 7)
								{
									values.Add((float)analyte.number.Value);
									labels.Add(item.created_at.ToString("d"));
									i += 1;
								}
							}
						}
					
					}
				}
				if (i == 11)
				{
					break;
				}
			}

			ChartData.labels = labels;
			ChartDataDs.Add(new ChartDataDataSetsViewModel
			{
				label = title,
				backgroundColor = "rgb(70, 175, 229)",
				borderColor = "rgb(0, 121, 199)",
				borderWidth = 3,
				data = values,
				fill = false
			});
			ChartData.datasets = ChartDataDs;

			optionsTitle = new OptionsTitleModel
			{
				display = true,
				text = "Resultados anteriores"
			};
			optionsLegend = new OptionsLegendModel
			{
				display = false
			};
			optionsPlugins = new OptionsPlugins
			{
				datalabels = new PluginsLabels
				{
					display = true,
					align = "bottom",
					backgroundColor = "#46afe5",
					color = "#fff",
					borderRadius = 3
				}
			};
			ChartOptions.title = optionsTitle;
			ChartOptions.legend = optionsLegend;
			ChartOptions.plugins = optionsPlugins;

			chartLine.type = "line";
			chartLine.data = ChartData;
			chartLine.options = ChartOptions;

			// The JSON is returned URL-encoded rather than raw.
			return HttpUtility.UrlEncode(JsonConvert.SerializeObject(chartLine));
		}
	}
}
