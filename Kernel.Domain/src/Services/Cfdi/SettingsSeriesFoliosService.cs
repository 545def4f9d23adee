/*
 * Creates, deletes, lists and updates invoice series-and-folio settings rows through the injected
 * Entity Framework context. Create and update both compare the code case-insensitively against
 * existing rows before writing. Both store a final folio of 0 as null. Each write method builds or
 * loads one entity, changes it on the context and then calls SaveChangesAsync once. Listing
 * filters by branch and maps each row to a view model that carries names from the related
 * commercial line, branch and document type.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Cfdi.SettingsSeriesFolios;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces.Cfdi;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services.Cfdi
{
    public class SettingsSeriesFoliosService : ISettingsSeriesFoliosService
    {
        /// <summary>
        /// Every method uses this one context, and tracked changes reach the database only when a
        /// method calls SaveChangesAsync.
        /// </summary>
        private readonly DbContextKernel _context;

        public SettingsSeriesFoliosService(DbContextKernel context)
        {
            this._context = context;
        }

        public async Task Create(CreateSettingsSeriesFoliosViewModel model)
        {
            // Lower-casing both sides makes the check case-insensitive, so with an existing code
            // "A01" a new code "a01" is rejected.
            var validate = await this._context.InvoiceSettings.AnyAsync(x => x.code.ToLower() == model.code.ToLower());

            if (validate == true)
            {
                // Throwing here stops the method before Add, so no row is written for a duplicate
                // code.
                throw new KernelNotFoundException($"El código ingresado ya existe");
            }

            var create = new Entities.Configuration.CfdiCatalogs.InvoiceSettings
            {
                id_commercial_line = model.id_commercial_line,
                id_branch = model.id_branch,
                id_type_document = model.id_type_document,
                code = model.code,
                serie = model.serie,
                initial_folio = model.initial_folio,
                final_folio = model.final_folio == 0 ? null : model.final_folio,
                is_default = model.is_default
            };

            // Add only marks the entity for insertion; the row is written by the SaveChangesAsync
            // that follows.
            this._context.InvoiceSettings.Add(create);

            await this._context.SaveChangesAsync();

        }

        public async Task Delete(int id_invoice_settings)
        {
            // A missing id throws rather than returning quietly, so callers learn that nothing was
            // deleted.
            var deleteSerie = await this._context.InvoiceSettings.FirstOrDefaultAsync(x => x.id_invoice_settings == id_invoice_settings);

            if (deleteSerie == null)
            {
                throw new KernelNotFoundException($"No se encontro el elemento seleccionado");
            }

            this._context.InvoiceSettings.Remove(deleteSerie);

            await this._context.SaveChangesAsync();
        }

        public async Task<List<SettingsSeriesFoliosViewModel>> ListSettingsSeriesFolios(int id_branch, int? id_type_document = null, bool? status = null)
        {
            var response = new List<SettingsSeriesFoliosViewModel>();

            // Only the branch filter runs in the database; a missing commercial line or branch
            // yields an empty name instead of failing the projection.
            response = await _context.InvoiceSettings
                .Where(x => x.id_branch == id_branch)
                .Include(x => x.CommercialLine)
                .Include(x => x.Branch)
                .Include(x => x.TypeDocument)
                .Select(x => new SettingsSeriesFoliosViewModel
                {
                    id_invoice_settings = x.id_invoice_settings,
                    id_commercial_line = x.id_commercial_line,
                    id_branch = x.id_branch,
                    id_type_document = x.id_type_document,
                    name_commercial_line = x.CommercialLine != null ? x.CommercialLine.short_name : "",
                    name_branch = x.Branch != null ? x.Branch.name : "",
                    name_type_document = x.TypeDocument.name,
                    code = x.code,
                    serie = x.serie,
                    initial_folio = x.initial_folio,
                    final_folio = x.final_folio,
                    is_default = x.is_default
                }).ToListAsync();

            // This filter runs in memory on the loaded list; for example, with type 3 only rows
            // whose id_type_document is 3 remain.
            if (id_type_document != null)
            {
                response = response.Where(x => x.id_type_document == id_type_document).ToList();
            }

            return response;
        }

        public async Task UpdateSettingSeriesFolios(SettingsSeriesFoliosModel model)
        {
            var findSettings = await this._context.InvoiceSettings
                .FirstOrDefaultAsync(x => x.id_invoice_settings == model.id_invoice_settings);

            if (findSettings == null)
            {
                throw new KernelNotFoundException("No se encontro el elemento seleccionado");
            }

            // Excluding the row being edited lets a record keep its own code without raising a
            // conflict.
            var validateCode = await this._context.InvoiceSettings.FirstOrDefaultAsync(x => x.code.ToLower() == model.code.ToLower() && x.id_invoice_settings != model.id_invoice_settings);

            if (validateCode != null)
            {
                throw new KernelConflictException("EL código ingresado esta duplicado");
            }

            // Commercial line and branch are not copied, so an update keeps the row's existing
            // values for both.
            findSettings.id_type_document = model.id_type_document;
            findSettings.code = model.code;
            findSettings.serie = model.serie;
            findSettings.initial_folio = model.initial_folio;
            // Same rule as Create: a final folio of 0 is stored as null, while 500 is stored as
            // 500.
            findSettings.final_folio = model.final_folio == 0 ? null : model.final_folio;
            findSettings.is_default = model.is_default;

            // The entity from the first lookup is tracked, so editing its properties is enough for
            // this save to write the update.
            await this._context.SaveChangesAsync();

        }
    }
}
