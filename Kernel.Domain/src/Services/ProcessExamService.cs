/*
 * Serves a result-release workflow for work orders: listing orders that have exams in status 5 or
 * 6, grouping one order's exams of that kind by profile, undoing validation for whole orders or
 * single exams, writing status-10 logs, and selecting orders by the numeric tail of their nim.
 * Every read and write goes through the shared DbContextKernel, and changes become visible only at
 * each SaveChangesAsync. The undo paths first clear release and validation fields on result and
 * analyte rows and save them. They then add a status-17 log entry, either by editing the exam
 * log's JSON array directly or through IExamService.UpdateLogs and updatelogsworkorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.ProcessExam;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Data;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Kernel.Domain.Services
{
	/// <summary>
	/// All dependencies arrive through the constructor, and one context instance is shared by every
	/// method, so entities loaded in one call stay tracked for the later saves in that call.
	/// </summary>
	public class ProcessExamService : IProcessExamService
	{
		private readonly DbContextKernel _context;
		private readonly IPrintResultService _printResultService;
		private readonly IConfiguration _config;
		private readonly IExamService _examService;
		public ProcessExamService(DbContextKernel context,
			IPrintResultService printResultService,
			IConfiguration config, IExamService examService)
		{
			_context = context;
			_printResultService = printResultService;
			_config = config;
			_examService = examService;
		}


		/// <summary>
		/// Returns rows only for type "all" or "filter"; any other value yields an empty list. Both
		/// branches keep orders with at least one exam in status 5 or 6. Both show a null company
		/// as id 199 named "PARTICULARES", and show the company name instead of the income type
		/// when the income type is "Empresas". Only "all" sorts newest first and sets gender.
		/// </summary>
		public async Task<List<ResultWorkOrders>> ListNims(GetListNim model)
		{
            if(model.type == "all")
            {
				var orden = await _context.WorkOrder
				.OrderByDescending(x => x.created_at)
				.Include(x => x.WorkOrderExams)
				.Include(x => x.patient)
				.Include(x => x.branch)
				.Include(x => x.IncomeType)
				.Where(x => x.WorkOrderExams.Where(w => w.id_estatus_exam == 5 || w.id_estatus_exam == 6).Count() > 0)
				.Select(x => new ResultWorkOrders
				{
					id_work_order = x.id_work_order,
					nim = x.nim,
					date = x.created_at.ToString("dd/MM/yyyy hh:mm tt"),
					patient = x.patient == null ? "" : x.patient.name + " " + x.patient.paternal_surname + " " + x.patient.maternal_surname,
					branch = x.branch.name,
					type_income = x.IncomeType.name == "Empresas" ? x.company.name : x.IncomeType.name,
					check = true,
					gender = x.patient == null ? 0 : x.patient.id_gender ?? 0,
					id_company = x.id_company == null ? 199 : x.id_company,
					name_company = x.company.name == null ? "PARTICULARES" : x.company.name
				}).ToListAsync();
				return orden;
			}
			else if (model.type == "filter")
            {
				// DateTime.Parse throws on an unparsable string, so date_init and date_end must
				// both be valid date texts.
				DateTime date_init = DateTime.Parse(model.date_init);
				// Moves the end to the last tick of its day. An end value of some day at 08:00
				// becomes 23:59:59.9999999 of that same day, so orders created at any time on the
				// end day still pass the <= test.
				DateTime date_end = DateTime.Parse(model.date_end).Date.AddDays(1).AddTicks(-1);
				// filtro_secciones is read directly, so it must be non-null. An empty selection
				// adds no section filter.
				var list_ids_sections = model.filtro_secciones.Select(x => x.id_section).ToList();

				var query = _context.WorkOrder
					.Include(x => x.patient)
					.Include(x => x.branch)
					.Include(x => x.IncomeType)
					.Include(x => x.WorkOrderExams).ThenInclude(woe => woe.exam)
					.Where(x => x.WorkOrderExams.Where(w => w.id_estatus_exam == 5 || w.id_estatus_exam == 6).Count() > 0 && x.created_at >= date_init && x.created_at <= date_end);

				if (list_ids_sections != null && list_ids_sections.Any())
				{
					// Keeps an order if any one of its exams, in any status, belongs to one of the
					// chosen sections.
					query = query.Where(x => x.WorkOrderExams.Any(woe => list_ids_sections.Contains(woe.exam.id_section)));
				}

				if (model.list_branches != null && model.list_branches.Any())
				{
					// An empty or null branch list means every branch.
					query = query.Where(x => model.list_branches.Contains(x.id_branch));
				}

				if (model.id_company != null && model.id_company > 0)
				{
					// Id 199 matches orders whose company is null, mirroring the 199 shown for
					// such orders in the projection.
					query = query.Where(x => x.id_company == model.id_company || (model.id_company == 199 && x.id_company == null));
				}

				// The exam field takes the first exam of the order with no ordering applied, so
				// which exam appears is not fixed by this query.
				var orden = await query
					.Select(x => new ResultWorkOrders
					{
						id_work_order = x.id_work_order,
						nim = x.nim,
						date = x.created_at.ToString("dd/MM/yyyy hh:mm tt"),
						patient = x.patient.name + " " + x.patient.paternal_surname + " " + x.patient.maternal_surname,
						branch = x.branch.name,
						type_income = (x.IncomeType.name == "Empresas" ? x.company.name : x.IncomeType.name),
						check = true,
						id_company = x.id_company == null ? 199 : x.id_company,
						name_company = x.company.name == null ? "PARTICULARES" : x.company.name,
						exam = x.WorkOrderExams.Select(woe => woe.exam).FirstOrDefault()
					}).ToListAsync();

				return orden;
			}
			else
            {
				return new List<ResultWorkOrders>();
			}
		}


		/// <summary>
		/// Builds one entry per non-canceled profile that still has uncanceled exams in status 5 or
		/// 6. Profiles without such exams are dropped. Exams with no profile id are listed
		/// separately in exams. One query runs per profile, plus one for the loose exams.
		/// </summary>
		public async Task<ListProfilesAndExams> ListProfileAndExams(int id_work_order) 
		{
			ListProfilesAndExams respuesta = new ListProfilesAndExams
			{
				exams = new List<ItemExam>(),
				profiles = new List<ItemProfile>()
			};
			var work_order = await _context.WorkOrder.Where(x => x.id_work_order == id_work_order).FirstOrDefaultAsync();

			var profiles = await _context.WorkOrderProfile.Include(x => x.profile).Where(x => x.id_work_order == id_work_order && x.is_canceled == false).ToListAsync();

			foreach (var item in profiles)
			{
				var exams_profile = await _context.WorkOrderExam.Include(x => x.exam)
				.Where(x => x.id_work_order == id_work_order && x.id_work_order_profile == item.id_work_order_profile && x.is_canceled == false && 
				(x.id_estatus_exam == 5 || x.id_estatus_exam == 6)).Select(x => new ItemExam
					{
						id_work_order_exam = x.id_work_order_exam,
						id_exam = x.id_exam,
						name = x.exam.name,
						check_release_double = true
					}).ToListAsync();

				if (exams_profile.Count > 0)
                {
					ItemProfile profile_part = new ItemProfile
					{
						id_profile = item.id_profile,
						id_work_order_profile = item.id_work_order_profile,
						name = item.profile.name,
						exams = exams_profile
					};
					respuesta.profiles.Add(profile_part);
				}				
			}

            var exams = await _context.WorkOrderExam.Include(x => x.exam)
					.Where(x => x.id_work_order == id_work_order && x.id_work_order_profile == null && x.is_canceled == false &&
					(x.id_estatus_exam == 5 || x.id_estatus_exam == 6)).Select(x => new ItemExam
                    {
						id_work_order_exam = x.id_work_order_exam,
                        id_exam = x.id_exam,
						name = x.exam.name,
						check_release_double = true
                    }).ToListAsync();
			respuesta.exams.AddRange(exams);

			return respuesta;
		}

		/// <summary>
		/// Reopens a whole order. It sets the order to status 5 and logs status 17 on the order,
		/// saved once. Then, for each listed exam, it sets status 3, clears the release date, user
		/// and first print, clears analyte validation, and appends a status-17 entry to that exam's
		/// JSON log. Each exam is saved on its own, so a failure partway leaves the earlier exams
		/// already reopened.
		/// </summary>
		public async Task RemoveValidation(List<ListRemoveValidation> model, int id_work_order, int id_user)
		{
			var work_order = await _context.WorkOrder.Where(x => x.id_work_order == id_work_order).FirstOrDefaultAsync();
			work_order.id_estatus_order = 5;

			WorkOrderLogs log = new WorkOrderLogs
			{
				id_work_order = id_work_order,
				id_estatus = 17,
				id_user = id_user
			};
			_context.Work_Order_Logs.Add(log);

			await _context.SaveChangesAsync();

			foreach (var item in model)
			{
				var work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == item.id_work_order_exam).FirstOrDefaultAsync();
				work_order_exam.id_estatus_exam = 3;

				var work_order_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == work_order_exam.id_work_order_exam).FirstOrDefaultAsync();
				work_order_exam_result.release_date = null;
				work_order_exam_result.id_user = null;
				work_order_exam_result.first_impresion = null;

				// Only analytes carrying both a validation date and a validating user are reset.
				var analytes = await _context.WorkOrderExamAnalyte.Where(x => x.date_validation != null && x.id_user_validation != null).Where(x => x.id_work_order_exam_result == work_order_exam_result.id_work_order_exam_result).ToListAsync();

				foreach (var analyte in analytes)
				{
					analyte.date_validation = null;
					analyte.id_user_validation = null;					
				}

				await _context.SaveChangesAsync();

				var logs = await _context.WorkOrderExamLog.Where(x => x.id_work_order_exam == work_order_exam.id_work_order_exam).FirstOrDefaultAsync();

				var item_json = new JsonLog
				{
					created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"),
					id_estatus = 17,
					id_user = id_user,
					id_exam = work_order_exam.id_exam,
					capture = "N/A",
					id_exam_method = 0,
					id_type_analyte = 0
				};


				// A null logs column starts a new array. Otherwise the stored entries are kept and
				// the new one is appended at the end before re-serializing.
				var logs_list = new List<JsonLog>();
				if (logs.logs != null)
				{
					logs_list = JsonConvert.DeserializeObject<List<JsonLog>>(logs.logs);
				}

				logs_list.Add(item_json);
				var logs_serialized = JsonConvert.SerializeObject(logs_list);
				logs.logs = logs_serialized;
				await _context.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Reopens one exam. It clears release fields and analyte validation, like the per-exam
		/// step of RemoveValidation. It also leaves the exam and order statuses unchanged, and
		/// recomputes each analyte's alert links from the currently active alerts for its age and
		/// gender range.
		/// </summary>
		public async Task RemoveValidationFromExamOrProfile(int id_work_order_exam, int id_user) 
		{
			var work_order_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();

			var work_order = await _context.WorkOrder.Where(x => x.id_work_order == work_order_exam.id_work_order).FirstOrDefaultAsync();

			var work_order_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == work_order_exam.id_work_order_exam).FirstOrDefaultAsync();
			work_order_exam_result.release_date = null;
			work_order_exam_result.id_user = null;
			work_order_exam_result.first_impresion = null;

			var analytes = await _context.WorkOrderExamAnalyte.Where(x => x.date_validation != null && x.id_user_validation != null).Where(x => x.id_work_order_exam_result == work_order_exam_result.id_work_order_exam_result).ToListAsync();

			foreach (var analyte in analytes)
			{
				analyte.date_validation = null;
				analyte.id_user_validation = null;

				
				// Links the first active number alert for the analyte's range, or 0 when none is
				// active.
				var consulta_numero = await _context.AnalyteNumberAlerts.FirstOrDefaultAsync(x => x.id_analyte_age_gender_range == analyte.id_analyte_age_gender_range && x.is_active == true);
				if (consulta_numero != null)
				{
					analyte.id_analyte_number_alert = consulta_numero.id_analyte_number_alert;
				}
				else
				{
					analyte.id_analyte_number_alert = 0;
				}

				var consulta_texto = await _context.AnalyteTextAlerts.Where(x => x.id_analyte_age_gender_range == analyte.id_analyte_age_gender_range && x.is_active == true).ToListAsync();

				//concatenacion de id_analyte_text_alerts 
				string concatenacion = "";

				// Verificar si la variable tiene un valor existente
				if (analyte.ids_analyte_text_alerts != null && analyte.ids_analyte_text_alerts != "")
				{
					// Obtener los valores existentes en un array
					foreach (var item in consulta_texto)
                    {
						// Stored ids must be comma-separated integers inside brackets, because
						// int.Parse throws on any other piece. An id is kept only if it is still
						// active. Output follows the order of the active alerts: stored "[3,7]"
						// with active alerts 7 and 9 gives "[7]". A stored id repeated twice is
						// emitted twice.
						string existingValues = analyte.ids_analyte_text_alerts;
						existingValues = existingValues.Trim('[', ']');

						// Dividir la cadena original en valores individuales
						string[] values = existingValues.Split(',');

						//buscar que exista en el array 
						foreach (string value in values)
                        {
							int id = int.Parse(value);

							if (id == item.id_analyte_text_alert)
                            {
								//nada mas concatenamos uno solo y checkamos si hay coincidencia
								concatenacion += id + ",";
							}
						}
					}
					// Eliminar la última coma
					if (!string.IsNullOrEmpty(concatenacion))
					{
						concatenacion = concatenacion.TrimEnd(',');
					}
					// Agregar corchetes en la primera y última posición
					concatenacion = "[" + concatenacion + "]";
				}
				else
				{
					// With no stored ids, every active text alert is linked. For example, active
					// alerts 4 and 8 give "[4,8]".
					if (consulta_texto.Count() > 0)
					{
						foreach (var item in consulta_texto)
						{
							concatenacion += item.id_analyte_text_alert + ",";
						}

						// Eliminar la última coma
						if (!string.IsNullOrEmpty(concatenacion))
						{
							concatenacion = concatenacion.TrimEnd(',');
						}
						// Agregar corchetes en la primera y última posición
						concatenacion = "[" + concatenacion + "]";
					}
					else
					{
						concatenacion = null;
					}
				}

				// An intersection with no matches produces "[]", which is stored as null so that
				// an empty list looks the same as having no alerts.
				if (concatenacion == "[]")
				{
					concatenacion = null;
				}



				analyte.ids_analyte_text_alerts = concatenacion;
			}

			// Result and analyte changes are saved before the log calls, which use the same
			// context.
			await _context.SaveChangesAsync();

			// Writes status 17 to the exam log and then to the order log.
			await _examService.UpdateLogs(17, work_order_exam.id_work_order_exam, work_order_exam.id_work_order, id_user,
				work_order_exam.id_exam, "N/A", work_order_exam.id_exam_method, 0, 0);

			await _examService.updatelogsworkorder(17, work_order_exam.id_work_order, id_user);
		}


		/// <summary>
		/// For each order id, writes a status-10 log on every exam whose status is 6, then one
		/// status-10 log on the order. Exam and order status fields are not changed here.
		/// </summary>
		public async Task Authorized(List<int> work_orders, int id_user)
		{
			foreach (var item in work_orders)
			{
					try
					{
						string intent = _config["ConfigApp:send_all"];
					}
					catch(Exception e)
					{

					}

				var work_order = await _context.WorkOrder.Where(x => x.id_work_order == item).FirstOrDefaultAsync();
				var work_order_exams = await _context.WorkOrderExam.Where(x => x.id_work_order == work_order.id_work_order &&
				x.id_estatus_exam != (int)EnumStatusExams.cancelado && x.id_estatus_exam == 6).ToListAsync();

				foreach (var exam in work_order_exams) 
				{
					await _examService.UpdateLogs(10, exam.id_work_order_exam, work_order.id_work_order, id_user, exam.id_exam, "N/A", exam.id_exam_method, 0, 0);
				}

				await _examService.updatelogsworkorder(10, work_order.id_work_order, id_user);
			}
		}

		public async Task<List<ResultWorkOrders>> ListNimsFromRangeNim(DataFromRangeNim2 model)
		{
			List<ResultWorkOrders> lista_examenes = new List<ResultWorkOrders>();
			// Collects the ids of orders that have a status-6 exam, were created on the calendar
			// day of date_range_nim, and belong to branch_range_nim. Distinct removes the repeats
			// that come from orders with several such exams.
			var idWorkOrderExams = await _context.WorkOrderExam.Include(woe => woe.workOrder)
				.Where(woe => woe.id_estatus_exam == 6 && woe.workOrder.created_at.Date == model.date_range_nim.Date && woe.workOrder.id_branch == model.branch_range_nim)
				.Select(woe => woe.id_work_order)
				.Distinct()
				.ToListAsync();

			int inicio = model.init_range_nim;
			int final = model.end_range_nim;

			// All matching orders are loaded into memory, because the nim range test below runs in
			// C# rather than in the query.
			var ordenes = await _context.WorkOrder.OrderByDescending(x => x.created_at)
			  .Include(x => x.patient)
			  .Include(x => x.branch).Include(x => x.IncomeType)
			  .Where(x => idWorkOrderExams.Contains(x.id_work_order))
			  .ToListAsync();

			foreach (var item in ordenes)
			{
				int longitud = item.nim.Length;
				// Takes the last four characters of the nim as a number. For example, a nim ending
				// in "0042" gives 42, which passes a range of 1 to 50. A nim shorter than four
				// characters makes Substring throw, and non-digit characters make Convert.ToInt32
				// throw.
				int resultado_contrario = Convert.ToInt32(item.nim.Substring(longitud - 4, 4));


				// Both bounds are inclusive, so with a range of 40 to 42 the values 40, 41 and 42
				// are kept.
				if (resultado_contrario >= inicio && resultado_contrario <= final || resultado_contrario <= final && resultado_contrario >= inicio)
				{
					ResultWorkOrders resultado = new ResultWorkOrders();
					resultado.id_work_order = item.id_work_order;
					resultado.nim = item.nim;
					resultado.date = item.created_at.ToString("dd/MM/yyyy hh:mm tt");
					resultado.patient = item.patient == null ? "" : item.patient.name + " " + item.patient.paternal_surname + " " + item.patient.maternal_surname;
					resultado.branch = item.branch.name;
					// Unlike ListNims, the raw income type name is shown with no company
					// substitution, and company and gender are not filled in.
					resultado.type_income = item.IncomeType.name;
					resultado.check = true;

					lista_examenes.Add(resultado);
				}

			}

			return lista_examenes;
		}
	}
}
