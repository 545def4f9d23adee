/*
 * Builds the list of age-and-gender reference ranges for one analyte, either for live
 * configuration or as recorded on one work-order exam analyte result (the historic case). Live
 * lookups first try a Redis entry keyed by the analyte id, and a computed live list is stored
 * there for five minutes. The analyte is loaded, and if it points to another analyte through
 * id_analyte_references, that one's ranges are used instead. Ranges are picked by analyte type,
 * then extra data is loaded in batches and matched to each range in memory to set flags, exam
 * method and machine model text.
 */
using Kernel.Data;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {

        /// <summary>
        /// Passing a non-zero id_work_order_exam_analyte switches to historic mode, which returns
        /// only the single range stored on that work-order row and never reads or writes the cache.
        /// </summary>
        public async Task<IEnumerable<AnalyteAgeGenderRangeViewModel>> ListAnalyteAgeGenderRangeFromAnalyte(int id_analyte, int id_work_order_exam_analyte = 0)
        {
            // Caching needs both a non-empty "RedisCache" connection string and an injected
            // multiplexer; if either is missing, every call goes to the database.
            var useRedis = !String.IsNullOrEmpty(_config.GetConnectionString("RedisCache")) && _redis != null;
            IDatabase cache = null;
            if (useRedis)
                cache = _redis.GetDatabase();

            // Starts as an empty instance rather than null, so the null check further down only
            // fires when a FirstOrDefaultAsync lookup finds no analyte.
            Analyte analyte = new Analyte();
            var work_order_exam_analyte = new WorkOrderExamAnalyte();
            bool is_historic = false;
            if (id_work_order_exam_analyte != 0)
            {
                try
                {
                    // If FindAsync returns null, reading its id_analyte throws, and the catch
                    // below handles it.
                    work_order_exam_analyte = await _context.WorkOrderExamAnalyte.FindAsync(id_work_order_exam_analyte);

                    analyte = await _context.Analytes.Include(x => x.Exam)
                        .Where(x => x.id_analyte == work_order_exam_analyte.id_analyte)
                        .FirstOrDefaultAsync();

                    is_historic = true;
                }
                catch (Exception)
                {
                    // Any exception in this block leaves historic mode off, so the rest of the
                    // method takes the live paths with whatever analyte value was set before the
                    // failure.
                    is_historic = false;
                }
            }
            else
            {
                if (useRedis)
                {
                    // Cache key is built from the id passed in, matching the key written at the
                    // end of the method.
                    var cachedRanges = (string)cache.StringGet("AnalyteAgeGenderRangesFromAnalyte-" + id_analyte);
                    if (!string.IsNullOrEmpty(cachedRanges))
                    {
                        // A cached list is returned as stored, with no further database reads or
                        // filtering.
                        return JsonConvert.DeserializeObject<List<AnalyteAgeGenderRangeViewModel>>(cachedRanges);
                    }
                }

                analyte = await _context.Analytes.Include(x => x.Exam)
                    .Where(x => x.id_analyte == id_analyte)
                    .FirstOrDefaultAsync();

                is_historic = false;
            }


            // With no analyte found, the fallback returns ranges whose id_analyte_number is 0,
            // with id_method 0 and each flag set by a separate count subquery.
            if (analyte == null)
                return await _context.AnalyteAgeGenderRanges
                   .Where(x => x.id_analyte_number == 0)
                   .Select(x => new AnalyteAgeGenderRangeViewModel
                   {
                       id_analyte_age_gender_range = x.id_analyte_age_gender_range,
                       id_exam_method = (int)x.id_exam_method,
                       id_app_code_method = x.id_app_code_method,
                       id_method = 0,
                       id_gender = x.id_gender,
                       days_from = x.days_from,
                       days_to = x.days_to,
                       reference_values = (_context.AnalyteNumberAlerts
                                                .Where(a => a.id_analyte_age_gender_range == x.id_analyte_age_gender_range)
                                                .ToList().Count() > 0 ? true : false),
                       precoded_text = (_context.AnalyteNumberCustomValues
                                                .Where(a => a.id_analyte_age_gender_range == x.id_analyte_age_gender_range)
                                                .ToList().Count() > 0 ? true : false),
                       text_reference_values = (_context.AnalyteTextAlerts
                                                .Where(a => a.id_analyte_age_gender_range == x.id_analyte_age_gender_range)
                                                .ToList().Count() > 0 ? true : false),
                       machine_model = "",
                   }).ToListAsync();
           
            // In historic mode the analyte comes from the work-order row, so its own id wins over
            // the id_analyte argument.
            var id_busqueda = is_historic ? analyte.id_analyte : id_analyte;

            // Redirects to the referenced analyte: for example, analyte 10 referencing 42 loads
            // analyte 42 and lists its ranges, while the cache key still uses 10.
            if (analyte.id_analyte_references != null)
            {
                id_busqueda = analyte.id_analyte_references.Value;

                analyte = await _context.Analytes.Include(x => x.Exam)
                    .Where(x => x.id_analyte == id_busqueda)
                    .FirstOrDefaultAsync();
            }

            var lstaagr = new List<AnalyteAgeGenderRangeViewModel>();

            // Type 1 analytes link ranges directly by id_analyte; other types are resolved through
            // their AnalyteNumber row.
            if (analyte.id_type_analyte == 1)
            {
                // The live path keeps only active ranges; id_method comes from the app-code method
                // for simple exams and from the exam method otherwise.
                if (!is_historic)
                {
                    lstaagr = await _context.AnalyteAgeGenderRanges.Include(x => x.ExamMethod).Include(x => x.AppCodeMethod)
                    .Where(x => x.id_analyte == id_busqueda &&
                                x.is_active == true)
                    .Select(x => new AnalyteAgeGenderRangeViewModel
                    {
                        id_analyte_age_gender_range = x.id_analyte_age_gender_range,
                        id_exam_method = (int)x.id_exam_method,
                        id_app_code_method = x.id_app_code_method,
                        id_method = (analyte.Exam.is_simple == true) ? x.AppCodeMethod.id_method : (int)x.ExamMethod.id_method,
                        id_gender = x.id_gender,
                        days_from = x.days_from,
                        days_to = x.days_to
                    })
                    .ToListAsync();
                }
                else
                {
                    // Historic lookup matches the one range id saved on the work-order row and
                    // does not filter on is_active.
                    lstaagr = await _context.AnalyteAgeGenderRanges.Include(x => x.ExamMethod).Include(x => x.AppCodeMethod)
                    .Where(x => x.id_analyte_age_gender_range == work_order_exam_analyte.id_analyte_age_gender_range)
                    .Select(x => new AnalyteAgeGenderRangeViewModel
                    {
                        id_analyte_age_gender_range = x.id_analyte_age_gender_range,
                        id_exam_method = (int)x.id_exam_method,
                        id_app_code_method = x.id_app_code_method,
                        id_method = (analyte.Exam.is_simple == true) ? x.AppCodeMethod.id_method : (int)x.ExamMethod.id_method,
                        id_gender = x.id_gender,
                        days_from = x.days_from,
                        days_to = x.days_to
                    })
                    .ToListAsync();
                }
            }
            else
            {
                // Takes the first AnalyteNumber of the analyte; when none exists the id is 0.
                var id_analyte_number = await _context.AnalyteNumbers
                    .Where(x => x.id_analyte == id_busqueda)
                    .Select(x => x.id_analyte_number)
                    .FirstOrDefaultAsync();

                if (!is_historic)
                {
                    if (analyte != null)
                    {
                        // Type 6 analytes match ranges by id_analyte, while other non-type-1
                        // analytes match by their AnalyteNumber id.
                        lstaagr = await _context.AnalyteAgeGenderRanges.Include(x => x.ExamMethod).Include(x => x.AppCodeMethod)
                        .Where(x => ((analyte.id_type_analyte == 6) ? x.id_analyte == id_busqueda : x.id_analyte_number == id_analyte_number) &&
                                    x.is_active == true)
                        .Select(x => new AnalyteAgeGenderRangeViewModel
                        {
                            id_analyte_age_gender_range = x.id_analyte_age_gender_range,
                            id_exam_method = (int)x.id_exam_method,
                            id_app_code_method = x.id_app_code_method,
                            id_method = (analyte.Exam.is_simple == true) ? x.AppCodeMethod.id_method : (int)x.ExamMethod.id_method,
                            id_gender = x.id_gender,
                            days_from = x.days_from,
                            days_to = x.days_to
                        })
                        .ToListAsync();
                    }
                }
                else
                {
                    // Historic rows are loaded as entities and mapped one by one, with one method
                    // query per row.
                    var lstaagrdb = await _context.AnalyteAgeGenderRanges
                                    .Where(x => x.id_analyte_age_gender_range == work_order_exam_analyte.id_analyte_age_gender_range).ToListAsync();

                    foreach (var dato_aux in lstaagrdb)
                    {
                        var app_code = new AppCodeMethod();
                        var exam_method = new ExamMethod();
                        // Only one of the two method lookups runs, chosen by whether the exam is
                        // simple; the other variable keeps its empty default.
                        if (analyte.Exam.is_simple == true)
                        {
                            app_code = await _context.AppCodeMethods.Where(x => x.id_app_code_method == dato_aux.id_app_code_method).FirstOrDefaultAsync();
                        }
                        else
                        {
                            exam_method = await _context.ExamMethods.Where(x => x.id_exam_method == dato_aux.id_exam_method).FirstOrDefaultAsync();
                        }

                        var eaagra = new AnalyteAgeGenderRangeViewModel()
                        {
                            id_analyte_age_gender_range = dato_aux.id_analyte_age_gender_range,
                            id_exam_method = dato_aux.id_exam_method.Value,
                            id_app_code_method = dato_aux.id_app_code_method,
                            id_method = (analyte.Exam.is_simple == true) ? app_code.id_method : exam_method.id_method.Value,
                            id_gender = dato_aux.id_gender,
                            days_from = dato_aux.days_from,
                            days_to = dato_aux.days_to,
                        };

                        lstaagr.Add(eaagra);
                    }
                }
            }

            // Receives the ranges that pass the per-item checks below; this is the list returned
            // and cached.
            var lstaagrt = new List<AnalyteAgeGenderRangeViewModel>();

            // Every batch query below is restricted to these distinct range ids, so the loop can
            // match data in memory instead of querying per range.
            var ids_analyte_age_gender_ranges = lstaagr.Select(x => x.id_analyte_age_gender_range)
                .Distinct().ToList();

            // Reloads the range entities with their AnalyteNumber and its Analyte, which supply
            // the exam ids and method ids used below.
            var lstaagrdb2 = await _context.AnalyteAgeGenderRanges
                .Include(x => x.AnalyteNumber)
                .ThenInclude(x => x.Analyte)
                .Where(x => ids_analyte_age_gender_ranges.Contains(x.id_analyte_age_gender_range)).ToListAsync();

            var all_refrences = await _context.AnalyteNumberAlerts
                .Where(a => ids_analyte_age_gender_ranges.Contains(a.id_analyte_age_gender_range)).ToListAsync();

            var all_custom_values = await _context.AnalyteNumberCustomValues
                .Where(a => ids_analyte_age_gender_ranges.Contains(a.id_analyte_age_gender_range)).ToListAsync();

            // Text alerts are filtered on is_active only in live mode; in historic mode the extra
            // condition is always true, so inactive alerts also count.
            var all_text_refrences = await _context.AnalyteTextAlerts
                .Where(a => ids_analyte_age_gender_ranges.Contains(a.id_analyte_age_gender_range) && 
                    ((is_historic == true) ? true == true : a.is_active == true)).ToListAsync();

            var ids_app_codes_methods = lstaagrdb2
                .Select(x => x.id_app_code_method)
                .Distinct().ToList();

            var all_app_codes_methods = await _context.AppCodeMethods
                .Where(x => ids_app_codes_methods.Contains(x.id_app_code_method)).ToListAsync();

            // Exam ids come only from ranges linked through an AnalyteNumber with a loaded
            // Analyte; ranges without one add no exam.
            var ids_exams = lstaagrdb2.Where(x => x.AnalyteNumber != null && x.AnalyteNumber.Analyte != null)
                .Select(x => x.AnalyteNumber.Analyte.id_exam).ToList();

            var all_exams = await _context.Exams
                .Where(x => ids_exams.Contains(x.id_exam)).ToListAsync();

            var ids_exams_methods = lstaagrdb2.Select(x => x.id_exam_method)
                .ToList();

            // Loads every method of the current analyte's exam as well as the methods named on the
            // ranges, so a simple exam can be matched by app-code method below.
            var all_exams_methods = await _context.ExamMethods
                .Where(x => x.id_exam == analyte.id_exam || ids_exams_methods.Contains(x.id_exam_method)).ToListAsync();

            var ids_app_codes = all_app_codes_methods.Select(x => x.id_app_code).ToList();

            // Machine models are included here because the loop builds the display text from them.
            var all_app_codes = await _context.AppCodes.Include(x=>x.MachineModel)
                .Where(x => ids_app_codes.Contains(x.id_app_code)).ToListAsync();

            // Each flag is true when at least one matching row exists in the batch-loaded lists.
            foreach (var item in lstaagr)
            {
                var aagr = new AnalyteAgeGenderRange();
                List<AnalyteNumberAlert> r = new List<AnalyteNumberAlert>();
                if (!is_historic)
                {
                    aagr = lstaagrdb2.Where(x => x.id_analyte_age_gender_range == item.id_analyte_age_gender_range)
                    .FirstOrDefault();

                    r = all_refrences
                    .Where(a => a.id_analyte_age_gender_range == item.id_analyte_age_gender_range)
                    .ToList();
                }
                else
                {
                    aagr = lstaagrdb2.Where(x => x.id_analyte_age_gender_range == item.id_analyte_age_gender_range)
                    .FirstOrDefault();

                    r = all_refrences
                    .Where(a => a.id_analyte_age_gender_range == item.id_analyte_age_gender_range)
                    .ToList();
                }

                // Example: two alerts for range 7 give reference_values true for that range; none
                // gives false.
                item.reference_values = (r.Count() > 0) ? true : false;

                var cv = all_custom_values
                    .Where(a => a.id_analyte_age_gender_range == item.id_analyte_age_gender_range)
                    .ToList();

                item.precoded_text = (cv.Count() > 0) ? true : false;

                var rt = all_text_refrences
                    .Where(a => a.id_analyte_age_gender_range == item.id_analyte_age_gender_range)
                    .ToList();

                item.text_reference_values = (rt.Count() > 0) ? true : false;

                // Checked on the analyte held now, which after a redirect is the referenced
                // analyte; every item on this path is kept and gets its id_exam_method from the
                // exam found in all_exams.
                if (analyte.id_analyte_references != null)
                {
                    var exam = all_exams.Where(x => x.id_exam == analyte.Exam.id_exam)
                        .FirstOrDefault();
                    var exam_method = new ExamMethod();
                    // For simple exams the exam method is found indirectly: the range's app-code
                    // method id is matched against methods of the same exam.
                    if (exam.is_simple)
                    {
                        var app_code = all_app_codes_methods
                        .Where(x => x.id_app_code_method == aagr.id_app_code_method)
                        .FirstOrDefault();

                        exam_method = all_exams_methods
                        .Where(x => x.id_exam == exam.id_exam &&
                               x.id_app_code_method == app_code.id_app_code_method)
                        .FirstOrDefault();
                    }
                    else
                    {
                        exam_method = all_exams_methods
                        .Where(x => x.id_exam_method == aagr.id_exam_method)
                        .FirstOrDefault();
                    }
                    // Overwrites the method id taken from the range with the one resolved for the
                    // current exam.
                    item.id_exam_method = exam_method.id_exam_method;

                    lstaagrt.Add(item);
                }
                else
                {
                    // For simple exams the range's app code decides whether it is kept and what
                    // machine text it shows.
                    if (analyte.Exam.is_simple)
                    {
                        var app_code = all_app_codes_methods
                        .Where(x => x.id_app_code_method == aagr.id_app_code_method)
                        .FirstOrDefault();

                        var model = all_app_codes.Where(x => x.id_app_code == app_code.id_app_code).FirstOrDefault();

                        // A range whose app code has a machine model is kept only when that
                        // model's status is true; with no model it is kept with no machine text.
                        if(model.MachineModel != null)
                        {
                            if(model.MachineModel.status == true)
                            {
                                // Example: model "M1" and brand "B1" give the text "M1 ( B1 )".
                                item.machine_model = model.MachineModel != null ? model.MachineModel.model + " ( " + model.MachineModel.brand + " )" : "";
                                lstaagrt.Add(item);
                            }
                        }
                        else
                        {
                            lstaagrt.Add(item);
                        }
                    }
                    else
                    {
                        // Non-simple exams carry no machine model, so the text is empty and the
                        // range is always kept.
                        item.machine_model = "";
                        lstaagrt.Add(item);
                    }
                }
            }

            // Only live results are cached, with a five-minute expiry, so configuration changes
            // show up after at most that long.
            if(useRedis && id_work_order_exam_analyte == 0)
            {
                cache.StringSet("AnalyteAgeGenderRangesFromAnalyte-" + id_analyte, JsonConvert.SerializeObject(lstaagrt), TimeSpan.FromMinutes(5));
            }

            // May be empty when no range matches or every simple-exam range points to an inactive
            // machine model.
            return lstaagrt;
        }
    }
}
