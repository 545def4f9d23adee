/*
 * Maintains the catalog of microbiology sample types through the shared EF Core context: create,
 * list, rename, delete and search by name. Create and Update store names in upper case, and the
 * search relies on this by upper-casing the query before a Contains match. Update and Delete load
 * the row first and raise a not-found error when the id has no match.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Micro.SampleMic;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Micro;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services.Micro
{
    public class SampleMicService : ISampleMicService
    {
        private readonly DbContextKernel _context;

        public SampleMicService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task<SampleMicViewModel> Create(CreateViewModel model)
        {
            try
            {
                // A null name throws inside the try block, so it surfaces as the conflict error
                // below.
                Entities.Configuration.Micro.SampleMic sample = new Entities.Configuration.Micro.SampleMic()
                {
                    name = model.name.ToUpper()
                };

                _context.SampleMic.Add(sample);
                await _context.SaveChangesAsync();
                return new SampleMicViewModel()
                {
                    id_mic_sample = sample.id_mic_sample,
                    name = sample.name
                };
            }
            catch (Exception)
            {
                // Any failure, including a database error on save, is reported as this conflict
                // and the underlying exception is discarded.
                throw new KernelConflictException("Ocurrio un error al ingresar el área");
            }
        }

        public async Task<List<SampleMicViewModel>> List()
        {
            return await _context.SampleMic.Select(s => new SampleMicViewModel()
            {
                id_mic_sample = s.id_mic_sample,
                name = s.name.ToUpper()
            }).ToListAsync();
        }

        public async Task Update(UpdateMicViewModel model)
        {
            var model1 = await _context.SampleMic.Where(s => s.id_mic_sample == model.id_mic_sample).FirstOrDefaultAsync();
            if (model1 == null)
            {
                throw new KernelNotFoundException("No se encontro la muestra");
            }

            model1.name = model.name.ToUpper();
            await _context.SaveChangesAsync();
        }

        public async Task Delete(int id_mic_sample)
        {
            var model = await _context.SampleMic.Where(s => s.id_mic_sample == id_mic_sample).FirstOrDefaultAsync();
            if (model == null)
            {
                throw new KernelNotFoundException("No se encontro la muestra");
            }

            _context.SampleMic.Remove(model);
            await _context.SaveChangesAsync();
        }

        public async Task<List<SearchSampleMic>> SearchSampleMic(string query)
        {
            // Only the query is upper-cased, so a stored name that is not upper case may be
            // missed; an empty query matches every row.
            return await _context.SampleMic.Where(s => s.name.Contains(query.ToUpper())).Select(s => new SearchSampleMic()
            {
                id_component = s.id_mic_sample,
                component = s.name
            }).ToListAsync();
        }
    }
}
