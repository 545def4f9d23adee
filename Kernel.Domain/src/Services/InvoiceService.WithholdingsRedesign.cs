/*
 * Returns one page of invoices from the CFDI set, each with its active linked withholdings, for a
 * listing screen. A single LINQ query applies a date range, optional exact and substring filters
 * and a free-text search, newest first. The query is counted first, then paged and projected into
 * view models. The projection adds an HTML status badge, a print route and a summary of each
 * withholding. The page result combines the count, the page rows and row positions taken from the
 * pagination utility.
 */
using System.Data;
using System.Data.SqlClient;
using System.Net.Http.Headers;
using System.Net.Mail;
using ClosedXML.Excel;
using HtmlAgilityPack;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.tool.xml;
using Kernel.Domain.Interfaces;
using Kernel.Domain.DTO;
using Kernel.Domain.Utilities;
using Microsoft.EntityFrameworkCore;
using Image = iTextSharp.text.Image;
using Rectangle = iTextSharp.text.Rectangle;
using Kernel.Entities.Commons.Relations;
using Kernel.Domain.DTO.Configuration.Invoices;

namespace Kernel.Domain.Services
{
    public partial class InvoiceService : IInvoicesService
    {
        /// <summary>
        /// Lista las facturas con retenciones.
        /// </summary>
        /// <param name="dateIni">Fecha de inicio para el filtro.</param>
        /// <param name="dateEnd">Fecha de fin para el filtro.</param>
        /// <param name="id_branch">Identificador de la sucursal.</param>
        /// <param name="serie">Serie de la factura.</param>
        /// <param name="folio">Folio de la factura.</param>
        /// <param name="rfc">RFC del cliente.</param>
        /// <param name="typeDocument">Tipo de documento.</param>
        /// <param name="typePayMethod">Método de pago.</param>
        /// <param name="search">Término de búsqueda general.</param>
        /// <param name="pagination">Objeto para manejo de paginación.</param>
        /// <returns>Una página de resultados con las facturas y totales.</returns>
        public async Task<PageResult<ListInvoicesViewModel>> ListInvoicesWithWithholdingsAsync(
String dateIni, String dateEnd, int? id_branch, String serie, String folio, String rfc, 
String typeDocument, String typePayMethod, String search, IPaginationUtility pagination){
            // The end bound moves dateEnd forward one day and back one second, so the whole end
            // day is included up to 23:59:59. Both dates go through Convert.ToDateTime, so a
            // non-empty string that does not parse throws. The specific filters are skipped when
            // null or empty, but search is skipped only when null. An empty search string matches
            // every row with at least one non-null listed field, because Contains with an empty
            // string is true. The rfc filter is matched against Client.
            var lstData = from q1 in context.CfdIs
            .Include(x => x.InvoicesRelationWithholdings)
                          .ThenInclude(irw => irw.Withholding)
                          .ThenInclude(w => w.WithholdingsTaxes)
                          .ThenInclude(wt => wt.TaxType)
            .Include(x => x.InvoicesRelationWithholdings)
                          .ThenInclude(irw => irw.Withholding)
                          .ThenInclude(w => w.WithholdingType)
            .Include(x => x.InvoicesRelationWithholdings)
                          .ThenInclude(irw => irw.Withholding)
                          .ThenInclude(w => w.Serie)
              where q1.CreationDate >= Convert.ToDateTime(dateIni) &&
               q1.CreationDate <= Convert.ToDateTime(dateEnd).AddDays(1).AddSeconds(-1)
              && (id_branch == null || q1.IdBranch == id_branch.Value)
              && (string.IsNullOrEmpty(serie) || (q1.Serie != null && q1.Serie.Contains(serie)))
              && (string.IsNullOrEmpty(folio) || (q1.Folio != null && q1.Folio.Contains(folio)))
              && (string.IsNullOrEmpty(rfc) || (q1.Client.Contains(rfc)))
              && (string.IsNullOrEmpty(typeDocument) || (q1.TypeDocument != null && q1.TypeDocument.Contains(typeDocument)))
              && (string.IsNullOrEmpty(typePayMethod) || (q1.PaymentMethod != null && q1.PaymentMethod.Contains(typePayMethod)))
              && (search == null || (
              q1.Serie != null && q1.Serie.Contains(search) ||
              q1.Folio != null && q1.Folio.Contains(search) ||
              q1.Client != null && q1.Client.Contains(search) ||
              q1.FormPayment != null && q1.FormPayment.Contains(search) ||
              q1.Total != null && q1.Total.ToUpper().Contains(search) ||
              q1.StatusSAT != null && q1.StatusSAT.Contains(search) ||
              q1.StatusMail != null && q1.StatusMail.Contains(search) ||
              q1.UUID != null && q1.UUID.Contains(search) ||
              q1.TypeDocument != null && q1.TypeDocument.Contains(search) ||
              q1.PaymentMethod != null && q1.PaymentMethod.Contains(search) ||
              q1.Serie != null && q1.Serie.Contains(search) ||
              q1.InvoiceTrafficCarta != null && q1.InvoiceTrafficCarta.Contains(search)
              ))
              orderby q1.CreationDate descending
              select q1;
              // The count runs as its own query over the same filters before paging. It gives the
              // full row count behind PageCount, RowCount and LastRowOnPage, not the size of this
              // page.
              int total = await lstData.CountAsync();
              // Page is treated as 1-based: with Page 3 and PageSize 10 the query skips 20 rows
              // and takes rows 21 to 30. Only the status "CANCELADO" gets the danger badge, and
              // any other value, null included, shows as Vigente. Url is built as
              // Invoices/printInvoices/id/year/month/AppKey. Only relations with Status "1" are
              // listed. RetencionIVA sorts the withholding's taxes so IVA comes first and takes
              // the first amount, so a withholding with no IVA tax reports another tax's amount. A
              // withholding whose Serie has a description links to the payroll receipt, and the
              // rest link to the withholdings download.
              var listInvoices = await lstData.Skip((pagination.Page - 1) * pagination.PageSize).Take(pagination.PageSize).Select(w => new ListInvoicesViewModel
                  {
                      Id = w.Id,
                      Serie = w.Serie,
                      Folio = w.Folio,
                      CreationDate = w.CreationDate,
                      UpdateDate = w.UpdateDate,
                      Client = w.Client,
                      FormPayment = w.FormPayment,
                      UUID = w.UUID,
                      Total = w.Total,
                      BtnStatusSAT = w.StatusSAT == "CANCELADO" ? "<span class='badge badge-danger'>Cancelado</span>" : "<span class='badge badge-success'>Vigente</span>",
                      StatusMail = w.StatusMail,
                      TypeDocument = w.TypeDocument,
                      PaymentMethod = w.PaymentMethod,
                      RegimenFiscalReceptor = w.RegimenFiscalReceptor,
                      InvoiceTrafficCarta = w.InvoiceTrafficCarta,
                      Url = String.Format("{0}/{1}/{2}/{3}/{4}/{5}", "Invoices","printInvoices", w.Id, w.CreationDate.Year,  w.CreationDate.Month , w.AppKey),
                      InvoicesRelationWithholdings = w.InvoicesRelationWithholdings
                    .Where(irw => irw.Status == "1")
                    .Select(irw => new ListInvoicesRelationWithholding
                    {
                        Id = irw.Withholding.Id,
                        Descripcion = irw.Withholding.WithholdingType.Descripcion,
                        Serie = irw.Withholding.Serie.Descripcion != null ? irw.Withholding.Serie.Descripcion.ToString() : "",
                        Folio = irw.Withholding.Folio != null ? irw.Withholding.Folio.ToString() : "",
                        FechaExpedicion = irw.Withholding.FechaExpedicion,
                        UUID = irw.Withholding.UUID,
                        RetencionIVA = irw.Withholding.WithholdingsTaxes
                            .OrderBy(wt => wt.TaxType.Tax == "IVA" ? 0 : 1)
                            .FirstOrDefault()!.ImpRetenido,
                        StatusSAT = irw.Withholding.StatusSAT,
                        StatusMail = irw.Withholding.StatusMail,
                        Url = irw.Withholding.Serie.Descripcion != null ? "Payroll/showReceipt/" + irw.Withholding.Id : "Withholdings/download/" + irw.Withholding.Id,
                        ExternalReference = irw.ExternalReference  
                    })
                    .ToList() 
                  }).ToListAsync();
              // PageCount rounds up: a total of 25 with PageSize 10 gives 2.5, which becomes 3
              // pages, and a total of 0 gives 0 pages.
              return new PageResult<ListInvoicesViewModel>
              {
                  CurrentPage = pagination.Page,
                  PageCount = (int)Math.Ceiling(total / (double)pagination.PageSize),
                  PageSize = pagination.PageSize,
                  RowCount = total,
                  Results = listInvoices,
                  FirstRowOnPage = pagination.SetRecord(),
                  LastRowOnPage = pagination.RecordNumberFrom(total),
              };
        }

    }
}
