/*
 * Declares asynchronous CFDI catalog lookups, each returning a list of DTOs. Only the tax regime,
 * CFDI use and month lookups take filter arguments.
 */
using Kernel.Domain.DTO.Configuration.Cfdi.Catalogs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Cfdi
{
    public interface ICfdiCatalogsService
    {
        Task<List<ListTypeDocument>> ListTypeDocuments();
        Task<List<ListCoins>> ListCoins();
        /// <summary>
        /// version is required. The two nullable person flags default to null, so a caller may pass
        /// neither, one or both.
        /// </summary>
        Task<List<TaxRegimeViewModel>> ListTaxRegime(string version, bool? physical_person = null, bool? moral_person = null);
        Task<List<ListUseCfdiModel>> ListUseCfdi(int id_tax_regime, bool physical_person);
        Task<List<ListCfdiPeriodicity>> ListCfdiPeriodicities();
        /// <summary>
        /// id_periodicity defaults to null, so months can be requested with no argument.
        /// </summary>
        Task<List<ListCfdiMonth>> ListMonths(int? id_periodicity = null);
        Task<List<ListTypeRelationship>> ListRelationships();

    }
}
