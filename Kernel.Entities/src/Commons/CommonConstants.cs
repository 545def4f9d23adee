namespace Kernel.Entities.Configuration.Commons
{
    public static class CommonConstants
    {
        // Colours of the points of an analyte's history chart, one per point in order.
        public static readonly string[] SeriesAnalytesColors = { "#05E4B2", "#42A5F5", "#FF6384", "#FF9F40", "#FFCD56", "#4BC0C0", "#9966FF", "#C9CBCF", "#36A2EB", "#8BC34A" };
    }
}
