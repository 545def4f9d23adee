/*
 * Loads an analyte's reference-range configuration through the EF Core context and shapes it into
 * view models for display. Number alerts and age/gender ranges can run in historic mode, where a
 * work-order exam analyte id narrows the result to the range (and, for alerts, the alert) recorded
 * on that order instead of all active rows. Each method first follows id_analyte_references, so an
 * analyte that references another reads the configuration of the one it points to. For exams
 * flagged is_simple, rows are labelled with the app-code method's name and, where found, the
 * machine model; for other exams the exam method's name is preferred and the app-code method is
 * the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Data;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Passing 0 for id_work_order_exam_analyte selects the current active configuration; any
        /// other value switches to historic mode. Each returned row carries the six numeric
        /// thresholds of one age/gender range plus a text label.
        /// </summary>
        public async Task<List<AnalyteNumberAlertViewModel>> GetAnalyteNumberAlerts(int id_analyte, int id_work_order_exam_analyte = 0)
        {
            // Both branches below overwrite this, but if the historic lookup throws before
            // reassigning, this first lookup is what analito keeps.
            var analito = await _context.Analytes.FindAsync(id_analyte);
            bool is_historic = false;

            WorkOrderExamAnalyte work_order_exam_analyte = new WorkOrderExamAnalyte();
            if (id_work_order_exam_analyte == 0)
            {
                // Reloaded with the Exam navigation included for the non-historic case.
                analito = await _context.Analytes.Include(x => x.Exam).Where(x => x.id_analyte == id_analyte).FirstOrDefaultAsync();
                is_historic = false;
            }
            else
            {
                // If the work-order row is not found, reading its id_analyte throws; the catch
                // then leaves the method in non-historic mode with the analyte from the first
                // lookup.
                try
                {
                    work_order_exam_analyte = await _context.WorkOrderExamAnalyte.FindAsync(id_work_order_exam_analyte);
                    analito = await _context.Analytes.FindAsync(work_order_exam_analyte.id_analyte);
                    // Historic mode is only set once both lookups have succeeded.
                    is_historic = true;
                }
                catch (Exception e)
                {
                    is_historic = false;
                }
            }



            // No analyte found gives an empty list, not an error.
            if (analito == null)
            {
                return new List<AnalyteNumberAlertViewModel>();
            }

            // The search id starts from the id_analyte parameter even in historic mode, and only
            // one level of reference is followed: if analyte 10 references 4, ranges are searched
            // under 4, whatever 4 itself references.
            int id_busqueda = id_analyte;
            if (analito.id_analyte_references != null)
            {
                id_busqueda = analito.id_analyte_references.Value;
                // The referenced analyte replaces analito, so its id_type_analyte and id_exam
                // drive the choices below.
                analito = await _context.Analytes.FindAsync(id_busqueda);
            }

            List<AnalyteAgeGenderRange> analyte_age_gender_ranges = new List<AnalyteAgeGenderRange>();

            // For types 1 and 6 ranges hang directly off the analyte id; for any other type they
            // are reached through the analyte's AnalyteNumbers row.
            if (analito.id_type_analyte == 1 || analito.id_type_analyte == 6)
            {
                if (is_historic)
                {
                    // Historic mode takes only the range stored on the work order, whether or not
                    // it is still active.
                    analyte_age_gender_ranges = _context.AnalyteAgeGenderRanges
                       .Where(an => an.id_analyte_age_gender_range == work_order_exam_analyte.id_analyte_age_gender_range)
                       .ToList();
                }
                else
                {
                    analyte_age_gender_ranges = _context.AnalyteAgeGenderRanges
                        .Where(an => an.id_analyte == id_busqueda && an.is_active == true)
                        .ToList();
                }
            }
            else
            {
                if (is_historic)
                {
                    analyte_age_gender_ranges = _context.AnalyteAgeGenderRanges
                       .Where(an => an.id_analyte_age_gender_range == work_order_exam_analyte.id_analyte_age_gender_range)
                       .ToList();
                }
                else
                {
                    // Only the first AnalyteNumbers row is used; if there is none, FirstOrDefault
                    // yields 0 and only ranges whose id_analyte_number is 0 would match.
                    var id_analyte_number = _context.AnalyteNumbers.Where(an => an.id_analyte == id_busqueda).Select(x => x.id_analyte_number).FirstOrDefault();
                    analyte_age_gender_ranges = _context.AnalyteAgeGenderRanges
                        .Where(an => an.id_analyte_number == id_analyte_number && an.is_active == true)
                        .ToList();
                }

            }



            var lista = new List<AnalyteNumberAlertViewModel>();

            // Distinct ids feed the Contains filters below, which EF translates to an IN list.
            var ids_analyte_age_gender_ranges = analyte_age_gender_ranges.Select(x => x.id_analyte_age_gender_range).Distinct().ToList();

            // Outside historic mode only active alerts are kept; in historic mode is_active is
            // ignored but only the alert id recorded on the work order matches. days_from and
            // days_to are copied from the linked range.
            var objs = await _context.AnalyteNumberAlerts
                .Include(x => x.AnalyteAgeGenderRange)
                .Include(x => x.AnalyteAgeGenderRange).ThenInclude(x => x.AppCodeMethod)
                .Where(x => ids_analyte_age_gender_ranges.Contains(x.id_analyte_age_gender_range) && (is_historic ? true : x.is_active == true) && (is_historic ? x.id_analyte_number_alert == work_order_exam_analyte.id_analyte_number_alert : true))
                .Select(x => new AnalyteNumberAlertViewModel
                {
                    id_analyte_number_alert = x.id_analyte_number_alert,
                    id_analyte_age_gender_range = x.id_analyte_age_gender_range,
                    low_alert = x.low_alert,
                    low = x.low,
                    normal_min = x.normal_min,
                    normal_max = x.normal_max,
                    high = x.high,
                    high_alert = x.high_alert,
                    days_from = (int)x.AnalyteAgeGenderRange.days_from,
                    days_to = (int)x.AnalyteAgeGenderRange.days_to
                })
                .ToListAsync();


            // The exam of the resolved analyte decides which labelling branch runs below.
            var exam = await _context.Exams.Where(x => x.id_exam == analito.id_exam).FirstOrDefaultAsync();

            // The ranges are read again with the same active/historic filter to get their method,
            // exam-method and gender ids.
            var rangos = await _context.AnalyteAgeGenderRanges.Where(x => ids_analyte_age_gender_ranges.Contains(x.id_analyte_age_gender_range) && (is_historic ? true : x.is_active == true)).ToListAsync();

            // The lookups below load app-code methods, their app codes, machine models and exam
            // methods in a handful of batched queries, so the loops only search in memory.
            var ids_app_code_methods = rangos
                .Select(x => x.id_app_code_method)
                .ToList();

            var appcodemetodos = await _context.AppCodeMethods.Include(x => x.Method)
                .Where(x => ids_app_code_methods.Contains(x.id_app_code_method))
                .ToListAsync();


            var ids_app_codes = appcodemetodos.Select(x => x.id_app_code).ToList();
            var appcodes = await _context.AppCodes
                    .Where(x => ids_app_codes.Contains(x.id_app_code))
                    .ToListAsync();

            var ids_machine_models = appcodes.Select(x => x.id_machine_model).ToList();
            var machines_models = await _context.MachineModel
                    .Where(x => ids_machine_models.Contains(x.id_machine_model))
                    .ToListAsync();

            var ids_exam_methods = rangos
                .Select(r => r.id_exam_method)
                .ToList();

            var exam_methods = await _context.ExamMethods
            .Where(x => ids_exam_methods.Contains(x.id_exam_method))
            .ToListAsync();

            if (exam.is_simple)
            {
                // Output order follows the range list, and only the first alert found per range is
                // used, so a range with several alerts yields one row.
                foreach (var aggr in analyte_age_gender_ranges)
                {
                    var obj = objs.Where(x => x.id_analyte_age_gender_range == aggr.id_analyte_age_gender_range).FirstOrDefault();
                    if (obj != null)
                    {
                        var rango = rangos.Where(x =>
                            x.id_analyte_age_gender_range == obj.id_analyte_age_gender_range
                            && (is_historic ? true : x.is_active == true)).FirstOrDefault();

                        var appcodemetodo = appcodemetodos.Where(x => x.id_app_code_method == rango.id_app_code_method).FirstOrDefault();

                        var appcode = appcodes.Where(x => x.id_app_code == appcodemetodo.id_app_code).FirstOrDefault();

                        var machinemodel = machines_models.Where(x => x.id_machine_model == appcode.id_machine_model).FirstOrDefault();

                        // Label example: method "X", id_gender 1 and model "M1" of brand "B" give
                        // "X // Femenino // M1(B)"; null gender gives "Indistinto" and any other
                        // non-null value "Masculino". Without a machine model the last part is
                        // omitted.
                        obj.age_gender_range_format = appcodemetodo.Method.name + " // " + (rango.id_gender != null ? (rango.id_gender == 1 ? "Femenino" : "Masculino") : "Indistinto") + (machinemodel != null ? " // " + machinemodel.model + "(" + machinemodel.brand + ")" : "");
                        // A row tied to a machine model is kept only when that model's status is
                        // true; rows with no machine model are always kept.
                        if (machinemodel != null)
                        {
                            if (machinemodel.status)
                            {
                                lista.Add(obj);
                            }
                        }
                        else
                        {
                            lista.Add(obj);
                        }
                    }
                }
            }
            else
            {
                // Same pairing of ranges and alerts as the simple branch, but with different
                // labelling and no machine-status filter.
                foreach (var aggr in analyte_age_gender_ranges)
                {
                    var obj = objs.Where(x => x.id_analyte_age_gender_range == aggr.id_analyte_age_gender_range).FirstOrDefault();
                    if (obj != null)
                    {
                        var rango = rangos.Where(x =>
                            x.id_analyte_age_gender_range == obj.id_analyte_age_gender_range
                            && (is_historic ? true : x.is_active == true)).FirstOrDefault();

                        // The exam method linked to the range is preferred for the label; the
                        // app-code method is the fallback.
                        var metodo = exam_methods.Where(x => x.id_exam_method == rango.id_exam_method).FirstOrDefault();

                        string nombre = "";
                        if (metodo == null)
                        {
                            //Carga de la lista no simple
                            var appcodemetodo = appcodemetodos.Where(x => x.id_app_code_method == rango.id_app_code_method).FirstOrDefault();

                            if (appcodemetodo != null)
                            {
                                nombre = appcodemetodo.Method.name + " // " + (rango.id_gender != null ? (rango.id_gender == 1 ? "Femenino" : "Masculino") : "Indistinto");
                            }
                        }
                        else
                        {
                            // Label example: exam method "Y" with null gender gives "Y //
                            // Indistinto".
                            nombre = metodo.name + " // " + (rango.id_gender != null ? (rango.id_gender == 1 ? "Femenino" : "Masculino") : "Indistinto");
                        }

                        obj.age_gender_range_format = nombre;
                        // The row is added even when neither method was found, in which case its
                        // label is empty.
                        lista.Add(obj);

                    }
                }
            }


            return lista;
        }


        /// <summary>
        /// Has no historic mode and applies no is_active filter; each row pairs a text alert with
        /// the value of the option it belongs to.
        /// </summary>
        public async Task<List<AnalyteTextAlertViewModel>> GetAnalyteTextAlerts(int id_analyte)
        {
            var analito = await _context.Analytes.FindAsync(id_analyte);
            if (analito == null)
            {
                return new List<AnalyteTextAlertViewModel>();
            }

            int id_busqueda = id_analyte;
            if (analito.id_analyte_references != null)
            {
                id_busqueda = analito.id_analyte_references.Value;
                analito = await _context.Analytes.FindAsync(id_busqueda);
            }

            // Options of the resolved analyte, read without change tracking since they are only
            // read.
            var analyte_options = await _context.AnalyteOptions.AsNoTracking().Where(an => an.id_analyte == id_busqueda).ToListAsync();


            var lista = new List<AnalyteTextAlertViewModel>();

            // Alerts are found through their age/gender range's analyte id, and the option id is
            // taken through the AnalyteOption navigation.
            var objs = await _context.AnalyteTextAlerts.AsNoTracking()
                .Where(x => x.AnalyteAgeGenderRange.id_analyte == id_busqueda)
                .Select(x => new AnalyteTextAlertViewModel
                {
                    id_analyte_text_alert = x.id_analyte_text_alert,
                    id_analyte_option = x.AnalyteOption.id_analyte_option,
                    text = x.text
                })
                .ToListAsync();

            // Output order follows the options; an option with no alert is skipped, and an option
            // with several alerts contributes only the first.
            foreach (var option in analyte_options)
            {
                var obj = objs.Where(x => x.id_analyte_option == option.id_analyte_option).FirstOrDefault();
                if (obj != null)
                {
                    // The option's value is copied onto the alert row, which is how the text gets
                    // its option value.
                    obj.value = option.value;
                    lista.Add(obj);
                }
            }

            return lista;
        }

        /// <summary>
        /// Returns one row per age/gender range with flags telling whether number alerts, custom
        /// values or text alerts exist for it, plus a label. Passing 0 for the second argument
        /// selects the current configuration.
        /// </summary>
        public async Task<List<AnalyteAgeGenderRangeViewModel>> GetAnalyteAgeGenderRangesFromAnalyte(int id_analyte, int id_work_order_exam_analyte = 0)
        {
            var analito = await _context.Analytes.FindAsync(id_analyte);
            bool is_historic = false;

            WorkOrderExamAnalyte work_order_exam_analyte = new WorkOrderExamAnalyte();
            if (id_work_order_exam_analyte == 0)
            {
                analito = await _context.Analytes.FindAsync(id_analyte);
                is_historic = false;
            }
            else
            {
                try
                {
                    work_order_exam_analyte = await _context.WorkOrderExamAnalyte.FindAsync(id_work_order_exam_analyte);
                    // As in GetAnalyteNumberAlerts, a missing work-order row throws here and the
                    // catch falls back to non-historic mode.
                    analito = await _context.Analytes.FindAsync(work_order_exam_analyte.id_analyte);
                    is_historic = true;
                }
                catch (Exception e)
                {
                    is_historic = false;
                }
            }



            if (analito == null)
            {
                return new List<AnalyteAgeGenderRangeViewModel>();
            }

            // The search id starts from the parameter, and only one reference level is followed.
            int id_busqueda = id_analyte;
            if (analito.id_analyte_references != null)
            {
                id_busqueda = analito.id_analyte_references.Value;
                analito = await _context.Analytes.FindAsync(id_busqueda);
            }

            var exam = await _context.Exams.Where(x => x.id_exam == analito.id_exam).FirstOrDefaultAsync();

            var lista = new List<AnalyteAgeGenderRangeViewModel>();
            // Outside historic mode this list includes inactive ranges too; those are absent from
            // objs and are skipped by the continue in the loops.
            var ids_analyte_age_gender_ranges = await _context.AnalyteAgeGenderRanges
                        .Where(x => (is_historic ? x.id_analyte_age_gender_range == work_order_exam_analyte.id_analyte_age_gender_range : x.id_analyte == id_busqueda))
                        .Select(x => x.id_analyte_age_gender_range)
                        .Distinct()
                        .ToListAsync();

            List<AnalyteAgeGenderRangeViewModel> objs;

            if (exam.is_simple)
            {

                // The three flags are computed as EXISTS subqueries in the same SQL statement;
                // only the text flag respects is_active, and only outside historic mode. status is
                // always false here.
                objs = await _context.AnalyteAgeGenderRanges
                    .Where(x => (is_historic ? x.id_analyte_age_gender_range == work_order_exam_analyte.id_analyte_age_gender_range : true) && (!is_historic ? x.id_analyte == id_busqueda : true) && (!is_historic ? x.is_active == true : true))
                    .Select(x => new AnalyteAgeGenderRangeViewModel
                    {
                        id_analyte_age_gender_range = x.id_analyte_age_gender_range,
                        status = false,
                        days_from = x.days_from,
                        days_to = x.days_to,
                        id_app_code_method = x.id_app_code_method,
                        id_method = x.AppCodeMethod.id_method,
                        id_gender = x.id_gender,
                        reference_values = _context.AnalyteNumberAlerts.Any(a => a.id_analyte_age_gender_range == x.id_analyte_age_gender_range),
                        precoded_text = _context.AnalyteNumberCustomValues.Any(a => a.id_analyte_age_gender_range == x.id_analyte_age_gender_range),
                        text_reference_values = _context.AnalyteTextAlerts.Any(a => a.id_analyte_age_gender_range == x.id_analyte_age_gender_range && (is_historic ? true : a.is_active == true))
                    })
                    .ToListAsync();

                foreach (var id in ids_analyte_age_gender_ranges)
                {
                    var obj = objs.Where(x => x.id_analyte_age_gender_range == id).FirstOrDefault();
                    if (obj == null)
                    {
                        continue;
                    }

                    // These are three queries per range. Label example: method "X", model "M1" of
                    // brand "B", days 0 to 30 give "X // M1(B) ~ 0  días - 30  días", the double
                    // space coming from the two joined spaces; a value of exactly 1 uses the
                    // singular "día".
                    var appcodemetodo = await _context.AppCodeMethods.Include(x => x.Method).Where(x => x.id_app_code_method == obj.id_app_code_method).FirstOrDefaultAsync();
                    var appcode = await _context.AppCodes.Where(x => x.id_app_code == appcodemetodo.id_app_code).FirstOrDefaultAsync();
                    var machinemodel = await _context.MachineModel.Where(x => x.id_machine_model == appcode.id_machine_model).FirstOrDefaultAsync();

                    obj.format_age_gender_range = appcodemetodo.Method.name + " // " + (machinemodel != null ? machinemodel.model + "(" + machinemodel.brand + ") ~ " : "") + obj.days_from + " " + (obj.days_from != 1 ? " días" : " día") + " - " + obj.days_to + " " + (obj.days_to != 1 ? " días" : " día");
                }

            }
            else
            {
                // Unlike the simple branch, this also fills id_exam_method and takes id_method
                // from the exam method, with 0 when either is null.
                objs = await _context.AnalyteAgeGenderRanges
                    .Where(x => (is_historic ? x.id_analyte_age_gender_range == work_order_exam_analyte.id_analyte_age_gender_range : true) && (!is_historic ? x.id_analyte == id_busqueda : true) && (!is_historic ? x.is_active == true : true))
                    .Select(x => new AnalyteAgeGenderRangeViewModel
                    {
                        id_analyte_age_gender_range = x.id_analyte_age_gender_range,
                        status = false,
                        days_from = x.days_from,
                        days_to = x.days_to,
                        id_app_code_method = x.id_app_code_method,
                        id_exam_method = x.id_exam_method ?? 0,
                        id_method = x.ExamMethod.id_method ?? 0,
                        id_gender = x.id_gender,
                        reference_values = _context.AnalyteNumberAlerts.Any(a => a.id_analyte_age_gender_range == x.id_analyte_age_gender_range),
                        precoded_text = _context.AnalyteNumberCustomValues.Any(a => a.id_analyte_age_gender_range == x.id_analyte_age_gender_range),
                        text_reference_values = _context.AnalyteTextAlerts.Any(a => a.id_analyte_age_gender_range == x.id_analyte_age_gender_range && (is_historic ? true : a.is_active == true))
                    })
                    .ToListAsync();

                foreach (var id in ids_analyte_age_gender_ranges)
                {
                    var obj = objs.Where(x => x.id_analyte_age_gender_range == id).FirstOrDefault();
                    if (obj == null)
                    {
                        continue;
                    }


                    // A stored id_exam_method of 0 stands for no exam method, and the app-code
                    // method is then used instead.
                    var metodo = await _context.ExamMethods.Where(x => x.id_exam_method == obj.id_exam_method).FirstOrDefaultAsync();

                    string nombre = "";
                    if (metodo == null)
                    {
                        //Carga de la lista no simple
                        var appcodemetodo = await _context.AppCodeMethods.Include(x => x.Method).Where(x => x.id_app_code_method == obj.id_app_code_method).FirstOrDefaultAsync();

                        if (appcodemetodo != null)
                        {
                            nombre = appcodemetodo.Method.name;
                        }
                    }
                    else
                    {
                        nombre = metodo.name;
                    }

                    // In this branch the label is only the method name, without gender or day
                    // span, and stays empty when no method is found.
                    obj.format_age_gender_range = nombre;

                }
            }

            // The loops set labels on the objs instances in place, so the list is returned in
            // query order.
            return objs;
        }
    }
}
