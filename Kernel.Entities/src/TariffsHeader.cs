namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// status is a bare int, and id_company is optional per tariff.
    /// </summary>
    public class TariffsHeader
    {
        public int id_tariff { get; set; }
        public int id_branch { get; set; }
        public int? id_company { get; set; }
        public int status { get; set; }
    }
}
