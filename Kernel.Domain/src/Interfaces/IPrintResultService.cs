/*
 * Declares asynchronous builders of result output keyed by a nim string, each returning a string,
 * plus lookups returning analyte print rows, a capture list, a history chart string and medical
 * results fetched by nim and password.
 */
using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IPrintResultService
    {
        /// <summary>
        /// is_printed, ListExams and letter default to false, null and false; letter is a nullable
        /// bool.
        /// </summary>
        Task<string> MakeResult(string nim, int ban, bool is_printed = false, List<ListExamPrintView> ListExams = null, bool? letter = false);
        Task<string> MakeResultMicrobiology(string nim, bool is_printed = false);
        /// <summary>
        /// Requires is_printed and takes no exam list, unlike MakeResult.
        /// </summary>
        Task<string> MakeResult2(string nim, int ban, bool is_printed, bool? letter = false);
        Task<string> MakeResultMicrobiologySanitary(string nim, bool is_printed = false);
        /// <summary>
        /// Takes the patient's birthday, gender id and patient id together with the result and exam
        /// ids and two flags.
        /// </summary>
        Task<List<AnalytePrint>> GetAnalytePrint(int id_work_order_exam_result, int id_exam, bool is_curve, bool is_sanitary_microbiology, DateTime birthday, int id_gender, int id_patient);
        Task<string> HistoryResultChart(int id_patient, int id_exam, int id_analyte);
        Task<ListTestPrintResults> GetListCapturesPrintNew(int id_work_order, int id_patient, DateTime patient_birthday, int id_gender, bool is_printed, int ban, List<ListExamPrintView> ListExams);
        Task<MedicalResultsView> get_MedicalResults(string nim, string password);
    }
}
