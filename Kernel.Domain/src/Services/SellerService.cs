/*
 * Manages seller records through the Entity Framework context by creating, listing, updating and
 * deleting rows of the Seller set. Create and Update both upper-case the three name parts and turn
 * an empty phone string into null before saving, so stored names share one casing. Delete and
 * Update first load the row by id_seller and raise a not-found exception when none matches. Each
 * write ends with its own SaveChangesAsync call.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Sellers;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class SellerService : ISellerService
    {
        private readonly DbContextKernel _context;

        public SellerService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(CreateViewModel model)
        {
            // Any exception while building or saving the seller, including a null name part
            // reaching ToUpper, is replaced by a conflict exception with a fixed message.
            try
            {
                // Names are stored upper-cased and an empty phone becomes null, while email is
                // copied as given.
                Seller seller = new Seller
                {
                    name = model.name.ToUpper(),
                    paternal_surname = model.paternal_surname.ToUpper(),
                    maternal_surname = model.maternal_surname.ToUpper(),
                    number_phone = model.number_phone == "" ? null : model.number_phone,
                    email = model.email,
                };
                _context.Seller.Add(seller);
                await _context.SaveChangesAsync();
            }
            catch(Exception)
            {
                throw new KernelConflictException("Ocurrio un error al ingresar al vendedor");
            }
        }

        public async Task Delete(int id_seller)
        {
            // FirstOrDefaultAsync yields null when no row has this id, and the check below turns
            // that into a not-found error.
            var seller = await _context.Seller.Where(s =>  s.id_seller == id_seller).FirstOrDefaultAsync();
            if (seller == null)
            {
                throw new KernelNotFoundException("No se encontro el vendedor");
            }
            _context.Seller.Remove(seller);
            await _context.SaveChangesAsync();
        }

        public async Task<List<SellerViewModel>> List()
        {

            // The projection runs inside the query, so only the listed columns are read; an empty
            // table gives an empty list.
            return await _context.Seller.Select(s => new SellerViewModel
            {
                id_seller = s.id_seller,
                name = s.name,
                paternal_surname = s.paternal_surname,
                maternal_surname = s.maternal_surname,
                number_phone = s.number_phone,
                email = s.email
            }).ToListAsync();
        }

        public async Task Update(UpdateViewModel model)
        {
            var seller = await _context.Seller.Where(s => s.id_seller == model.id_seller ).FirstOrDefaultAsync();
            if(seller == null)
            {
                throw new KernelNotFoundException("No se encontro al vendedor");
            }

            // The same normalisation as Create is applied, but here an empty email is also stored
            // as null, so an email of "" becomes null.
            seller.name = model.name.ToUpper();
            seller.paternal_surname = model.paternal_surname.ToUpper();
            seller.maternal_surname = model.maternal_surname.ToUpper();
            seller.number_phone = model.number_phone == ""? null: model.number_phone ;
            seller.email = model.email == ""? null: model.email ;
            // The loaded entity is tracked, so saving writes the changed fields without a call to
            // Update on the set.
            await _context.SaveChangesAsync();
        }


    }
}
