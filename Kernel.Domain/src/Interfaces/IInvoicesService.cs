/*
 * Declares invoice operations: lookups of work orders and invoices, paged invoice lists, creating
 * or previewing an invoice, cancellation, document output and order details for global invoices.
 * Every member is asynchronous.
 */
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Invoices;
using Kernel.Domain.DTO.Configuration.PreInvoice;
using Kernel.Domain.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IInvoicesService
    {
        Task<List<ListFilterWorkOrders>> GetFilterWorkOrders(string query);
        /// <summary>
        /// Only the invoice type is required; the company id, patient id and is_general_pubic flag
        /// default to null.
        /// </summary>
        Task<List<ListInvoices>> FilterInvoices(string type_invoice, int? id_company = null, int? id_patient = null, bool? is_general_pubic = null);
        Task<ListFilterInvoices> GetDetailInvoice(int id_invoice);
        Task<PageResult<ListInvoicesViewModel>> GetListInvoices(IPaginationUtility pagination, int? id_branch = null, string search = null, string serie = null, string folio = null, string rfc = null, string typeDocument = null, string typePayMethod = null, string dateIni = null, string dateEnd = null);
        /// <summary>
        /// allowAllInvoices defaults to false when the caller leaves it out.
        /// </summary>
        Task<InvoiceHeaderViewModel> GetInvoiceById(int id_invoice, bool allowAllInvoices = false);
        /// <summary>
        /// is_preview defaults to false; the result is a DetailViewModel either way.
        /// </summary>
        Task<DetailViewModel> CreateOrUpdateInvoice(CreateViewModel model, bool is_preview = false);
        /// <summary>
        /// Takes a list of CreateCancellationModel entries and a user id.
        /// </summary>
        Task CreateCancellationCfdi(List<CreateCancellationModel> model, int id_user);
        Task<string> CreateInvoiceDocument(int id_invoice);
        Task<string> CreateInvoiceSupport(int id_invoice);
        /// <summary>
        /// Takes twelve arguments, all required, and yields an int; id_invoice_settings is the only
        /// nullable value type among them.
        /// </summary>
        Task<int> GenerateInvoiceAsync(CreateViewModel model, bool is_preinvoice, string doc_xml, string doc_pdf, int type_visualization_invoice, string code_uuid, bool is_global, bool is_individual, string global_description, int? id_invoice_settings, string folio, string serie);
        Task<List<ListDetailWorkOrder>> GetDetailOrdersForGlobal(int id_coin, int id_company, string dateFrom, string dateTo, int id_work_order, string type_invoice, bool type_person);
        /// <summary>
        /// Differs from GetListInvoices only in the case of its first letter, which C# treats as a
        /// separate member; here every filter is required and pagination comes last, so positional
        /// arguments do not carry over between the two.
        /// </summary>
        Task<PageResult<ListInvoicesViewModel>> getListInvoices(string dateIni, string dateEnd, int? id_branch, string serie, string folio, string rfc, string typeDocument, string typePayMethod, string search, IPaginationUtility pagination);
    }
}
