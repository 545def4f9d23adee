/*
 * Adds three members to ExamService: a save that maps an ExamViewModel onto the Create or Update
 * models and returns the stored exam row, and two reads of an exam's analyte groups and of its
 * ungrouped analytes, each ordered by position. The save hands all the work to Create or Update,
 * so their checks apply unchanged, and then reads the exam back without tracking.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.Transports;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// The IExamService members no piece of the first commit implements.
    /// </summary>
    public partial class ExamService : IExamService
    {
        /// <summary>
        /// Saves an exam from its read model: id_exam 0 creates it (Create), any other id updates
        /// that exam (Update), with the same checks; select_transports are its sampling items.
        /// </summary>
        public async Task<DataCollectionOperationResult<Exam>> CreateOrUpdate(ExamViewModel model)
        {
            // Each transport id arrives as text, so a value "5" becomes id_transport 5; a null
            // list gives no transports, and a non-numeric value makes int.Parse throw before
            // anything is saved.
            var transports = (model.select_transports ?? new()).Select(t => new TransportView { id_transport = int.Parse(t.value) }).ToList();
            int id_exam = model.id_exam;
            // id_exam starts as the model's id and, after a create, holds the id that Create
            // answered, so the final read finds the new row.
            if (id_exam == 0)
            {
                // A new exam is created with an empty price list, so no prices are set through
                // this path.
                id_exam = (await Create(new CreateViewModel
                {
                    id_section = model.id_section, id_subsection = model.id_subsection, id_specimen = model.id_specimen,
                    id_specimen_provenance = model.id_specimen_provenance, code = model.code, alias = model.alias, name = model.name,
                    abbreviation = model.abbreviation, delivery_time = model.delivery_time, individual_sale = model.individual_sale,
                    is_referenced = model.is_referenced, is_critic = model.is_critic, is_simple = model.is_simple,
                    enable_analyte_configuration = model.enable_analyte_configuration, number_projections = model.number_projections,
                    use_antibiogram = model.use_antibiogram, print_new_page = model.print_new_page,
                    list_prices = new(), list_transports = transports
                })).id_exam;
            }
            else
            {
                // Updates pass the same fields plus select_transports; Update has no result to
                // use.
                await Update(new UpdateViewModel
                {
                    id_exam = id_exam, id_section = model.id_section, id_subsection = model.id_subsection, id_specimen = model.id_specimen,
                    id_specimen_provenance = model.id_specimen_provenance, code = model.code, alias = model.alias, name = model.name,
                    abbreviation = model.abbreviation, delivery_time = model.delivery_time, individual_sale = model.individual_sale,
                    is_referenced = model.is_referenced, is_critic = model.is_critic, is_simple = model.is_simple,
                    enable_analyte_configuration = model.enable_analyte_configuration, number_projections = model.number_projections,
                    use_antibiogram = model.use_antibiogram, print_new_page = model.print_new_page, select_transports = transports
                });
            }
            // created is taken from model.id_exam, not from the local id_exam that Create
            // replaced; FirstAsync throws if the exam cannot be read back.
            return new DataCollectionOperationResult<Exam>
            {
                created = model.id_exam == 0,
                data = await _context.Exams.AsNoTracking().FirstAsync(e => e.id_exam == id_exam)
            };
        }

        /// <summary>The exam's analyte groups in screen order (GetGroupAnalytes gives them as view models).</summary>
        public async Task<List<AnalyteGroup>> GetExamAnalyteGroups(int id_exam) =>
            await _context.AnalyteGroups.Where(ag => ag.id_exam == id_exam).OrderBy(ag => ag.position).ToListAsync();

        /// <summary>The exam's analytes that belong to no group, in screen order.</summary>
        public async Task<List<Analyte>> GetExamAnalyteWithoutGroup(int id_exam) =>
            await _context.Analytes.Where(a => a.id_exam == id_exam && a.id_analyte_group == null).OrderBy(a => a.position).ToListAsync();
    }
}
