/*
 * Builds the detail view model for one exam by id. ExamValidation runs first. Its message only
 * throws when validation_strict is set; otherwise it is copied into the result. The exam is then
 * loaded with its section, subsection, specimen, provenance and default method. Transport options
 * come from its sampling rows. The analyte option comes from an Analyte row or, failing that, from
 * the InfoAnalyte reached through the default app code method.
 */
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Selects;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ExamService : IExamService
    {
        public async Task<ExamViewModel> Get(int id_exam, bool validation_strict = false)
        {
            // A null result means validation passed; any other value is the message shown to the
            // caller.
            string validation = await ExamValidation(id_exam);

            if (validation != null)
            {
                // In non-strict mode a failed validation does not stop the load; the message ends
                // up in result.validation.
                if (validation_strict)
                {
                    throw new KernelNotFoundException(validation);
                }
            }

            var exam = await _context.Exams
                .Include(e => e.Section)
                .Include(e => e.SubSection)
                .Include(e => e.Specimen)
                .Include(e => e.SpecimenProvenance)
                .Include(x => x.AppCodeMethodDefault).ThenInclude(x => x.Method)
                .FirstOrDefaultAsync(e => e.id_exam == id_exam);

            // A missing exam throws whatever validation_strict is.
            if (exam == null)
                throw new KernelNotFoundException("El Examen Solicitado No Existe");

            // Only sampling rows that point at a sampling item become options, so an exam without
            // them gets an empty list.
            var select_transport = await _context.SamplingExams
                .Include(x => x.SamplingItem)
                .Where(x => x.id_exam == id_exam && x.id_sampling_item != null)
                .Select(x => new SelectItem()
                {
                    label = x.SamplingItem.name,
                    value = x.id_sampling_item.ToString()
                }).ToListAsync();

            // An analyte row for the exam takes precedence over the app code lookup below.
            var analyte = await _context.Analytes.FirstOrDefaultAsync(x => x.id_exam == id_exam);
            // info is never null from here on, so a simple exam without an analyte always gets an
            // option built from it, even if no lookup below succeeded.
            var info = new InfoAnalyte();

            // The fallback runs only when there is no analyte row and the exam has a default
            // method.
            if (analyte == null && exam.id_app_code_method_default != null)
            {

                var app_code_method = await _context.AppCodeMethods
                    .Include(x => x.AppCode)
                    .FirstOrDefaultAsync(x => x.id_app_code_method == exam.id_app_code_method_default);

                if (app_code_method != null)
                {
                    // The analyte is found through the method's AppCode, not through the exam
                    // itself.
                    var infoAnalyte = await _context.InfoAnalytes.FirstOrDefaultAsync(x => x.id_info_analyte == app_code_method.AppCode.id_info_analyte);

                    if (infoAnalyte != null)
                        info = infoAnalyte;
                }
            }

            // The subsection name is null-checked, while section, specimen and provenance are read
            // straight from the included navigations. A non-simple exam gets a null
            // id_info_analyte. An analyte row supplies id_info_analyte_alt as the value, and the
            // fallback supplies id_info_analyte. Without a default method, name_method_default is
            // an empty string.
            var result = new ExamViewModel
            {
                id_exam = exam.id_exam,
                id_section = exam.id_section,
                id_subsection = exam.id_subsection,
                id_specimen = exam.id_specimen,
                id_specimen_provenance = exam.id_specimen_provenance,
                id_app_code_method_default = exam.id_app_code_method_default,
                code = exam.code,
                alias = exam.alias,
                name = exam.name,
                abbreviation = exam.abbreviation,
                delivery_time = exam.delivery_time,
                individual_sale = exam.individual_sale,
                is_referenced = exam.is_referenced,
                is_critic = exam.is_critic,
                name_section = exam.Section.name,
                name_subsection = exam.SubSection != null ? exam.SubSection.name : null,
                name_specimen = exam.Specimen.name,
                name_specimen_provenance = exam.SpecimenProvenance.name,
                select_specimen = new SelectItem()
                {
                    label = exam.Specimen.name,
                    value = exam.id_specimen.ToString()
                },
                select_specimen_provenance = new SelectItem()
                {
                    label = exam.SpecimenProvenance.name,
                    value = exam.id_specimen_provenance.ToString()
                },
                select_transports = select_transport,
                id_info_analyte = (exam.is_simple)
                ? (analyte != null)
                    ? new SelectItem()
                    {
                        label = analyte.name,
                        value = analyte.id_info_analyte_alt.ToString()
                    } : (info != null) ? new SelectItem()
                    {
                        label = info.name,
                        value = info.id_info_analyte.ToString()
                    }
                    : null
                : null,
                name_method_default = (exam.AppCodeMethodDefault != null) ? exam.AppCodeMethodDefault.Method.name : "",
                is_simple = exam.is_simple,
                validation = validation,
                enable_analyte_configuration = exam.enable_analyte_configuration,
                number_projections = exam.number_projections,
                print_new_page = exam.print_new_page,
            };

            return result;
        }
    }
}
