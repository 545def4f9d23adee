/*
 * One chart point: a required long x and a nullable double y.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Reports
{
    public class ApexChartSerieNodeViewModel
    {
		[Required]
		public long x { get; set; }
		public double? y { get; set; }
	}
}
