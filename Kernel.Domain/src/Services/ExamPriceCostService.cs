/*
 * Lists exams a page at a time, sorted by name and optionally filtered by text and section, and
 * gives each one its current sell price for a rate, its current production cost and a percentage
 * margin. The page of exams is read first. Its exam ids then drive one batch query for prices and
 * one for costs, and the results are matched to the exams in memory. CreateUpdate checks that the
 * exam exists, then adds a production cost and an open-ended price through the injected cost and
 * price services.
 */
using Kernel.Data;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.ExamPriceCost;
using Kernel.Domain.DTO.Configuration.ExamProductionCost;
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public class ExamPriceCostService : IExamPriceCostService
    {

        private readonly DbContextKernel _context;
        private readonly IPriceService _priceService;
        private readonly IExamProductionCostService _examProductionCostService;

        public ExamPriceCostService(DbContextKernel context, IPriceService priceService, IExamProductionCostService examProductionCostService)
        {
            _context = context;
            _priceService = priceService;
            _examProductionCostService = examProductionCostService;
        }


        public async Task<PageResult<ExamPriceCostViewModel>> List(IPaginationUtility pagination, int id_rate, string search = null, int? id_section = null)
        {
            var query = _context.Exams.OrderBy(x => x.name).AsQueryable();

            // The text is matched against name or code without regard to case, by upper-casing
            // both sides; a blank or whitespace-only search applies no filter.
            if (search != null && !string.IsNullOrWhiteSpace(search) && !string.IsNullOrEmpty(search))
                query = query.Where(x => x.name.ToUpper().Contains(search.ToUpper()) || x.code.ToUpper().Contains(search.ToUpper()));

            // A null, zero or negative section id leaves exams from every section in the list.
            if(id_section != null && id_section > 0)
            {
                query = query.Where(x => x.id_section == id_section);
            }
            // The count runs before Skip/Take, so the totals cover the whole filtered set and not
            // just this page.
            int count_total_records = await query.CountAsync();

            // The three numeric fields start at zero and are filled in by the loop below once
            // prices and costs are loaded.
            var resultsSkip = await query.Skip(pagination.Skip()).Take(pagination.Take()).Select(x => new ExamPriceCostViewModel
            {
                id_exam = x.id_exam,
                code = x.code,
                name = x.name,
                margin_gain = 0,
                sell_price = 0,
                production_cost = 0 
            }).ToListAsync();


            // Both lookups are limited to these ids, so each one costs a single query per page.
            var ids_exams = resultsSkip.Select(x => x.id_exam).ToList();

            // Prices for this rate, limited to the exams on the current page, that have already
            // started and have no end or an end not yet passed. Exams with no such row keep a price
            // of 0.
            var rate_exam_sell_prices = await _context.Price
                .Where(p => p.id_rate == id_rate &&
                (p.from <= DateTime.Now &&
                (
                    p.to == default
                    ||
                    p.to.Value >= DateTime.Now
                ))
                && ids_exams.Contains(p.id_exam ?? 0))
                .Select(p => new Tuple<int, decimal>(
                    p.id_exam ?? 0,
                    p.price
                )
                ).ToListAsync();

            // Costs do not depend on the rate, but they use the same rule as prices: started, and
            // either no end or an end not yet passed.
            var costs_exams = await _context.ExamProductionCosts
                .Where(p =>
                (p.from <= DateTime.Now &&
                (
                    p.to == default
                    ||
                    p.to.Value >= DateTime.Now
                ))
                && ids_exams.Contains(p.id_exam))
                .Select(p => new Tuple<int, decimal>(
                    p.id_exam,
                    p.cost
                )
                ).ToListAsync();

            foreach (var result in resultsSkip)
            {
                // If several current rows exist for one exam, the first one returned is used; with
                // none, the tuple is null and the value stays 0.
                var exam_sell_price = rate_exam_sell_prices.FirstOrDefault(x => x.Item1 == result.id_exam);
                var exam_cost = costs_exams.FirstOrDefault(x => x.Item1 == result.id_exam);

                if(exam_sell_price != null) {
                    result.sell_price = exam_sell_price.Item2;
                }
                if (exam_cost != null)
                {
                    result.production_cost = exam_cost.Item2;
                }
                // The margin is computed only when both values are above 0.1, which rules out
                // division by zero; otherwise it stays 0. For example, a cost of 40 and a price of
                // 50 give (50 − 40) / 40 × 100 = 25.
                if (result.production_cost > 0.1m && result.sell_price > 0.1m)
                {
                    result.margin_gain = ((result.sell_price - result.production_cost) / result.production_cost) * 100;
                }
            }
            // With pagination off, next and previous are null and total_pages is 1.
            PageResult<ExamPriceCostViewModel> results =
               new PageResult<ExamPriceCostViewModel>
               {
                   result_count = resultsSkip.Count(),
                   results = resultsSkip,
                   next_page = pagination.EnablePagination ? pagination.NextPage(count_total_records) : null,
                   prev_page = pagination.EnablePagination ? pagination.PrevPage() : null,
                   total_pages = pagination.EnablePagination ? pagination.TotalPage(count_total_records) : 1,
                   total_records = count_total_records
               };
            return results;
        }

        public async Task CreateUpdate(CreateUpdateExamPriceCostViewModel model)
        {
            var exam = await _context.Exams.Where(e => e.id_exam == model.id_exam).FirstOrDefaultAsync();
            // A missing exam raises not-found before anything is written.
            if (exam == null)
            {
                throw new KernelNotFoundException();
            }

            await _examProductionCostService.Create(new Kernel.Domain.DTO.Configuration.ExamProductionCost.CreateViewModel
            {
                id_exam = exam.id_exam,
                cost = model.cost
            });

            // The price has no profile, starts now and has no end, so List treats it as current.
            await _priceService.Create(new Kernel.Domain.DTO.Configuration.Price.CreateViewModel
            {
                id_exam = model.id_exam,
                id_profile = null,
                id_rate = model.id_rate,
                from = DateTime.Now,
                to = null,
                price = model.price
            });
        }
    }
}
