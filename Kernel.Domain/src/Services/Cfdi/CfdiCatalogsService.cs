/*
 * Reads lookup catalogues from DbContextKernel and returns them as light list models: document
 * types, currencies, tax regimes, CFDI uses, periodicities, months and relationship types. Most
 * methods project to the DTO inside the query, so only the mapped columns are fetched.
 * ListTaxRegime instead loads rows and filters them in memory. Nothing is written, and calls share
 * only the injected context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Cfdi.Catalogs;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.Interfaces.Cfdi;

namespace Kernel.Domain.Services.Cfdi;

public class CfdiCatalogsService : ICfdiCatalogsService
{
    private readonly DbContextKernel _context;
    public CfdiCatalogsService(DbContextKernel context)
    {
        _context = context;
    }


    /// <summary>
    /// Names are uppercased in the projection, so a stored "factura" reaches callers as "FACTURA"
    /// whatever its stored casing.
    /// </summary>
    public async Task<List<ListTypeDocument>> ListTypeDocuments()
    {
        return await _context.TypeDocument.Select(x => new ListTypeDocument
        {
            id_type_document = x.id_type_document,
            name = x.name.ToUpper()
        }).ToListAsync();
    }

    /// <summary>
    /// Code and name are uppercased for display; decimals and icon pass through unchanged.
    /// </summary>
    public async Task<List<ListCoins>> ListCoins()
    {
        return await _context.Coins.Select(x => new ListCoins
        {
            id_coin = x.id_coin,
            code = x.code.ToUpper(),
            name = x.name.ToUpper(),
            decimals = x.decimals,
            icon = x.icon
        }).ToListAsync();
    }

    public async Task<List<TaxRegimeViewModel>> ListTaxRegime(string version, bool? physical_person = null, bool? moral_person = null)
    {
        List<TaxRegimeViewModel> taxRegime = new List<TaxRegimeViewModel>();
        // Rows with a null version apply to every version, so asking for "4.0" returns the "4.0"
        // rows plus all unversioned ones.
        List<Entities.Configuration.CfdiCatalogs.TaxRegime> model = await _context.TaxRegimes.Where(t => t.version == null || t.version == version).ToListAsync();
       
        // A null flag skips this filter. True or false keeps only rows whose flag equals it, so
        // false returns regimes not marked for that person type. Both filters run in memory on the
        // list already loaded.
        if(physical_person != null)        
            model = model.Where(x => x.physical_person == physical_person).ToList();

        if (moral_person != null)
            model = model.Where(x => x.moral_person == moral_person).ToList();
        
        foreach (var item in model)
        {
            taxRegime.Add(new TaxRegimeViewModel
            {
                id_tax_regime = item.id_tax_regime,
                code = item.code,
                name = item.name
            });
        }
        return taxRegime;
    }

    public async Task<List<ListUseCfdiModel>> ListUseCfdi(int id_tax_regime, bool physical_person)
    {
        // Links are filtered by regime id, then physical_person picks which flag of the linked use
        // must be true: natural_person when true, moral_person when false. A use allowed for both
        // kinds appears either way.
        return await _context.TaxRegimeUseCfdi
            .Include(x => x.UseCfdi)
            .Where(x => x.id_tax_regime == id_tax_regime && (physical_person ? x.UseCfdi.natural_person == true : x.UseCfdi.moral_person == true))
            .Select(x => new ListUseCfdiModel
            {
                id_use_cfdi = x.id_use_cfdi,
                code = x.UseCfdi.code,
                name = x.UseCfdi.description
            }).ToListAsync();
    }

    public async Task<List<ListCfdiPeriodicity>> ListCfdiPeriodicities()
    {
        return await _context.CfdiPeriodicity.Select(x => new
            ListCfdiPeriodicity
        {
            id_periodicity = x.id_periodicity,
            code = x.code,
            name = x.name
        }).ToListAsync();
    }

    public async Task<List<ListCfdiMonth>> ListMonths(int? id_periodicity = null)
    {
        // A null id gives every month, not only the months with no periodicity.
        return await _context.CfdiMonth.Where(x => id_periodicity == null || x.id_periodicity == id_periodicity).
            Select(x => new ListCfdiMonth
            {
                id_month = x.id_month,
                id_periodicity = x.id_periodicity,
                code = x.code,
                name = x.name
            }).ToListAsync();
    }

    public async Task<List<ListTypeRelationship>> ListRelationships()
    {
        return await _context.TypeRelationship.Select(x => new ListTypeRelationship
        {
            id_type_releationship = x.id_type_releationship,
            code = x.code,
            name = x.name
        }).ToListAsync();
    }
}
