/*
 * Manages bacteria and their links to antibiograms, and edits the microbiology results captured on
 * work order exams. Create inserts the bacterium and saves it so its generated id exists, then
 * adds one BacteriumAntibiogram link per listed antibiogram. Update rewrites the fields and
 * reconciles the links. List attaches antibiograms to each bacterium with one query per bacterium.
 * DeleteBacteriumInCapture removes a bacterium's analyte rows and its entry in the result's JSON
 * antibiogram column. ValidateBacterium stamps user and time on the newest matching analyte row.
 */
using CodingSeb.ExpressionEvaluator;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Micro.Bacteriums;
using Kernel.Domain.DTO.Configuration.ResultCapture;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Micro;
using Kernel.Entities.Configuration.Micro;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Kernel.Domain.Services.Micro
{
    public class BacteriumService : IBacteriumService
    {
        private readonly DbContextKernel _context;

        public BacteriumService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task Create(BacteriumViewModel model)
        {
            // The duplicate check ignores case, the same way as for antibiotics.
            var exist = await _context.Bacteriums.AnyAsync(s => s.bacterium.ToUpper() == model.bacterium.ToUpper());
            if(exist)
            {
                throw new KernelConflictException("Ya existe una bacteria con este nombre");
            }
            try
            {
                var bacteria = new Bacterium()
                {
                    bacterium = model.bacterium,
                    gram = model.gram,
                    id_mic_morphology = model.id_mic_morphology
                };
                _context.Bacteriums.Add(bacteria);
                // This save has to come before the links because it fills
                // bacteria.id_mic_bacterium, which each link copies.
                await _context.SaveChangesAsync();

                // A null list creates the bacterium with no links. Each link is saved on its own,
                // so if one save fails, the bacterium and the earlier links stay stored. A
                // repeated id in the list gives repeated links.
                if(model.antibiograms != null)
                {
                    foreach (var item in model.antibiograms)
                    {
                        var bacteriaAntibiograma = new BacteriumAntibiogram()
                        {
                            id_mic_bacterium = bacteria.id_mic_bacterium,
                            id_mic_antibiogram = item.id_mic_antibiogram
                        };
                        _context.BacteriumAntibiograms.Add(bacteriaAntibiograma);
                        await _context.SaveChangesAsync();
                    }
                }
            }
            catch(Exception err)
            {
                throw err;
            }
        }

        public async Task Delete(int id_bacterium)
        {
            var eliminar = await _context.Bacteriums.Where(s => s.id_mic_bacterium == id_bacterium).FirstOrDefaultAsync();
            if(eliminar == null)
            {
                throw new KernelNotFoundException();
            }
            // Only the bacterium row is removed here. Its antibiogram links are not touched in
            // this method.
            _context.Bacteriums.Remove(eliminar);
            await _context.SaveChangesAsync();
        }

        public async Task<List<BacteriumViewModel>> List()
        {
            // A missing morphology yields an empty name_morphology rather than null.
            var bacterias = await _context.Bacteriums.Include(x=> x.Morphology).Select(s => new BacteriumViewModel()
            {
                id_mic_bacterium = s.id_mic_bacterium,
                id_mic_morphology = s.id_mic_morphology == null ? null : (int)s.id_mic_morphology,
                gram = s.gram,
                bacterium = s.bacterium,
                name_morphology = s.Morphology == null ? "" : s.Morphology.morphology
            }).ToListAsync();
            // Antibiograms are loaded per bacterium, so N bacteria cost N+1 queries in all.
            foreach (var item in bacterias)
            {
                var antibiograms = await _context.BacteriumAntibiograms.Include(x => x.Antibiogram).Where(x => x.id_mic_bacterium == item.id_mic_bacterium)
                    .Select(x => new AntibiogramViewModel()
                    {
                        antibiogram = x.Antibiogram.antibiogram,
                        id_mic_antibiogram = x.id_mic_antibiogram
                    }).ToListAsync();
                item.antibiograms = antibiograms;
            }
            return bacterias;
        }

        public async Task Update(BacteriumViewModel model)
        {
            var bacterium = await _context.Bacteriums.Where(s => s.id_mic_bacterium == model.id_mic_bacterium).FirstOrDefaultAsync();
            // The current links are loaded before the null check. They are the starting set that
            // the reconciliation below compares against the model.
            var antibiograms = await _context.BacteriumAntibiograms.Where(s=> s.id_mic_bacterium == model.id_mic_bacterium).ToListAsync();
            if(bacterium == null)
            {
                throw new KernelNotFoundException();
            }
            bacterium.bacterium = model.bacterium;
            bacterium.gram = model.gram;
            bacterium.id_mic_morphology = model.id_mic_morphology;
            // The scalar fields are saved before the links are touched, so they persist even if
            // the link work fails later.
            await _context.SaveChangesAsync();
            // Without an antibiogram list in the model the stored links are kept.
            if (model.antibiograms is null)
            {
                return;
            }
            // Links whose antibiogram is absent from the model are removed first, then missing
            // ones are added, so after Update the links match model.antibiograms exactly.
            foreach (var item in antibiograms)
            {
                // This is an in-memory lookup in the model list. For example, with stored links to
                // antibiograms 1 and 2 and a model listing 2 and 3, link 1 is removed, link 2 is
                // kept and 3 is added below.
                var antibiogramexist = model.antibiograms.Where(x => x.id_mic_antibiogram == item.id_mic_antibiogram).FirstOrDefault();
                if(antibiogramexist == null)
                {
                    // The link is fetched again by its own key and removed through the context.
                    var eliminar = await _context.BacteriumAntibiograms.Where(x => x.id_mic_bacterium_antibiogram == item.id_mic_bacterium_antibiogram).FirstOrDefaultAsync();
                    _context.BacteriumAntibiograms.Remove(eliminar);
                    await _context.SaveChangesAsync();
                }
            }
            foreach (var item in model.antibiograms)
            {
                // This queries the database after each earlier save. If the model lists the same
                // id twice, the second pass finds the link just added, so only one link is
                // created.
                var existAntibiogram = await _context.BacteriumAntibiograms.Where(x => x.id_mic_antibiogram == item.id_mic_antibiogram).Where(x => x.id_mic_bacterium == model.id_mic_bacterium).FirstOrDefaultAsync();
                if (existAntibiogram == null)
                {
                    var bacteriaAntibiograma = new BacteriumAntibiogram()
                    {
                        id_mic_bacterium = bacterium.id_mic_bacterium,
                        id_mic_antibiogram = item.id_mic_antibiogram
                    };
                    _context.BacteriumAntibiograms.Add(bacteriaAntibiograma);
                    await _context.SaveChangesAsync();
                }
            }
        }

        public async Task DeleteBacteriumInCapture(int id_work_order_exam, int id_mic_bacterium)
        {
            // The first result row for the work order exam is the one edited. Both the analyte
            // removal and the JSON edit below apply to it.
            var work_order_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_work_order_exam == id_work_order_exam).FirstOrDefaultAsync();
            // Every analyte row of this bacterium on that result is removed in one save.
            var eliminar = await _context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == work_order_exam_result.id_work_order_exam_result)
                .Where(x => x.id_mic_bacterium == id_mic_bacterium).ToListAsync();
            _context.WorkOrderExamAnalyte.RemoveRange(eliminar);
            await _context.SaveChangesAsync();
            // This starts as a fresh instance, so Remove below still gets an argument when no list
            // entry matches the bacterium.
            AntibiogramModel objeliminar = new AntibiogramModel();
            // The antibiogram column holds a JSON list of AntibiogramModel; a null column is
            // treated as an empty list.
            var AntibiogramList = work_order_exam_result.antibiogram == null ? new List<AntibiogramModel>() : JsonConvert.DeserializeObject<List<AntibiogramModel>>(work_order_exam_result.antibiogram) ?? new List<AntibiogramModel>();
            foreach (var item in AntibiogramList)
            {
                // The search stops at the first match, so only one entry per call is taken out of
                // the JSON list.
                if (item.id_mic_bacterium == id_mic_bacterium)
                {
                    objeliminar = item;
                    break;
                }
            }
            AntibiogramList.Remove(objeliminar);
            // An emptied list is stored as null rather than "[]", which the read above treats as
            // empty again.
            work_order_exam_result.antibiogram = AntibiogramList.Count == 0 ? null : JsonConvert.SerializeObject(AntibiogramList);
            await _context.SaveChangesAsync();
        }

        public async Task ValidateBacterium(ReleaseExam releaseExam, int id_user)
        {
            // The result row is picked by both the exam and the work order exam from the release
            // request.
            var work_order_exam_result = await _context.WorkOrderExamResult.Where(x => x.id_exam == releaseExam.id_exam)
                .Where(x => x.id_work_order_exam == releaseExam.id_work_order_exam)
                .FirstOrDefaultAsync();
            // releaseExam.id_analyte is matched against the bacterium id. The newest row, the one
            // with the highest id, is the only one validated.
            var eliminar = await _context.WorkOrderExamAnalyte.Where(x => x.id_work_order_exam_result == work_order_exam_result.id_work_order_exam_result)
                .Where(x => x.id_mic_bacterium == releaseExam.id_analyte).OrderByDescending(x=> x.id_work_order_exam_analyte).FirstOrDefaultAsync();
            // DateTime.Now is the server's local time.
            eliminar.date_validation = DateTime.Now;
            eliminar.id_user_validation = id_user;
            await _context.SaveChangesAsync();
        }
    }
}
