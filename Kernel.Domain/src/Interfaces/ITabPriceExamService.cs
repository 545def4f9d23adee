/*
 * Declares reading an exam's prices, as a list or as the single price of one commercial line.
 */
using Kernel.Domain.DTO.Configuration.TabPrice;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ITabPriceExamService
    {
        Task<List<ListExamPrice>> GetPriceExam(int id_exam);
        Task<ListExamPrice> GetPriceExamByCommercialLine(int id_exam, int id_commercial_line);
    }
}
