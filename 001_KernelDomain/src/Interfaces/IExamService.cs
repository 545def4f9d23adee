using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.Exams;
using Kernel.Domain.DTO.Configuration.PrecodedTexts;
using Kernel.Entities.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    /// <summary>
    /// Exam configuration operations; this part covers saving an exam and reading its analytes by
    /// group or without a group.
    /// </summary>
    public interface IExamService
    {
        Task<DataCollectionOperationResult<Exam>> CreateOrUpdate(ExamViewModel model);
        Task<List<AnalyteGroup>> GetExamAnalyteGroups(int id_exam);
        Task<List<Analyte>> GetExamAnalyteWithoutGroup(int id_exam);
    }
}
