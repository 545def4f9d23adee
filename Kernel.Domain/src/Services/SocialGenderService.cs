/*
 * Creates and lists social gender records in the Entity Framework context. Create rejects a name
 * that already exists regardless of case, since both the stored and incoming names are compared
 * upper-cased. It then saves the new row and returns its generated id. List projects every row
 * into SocialGenderList items.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.SocialGender;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class SocialGenderService : ISocialGenderService
    {
        private readonly DbContextKernel _context;

        public SocialGenderService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task<int> Create(SocialGenderView model)
        {
            // For example, an incoming name "otro" matches a stored "OTRO", so a conflict is
            // thrown before anything is added.
            if (await _context.SocialGenders.AnyAsync(s => s.name_social_gender.ToUpper() == model.name_genderc.ToUpper()))
            {
                throw new KernelConflictException("Ya existe un genero social con ese nombre");
            }

            try
            {
                SocialGender socialgender = new SocialGender
                {
                    name_social_gender = model.name_genderc.ToUpper(),
                    abrev = model.abreviaturac,
                    descripcion = model.descripcion

                };
                _context.SocialGenders.Add(socialgender);
                await _context.SaveChangesAsync();
                // The id is read after SaveChangesAsync, once the context has filled in the key
                // generated for the new row.
                return socialgender.id_social_gender;
            }
            catch (Exception e)
            {
                throw e;
            }


        }

        public async Task<List<SocialGenderList>> List() { 
            // Rows are mapped inside the query; with no social genders the result is an empty
            // list.
            return await _context.SocialGenders.Select(s=> new SocialGenderList
            {
                id_social_gender = s.id_social_gender,
                name_social_gender = s.name_social_gender,
                abrev = s.abrev,
                descripcion = s.descripcion

            }).ToListAsync();



        }

    }
}
