namespace Kernel.Domain.DTO
{
    /// <summary>
    /// Result of saving an exam with its collections (IExamService.CreateOrUpdate).
    /// </summary>
    public class DataCollectionOperationResult<T>
    {
    }
}
