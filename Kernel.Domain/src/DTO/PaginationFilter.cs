using Kernel.Domain.Utilities;

namespace Kernel.Domain.DTO
{
    /// <summary>
    /// Paging options of a listing request: the same page, size and switch as IPaginationUtility,
    /// with its Skip, Take, NextPage, PrevPage and TotalPage.
    /// </summary>
    public class PaginationFilter : IPaginationUtility
    {
    }
}
