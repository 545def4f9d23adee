/*
 * Builds one page of invoice summaries for a list view. It starts from invoices created today, or
 * within a given date range, and narrows them with optional case-insensitive text filters. It
 * counts the matches, applies the page window from the pagination helper, and turns each row into
 * a view model. The count and the helper together fill the paging fields of the returned page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Invoices;
using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Clase invoiceService
    /// </summary>
    public partial class InvoiceService : IInvoicesService
    {
        public async Task<PageResult<ListInvoicesViewModel>> getListInvoices(string dateIni, string dateEnd, int? id_branch, string serie,
            string folio, string rfc, string typeDocument, string typePayMethod, string search, IPaginationUtility  pagination)
        {
            var result = new PageResult<ListInvoicesViewModel>();
            var list = new List<ListInvoicesViewModel>();

            DateTime now = DateTime.Now;
            // Today's date at midnight is used as the lower bound when no date range is given.
            string hoy = now.ToString("yyyy-MM-dd") + " 00:00:00";

            // With both dates null only invoices whose creation date is today pass. Otherwise both
            // strings are parsed and the range is inclusive by calendar day. The ordering here
            // puts rows newest first before Skip and Take.
            var query = _context.Invoice.OrderByDescending(x => x.created_at)
                .Where(x => (
                    dateIni == null && dateEnd == null ? x.created_at.Date >= DateTime.Parse(hoy).Date
                    && x.created_at.Date <= DateTime.Now.Date :
                    x.created_at.Date >= DateTime.Parse(dateIni).Date && x.created_at.Date <= DateTime.Parse(dateEnd).Date 
                )).Include(x => x.InvoiceDetails);

            // Coins is included so the currency code can be read in the projection.
            IQueryable<Kernel.Entities.Configuration.Invoices> _query = query.Include(x => x.Coins).AsQueryable();

            if (id_branch != null) _query = _query.Where(x => x.id_branch == id_branch);

            // Each text filter is skipped for null, empty or whitespace-only values and matches
            // any substring regardless of case.
            if (string.IsNullOrEmpty(serie) == false && string.IsNullOrWhiteSpace(serie) == false) _query = _query.Where(x => x.serie.ToLower().Contains(serie.ToLower()));

            if (string.IsNullOrEmpty(folio) == false && string.IsNullOrWhiteSpace(folio) == false) _query = _query.Where(x => x.folio.ToLower().Contains(folio.ToLower()));

            // The rfc value matches either the receptor's RFC or the receptor's name.
            if (string.IsNullOrEmpty(rfc) == false && string.IsNullOrWhiteSpace(rfc) == false) _query = _query.Where(x => x.rfc_receptor.ToLower().Contains(rfc.ToLower()) || x.name_receptor.ToLower().Contains(rfc.ToLower()));

            if (string.IsNullOrEmpty(typeDocument) == false && string.IsNullOrWhiteSpace(typeDocument) == false) _query = _query.Where(x => x.type_invoice.ToLower().Contains(typeDocument.ToLower()));

            if (string.IsNullOrEmpty(typePayMethod) == false && string.IsNullOrWhiteSpace(typePayMethod) == false) _query = _query.Where(x => x.name_pay_method.ToLower().Contains(typePayMethod.ToLower()));

            if (string.IsNullOrEmpty(dateIni) == false && string.IsNullOrWhiteSpace(dateIni) == false) _query = _query.Where(x => x.created_at.Date >= DateTime.Parse(dateIni));

            if (string.IsNullOrEmpty(dateEnd) == false && string.IsNullOrWhiteSpace(dateEnd) == false) _query = _query.Where(x => x.created_at.Date <= DateTime.Parse(dateEnd));

            // Serie and folio are joined before matching, so serie "A" with folio "15" gives
            // "a15", which the search "A15" finds.
            if (string.IsNullOrEmpty(search) == false && string.IsNullOrWhiteSpace(search) == false) _query = _query.Where(x => (x.serie + x.folio).ToLower().Contains(search.ToLower()) || x.rfc_receptor.ToLower().Contains(search.ToLower()) || x.name_receptor.ToLower().Contains(search.ToLower()) || x.UUID.ToLower().Contains(search.ToLower()));

            // Counted before Skip and Take, so totalCount covers every filtered invoice and not
            // just this page.
            var totalCount = await _query.CountAsync();

            if (pagination.EnablePagination)
            {
                _query = _query.Skip(pagination.Skip()).Take(pagination.Take());
            }

            // Total sums price plus urgent price plus tax, minus retentions, over the details, so
            // 100 + 20 + 19.2 - 10 gives 129.2. Status 0 maps to Prefactura, 1 to Timbrada and any
            // other value to Cancelada.
            list = await _query.OrderByDescending(x => x.created_at).Select(_invoice => new ListInvoicesViewModel()
            {
                id_invoice = _invoice.id_invoice,
                RfcReceptor = _invoice.rfc_receptor,
                CommercialName = _invoice.name_receptor,
                IsGeneralPublic = _invoice.is_general_public,
                IsPatient = (_invoice.id_patient != null ? true : false),
                IsCompany = (_invoice.id_company != null ? true : false),
                UUID = _invoice.UUID,
                SerieFolio = _invoice.serie + _invoice.folio,
                DateCreated = _invoice.created_at.ToString("dd-MM-yyyy"),
                CodeCoin = _invoice.Coins.code,
                Total = (double)_invoice.InvoiceDetails.Sum(x => (x.price + x.price_urgent + x.price_tax) - x.price_retentions),
                TypeDocument = _invoice.type_invoice,
                IsEnvelope = _invoice.is_send_invoice,
                IsPayed = _invoice.is_paid,
                IsEnvelopeOpen = false,
                StatuaInvoice = (_invoice.status_invoice == 0 ? "Prefactura" :
                _invoice.status_invoice == 1 ? "Timbrada" : "Cancelada"),
                VersionCfdi = "4.0"
            }).ToListAsync();

            // result_count is the number of rows on this page and total_records is the full count.
            // With pagination off there are no next or previous links and total_pages is 1.
            result = new PageResult<ListInvoicesViewModel>
            {
                result_count = list.Count(),
                results = list,
                next_page = (pagination.EnablePagination == true) ? pagination.NextPage(totalCount) : null,
                prev_page = (pagination.EnablePagination == true) ? pagination.PrevPage() : null,
                total_pages = pagination.EnablePagination == true ? pagination.TotalPage(totalCount) : 1,
                total_records = totalCount
            };

            return result;
        }
    }
}
