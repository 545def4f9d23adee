/*
 * Links one code string to an analyte through id_info_analyte, under its own id_app_code.
 */
namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class ListAppCodes
    {
        public int id_app_code { get; set; }
        public int id_info_analyte { get; set; }
        public string code { get; set; }
    }
}
