namespace Kernel.Domain.DTO
{
    /// <summary>
    /// Result of saving an exam with its collections (IExamService.CreateOrUpdate).
    /// </summary>
    public class DataCollectionOperationResult<T>
    {
        /// <summary>True when the call created the row, false when it updated it.</summary>
        public bool created { get; set; }
        public T data { get; set; }
    }
}
