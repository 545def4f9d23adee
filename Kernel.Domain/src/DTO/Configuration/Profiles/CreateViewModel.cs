/*
 * Input for creating a profile: optional name, abbreviation and code, critic and curve flags, exam
 * commercial-line entries and Price.CurveViewModel curves. Every list is null until assigned.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
namespace Kernel.Domain.DTO.Configuration.Profiles
{
    public class CreateViewModel
    {
        public string? name { get; set; }
        public string? abbreviation { get; set; }
        public string? code { get; set; }
        public bool is_critic { get; set; }
        public bool is_curve { get; set; }
        public List<CreateListProfileExamCommercialLineViewModel> ProfileExam { get; set; }
        public List<Price.CurveViewModel> curves { get; set; }
    }
}
