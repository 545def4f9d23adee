/*
 * Declares an asynchronous LOINC search by query string and a synchronous CodigoBarras call that
 * returns a string.
 */
using Kernel.Domain.DTO.Configuration.Loincs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ILoincService
    {
        Task<List<LoincViewModel>> Search(string query);
        string CodigoBarras();
    }
}
