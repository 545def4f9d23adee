/*
 * Manages sampling packages and their links to exams and profiles through the shared database
 * context. Create stores a sampling and then one package row per item, keyed by the sampling's new
 * id. The list and lookup methods rebuild the same item view by joining package rows to their
 * sampling items, with the price prefixed by a dollar sign. SaveSamplingFromExam replaces stored
 * links, GetSamplingFromExam and GetSamplingFromProfile read them back, and ScanSample records a
 * sampling-time row for an order's nim. Each write is committed with SaveChangesAsync right after
 * it is staged.
 */
using CodingSeb.ExpressionEvaluator;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Samplings;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Sampling = Kernel.Entities.Configuration.Sampling;
using Microsoft.EntityFrameworkCore;
using System.Net.NetworkInformation;
using System.Data;
using System.Runtime.Intrinsics.Arm;
using ClosedXML.Excel;
namespace Kernel.Domain.Services
{
    public class SamplingService : ISamplingService
    {
        /// <summary>
        /// Every method reads and writes through this one context, so tracked changes from one call
        /// are visible to the next on the same instance.
        /// </summary>
        private readonly DbContextKernel _context;

        public SamplingService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(SamplingView model)
        {
            // A conflict needs both fields to match an existing row, ignoring case: code "ab" with
            // name "x" clashes with "AB"/"X", but the same code with a different name is accepted.
            if (await _context.Samplings
                .Where(x => x.code.ToUpper() == model.code.ToUpper())
                .Where(x => x.name.ToUpper() == model.name.ToUpper())
                .FirstOrDefaultAsync() != null)
                throw new KernelConflictException();

            try
            {
                Sampling newSampling = new Sampling();
                newSampling.name = model.name;
                newSampling.code = model.code;

               // Saving the sampling before its items fills newSampling.id_sampling with the
               // database-generated key, which each item row below uses as its foreign key.
               _context.Samplings.Add(newSampling);
               await _context.SaveChangesAsync();

                // Items are saved one at a time, so a failure partway leaves the sampling and the
                // earlier items stored. An empty items list stores a sampling with no items.
                foreach (var item in model.items)
                {
                    PackageSamplingItems samplingItems = new PackageSamplingItems();
                    samplingItems.id_sampling = newSampling.id_sampling;
                    samplingItems.id_sampling_items = item.id_sampling_item;

                    _context.PackageSamplingItems.Add(samplingItems);
                    await _context.SaveChangesAsync();
                }

            }
            catch (Exception)
            {

                throw;
            }
              

        }

        public async Task<List<SamplingView>> ListSamplings()
        {

            List<SamplingView> samplings = await _context.Samplings.Select(x => new SamplingView()
            {
               id_sampling=x.id_sampling,
               code=x.code,
               name=x.name
            }).ToListAsync();

            // Items are fetched with one query per sampling after the headers are loaded, so the
            // number of queries grows with the number of samplings.
            foreach (var item in samplings)
            {
                List<SamplingItemView> samplingitem=await _context.PackageSamplingItems.Where(x=>x.id_sampling==item.id_sampling).Select(x=> new SamplingItemView()
                {
                   id_sampling_item=x.id_sampling_items,
                   name=x.SamplingItem.name,
                   code=x.SamplingItem.code,
                   id_sampling_items_inventorys=x.SamplingItem.id_sampling_items_category,
                   price="$"+x.SamplingItem.price.ToString()

                }).ToListAsync();

                item.items = samplingitem;

            }

            return samplings;
        }

        public async Task<List<SamplingItemView>> ListSamplingItems()
        {
            // Items in category 3 are left out; every other category is returned.
            List<SamplingItemView> samplingItems = await _context.SamplingItems.Where(x=>x.id_sampling_items_category!=3).
                Select(x => new SamplingItemView()
            {
                id_sampling_item = x.id_sampling_item,
                name = x.name,
                code = x.code,
                price = "$" +x.price,
                id_sampling_items_inventorys=x.id_sampling_items_category
            }).ToListAsync();

            return samplingItems;
        }

        public async Task SaveSamplingFromExam(SamplingExamViewModel model)
        {
            // A positive id_sampling links one sampling to an exam. Otherwise model.id_exam is
            // used as a profile id, and the whole samplings_id list replaces that profile's links.
            if (model.id_sampling > 0)
            {
                // Only rows for this exam and this same sampling are removed. For example, saving
                // exam 5 with sampling 2 deletes the old 5/2 row, keeps a 5/3 row and adds a new
                // 5/2 row.
                List<SamplingExam> samplingExams = await _context.SamplingExams.Where(x => x.id_exam == model.id_exam && x.id_sampling==model.id_sampling).ToListAsync();

                if (samplingExams.Count>0)
                {
                    _context.SamplingExams.RemoveRange(samplingExams);
                    await _context.SaveChangesAsync();
                }
                SamplingExam sampling=new SamplingExam();
                sampling.id_exam = model.id_exam;
                sampling.id_sampling = model.id_sampling;

                _context.SamplingExams.Add(sampling);
                await _context.SaveChangesAsync();
            }
            else
            {
                // All of the profile's links are deleted before the new ones are added. Repeated
                // ids in samplings_id produce repeated rows.
                List<SamplingExam> samplingExams = await _context.SamplingExams.Where(x => x.id_profile == model.id_exam).ToListAsync();
                _context.SamplingExams.RemoveRange(samplingExams);
                await _context.SaveChangesAsync();

                foreach (var item in model.samplings_id)
                {
                    SamplingExam sampling = new SamplingExam();
                    sampling.id_profile = model.id_exam;
                    sampling.id_sampling= item;

                   _context.SamplingExams.Add(sampling);
                   await _context.SaveChangesAsync();
                }

            }

        }

        public async Task<SamplingExamViewModel> GetSamplingFromExam(int id_exam)
        {
            // Only the first of the exam's links that has a sampling is used. Links with a null
            // sampling id are skipped.
            SamplingExam? sampling = await _context.SamplingExams.Include(x => x.Sampling).Where(x => x.id_exam == id_exam && x.id_sampling!=null).FirstOrDefaultAsync();
            SamplingExamViewModel respuesta = new SamplingExamViewModel();
            if (sampling!=null)
            {
                respuesta.id_exam = id_exam;
                // Value is present because the query above filtered out null sampling ids.
                respuesta.id_sampling = sampling.id_sampling.Value;
                respuesta.name_sampling = sampling.Sampling.name;
                respuesta.items = await _context.PackageSamplingItems.Include(x => x.Sampling).Where(x => x.id_sampling == sampling.id_sampling).Select(x => new SamplingItemView()
                {
                    id_sampling_item = x.id_sampling_items,
                    name = x.SamplingItem.name,
                    code = x.SamplingItem.code,
                    id_sampling_items_inventorys = x.SamplingItem.id_sampling_items_category,
                    price = "$" + x.SamplingItem.price.ToString()
                }).ToListAsync();
            }
            // When no link exists, the caller gets a view with default values, not null.
            return respuesta;
        }

        public async Task<List<SamplingExamViewModel>> GetSamplingFromProfile(int id_profile)
        {

            // Returns one view per stored profile link, each with the items of its sampling.
            List<SamplingExam> samplingExams = await _context.SamplingExams.Include(x=>x.Sampling).Where(x => x.id_profile == id_profile).ToListAsync();
            List<SamplingExamViewModel> respuesta = new List<SamplingExamViewModel>();


            if(samplingExams!=null)
            {
                foreach (var item in samplingExams)
                {
                    List<SamplingItemView> samplingItems = await _context.PackageSamplingItems.Include(x => x.Sampling).Where(x => x.id_sampling == item.id_sampling).Select(x => new SamplingItemView()
                    {
                        id_sampling_item = x.id_sampling_items,
                        name = x.SamplingItem.name,
                        code = x.SamplingItem.code,
                        id_sampling_items_inventorys = x.SamplingItem.id_sampling_items_category,
                        price = "$" + x.SamplingItem.price.ToString()
                    }).ToListAsync();
                    // The id_exam field of each returned view carries the profile id.
                    respuesta.Add(new SamplingExamViewModel
                    {
                        id_exam = id_profile,
                        id_sampling = item.id_sampling.Value,
                        name_sampling = item.Sampling.name,
                        items = samplingItems
                    });
                }
            }

            return respuesta;
        }

        /// <summary>
        /// Records the sampling time of the order's nim: TrackingService.SendSampligs refuses to send a sample
        /// whose nim has none. A nim already recorded keeps its one row.
        /// </summary>
        public async Task ScanSample(string nim)
        {
            // An unknown nim raises a not-found error that includes the nim in its message, and no
            // sampling-time row is written.
            if (!await _context.WorkOrder.AnyAsync(x => x.nim == nim))
                throw new KernelNotFoundException("La admisión con el siguiente NIM: " + nim + ", no existe");

            if (!await _context.SamplingsTime.AnyAsync(x => x.nim == nim))
            {
                _context.SamplingsTime.Add(new SamplingsTime { nim = nim });
                await _context.SaveChangesAsync();
            }
        }


    }
}
