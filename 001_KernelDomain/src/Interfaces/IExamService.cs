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
    /// group or without a group, plus the validation and log updates other services call.
    /// </summary>
    public interface IExamService
    {
        Task<DataCollectionOperationResult<Exam>> CreateOrUpdate(ExamViewModel model);
        Task<List<AnalyteGroup>> GetExamAnalyteGroups(int id_exam);
        Task<List<Analyte>> GetExamAnalyteWithoutGroup(int id_exam);
        Task<string> ExamValidation(int id_exam, int? id_commercial_line = null);
        Task UpdateLogs(int id_status_exam, int id_work_order_exam, int id_work_order, int id_user, int id_exam, string capture, int? id_exam_method, int id_type_analyte, int id_analyte);
        Task updatelogsworkorder(int id_status_order, int id_work_order, int id_user);
    }
}
