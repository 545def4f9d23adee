/*
 * Keeps, per origin branch, the set of exam and destination-branch pairs stored in
 * ExamBranchesMaquila. CreateOrUpdate makes the stored set match the submitted list: it adds
 * missing pairs, clears deleted_at on pairs that already exist, then stamps deleted_at on every
 * other pair of that origin. ListExamsBranch reads back only pairs whose deleted_at is null.
 * Delete removes one row outright instead of stamping it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.ExamBranchesMaquila;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class ExamBranchesMaquilaService : IExamBranchesMaquilaService
    {
        private readonly DbContextKernel _context;

        public ExamBranchesMaquilaService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// Syncs one origin branch with the submitted list. For example, with origin 5, a list
        /// holding (dest 7, exam 3), and stored rows (7,3) and (8,4), row (7,3) is kept with
        /// deleted_at cleared and (8,4) gets deleted_at set.
        /// </summary>
        public async Task CreateOrUpdate(Kernel.Domain.DTO.Configuration.ExamBranchesMaquila.CreateViewModel model)
        {
            // An empty list skips everything, so it never soft-deletes the origin's existing
            // pairs.
            if (model.ListExamBranches.Count > 0)
            {
                foreach (var item in model.ListExamBranches)
                {
                    // A row matching origin, destination and exam is kept (and brought back if it
                    // was marked deleted), so sending the same pair twice is a no-op.
                    var validated = await _context.ExamBranchesMaquila.Where(x => x.id_branch_origin == model.id_branch_origin).Where(x => x.id_branch_destination == item.id_branch_destination && x.id_exam == item.id_exam).FirstOrDefaultAsync();
                    if (validated == null)
                    {
                        ExamBranchesMaquila Modelo = new ExamBranchesMaquila()
                        {
                            id_branch_origin = model.id_branch_origin,
                            id_exam = item.id_exam,
                            id_branch_destination = item.id_branch_destination
                        };
                        _context.ExamBranchesMaquila.Add(Modelo);
                        // Each new row is saved at once, so the query on the next loop pass can
                        // see it and a duplicate pair later in the list is not inserted twice.
                        await _context.SaveChangesAsync();
                    }
                    else
                    {
                        // The cleared timestamp is written by the SaveChangesAsync after the
                        // second loop.
                        validated.deleted_at = null;
                    }

                }
                // This re-read includes the rows just added and restored, so the check below keeps
                // them.
                var exams = await _context.ExamBranchesMaquila.Where(x => x.id_branch_origin == model.id_branch_origin).ToListAsync();
                foreach (var itemExam in exams)
                {
                    // Any stored pair of this origin missing from the submitted list is marked
                    // deleted, not removed.
                    if(model.ListExamBranches.Where(x=>x.id_branch_destination == itemExam.id_branch_destination && x.id_exam == itemExam.id_exam).FirstOrDefault() == null)
                    {
                        itemExam.deleted_at = DateTime.Now;
                    }
                }
                await _context.SaveChangesAsync();
                
                
            }
        }

        /// <summary>
        /// Removes the row for the origin, destination and exam, whether or not it carries
        /// deleted_at, and throws KernelNotFoundException if there is none.
        /// </summary>
        public async Task Delete(int id_branch, int id_branch_destination, int id_exam)
        {
            var exams = await _context.ExamBranchesMaquila.Where(x => x.id_branch_origin == id_branch).Where(x => x.id_branch_destination == id_branch_destination)
                .Where(x=>x.id_exam == id_exam).FirstOrDefaultAsync();
            if (exams == null) throw new KernelNotFoundException("El examen seleccionado no existe");
            _context.ExamBranchesMaquila.Remove(exams);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Upper-cases the exam code and name. It always sets exist to true and valid to false on
        /// each returned item.
        /// </summary>
        public async Task<List<ListExamsBranches>> ListExamsBranch(int id_brach)
        {
            return await _context.ExamBranchesMaquila.Include(x => x.BranchDestination).Include(x=>x.Exam).Where(x=>x.id_branch_origin == id_brach && x.deleted_at == null).Select(x => new ListExamsBranches()
            {
                id_branch_destination = x.id_branch_destination,
                code = x.Exam.code.ToUpper(),
                name = x.Exam.name.ToUpper(),
                id_exam = x.id_exam,
                exist = true,
                valid = false
                
            }).ToListAsync();
        }
    }
}
