/*
 * Response wrapper that pairs one machine model with its groups of app codes and exams.
 */
using Kernel.Domain.DTO.Apis.AppCodesApi;
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Apis
{
    public class ListToExamByAppCodes
    {
        public string machine_model { get; set; }
        public List<ListExamsByAppCode> listexambyappcode { get; set; }
    }
}
