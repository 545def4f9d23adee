/*
 * Manages laboratory process records through an Entity Framework context: plain create, list,
 * update and delete, plus the links that attach processes to sections and to exams. Every method
 * works through the single injected context and either throws a Kernel exception or saves its
 * changes at once. Saving a section's process links also pushes the same add and remove lists to
 * every exam of that section, through the exam method. For exams, that method records each
 * process's position, and GetProccessInExam returns processes in that order. JsonLog is a flat
 * record of ids, a status, a capture string and a timestamp kept as text.
 */
using CsvHelper.Configuration;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Processes;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Printing;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Flat record of log fields; created_at is a string, not a date type, and id_user is the only
    /// nullable field.
    /// </summary>
    public class JsonLog
    {
        public int id_estatus { get; set; }
        public int? id_user { get; set; }
        public string created_at { get; set; }
        public string capture { get; set; }
        public int id_exam { get; set; }
        public int id_exam_method { get; set; }
        public int id_type_analyte { get; set; }
    }

    public class ProcessService : IProcessService
    {
        /// <summary>
        /// Context shared by all methods; tracked entities loaded here are what SaveChangesAsync
        /// writes back.
        /// </summary>
        private readonly DbContextKernel _context;

        public ProcessService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// Rejects a name that matches an existing one ignoring case, then stores it uppercased, so
        /// "hemato" conflicts with a stored "HEMATO".
        /// </summary>
        public async Task Create(ProcessModel model)
        {
            // Both sides are uppercased so the check is case-insensitive whatever collation the
            // database uses.
            if (await _context.Processes.AnyAsync(s => s.name.ToUpper() == model.name.ToUpper()))
            {
                throw new KernelConflictException();
            }
            try
            {
                var item = new Entities.Configuration.Process
                {
                    name = model.name.ToUpper(),
                    code = model.code,
                    is_operative = model.is_operative
                };
                _context.Processes.Add(item);
                await _context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads by id first so a missing process raises KernelNotFoundException rather than a
        /// failed save.
        /// </summary>
        public async Task Delete(int id_process)
        {
            var item = await _context.Processes.Where(s => s.id_process == id_process).FirstOrDefaultAsync();
            if (item is null)
            {
                throw new KernelNotFoundException();
            }
            _context.Processes.Remove(item);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Projects straight to the model in the query with no ordering; an empty table yields an
        /// empty list.
        /// </summary>
        public async Task<List<ProcessModel>> List()
        {
            var result = await _context.Processes
                .Select(s => new ProcessModel
                {
                    id_process = s.id_process,
                    name = s.name,
                    code = s.code,
                    is_operative = s.is_operative
                }).ToListAsync();

            return result;
        }

        /// <summary>
        /// Overwrites all three editable fields of an existing process; the name is uppercased as
        /// in Create so stored names stay uppercase.
        /// </summary>
        public async Task Update(ProcessModel model)
        {
            var item = await _context.Processes.Where(s => s.id_process == model.id_process).FirstOrDefaultAsync();
            if (item is null)
            {
                throw new KernelNotFoundException();
            }

            item.name = model.name.ToUpper();
            item.code = model.code;
            item.is_operative = model.is_operative;

            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Adds the listed processes to the section, removes those in the delete list, then applies
        /// both lists to every exam in the section.
        /// </summary>
        public async Task SaveProccesInSection(SectionProcessModel model)
        {
            // Verificar que exista la seccion
            var section = _context.Sections.Where(x => x.id_section == model.id_section);
            if (await section.FirstOrDefaultAsync() is null)
            {
                throw new KernelNotFoundException();
            }


            // Ids that match no process are skipped silently, and an existing link is left as is,
            // so repeating a call adds no duplicates.
            foreach (var item in model.list_processes)
            {
                var processBD = _context.Processes.Where(x => x.id_process == item.id_process);
                if (await processBD.FirstOrDefaultAsync() is not null)
                {
                    var sectionProcess = _context.SectionProcesses
                        .Where(x => x.id_process == item.id_process && x.id_section == model.id_section);
                    if (await sectionProcess.FirstOrDefaultAsync() is null)
                    {
                        var entity = new Entities.Configuration.SectionProcess
                        {
                            id_section = model.id_section,
                            id_process = item.id_process
                        };
                        _context.SectionProcesses.Add(entity);
                        // Each link is saved as soon as it is added, so a failure partway through
                        // keeps the links already written.
                        await _context.SaveChangesAsync();
                    }
                }
            }

            // Runs after the add loop, so an id present in both lists ends up unlinked.
            foreach (var item in model.list_processes_delete)
            {
                var sectionProcess = _context.SectionProcesses
                    .Where(x => x.id_process == item.id_process && x.id_section == model.id_section);

                var entity = await sectionProcess.FirstOrDefaultAsync();
                if (entity is not null)
                {
                    _context.SectionProcesses.Remove(entity);
                    await _context.SaveChangesAsync();
                }
            }

            // Each exam of the section gets the same lists, so its process order follows the order
            // of list_processes.
            var exams = await _context.Exams.Where(x => x.id_section == model.id_section).ToListAsync();
            foreach(var item in exams)
            {
                // The exam method reads the exam id from id_section, so the exam id is placed
                // there.
                var ProcessModel = new SectionProcessModel
                {
                    id_section = item.id_exam,
                    list_processes = model.list_processes,
                    list_processes_delete = model.list_processes_delete
                };
                await this.SaveOrUpdateProccesesInExam(ProcessModel);
            }
        }

        /// <summary>
        /// Returns the processes linked to a section, optionally preceded by a reception step that
        /// has no stored process row.
        /// </summary>
        public async Task<List<ProcessModel>> GetProccessInSection(int id_section, bool enable_reception)
        {
            var section = await _context.Sections.Where(x => x.id_section == id_section).FirstOrDefaultAsync();
            if(section == null)
            {
                throw new KernelNotFoundException();
            }

            var sectionProcess = await _context.SectionProcesses.Where(x => x.id_section == id_section).ToListAsync();
            var procesos = new List<ProcessModel>();

            // The reception entry appears only when the caller asks for it and the section itself
            // has reception enabled.
            if (enable_reception && section.enable_reception)
            {
                // Id 0 marks this entry as built here rather than loaded from the process table.
                var procesoMod = new ProcessModel
                {
                    id_process = 0,
                    code = "RECEP",
                    name = "RECEPCIÓN DE MUESTRA",
                    is_operative = false
                };
                procesos.Add(procesoMod);
            }

            // Links are read in whatever order the database returns them; a link whose process no
            // longer exists is dropped.
            foreach (var item in sectionProcess)
            {
                var proceso = await _context.Processes.Where(x => x.id_process == item.id_process)
                                                    .Select(x => new ProcessModel
                                                    {
                                                        id_process = x.id_process,
                                                        code = x.code,
                                                        name = x.name,
                                                        is_operative = x.is_operative
                                                    }).FirstOrDefaultAsync();
                
                if (proceso is not null)
                {
                    procesos.Add(proceso);
                }
            }

            return procesos;
        }

        /// <summary>
        /// The model's id_section holds the exam id here. Each listed process gets a position from
        /// its place in the list, and links named in the delete list are removed.
        /// </summary>
        public async Task SaveOrUpdateProccesesInExam(SectionProcessModel model)
        {
            int id_exam = model.id_section;

            // Verificar que exista el examen
            var exam = _context.Exams.Where(x => x.id_exam == id_exam);
            if (await exam.FirstOrDefaultAsync() is null)
            {
                throw new KernelNotFoundException();
            }


            // Positions start at 1 and advance only for processes found in the database: for ids
            // [5, 99, 7] where 99 is missing, 5 gets 1 and 7 gets 2.
            int position = 1;
            foreach (var item in model.list_processes)
            {
                var processBD = _context.Processes.Where(x => x.id_process == item.id_process);
                if (await processBD.FirstOrDefaultAsync() is not null)
                {
                    var examProcess = _context.ExamProcesses
                        .Where(x => x.id_process == item.id_process && x.id_exam == id_exam);
                    var resultExamProcess = await examProcess.FirstOrDefaultAsync();
                    if (resultExamProcess is null)
                    {
                        var entity = new Entities.Configuration.ExamProcess
                        {
                            id_exam = id_exam,
                            id_process = item.id_process,
                            position = position
                        };
                        _context.ExamProcesses.Add(entity);
                        await _context.SaveChangesAsync();
                    }
                    else
                    {
                        // An existing link keeps its row and only takes the new position, so
                        // resending the list reorders the exam.
                        resultExamProcess.position = position;
                        await _context.SaveChangesAsync();
                    }


                    position++;
                }
            }

            // Positions left by removed links are not renumbered, so gaps can remain until the
            // full list is sent again.
            foreach (var item in model.list_processes_delete)
            {
                var examProcess = _context.ExamProcesses
                        .Where(x => x.id_process == item.id_process && x.id_exam == id_exam);
                var resultExamProcess = await examProcess.FirstOrDefaultAsync();
                if(resultExamProcess is not null)
                {
                    _context.ExamProcesses.Remove(resultExamProcess);
                    await _context.SaveChangesAsync();
                }

            }
        }

        public async Task<List<ProcessModel>> GetProccessInExam(int id_exam)
        {

            // Verificar que exista el examen
            var exists = await _context.Exams.Where(x => x.id_exam == id_exam).FirstOrDefaultAsync();
            if (exists == null)
            {
                throw new KernelNotFoundException();
            }

            // Sorting by position gives the order set by SaveOrUpdateProccesesInExam; links to
            // deleted processes are skipped below.
            var examProcess = await _context.ExamProcesses.Where(x => x.id_exam == id_exam).OrderBy(x => x.position).ToListAsync();
            var procesos = new List<ProcessModel>();

            foreach (var item in examProcess)
            {
                var proceso = await _context.Processes.Where(x => x.id_process == item.id_process)
                                                    .Select(x => new ProcessModel
                                                    {
                                                        id_process = x.id_process,
                                                        code = x.code,
                                                        name = x.name,
                                                        is_operative = x.is_operative
                                                    }).FirstOrDefaultAsync();

                if (proceso is not null)
                {
                    procesos.Add(proceso);
                }
            }

            return procesos;
        }

        /// <summary>
        /// One entry per access row for the section, so a user with several rows for it appears
        /// several times; an unknown section gives an empty list rather than an exception.
        /// </summary>
        public async Task<List<UserSectionViewModel>> GetUsersFromSection(int id_section)
        {
            return await _context.AccessUsers
                .Include(x => x.User)
                .Where(x => x.id_section == id_section)
                .Select(x => new UserSectionViewModel
                {
                    id_user = x.User.id_user,
                    maternal_surname = x.User.maternal_surname,
                    name = x.User.name,
                    paternal_surname = x.User.paternal_surname,
                    username = x.User.username,
                }).ToListAsync();
        }
    }
}
