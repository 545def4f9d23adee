/*
 * Updates an existing exam from a view model. It finds the exam by id and rejects the change if a
 * different exam already uses the same code, ignoring case. It then copies the model's fields onto
 * the tracked entity, upper-casing the text fields, and saves. When a transport list is given, it
 * brings the exam's sampling links in line with that list: it adds a link for each listed item
 * that has none and deletes each link whose item is no longer listed, saving after every single
 * add or removal.
 */
using CsvHelper.Configuration;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.DTO.Configuration.Selects;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utils;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.Intrinsics.Arm;
using System.Security.Claims;
using System.Threading.Tasks;
using static QRCoder.PayloadGenerator;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Servicios de exámenes
    /// </summary>
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Edita un examen
        /// </summary>
        /// <param name="model">Datos del examen</param>
        /// <returns>Tarea</returns>
        public async Task Update(UpdateViewModel model)
        {
            Exam _exam = await _context.Exams.FirstOrDefaultAsync(e => e.id_exam == model.id_exam);
            // The code lookup compares upper-cased values, so "ab1" and "AB1" collide.
            Exam exam = await _context.Exams.FirstOrDefaultAsync(x => x.code.ToUpper() == model.code.ToUpper());

            if (_exam != null)
            {
                if (exam != null)
                {
                    // A match on the edited exam itself is allowed, so an exam can keep its own
                    // code; only a different exam holding it is a conflict.
                    if (_exam.id_exam != exam.id_exam)
                    {
                        throw new KernelConflictException("Claves repetidas en los exámenes: " + _exam.name + " y " + exam.name);
                    }                    
                }
            }
            else
            {
                throw new KernelNotFoundException("El examen seleccionado no existe");
            }
            _exam.id_section = model.id_section;
            // A zero subsection from the model is stored as null, meaning the exam has no
            // subsection.
            _exam.id_subsection = model.id_subsection == 0 ? null : model.id_subsection;
            _exam.id_specimen = model.id_specimen;
            _exam.id_specimen_provenance = model.id_specimen_provenance;
            _exam.code = model.code.ToUpper();
            _exam.alias = model.alias.ToUpper();
            _exam.name = model.name.ToUpper();
            _exam.abbreviation = model.abbreviation.ToUpper();
            _exam.delivery_time = model.delivery_time;
            _exam.individual_sale = model.individual_sale;
            _exam.is_referenced = model.is_referenced;
            _exam.is_critic = model.is_critic;
            _exam.number_projections = model.number_projections;
            // A null use_antibiogram is stored as false.
            _exam.use_antibiogram = (model.use_antibiogram == null ? false : model.use_antibiogram);
            _exam.print_new_page = model.print_new_page;
            await _context.SaveChangesAsync();

            // A null list leaves the sampling links untouched. An empty list adds nothing, and the
            // loop below then removes every link that has a sampling item.
            if (model.list_transports != null)
            {
                foreach (SelectItem item in model.list_transports)
                {
                    // item.value is parsed with Convert.ToInt32, so a non-numeric value throws
                    // after the exam fields above are already saved.
                    var samplingExam = await _context.SamplingExams.FirstOrDefaultAsync(x => x.id_exam == model.id_exam && x.id_sampling_item == Convert.ToInt32(item.value));

                    if (samplingExam == null)
                    {
                        var newSamplingExam = new SamplingExam();
                        newSamplingExam.id_sampling_item = Convert.ToInt32(item.value);
                        newSamplingExam.id_exam = model.id_exam;
                        _context.SamplingExams.Add(newSamplingExam);
                        await _context.SaveChangesAsync();
                    }
                }
                // Links with a null id_sampling_item are excluded, so this method never removes
                // them.
                var lstSamplings = await _context.SamplingExams.Where(x => x.id_exam == model.id_exam && x.id_sampling_item != null).ToListAsync();

                foreach (var item in lstSamplings)
                {
                    // For example, with existing links for items 3 and 5 and a list of ["3","7"],
                    // item 7 was added above, 5 is removed here, and 3 stays.
                    if (model.list_transports.Where(x => Convert.ToInt32(x.value) == item.id_sampling_item).FirstOrDefault() == null)
                    {
                        _context.SamplingExams.Remove(item);
                        await _context.SaveChangesAsync();
                    }
                }
            }
        }
    }
}
