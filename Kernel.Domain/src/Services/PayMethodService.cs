/*
 * Manages payment-method records in DbContextKernel: it creates, deletes, lists them filtered by
 * where a method is visible, and renames them. Names and abbreviations are stored in uppercase and
 * compared in uppercase, so uniqueness checks ignore case. Each write method saves at once through
 * the injected context. Duplicates are raised as KernelConflictException and unknown ids as
 * KernelNotFoundException.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.PayMethod;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class PayMethodService: IPayMethodService
    {
        private readonly DbContextKernel _context;
        public PayMethodService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(CreateViewModel model)
        {
            // A conflict needs both the name and the abbreviation to match one existing row,
            // ignoring case; reusing only one of them is accepted here, unlike in Update.
            if (await _context.PayMethod.AnyAsync(p => p.name.ToUpper() == model.name.ToUpper() && p.abbreviation.ToUpper() == model.abbreviation.ToUpper()))
            {
                throw new KernelConflictException("Ya existe un metodo de pago con los datos que intentas registrar.");
            }
            try
            {
                // New methods start visible for both work orders and invoices, and no method in
                // this class changes those two flags later.
                var payMethod = new PayMethod()
                {
                    name = model.name.ToUpper(),
                    abbreviation = model.abbreviation.ToUpper(),
                    visibility_work_order = true,
                    visibility_invoice = true
                };
                _context.PayMethod.Add(payMethod);
                await _context.SaveChangesAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task Delete(int id_pay_method)
        {
            var payMethod = await _context.PayMethod.Where(p => p.id_pay_method == id_pay_method).FirstOrDefaultAsync();
            if (payMethod == null)
            {
                // An unknown id raises not found before anything is removed, so nothing is saved
                // in that case.
                throw new KernelNotFoundException();
            }
            _context.PayMethod.Remove(payMethod);
            await _context.SaveChangesAsync();

        }

        /// <summary>
        /// Only the two mixed flag combinations filter: (true, false), the default, keeps
        /// work-order-visible methods, and (false, true) keeps invoice-visible ones. Both true or
        /// both false return every method.
        /// </summary>
        public async Task<List<PayMethodViewModel>> List(bool visibility_work_order = true, bool visibility_invoice = false)
        {
            var lista = new List<PayMethodViewModel>();
            // All rows are loaded in abbreviation order and then filtered in memory, so the
            // filtered results keep that order.
            var query = await _context.PayMethod.OrderBy(x => x.abbreviation).ToListAsync();
            if (visibility_work_order && !visibility_invoice)
            {
                query = query.Where(x => x.visibility_work_order).ToList();

            }
            if (!visibility_work_order && visibility_invoice)
            {
                query = query.Where(x => x.visibility_invoice).ToList();

            }

            foreach (var item in query)
            {
                lista
                    .Add(new PayMethodViewModel()
                    {
                        id_pay_method = item.id_pay_method,
                        abbreviation = item.abbreviation,
                        name = item.name
                    });
            }

            return lista;
        }

        public async Task Update(UpdateViewModel model)
        {
            var payMethod = await _context.PayMethod.Where(p => p.id_pay_method == model.id_pay_method).FirstOrDefaultAsync();
            // Unlike Create, a match on name or abbreviation alone with any other row is a
            // conflict. This check runs before the existence check, so an unknown id whose values
            // collide with another row reports a conflict rather than not found.
            var validPayMethod = await _context.PayMethod.FirstOrDefaultAsync(p => p.id_pay_method != model.id_pay_method && (p.name.ToUpper() == model.name.ToUpper() || p.abbreviation.ToUpper() == model.abbreviation.ToUpper()));

            if(validPayMethod != null)
            {
                throw new KernelConflictException("El método de pago ya existe.");
            }

            if (payMethod == null)
            {
                throw new KernelNotFoundException("No se seleccionó ningún método de pago.");
            }

            // Both values unchanged (ignoring case) is reported as "no change" rather than a
            // duplicate; keeping only one of them is an edit.
            if (await _context.PayMethod.AnyAsync(p => p.id_pay_method == model.id_pay_method && p.name.ToUpper() == model.name.ToUpper() && p.abbreviation.ToUpper() == model.abbreviation.ToUpper()))
            {
                throw new KernelConflictException("No has realizado ningún cambio.");
            }
            // Values are stored uppercase, as in Create, so later case-insensitive comparisons
            // find them.
            payMethod.name = model.name.ToUpper();
            payMethod.abbreviation = model.abbreviation.ToUpper();
            await _context.SaveChangesAsync();
        }
    }
}
