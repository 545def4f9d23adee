using Kernel.Domain.Interfaces;

namespace Kernel.Domain.Services {
    public partial class AgreementService : IAgreementService {
    }
}
