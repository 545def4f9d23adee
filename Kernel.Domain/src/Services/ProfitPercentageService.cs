/*
 * Keeps the global profit percentage as an append-only history, where the row with the highest id
 * is the current value. Create compares the requested value with that current row. It stores a new
 * row only when none exists or the value differs, and then asks IProfilePriceService to recompute
 * profile prices for exams without their own percentage. List returns the current row. Both
 * methods work on the injected context.
 */
using Kernel.Domain.DTO.Configuration.ProfitPercentage;
using Kernel.Domain.Interfaces;
using Kernel.Data;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;

namespace Kernel.Domain.Services
{
    public class ProfitPercentageService : IProfitPercentageService
    {
        private readonly DbContextKernel _context;
        private readonly IProfilePriceService _profilePriceService;

        public ProfitPercentageService(DbContextKernel context, IProfilePriceService profilePriceService)
        {
            _context = context;
            _profilePriceService = profilePriceService;
        }

        public async Task<DetailViewModel> Create(CreateViewModel model)
        {
            // Newest row by id, treated as the current percentage; null when the table is empty.
            ProfitPercentage profitPercentage = await _context.ProfitPercentage.OrderByDescending(p => p.id_profit_percentage).FirstOrDefaultAsync();
            if (profitPercentage != null)
            {
                // An unchanged value inserts nothing, triggers no recalculation and returns
                // estatus 0 with an empty message.
                if (profitPercentage.percentage != model.percentage)
                {
                    try
                    {
                        ProfitPercentage profitPercentageModel = new ProfitPercentage()
                        {
                            percentage = model.percentage
                        };

                        _context.ProfitPercentage.Add(profitPercentageModel);
                        // The new row is saved before prices are recalculated.
                        await _context.SaveChangesAsync();

                        // Exams that have their own percentage in ProfitTestPercentages; rows
                        // without an exam id are dropped.
                        List<int?> listExamProfitPercentage = await _context.ProfitTestPercentages.Where(x => x.id_exam != null).Select(x => x.id_exam).ToListAsync();
                        // Exams absent from that list, with duplicates removed. Example: exams 1,
                        // 2 and 3 with an exam-specific percentage for exam 2 give ids 1 and 3.
                        List<int> ExamsId = (await _context.Exams.Where(x => !listExamProfitPercentage.Contains(x.id_exam)).Select(x => x.id_exam).ToListAsync()).Distinct().ToList();

                        await _profilePriceService.StorePriceProfileByExams(ExamsId);

                        DetailViewModel detailViewModel = new DetailViewModel();
                        // estatus 1 signals that a new percentage was stored and prices were
                        // recalculated.
                        detailViewModel.estatus = 1;
                        detailViewModel.mensaje = "Se agrego correctamente";

                        return detailViewModel;
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                else
                {
                    DetailViewModel detailViewModel = new DetailViewModel();
                    detailViewModel.estatus = 0;
                    detailViewModel.mensaje = "";

                    return detailViewModel;
                }
            }
            else
            {
                // No percentage exists yet, so the first one is stored without comparison,
                // followed by the same recalculation.
                try
                {
                    ProfitPercentage profitPercentageModel = new ProfitPercentage()
                    {
                        percentage = model.percentage
                    };

                    _context.ProfitPercentage.Add(profitPercentageModel);
                    await _context.SaveChangesAsync();

                    List<int?> listExamProfitPercentage = await _context.ProfitTestPercentages.Where(x => x.id_exam != null).Select(x => x.id_exam).ToListAsync();
                    List<int> ExamsId = (await _context.Exams.Where(x => !listExamProfitPercentage.Contains(x.id_exam)).Select(x => x.id_exam).ToListAsync()).Distinct().ToList();

                    await _profilePriceService.StorePriceProfileByExams(ExamsId);

                    DetailViewModel detailViewModel = new DetailViewModel();
                    detailViewModel.estatus = 1;
                    detailViewModel.mensaje = "Se agrego correctamente";

                    return detailViewModel;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Take(1) with FirstOrDefaultAsync yields the newest row, or null when no percentage has
        /// been stored.
        /// </summary>
        public async Task<ProfitPercentageViewModel> List()
        {
            ProfitPercentageViewModel listProfitpercentage = await _context.ProfitPercentage.OrderByDescending(p => p.id_profit_percentage).Take(1)
                .Select(p => new ProfitPercentageViewModel{
                    id_profit_percentage = p.id_profit_percentage,
                    percentage = p.percentage
                }).FirstOrDefaultAsync();

            return listProfitpercentage;
        }
    }
}
