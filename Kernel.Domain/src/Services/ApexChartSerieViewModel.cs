/*
 * Fixes the generic chart series base to node view models, and exposes a series name and its list
 * of nodes.
 */
using System.Collections.Generic;

namespace Kernel.Domain.Services;

using Kernel.Domain.DTO.Configuration.Reports;

class ApexChartSerieViewModel : ApexChartSerieViewModel<ApexChartSerieNodeViewModel> {
    public string name { get; set; }
    public List<ApexChartSerieNodeViewModel> data { get; set; }
}
