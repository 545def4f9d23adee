/*
 * Builds the nested settings object for a chart: type, data and options, with title, legend, a
 * datalabels plugin and optional axis scales. Newtonsoft omits scales when it is null, and an
 * axis's min and max when they are null, so those keys are absent from the JSON rather than
 * written as null.
 */
using Newtonsoft.Json;

namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures.Chart
{

    public class ChartLineViewModel
    {
        public string type { get; set; }
        public ChartData data { get; set; }
        public ChartOptions options { get; set; }
    }

    public class ChartOptions
    {
        public OptionsTitleModel title { get; set; }
        public OptionsLegendModel legend { get; set; }
        public OptionsPlugins plugins { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public ChartScales scales { get; set; }
    }

    /// <summary>
    /// One point of an analyte's history: the analyte row it comes from, the order's date and the
    /// point's colour.
    /// </summary>
    public class ChartPointViewModel
    {
        public string id_analj { get; set; }
        public DateTime created_at { get; set; }
        public string color { get; set; }
    }

    public class ChartScales
    {
        /// <summary>
        /// Both axes start as new objects, so x and y are never null unless set to null, and each
        /// axis's grid is likewise created up front.
        /// </summary>
        public ChartAxis x { get; set; } = new ChartAxis();
        public ChartAxis y { get; set; } = new ChartAxis();
    }

    public class ChartAxis
    {
        /// <summary>
        /// Leave min or max null to omit that bound from the serialized axis.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? min { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? max { get; set; }
        public ChartGrid grid { get; set; } = new ChartGrid();
    }

    public class ChartGrid
    {
        public string color { get; set; }
    }

    public class OptionsLegendModel
    {
        public bool display { get; set; }
    }

    public class OptionsPlugins
    {
        /// <summary>
        /// datalabels is null unless assigned. Unlike scales, it has no ignore setting, so it is
        /// written as null.
        /// </summary>
        public PluginsLabels datalabels { get; set; }
    }

    public class OptionsTitleModel
    {
        public bool display { get; set; }
        public string text { get; set; }
    }

    public class PluginsLabels
    {
        public bool display { get; set; }
        public string align { get; set; }
        public string backgroundColor { get; set; }
        public string color { get; set; }
        public int borderRadius { get; set; }
    }
}
