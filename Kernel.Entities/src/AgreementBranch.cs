/*
 * Pairs an agreement with a branch by their ids only.
 */
namespace Kernel.Entities.Configuration
{
    public class AgreementBranch
    {
        public int id_agreement { get; set; }
        public int id_branch { get; set; }
    }
}
