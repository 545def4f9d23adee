/*
 * Loads the active text alerts of an analyte's active age/gender ranges and gives each one a
 * display label. The analyte whose ranges are searched is the referenced analyte when one is set,
 * otherwise the requested one. Ranges, alerts, the exam and the chain of app code methods, app
 * codes, machine models and exam methods are each fetched in one batched query and then matched in
 * memory. The label's shape depends on whether the analyte's exam is simple.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Returns an empty list when no analyte has this id. Example: analyte 5 whose
        /// id_analyte_references is 9 gets alerts for the ranges of analyte 9.
        /// </summary>
        public async Task<List<AnalyteTextAlertViewModel>> GetAnalyteTextAlertsByIdAnalyte(int id_analyte)
        {
            var analito = await _context.Analytes.Include(x => x.AnalyteReference).Where(x => x.id_analyte == id_analyte).FirstOrDefaultAsync();
            var id_busqueda = id_analyte;
            if (analito != null)
            {
                // A referenced analyte supplies the ranges, so id_busqueda replaces the requested
                // id for the range query.
                if (analito.id_analyte_references != null)
                {
                    id_busqueda = (int)analito.id_analyte_references;
                    var id_type_alt = (int)analito.id_type_analyte_alt;
                }
                var analyte_age_gender_ranges = await _context.AnalyteAgeGenderRanges.Where(an => an.id_analyte == id_busqueda && an.is_active == true).ToListAsync();
                var result = new List<AnalyteTextAlertViewModel>();
                // These range ids drive the later Contains filters, which EF Core turns into IN
                // lists in SQL.
                var ids_analyte_age_gender_ranges = analyte_age_gender_ranges.Select(x => x.id_analyte_age_gender_range).ToList();

                // Each alert takes the day bounds of its range; age_gender_range_format stays
                // unset here and is filled in the loop below.
                var anaylyte_text_alerts = await _context.AnalyteTextAlerts
                    .Include(x => x.AnalyteAgeGenderRange)
                    .ThenInclude(x => x.AppCodeMethod)
                    .Where(x => ids_analyte_age_gender_ranges.Contains(x.id_analyte_age_gender_range) && x.is_active == true)
                    .Select(x => new AnalyteTextAlertViewModel
                    {
                        id_analyte_text_alert = (BigInteger?)x.id_analyte_text_alert,
                        id_analyte_age_gender_range = x.id_analyte_age_gender_range,
                        text = x.text,
                        days_from = x.AnalyteAgeGenderRange.days_from,
                        days_to = x.AnalyteAgeGenderRange.days_to
                    })
                    .ToListAsync();
                // The exam comes from the requested analyte's id_exam, not from the referenced
                // analyte.
                var exam = await _context.Exams.Where(x => x.id_exam == analito.id_exam).FirstOrDefaultAsync();
                // This range list is the in-memory lookup used below to find each alert's range
                // and its method ids.
                var analyte_codes = await _context.AnalyteAgeGenderRanges.Where(x => ids_analyte_age_gender_ranges.Contains(x.id_analyte_age_gender_range) && x.is_active == true).ToListAsync();
                var ids_app_code_methods = analyte_codes.Select(x => x.id_app_code_method).ToList();
                var app_code_methods = await _context.AppCodeMethods
                    .Include(x => x.Method)
                    .Where(x => ids_app_code_methods.Contains(x.id_app_code_method)).ToListAsync();
                var ids_app_codes = app_code_methods.Select(x => x.id_app_code).ToList();
                var app_codes = await _context.AppCodes
                    .Where(x => ids_app_codes.Contains(x.id_app_code)).ToListAsync();
                var ids_machine_models = app_codes.Select(x => x.id_machine_model).ToList();
                var machine_model = await _context.MachineModel.Where(x => ids_machine_models.Contains(x.id_machine_model)).ToListAsync();
                var ids_exams_methods = analyte_codes.Select(x => x.id_exam_method).ToList();
                var exams_methods = await _context.ExamMethods.Where(x => ids_exams_methods.Contains(x.id_exam_method)).ToListAsync();
                // Results follow the order of the loaded ranges, with all alerts of one range
                // added together.
                foreach (var aggr in analyte_age_gender_ranges)
                {
                    foreach (var analText in anaylyte_text_alerts.Where(x => x.id_analyte_age_gender_range == aggr.id_analyte_age_gender_range).ToList())
                    {
                        if (analText == null)
                            continue;
                        // For simple exams the label is "method // gender // model(brand)".
                        // Example: method "X", id_gender 1, model "M" of brand "B" gives "X //
                        // Femenino // M(B)".
                        if (exam.is_simple == true)
                        {
                            var rango = analyte_codes.Where(x => x.id_analyte_age_gender_range == analText.id_analyte_age_gender_range && x.is_active == true).FirstOrDefault();
                            var appcodemetodo = app_code_methods.Where(x => x.id_app_code_method == rango.id_app_code_method).FirstOrDefault();
                            var appcode = app_codes.Where(x => x.id_app_code == appcodemetodo.id_app_code).FirstOrDefault();
                            var machinemodel = machine_model.Where(x => x.id_machine_model == appcode.id_machine_model).FirstOrDefault();
                            // Gender maps null to Indistinto, 1 to Femenino and any other value to
                            // Masculino. The machine part is left out when no machine model
                            // matches the app code.
                            var ageGenderRange = $"{appcodemetodo.Method.name} // { (rango.id_gender == null ? "Indistinto" : rango.id_gender == 1 ? "Femenino" : "Masculino" ) }{(machinemodel != null ? $" // { machinemodel.model }({ machinemodel.brand })" : "")}";
                            analText.age_gender_range_format = ageGenderRange;
                            result.Add(analText);
                        }
                        else
                        {
                            // For other exams the label is "name // gender", with no machine part.
                            var rango = analyte_codes.Where(x => x.id_analyte_age_gender_range == analText.id_analyte_age_gender_range && x.is_active == true).FirstOrDefault();
                            var examMethod = exams_methods.Where(x => x.id_exam_method == rango.id_exam_method).FirstOrDefault();
                            var nameEM = "";
                            // With no matching exam method, the name comes from the Method of the
                            // range's app code method instead.
                            if (examMethod == null)
                            {
                                nameEM = app_code_methods.Where(x => x.id_app_code_method == rango.id_app_code_method).FirstOrDefault().Method.name;
                                nameEM = $"{nameEM} // { (rango.id_gender == null ? "Indistinto" : rango.id_gender == 1 ? "Femenino" : "Masculino") }";
                            }
                            else
                            {
                                // An exam method linked to the range takes precedence over the app
                                // code method's name.
                                nameEM = examMethod.name;
                                nameEM = $"{nameEM} // { (rango.id_gender == null ? "Indistinto" : rango.id_gender == 1 ? "Femenino" : "Masculino") }";
                            }
                            analText.age_gender_range_format = nameEM;
                            result.Add(analText);
                        }
                    }
                }
                // Alerts whose range is not among the active ranges of the searched analyte never
                // reach this list.
                return result;
            }
            // Reached only when the analyte lookup returned null.
            return new List<AnalyteTextAlertViewModel>();
        }
    }
}
