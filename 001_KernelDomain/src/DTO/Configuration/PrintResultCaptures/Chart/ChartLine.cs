namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures.Chart
{

    /// <summary>
    /// Whole chart definition; type picks the chart kind and data and options follow the same
    /// serialized shape.
    /// </summary>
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
        /// <summary>
        /// Plugin options sit under plugins, so datalabels only take effect if the datalabels
        /// plugin is loaded on the page.
        /// </summary>
        public OptionsPlugins plugins { get; set; }
    }

    public class OptionsLegendModel
    {
        public bool display { get; set; }
    }

    public class OptionsPlugins
    {
        public PluginsLabels datalabels { get; set; }
    }

    public class OptionsTitleModel
    {
        public bool display { get; set; }
        public string text { get; set; }
    }

    /// <summary>
    /// Per-point label styling; colours are passed through as strings, so any CSS colour form
    /// works.
    /// </summary>
    public class PluginsLabels
    {
        public bool display { get; set; }
        public string align { get; set; }
        public string backgroundColor { get; set; }
        public string color { get; set; }
        public int borderRadius { get; set; }
    }
}
