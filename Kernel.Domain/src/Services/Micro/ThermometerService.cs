/*
 * Creates, updates, deletes and lists thermometer rows through the injected DbContextKernel, and
 * each write saves before returning. Update and Delete first look the row up by id_thermometer and
 * throw KernelNotFoundException when it is absent, so nothing is saved then.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Micro.Thermometers;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services.Micro
{
    /// <summary>
    /// Keeps the thermometers a sample's temperature is taken with, each with its correction factor
    /// and calibration date.
    /// </summary>
    public class ThermometerService : IThermometerService
    {
        /// <summary>
        /// Each write calls SaveChangesAsync itself, so any other changes already tracked by this
        /// same context are saved along with it.
        /// </summary>
        private readonly DbContextKernel _context;

        public ThermometerService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(CreateThermometerViewModel model)
        {
            // No check is made for another thermometer with the same name or abbreviation, so
            // duplicates are stored.
            _context.Thermometers.Add(new Thermometer
            {
                name_thermometer = model.name_thermometer,
                abbreviation = model.abbreviation,
                internal_thermometer = model.internal_thermometer,
                correction_factor = model.correction_factor,
                calibration_date = model.calibration_date
            });
            await _context.SaveChangesAsync();
        }

        public async Task Update(ThermometerViewModel model)
        {
            // An unknown id gives null here, which the next check turns into a not-found error
            // before any field is touched.
            var thermometer = await _context.Thermometers.Where(x => x.id_thermometer == model.id_thermometer).FirstOrDefaultAsync();
            if (thermometer == null)
            {
                throw new KernelNotFoundException("No se encontro el termómetro");
            }
            // All five fields are overwritten, so a null or default in the model replaces the
            // stored value.
            thermometer.name_thermometer = model.name_thermometer;
            thermometer.abbreviation = model.abbreviation;
            thermometer.internal_thermometer = model.internal_thermometer;
            thermometer.correction_factor = model.correction_factor;
            thermometer.calibration_date = model.calibration_date;
            await _context.SaveChangesAsync();
        }

        public async Task Delete(int id_thermometer)
        {
            var thermometer = await _context.Thermometers.Where(x => x.id_thermometer == id_thermometer).FirstOrDefaultAsync();
            if (thermometer == null)
            {
                throw new KernelNotFoundException("No se encontro el termómetro");
            }
            // Remove only marks the entity; the row is deleted when SaveChangesAsync runs.
            _context.Thermometers.Remove(thermometer);
            await _context.SaveChangesAsync();
        }

        public async Task<List<ThermometerViewModel>> List()
        {
            // An empty table yields an empty list rather than null.
            return await _context.Thermometers.OrderBy(x => x.name_thermometer).Select(x => new ThermometerViewModel
            {
                id_thermometer = x.id_thermometer,
                name_thermometer = x.name_thermometer,
                abbreviation = x.abbreviation,
                internal_thermometer = x.internal_thermometer,
                correction_factor = x.correction_factor,
                calibration_date = x.calibration_date
            }).ToListAsync();
        }
    }
}
