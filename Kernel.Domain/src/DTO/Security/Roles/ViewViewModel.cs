/*
 * One view with its code and name; group_view holds its group as text.
 */
namespace Kernel.Domain.DTO.Security.Roles
{
    public class ViewViewModel
    {
        public int id_view { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string group_view { get; set; }
    }
}
