/*
 * Flat branch record pairing its id with a name and code.
 */
namespace Kernel.Domain.DTO.Configuration.Branches
{
    public class BranchCommercialLineViewModel
    {
        public int id_branch { get; set; }
        public string name { get; set; }
        public string code { get; set; }
    }
}
