using Kernel.Domain.DTO.Configuration.PrintResultCaptures;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;

namespace Kernel.Domain.Services
{
    public partial class PrintResultService : IPrintResultService
    {
        /// <summary>
        /// Returns a new list on every call, so callers can modify the result without affecting
        /// other calls.
        /// </summary>
        public async Task<List<AnalytePrint>> GetAnalytePrint(int id_work_order_exam_result, int id_exam, bool is_curve, bool is_sanitary_microbiology, DateTime birthday, int id_gender, int id_patient)
        {
            var data = new List<AnalytePrint>();

            try
            {

            }
            catch (Exception ex)
            {
                // Callers only ever see a plain Exception here, whose message carries the whole
                // chain of messages from the original error.
                throw new Exception(ex.GetFullExceptionMessage());
            }

            return data;
        }
    }
}
