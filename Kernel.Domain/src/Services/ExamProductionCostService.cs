/*
 * Keeps a dated history of production costs for each exam, where an exam's current cost is the row
 * with no end date. Create and Update close the exam's newest row by setting its end one second
 * before a shared timestamp, so periods do not overlap. They then open a period that starts at
 * that timestamp and has no end. Delete removes only rows whose start is not yet past. List
 * returns an exam's rows, newest start first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using System;
using Kernel.Entities.Configuration;
using Kernel.Domain.DTO;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Exceptions;
using Kernel.Domain.DTO.Configuration.ExamProductionCost;


namespace Kernel.Domain.Services
{
    public class ExamProductionCostService : IExamProductionCostService
    {
        private readonly DbContextKernel _context;

        public ExamProductionCostService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(CreateViewModel model)
        {
           // Finds the newest row by start date. It is null when the exam has no cost yet, and
           // then nothing is closed.
           ExamProductionCost examProductionCost = await _context.ExamProductionCosts.Where(p => p.id_exam == model.id_exam).OrderByDescending(p => p.from).FirstOrDefaultAsync();
           DateTime mDate  = DateTime.Now;

            if (examProductionCost != null)
            {
                // Example: with mDate at 10:00:00, the previous row ends at 09:59:59, one second
                // before the new row begins. This change is saved on its own, before the insert.
                examProductionCost.to = mDate.AddSeconds(-1);
                await _context.SaveChangesAsync();
            }

            try
            {
                ExamProductionCost examProductionCostNew = new ExamProductionCost
                {
                    id_exam = model.id_exam,
                    cost = model.cost,
                    from = mDate,
                    to = null
                    
                };

                 _context.ExamProductionCosts.Add(examProductionCostNew);


                 await _context.SaveChangesAsync();

            }
            catch (Exception e)
            {
                
                throw e;
            }

        }

        public async Task<DetailViewModel> Delete(int id_exam_production_cost)
        {
           ExamProductionCost examProductionCost = await _context.ExamProductionCosts.Where(p => p.id_exam_production_cost == id_exam_production_cost).FirstOrDefaultAsync();

           if (examProductionCost == null)
            {
                throw new KernelNotFoundException();
            }

           DateTime mDate  = DateTime.Now;

            // A row whose start is earlier than now is already in effect, so it is kept. The
            // caller gets an error result instead of an exception.
            if (examProductionCost.from < mDate)
            {
                return new DetailViewModel
                {
                    estatus = "error",
                    mensaje = "No puedes eliminar el registro, la fecha de inicio es menor a la actual",
                };
            }

           _context.ExamProductionCosts.Remove(examProductionCost);

           await _context.SaveChangesAsync();

           return new DetailViewModel
           {
               estatus = "success",
               mensaje = "Se elimino correctamente",
           };
            
        }

        public async Task<List<ExamProductionCostViewModel>> List(int id_exam)
        {
            // The projection and ordering run in the database query. An exam with no rows gives an
            // empty list.
            return await _context.ExamProductionCosts.Where(p => p.id_exam == id_exam).Select(p => new ExamProductionCostViewModel{
                 id_exam_production_cost = p.id_exam_production_cost,
                 id_exam = p.id_exam,
                 cost = p.cost,
                 from = p.from,
                 to = p.to
            }).OrderByDescending(p => p.from).ToListAsync();
        }

        public async Task<DetailViewModel> Update(UpdateViewModel model)
        {
            ExamProductionCost validPrice = await _context.ExamProductionCosts.Where(p => p.id_exam_production_cost == model.id_exam_production_cost).FirstOrDefaultAsync();

            if (validPrice == null)
            {
                throw new KernelNotFoundException();
            }

            DateTime mDate  = DateTime.Now;

           // When the edited row is itself the exam's newest, both queries return the same tracked
           // entity. The end date set here is then replaced by null below.
           ExamProductionCost examProductionCost = await _context.ExamProductionCosts.Where(p => p.id_exam == model.id_exam).OrderByDescending(p => p.from).FirstOrDefaultAsync();

            if (examProductionCost != null)
            {
                examProductionCost.to = mDate.AddSeconds(-1);
                await _context.SaveChangesAsync();
            }

            // The edited row keeps its id, takes the new cost, restarts at mDate and is left
            // open-ended.
            validPrice.cost = model.cost;
            validPrice.from = mDate;
            validPrice.to = null;

            await _context.SaveChangesAsync();

            return new DetailViewModel
            {
                estatus = "success",
                mensaje = "Se actualizo con exito",
            };

        }
    }
}
