/*
 * Checks whether an exam has the related configuration it needs before release, and reports each
 * gap as a flag on a ValidReleaseExamModel. The method loads the exam with its section. It then
 * queries the related tables one at a time through the shared _context and sets a flag to true
 * when a required record is missing. Imaging exams without analyte configuration are checked only
 * for projections. Other exams go through the transport, method, analyte and reference-value
 * checks. Production cost and indications are checked for every exam.
 */
using System.Linq.Expressions;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utils;
using Kernel.Entities.Configuration;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using System;
using System.Net.Mail;
using Kernel.Domain.DTO;
using ClosedXML.Excel;
using Kernel.Entities.Security;
using Newtonsoft.Json.Linq;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        
        /// <summary>
        /// A true flag marks a missing or incomplete item. Each query is awaited in turn on the
        /// same context, so the lookups run one after another. Throws KeyNotFoundException when no
        /// exam matches id_exam.
        /// </summary>
        public async Task<ValidReleaseExamModel> ValidReleaseExam(int id_exam)
        {
            var response = new ValidReleaseExamModel();

            // Include loads the section so is_imagenology can be read without a second query. A
            // missing section does not throw; it only makes isImagenology false.
            var exam = await _context.Exams.Include(x => x.Section).FirstOrDefaultAsync(x => x.id_exam == id_exam) ?? throw new KeyNotFoundException("No se encontro el examen seleccionado o su sección");
            
            var isImagenology = exam.Section != null ? exam.Section.is_imagenology : false;
            var is_enable_analyte_configuration = exam.enable_analyte_configuration;

            response.enable_analyte_configuration = is_enable_analyte_configuration;
            response.is_imagenology = isImagenology;


            var valid_production_cost = await _context.ExamProductionCosts.FirstOrDefaultAsync(e => e.id_exam == id_exam);

            // Only the existence of a cost row is checked; its values are not inspected.
            if(valid_production_cost == null)
            {
                response.production_cost = true;
            }
           
            // For example, an imaging exam with enable_analyte_configuration false takes this
            // branch and skips the transport, method and analyte checks. The same exam with
            // configuration enabled goes to the else branch.
            if (isImagenology && !is_enable_analyte_configuration)
            {
                if (exam.number_projections is null)
                {
                    response.valid_number_projections = true;
                }
            }
            else
            {
                // A sampling row whose id_sampling_item is null does not count, so an exam with
                // only such rows is still flagged.
                var valid_exam_transport = await _context.SamplingExams.FirstOrDefaultAsync(x => x.id_exam == id_exam && x.id_sampling_item != null);

                if (valid_exam_transport == null) 
                {
                    response.exams_transports = true;
                }

                var valid_method_default = await _context.ExamMethods.FirstOrDefaultAsync(x => x.id_exam == id_exam);

                if (valid_method_default == null)
                {
                    response.valid_method_default = true;
                }

                else
                {
                    // For simple exams the default method is judged by id_app_code_method, where 0
                    // counts the same as null. Other exams use id_method. Unlike the other checks,
                    // this one can also set the flag to false.
                    if (exam.is_simple)
                    {
                        response.valid_method_default = (valid_method_default.id_app_code_method == 0 || valid_method_default.id_app_code_method == null);
                    }
                    else
                    {
                        response.valid_method_default = valid_method_default.id_method is null ? true : false;
                    }
                }

                // Only the first analyte row returned is examined. If the exam has no analyte at
                // all, all three analyte flags are set.
                var valid_analytes = await _context.Analytes.FirstOrDefaultAsync(x => x.id_exam == id_exam);

                if (valid_analytes == null)
                {
                    response.valid_analyte = true;
                    response.valid_analyte_age_gender_range = true;
                    response.valid_reference_values = true;
                }

                else
                {
                    // When the analyte points to a reference analyte, ranges are looked up on that
                    // one. For example, id_analyte 5 with id_analyte_references 2 searches by 2.
                    var id_busqueda = valid_analytes.id_analyte_references.HasValue ? valid_analytes.id_analyte_references.Value : valid_analytes.id_analyte;

                    // Analyte types 6 and 14 skip the range and reference-value checks, so those
                    // flags are left untouched.
                    if(valid_analytes.id_type_analyte != 6 && valid_analytes.id_type_analyte != 14)
                    {
                        var validAgeGenderRange = await _context.AnalyteAgeGenderRanges.FirstOrDefaultAsync(r => r.id_analyte == id_busqueda);

                        if (validAgeGenderRange == null)
                        {
                            // Without a direct range, a range linked through the analyte's number
                            // record is accepted instead. On that path reference values are not
                            // checked.
                            var validAnalyteNumbers = await _context.AnalyteNumbers.FirstOrDefaultAsync(n => n.id_analyte == id_busqueda);

                            if (validAnalyteNumbers == null)
                            {
                                response.valid_analyte_age_gender_range = true;
                            }                            
                            
                            else
                            {
                                var valid_analyte_age_gender_range = await _context.AnalyteAgeGenderRanges.FirstOrDefaultAsync(x => x.id_analyte_number == validAnalyteNumbers.id_analyte_number);
                                
                                if (valid_analyte_age_gender_range == null)
                                {
                                    response.valid_analyte_age_gender_range = true;
                                }
                            }
                        }
                        else
                        {
                            // Reference values count as present if any one of numeric alerts,
                            // numeric custom values or text alerts exists for the range. Each
                            // later query runs only when the earlier ones find nothing.
                            var valid_number_alerts = await _context.AnalyteNumberAlerts.FirstOrDefaultAsync(x => x.id_analyte_age_gender_range == validAgeGenderRange.id_analyte_age_gender_range);

                            if (valid_number_alerts == null)
                            {
                                var valid_number_custom_values = await _context.AnalyteNumberCustomValues.FirstOrDefaultAsync(x => x.id_analyte_age_gender_range == validAgeGenderRange.id_analyte_age_gender_range);

                                if (valid_number_custom_values == null)
                                {
                                    var valid_text_custom_values = await _context.AnalyteTextAlerts.FirstOrDefaultAsync(x => x.id_analyte_age_gender_range == validAgeGenderRange.id_analyte_age_gender_range);

                                    if (valid_text_custom_values == null)
                                    {
                                        response.valid_reference_values = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var valid_indications = await _context.ExamsIndications.FirstOrDefaultAsync(x => x.id_exam == id_exam);

            if(valid_indications == null)
            {
                response.valid_indications = true;
            }

            return response;
        }
    }
}
