using Kernel.Domain.Utilities;

namespace Kernel.Domain.DTO
{
    /// <summary>
    /// One page of a listing. The services fill it in one of three shapes: results with
    /// result_count, next_page, prev_page, total_pages and total_records (most lists); Rows,
    /// TotalRows, TotalPages and Page, or Pagination, TotalPages and Payload; and Results with
    /// CurrentPage, PageCount, PageSize, RowCount, FirstRowOnPage and LastRowOnPage.
    /// </summary>
    public class PageResult<T>
    {
        public List<T> results { get; set; }
        public int result_count { get; set; }
        public int? next_page { get; set; }
        public int? prev_page { get; set; }
        public int total_pages { get; set; }
        public int total_records { get; set; }

        public List<T> Rows { get; set; }
        public int TotalRows { get; set; }
        public long TotalPages { get; set; }
        public int Page { get; set; }

        public IPaginationUtility Pagination { get; set; }
        public List<T> Payload { get; set; }

        /// <summary>
        /// The same list as results under its other spelling; left out of JSON so the two names
        /// do not collide there.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public List<T> Results { get => results; set => results = value; }
        public int CurrentPage { get; set; }
        public int PageCount { get; set; }
        public int PageSize { get; set; }
        public int RowCount { get; set; }
        public int FirstRowOnPage { get; set; }
        public int LastRowOnPage { get; set; }
    }
}
