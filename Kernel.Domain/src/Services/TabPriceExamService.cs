/*
 * Builds price listings for an exam from prices on default rates and adds a production price that
 * includes a profit margin. The price query keeps rows that are current by date, reads rate,
 * commercial line and exam fields, and projects them into ListExamPrice. Each result then gets a
 * production price from further queries. The base is the earliest current production cost for the
 * exam, or the sale price if there is none. The margin is the newest exam-specific percentage,
 * else the newest general percentage, else zero.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.TabPrice;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public class TabPriceExamService : ITabPriceExamService
    {
        private readonly DbContextKernel _context;
        private readonly IExamService _examService;

        public TabPriceExamService(DbContextKernel context, IExamService examService)
        {
            _context = context;
            _examService = examService;

        }

        public async Task<List<ListExamPrice>> GetPriceExam(int id_exam)
        {
            // A row passes the date filter if it starts now or later, has no end date, or ends now
            // or later; the three tests are OR'd, so prices that start in the future are kept as
            // well.
            var listPriceExam = await _context.Price.Where(x => x.id_exam == id_exam).Where(x => x.from >= DateTime.Now || x.to == null || x.to >= DateTime.Now).Where(x => x.Rate.default_rate == true).Include(x => x.Exam).Include(x => x.Rate).ThenInclude(x => x.CommercialLine).Select(x => new ListExamPrice
            {
                id_rate = (int)x.id_rate,
                id_price = x.id_price,
                id_exam = (int)x.id_exam,
                id_commercial_line = (int)x.Rate.id_commercial_line,
                name_rate = x.Rate.name,
                name_commercial_line = x.Rate.CommercialLine.long_name,
                color_commercial_line = x.Rate.CommercialLine.theme_color,
                code_exam = x.Exam.code,
                name_exam = x.Exam.name,
                price = x.price
            }).ToListAsync();

            // Each price row costs up to three more queries, run one after another.
            foreach (var exam in listPriceExam)
            {
                decimal percentage = 0;
                // Among current costs, the one with the earliest start date wins.
                var examCost = await _context.ExamProductionCosts.Where(x => x.id_exam == exam.id_exam).Where(x => x.from >= DateTime.Now || x.to == null || x.to >= DateTime.Now).OrderBy(x => x.from).FirstOrDefaultAsync();

                decimal productionPrice;

                if (examCost == null)
                {
                    productionPrice = exam.price;
                }
                else
                {
                    productionPrice = examCost.cost;
                }

                // The newest percentage is taken to be the one with the highest id. It is keyed on
                // the id_exam parameter, which the first query ensures equals exam.id_exam.
                var profitTestPercentages = await _context.ProfitTestPercentages.OrderByDescending(x => x.id_profit_test_percentage).Where(x => x.id_exam == id_exam).FirstOrDefaultAsync();

                if (profitTestPercentages == null)
                {
                    var profitPercentage = await _context.ProfitPercentage.OrderByDescending(x => x.id_profit_percentage).FirstOrDefaultAsync();

                    if (profitPercentage == null)
                    {
                        percentage = 0;
                    }
                    else
                    {
                        percentage = profitPercentage.percentage;
                    }
                }
                else
                {
                    percentage = profitTestPercentages.percentage;
                }

                decimal profit = 0;
                // A zero or negative percentage leaves the profit at zero, so the production price
                // is just the base.
                if (percentage > 0)
                {
                    // For example, a base of 200 at 15 percent gives 200 * 15 / 100 = 30, so
                    // production_price becomes 230.
                    profit = (productionPrice * percentage) / 100;
                }
                exam.production_price = productionPrice + profit;
            }

            return listPriceExam;
        }

        public async Task<ListExamPrice> GetPriceExamByCommercialLine(int id_exam, int id_commercial_line)
        {
            // This is the same query as in GetPriceExam, narrowed to one commercial line.
            // FirstOrDefaultAsync has no ordering, so if several current prices match, which one
            // is returned is not defined.
            var listPriceExam = await _context.Price.Where(x => x.id_exam == id_exam).Where(x => x.from >= DateTime.Now || x.to == null || x.to >= DateTime.Now).Where(x => x.Rate.default_rate == true).Where(x => x.Rate.CommercialLine.id_commercial_line == id_commercial_line).Include(x => x.Exam).Include(x => x.Rate).ThenInclude(x => x.CommercialLine).Select(x => new ListExamPrice
            {
                id_rate = (int)x.id_rate,
                id_price = x.id_price,
                id_exam = (int)x.id_exam,
                id_commercial_line = (int)x.Rate.id_commercial_line,
                name_rate = x.Rate.name,
                name_commercial_line = x.Rate.CommercialLine.long_name,
                color_commercial_line = x.Rate.CommercialLine.theme_color,
                code_exam = x.Exam.code,
                name_exam = x.Exam.name,
                price = x.price
            }).FirstOrDefaultAsync();

            // With no matching price, null is returned and the margin queries are skipped.
            if (listPriceExam == null)
                return listPriceExam;

            decimal percentage = 0;
            // The production price is worked out the same way as in GetPriceExam, but for this
            // single result.
            var examCost = await _context.ExamProductionCosts.Where(x => x.id_exam == listPriceExam.id_exam).Where(x => x.from >= DateTime.Now || x.to == null || x.to >= DateTime.Now).OrderBy(x => x.from).FirstOrDefaultAsync();

            decimal productionPrice;

            if (examCost == null)
            {
                productionPrice = listPriceExam.price;
            }
            else
            {
                productionPrice = examCost.cost;
            }

            var profitTestPercentages = await _context.ProfitTestPercentages.OrderByDescending(x => x.id_profit_test_percentage).Where(x => x.id_exam == id_exam).FirstOrDefaultAsync();

            if (profitTestPercentages == null)
            {
                var profitPercentage = await _context.ProfitPercentage.OrderByDescending(x => x.id_profit_percentage).FirstOrDefaultAsync();

                if (profitPercentage == null)
                {
                    percentage = 0;
                }
                else
                {
                    percentage = profitPercentage.percentage;
                }
            }
            else
            {
                percentage = profitTestPercentages.percentage;
            }

            decimal profit = 0;
            if (percentage > 0)
            {
                profit = (productionPrice * percentage) / 100;
            }
            listPriceExam.production_price = productionPrice + profit;

            return listPriceExam;
        }
    }
}
