/*
 * Manages return reasons through the shared DbContextKernel: creating, listing, updating and
 * removing them. Reason text is upper-cased on every write and on listing, so names compare
 * without regard to case. Each method saves its own changes. A missing id ends in
 * KernelNotFoundException, and a repeated reason on create ends in KernelConflictException.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.ReturnReasons;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class ReturnReasonService : IReturnReasonService
    {
        private readonly DbContextKernel _context;
        public ReturnReasonService(DbContextKernel context)
        {
            _context = context;
        }
        public async Task Create(CreateViewModel model)
        {
            // Both sides are upper-cased, so a new "Damaged" conflicts with a stored "DAMAGED".
            if (await _context.ReturnReason.AnyAsync(x => x.reason.ToUpper() == model.reason.ToUpper()))
            {
                throw new KernelConflictException("");
            }
            try
            {
                var result = new ReturnReason
                {
                    reason = model.reason.ToUpper(),
                    is_sample = model.is_sample,
                    is_work_order = model.is_work_order,
                    is_tracking = model.is_tracking,
                    is_send = model.is_send
                };
                _context.ReturnReason.Add(result);
                await _context.SaveChangesAsync();
            }
            catch(Exception e)
            {
                throw e;
            }

        }

        public async Task Delete(int id_return_reason)
        {
            // The lookup is by primary key; if no row matches, KernelNotFoundException is thrown
            // before anything is removed.
            var result = await _context.ReturnReason.Where(s => s.id_return_reason == id_return_reason).FirstOrDefaultAsync();
            if (result == null)
            {
                throw new KernelNotFoundException();
            }
            _context.ReturnReason.Remove(result);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// The filter needs all four flags to match exactly, not just any one of them. With the
        /// defaults it returns only reasons whose flags are all false, and List(is_sample: true)
        /// returns reasons with is_sample true and the other three false.
        /// </summary>
        public async Task<List<ReturnReasonViewModel>> List(bool is_sample = false, bool is_work_order = false, bool is_tracking = false, bool is_send = false)
        {
            // The flags in the result are copied from the arguments; the Where clause guarantees
            // they equal the row's own values.
            return await _context.ReturnReason.Where(x => x.is_sample == is_sample && x.is_work_order == is_work_order && x.is_tracking == is_tracking && x.is_send == is_send).Select(x => new ReturnReasonViewModel
            {
                id_return_reason = x.id_return_reason,
                reason = x.reason.ToUpper(),
                is_sample = is_sample,
                is_work_order = is_work_order,
                is_tracking = is_tracking,
                is_send = is_send
            }).ToListAsync();
        }

        public async Task Update(UpdateViewModel model)
        {
            var result = await _context.ReturnReason.Where(x => x.id_return_reason == model.id_return_reason).FirstOrDefaultAsync();
            if (result == null)
            {
                throw new KernelNotFoundException();
            }
            // The name is upper-cased as in Create, so updated names stay in the form that
            // Create's duplicate check compares against.
            result.reason = model.reason.ToUpper();
            result.is_sample = model.is_sample;
            result.is_tracking = model.is_tracking;
            result.is_work_order = model.is_work_order;
            result.is_send = model.is_send;
            await _context.SaveChangesAsync();
        }
    }
}
