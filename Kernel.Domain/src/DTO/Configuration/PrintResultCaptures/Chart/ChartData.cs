/*
 * Holds a chart's labels and datasets; each dataset has its colours, border width, data points and
 * fill flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures.Chart
{

    public class ChartData
    {
        public List<string> labels { get; set; }
        public List<ChartDataDataSetsViewModel> datasets { get; set; }
    }

    public class ChartDataDataSetsViewModel
    {
        public string label { get; set; }
        public string backgroundColor { get; set; }
        public string borderColor { get; set; }
        public int borderWidth { get; set; }
        public List<float> data { get; set; }
        public bool fill { get; set; }
        /// <summary>
        /// With NullValueHandling.Ignore, Newtonsoft leaves pointRadius and pointBackgroundColor
        /// out of the JSON when they are null, instead of writing null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? pointRadius { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string pointBackgroundColor { get; set; }
    }
}
