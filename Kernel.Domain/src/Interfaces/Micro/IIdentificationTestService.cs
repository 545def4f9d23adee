/*
 * Declares one asynchronous call that lists identification tests as IdentificationTestModel
 * objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.Micro.IdentificationTests;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface IIdentificationTestService
    {
        Task<List<IdentificationTestModel>> List();
    }
}
