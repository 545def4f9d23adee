/*
 * Reads, issues and cancels invoice records and their tax documents, and renders stored invoices
 * through the PDF utility. GetInvoiceById loads one invoice, its catalog relations and its detail
 * rows into a view model, and the two document methods pass that model to _CreatePdfUtility.
 * CreateOrUpdateInvoice works out serie and folio, builds the document JSON for the document type
 * and sends it through SendInvoiceSat. It calls GenerateInvoiceAsync only when the reply code is
 * "1". CreateCancellationCfdi checks every requested cancellation before sending one batched
 * request, and marks invoices as status 2 only after a "1" reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Kernel.Domain.Interfaces;
using Kernel.Domain.DTO.Configuration.PreInvoice;
using Kernel.Domain.Exceptions;
using Kernel.Entities.Configuration.CfdiCatalogs;
using Kernel.Domain.DTO.Configuration.Invoices;
using Kernel.Data;
using Kernel.Entities.Configuration;
using Kernel.Domain.Utilities;

namespace Kernel.Domain.Services
{
  public partial class InvoiceService : IInvoicesService
  {
    /// <summary>
    /// Builds the full header-and-detail view model for one invoice. With allowAllInvoices false
    /// only status 0 matches; with true any status of 0 or above matches, so an invoice cancelled
    /// to status 2 is still found.
    /// </summary>
    public async Task<InvoiceHeaderViewModel> GetInvoiceById(int id_invoice, bool allowAllInvoices = false)
    {
      InvoiceHeaderViewModel Invoice_model = new InvoiceHeaderViewModel();
      List<InvoiceBodyDetailViewModel> invoice_body = new List<InvoiceBodyDetailViewModel>();
      // Every navigation read further down (TaxRegimeReceptor, CfdiMonths, Company, UseCfdi, Coins
      // and the rest) relies on these Includes; a relation left out here would come back unloaded.
      Invoices _Invoice =
        await _context.Invoice!.Include(x => x.Patient)
          .Include(x => x.Company).Include(x => x.CompanyBusinessName)
          .Include(x => x.CommercialLine).Include(x => x.UseCfdi).Include(x => x.PayMethod)
          .Include(x => x.Coins).Include(x => x.CfdiPeriodicity).Include(x => x.CfdiMonths)
          .Include(x => x.TaxRegimeIssuing).Include(x => x.TaxRegimeReceptor)
          .Where(x =>
              x.id_invoice == id_invoice &&
              (
                allowAllInvoices
                  ? x.status_invoice >= 0 // Permitir todas las facturas que no estén eliminadas
                  : x.status_invoice == 0 // Filtrar solo facturas activas
              )
          ).FirstOrDefaultAsync();
      // Thrown both for an unknown id and for an invoice whose status is excluded by the
      // allowAllInvoices filter.
      if (_Invoice == null) {
        throw new KernelNotFoundException("La prefactura seleccionada no se encontro");
      }
      Invoice_model.id_invoice = id_invoice;
      Invoice_model.type_document = _Invoice.type_invoice;
      Invoice_model.serie = _Invoice.serie;
      Invoice_model.folio = _Invoice.folio;
      // The registration date is returned as text in day-month-year, 24-hour form, for example
      // 05-03-2024 14:07:00.
      Invoice_model.fecha_registro = _Invoice.created_at.ToString("dd-MM-yyyy HH:mm:ss");
      // Receptor RFC, name and postal code are trimmed before they reach the model.
      Invoice_model.rfc = _Invoice.rfc_receptor.Trim();
      Invoice_model.id_tax_regime = _Invoice.id_tax_regime_receptor;
      Invoice_model.code_tax_regime_receptor = _Invoice.TaxRegimeReceptor.code;
      Invoice_model.name_tax_regime_receptor = _Invoice.TaxRegimeReceptor.name;
      Invoice_model.name_receptor = _Invoice.name_receptor.Trim();
      Invoice_model.postal_code = _Invoice.postal_code_receptor.Trim();
      // filter_type_billing records who was billed: "3" for general public, "2" for a company, "1"
      // for a patient. General public takes the month and periodicity catalogs and is always
      // FISICA; the other two take person type and email from the billed party.
      if (_Invoice.is_general_public == true) {
        Invoice_model.filter_type_billing = "3";
        Invoice_model.id_month = _Invoice.id_month;
        Invoice_model.code_month = _Invoice.CfdiMonths.code;
        Invoice_model.name_month = _Invoice.CfdiMonths.name;
        Invoice_model.id_periodicity = _Invoice.id_periodicity;
        Invoice_model.code_periodicity = _Invoice.CfdiPeriodicity.code;
        Invoice_model.name_periodicity = _Invoice.CfdiPeriodicity.name;
        Invoice_model.type_person = "FISICA";
      }
      else {
        // A company id takes precedence over the patient, so an invoice carrying both ids is shown
        // as company billing.
        if (_Invoice.id_company != null) {
          Invoice_model.filter_type_billing = "2";
          Invoice_model.id_company = _Invoice.id_company;
          Invoice_model.name_company = _Invoice.Company.code + " " + _Invoice.Company.name;
          Invoice_model.id_company_business_name = _Invoice.id_company_business_name;
          // For receptors a type_person of 1 maps to FISICA and any other value to MORAL. For the
          // issuing commercial line the flag is boolean, and true means MORAL.
          Invoice_model.type_person = _Invoice.CompanyBusinessName.type_person == 1 ? "FISICA" : "MORAL";
          Invoice_model.email_receptor = _Invoice.CompanyBusinessName.email.Trim();
        }
        else {
          Invoice_model.filter_type_billing = "1";
          Invoice_model.id_patient = _Invoice.id_patient;
          Invoice_model.type_person = _Invoice.Patient.type_person == 1 ? "FISICA" : "MORAL";
          Invoice_model.email_receptor = _Invoice.Patient.email;
        }
      }
      Invoice_model.id_commercial_line = _Invoice.id_commercial_line;
      Invoice_model.name_commercial_line = _Invoice.CommercialLine.long_name;
      Invoice_model.id_tax_regime_issuing = _Invoice.id_tax_regime_issuing;
      Invoice_model.code_tax_regime_issuing = _Invoice.TaxRegimeIssuing.code;
      Invoice_model.name_tax_regime_issuing = _Invoice.TaxRegimeIssuing.name;
      Invoice_model.type_person_issuing = _Invoice.CommercialLine.type_person == true ? "MORAL" : "FISICA";
      Invoice_model.rfc_issuing = _Invoice.rfc_issuing;
      Invoice_model.id_use_cfdi = _Invoice.id_use_cfdi;
      Invoice_model.code_use_cfdi = _Invoice.UseCfdi.code;
      Invoice_model.name_use_cfdi = _Invoice.UseCfdi.description;
      Invoice_model.id_pay_form = _Invoice.id_pay_form;
      Invoice_model.code_pay_form = _Invoice.PayMethod.abbreviation;
      Invoice_model.name_pay_form = _Invoice.PayMethod.name;
      Invoice_model.id_coin = _Invoice.id_coin;
      Invoice_model.code_coin = _Invoice.Coins.code;
      Invoice_model.name_coin = _Invoice.Coins.name;
      Invoice_model.decimals_coin = _Invoice.Coins.decimals;
      Invoice_model.icon_coin = _Invoice.Coins.icon;
      // The visualization type and the year are stored as numbers but exposed as strings.
      Invoice_model.type_visualization_document = _Invoice.type_visualization_invoice.ToString();
      Invoice_model.year = _Invoice.year.ToString();
      Invoice_model.name_pay_method = _Invoice.name_pay_method;
      Invoice_model.expedition_place = _Invoice.expedition_place;
      Invoice_model.payment_conditions = _Invoice.payment_conditions;
      Invoice_model.type_change_coin = _Invoice.type_change_coin;
      Invoice_model.is_general_public = _Invoice.is_general_public;
      Invoice_model.additional_comments = _Invoice.additional_comments;
      // send_invoiced is always false in this model, whatever the stored invoice holds.
      Invoice_model.send_invoiced = false;
      // The global description is passed on only for visualization type 2; for every other type it
      // is null.
      Invoice_model.global_description = _Invoice.type_visualization_invoice == 2 ? _Invoice.description_global : null;
      // Detail rows are read in id_invoice_detail order, so the body keeps insertion order, and
      // each work-order, exam and profile relation used in the mapping is included.
      List<InvoiceDetails> _invoice_detail = await _context.InvoiceDetails!
        .Include(x => x.WorkOrder).ThenInclude(x => x.patient)
        .Include(x => x.WorkOrderExam).ThenInclude(we => we.exam)
        .Include(x => x.WorkOrderProfile).ThenInclude(wp => wp.profile)
        .Where(x => x.id_invoice == id_invoice)
        .OrderBy(x => x.id_invoice_detail)
        .ToListAsync();
      // Each detail becomes one body line with quantity 1. A row with a work-order profile carries
      // profile id, name and code and leaves the exam fields null; a row without one does the
      // reverse. The patient name is blank for micro work orders.
      foreach (var detail in _invoice_detail) {
        invoice_body.Add(new InvoiceBodyDetailViewModel() {
          quantity = 1,
          id_invoice_detail = detail.id_invoice_detail,
          id_invoice = detail.id_invoice,
          id_work_order = detail.id_work_order,
          id_work_order_exam = detail.id_work_order_exam,
          id_work_order_profile = detail.id_work_order_profile,
          id_exam = detail.id_work_order_profile == null ? detail.WorkOrderExam.id_exam : null,
          id_profile = detail.id_work_order_profile == null ? null : detail.WorkOrderProfile.id_profile,
          id_price = detail.id_price,
          id_profile_price = detail.id_profile_price,
          id_profile_curve_price = detail.id_profile_curve_price,
          id_class_product_service = detail.id_class_product_service,
          id_product_service = detail.id_product_service,
          id_unit = detail.id_unit,
          product_code_service = detail.product_code_service,
          identification_code = null,
          code_unit = detail.code_unit,
          name_unit = detail.name_unit,
          nim = detail.nim,
          description = detail.description,
          price = detail.price,
          price_urgent = detail.price_urgent,
          total_discount = detail.total_discount,
          price_tax = detail.price_tax,
          retention = detail.price_retentions,
          is_general_public = detail.is_general_public,
          name_patient = detail.WorkOrder.is_micro ? "" : $"{detail.WorkOrder.patient.name} {detail.WorkOrder.patient.paternal_surname} {detail.WorkOrder.patient.maternal_surname}",
          created = detail.WorkOrder.created_at,
          name_exam = detail.id_work_order_profile == null ? detail?.WorkOrderExam?.exam?.name : null,
          name_profile = detail.id_work_order_profile == null ? null : detail?.WorkOrderProfile?.profile?.name,
          code_exam = detail.id_work_order_profile == null ? detail?.WorkOrderExam?.exam?.code : null,
          code_profile = detail.id_work_order_profile == null ? null : detail?.WorkOrderProfile?.profile?.code
        });
      }
      // The body is an empty list, not null, when the invoice has no details.
      Invoice_model.invoiceBodyDetails = invoice_body;
      return Invoice_model;
    }

    /// <summary>
    /// Issues a tax document and stores it. A null id_invoice means a new record; otherwise the
    /// existing row's serie, folio and settings id are reused. With is_preview the tax service is
    /// skipped and only GenerateInvoiceAsync runs.
    /// </summary>
    public async Task<DetailViewModel> CreateOrUpdateInvoice(CreateViewModel model, bool is_preview = false) {
      DetailViewModel response_data = new DetailViewModel();
      string filename_pdf = "";
      string filename_xml = "";
      string uuid_invoice = "";
      string? ret_code_invoice = null;
      // Stays 0 for a new invoice whose commercial line is 0 or less, because the settings lookup
      // is skipped in that case.
      int _id_invoice_settings = 0;
      string _serie = "";
      string _folio = "";
      int id_invoice_response = 0;
      Invoices? _findInvoice = null;
      if (model.id_invoice is null) {
        string nullIfIsMicro = "";
        // Serie and settings id come from the branch's configuration for this document type. The
        // configured initial folio is only a fallback for when GetFolio returns null.
        if (model.id_commercial_line > 0) {
          var _getInitialFolio = await GetFolioSerieByTypeInvoice(model.id_branch, model.type_document);
          if (_getInitialFolio == null) {
            throw new KernelConflictException("Debes configurar la serie y folio para la sucursal en la que estas registrado, con el tipo de documento: ");
          }
          _serie = _getInitialFolio.serie;
          _id_invoice_settings = _getInitialFolio.id_invoice_settings;
          _folio = _getInitialFolio.initial_folio.ToString();
        }
        // GetFolio's non-null result replaces the initial folio, so the folio actually used comes
        // from this call whenever it gives one.
        nullIfIsMicro = await GetFolio(_id_invoice_settings);
        if (nullIfIsMicro != null){
          _folio = nullIfIsMicro;
        }
      }
      else {
        // The existing record is only read for numbering here; writing the changes is left to
        // GenerateInvoiceAsync.
        _findInvoice = await _context.Invoice!.Where(x => x.id_invoice == model.id_invoice).FirstOrDefaultAsync();
        if (_findInvoice == null) {
          throw new KernelNotFoundException("No se encontraron resultados");
        }
        _serie = _findInvoice.serie;
        _id_invoice_settings = _findInvoice.id_invoice_settings;
        _folio = _findInvoice.folio;
      }

      // Document type "I" chooses between the general-public and the regular builder, "P" builds a
      // payment document and "E" builds the Egreess variant. Any other type leaves the JSON empty.
      if (!is_preview) {
        string objectCFDIJson ="";
        if (model.type_document == "I") {
          if (model.is_general_public) {
            objectCFDIJson= await CreateObjectInvoiceGeneralPublic(model, _serie, _folio);
          }
          else {
            objectCFDIJson=await CreateObjectInvoice(model, _serie, _folio);
          }
        }
        else if(model.type_document == "P") {
          objectCFDIJson = await CreateObjectInvoicePayment(model, _serie, _folio);
        }
        else if (model.type_document == "E") {
          objectCFDIJson= await CreateObjectInvoiceEgreess(model, _serie, _folio);
        }
        // Only the reply's uuid, retCode and the two file names are kept; persistence depends on
        // retCode alone.
        if (objectCFDIJson!="") {
          ResponseSendInvoiceSat responseSatInvoice = await SendInvoiceSat(objectCFDIJson, false);
          uuid_invoice=responseSatInvoice.uuid_invoice;
          ret_code_invoice=responseSatInvoice.retCode;
          filename_pdf=responseSatInvoice.name_pdf_invoice;
          filename_xml=responseSatInvoice.name_xml_invoice;
        }
        else {
          // With no JSON, the uuid slot holds an error text and retCode stays null, so the
          // conflict below is thrown carrying this text.
          uuid_invoice = "No se valido correctamente";
        }
      }
      else {
        // A preview pretends success with retCode "1" and empty uuid and file names, so it is
        // stored with no tax-service call.
        uuid_invoice = "";
        ret_code_invoice = "1";
        filename_pdf = "";
        filename_xml = "";
      }

      // Anything other than "1" aborts before storage. The uuid_invoice field then serves as the
      // error message, from the service reply or from the missing-JSON branch.
      if (ret_code_invoice == "1") {
        // type_invoice_company must parse as an integer, or int.Parse throws before anything is
        // stored. The regular-invoice flag passed is simply the inverse of is_general_public.
        id_invoice_response = await GenerateInvoiceAsync(model, is_preview, filename_xml, filename_pdf, int.Parse(model.type_invoice_company), uuid_invoice, model.is_general_public, !model.is_general_public, model.global_description, _id_invoice_settings, _folio, _serie);
      }
      else {
        throw new KernelConflictException(uuid_invoice);
      }
      response_data.id_invoice = id_invoice_response;
      return response_data;
    }

    /// <summary>
    /// Cancels a batch of issued invoices with the tax service in one request, then records each
    /// cancellation locally. No database change happens unless the whole request returns "1".
    /// </summary>
    public async Task CreateCancellationCfdi(List<CreateCancellationModel> model,int id_user) {
      string UserAccount = _config["ServerInvoice:UserAccount"];
      string Username = _config["ServerInvoice:Username"];
      string PasswordAccount = _config["ServerInvoice:PasswordAccount"];
      bool isSendInvoice = Convert.ToBoolean(_config["ServerInvoice:IsSendInvoice"]);
      string version_cfdi = _config["ServerInvoice:VersionCfdi"];
      string objectCancellationJson = "";
      ResponseSendCancellationInvoice objectCancellation = new ResponseSendCancellationInvoice();

      List<ListCancellations> listCancellations = new List<ListCancellations>();
      // An empty batch is rejected before any lookup or network call.
      if (model.Count == 0)
      {
        throw new KernelConflictException("Debes seleccionar al menos una factura para cancelar");
      }
      // Ids with no matching invoice are skipped silently and never enter the request.
      foreach (var _invoice in model)
      {
        Invoices? _findInvoice = await _context.Invoice!.Where(x => x.id_invoice == _invoice.id_invoice).FirstOrDefaultAsync();
        if (_findInvoice != null)
        {
          string? foliofiscalAcancelar = null;
          // Reason "01" requires a replacement UUID. "04" is allowed only for general-public
          // invoices, and any other code only for invoices that are not general public; for
          // example, "02" on a general-public invoice fails.
          switch (_invoice.cancellation_code)
          {
            case "01": // Comprobantes emitidos con errores con relación.
              if (_invoice.uuid_to == "" || _invoice.uuid_to == null)
              {
                foliofiscalAcancelar = "Ingresa el folio fiscal de la nueva factura relacionada";
              }
              break;
            case "04": // Operación nominativa relacionada en la factura global
              if (!_findInvoice.is_general_public)
              {
                foliofiscalAcancelar = "Para seleccionar el código 04, la factura tiene que ser de Público en general";
              }
              break;
            default: // 02 y 03
              if (_findInvoice.is_general_public)
              {
                foliofiscalAcancelar = "Debes seleccionar el código 04 para facturas como Público en general";
              }
              break;
          }
          // The first invalid entry throws, so nothing from the batch is sent.
          if(foliofiscalAcancelar != "" && foliofiscalAcancelar != null)
          {
            throw new KernelConflictException(foliofiscalAcancelar);
          }
          // The request names the invoice by the caller's uuid_from, not by the UUID stored on the
          // invoice row.
          listCancellations.Add(new ListCancellations()
          {
            uuid = _invoice.uuid_from,
            Motivo = _invoice.cancellation_code,
            FolioSustitucion = _invoice.uuid_to
          });
        }
      }

      // The payload carries method "cancelarCFDI", the account credentials from configuration and
      // every validated entry, serialized with Newtonsoft.Json.
      objectCancellation.id_transaccion = 0;
      objectCancellation.method = "cancelarCFDI";
      objectCancellation.cuenta = UserAccount;
      objectCancellation.user = Username;
      objectCancellation.password = PasswordAccount;
      objectCancellation.cancelaciones = listCancellations;
      objectCancellationJson = Newtonsoft.Json.JsonConvert.SerializeObject(objectCancellation);
      // The second argument is true here and false for issuing, telling SendInvoiceSat this is a
      // cancellation.
      ResponseSendInvoiceSat responseSatCancellation = await SendInvoiceSat(objectCancellationJson, true);
      if (responseSatCancellation.retCode == "1") {
        foreach (var _invoice in model)
        {
          // This pass walks the original model again, so each invoice and the cancellation catalog
          // entry for its code are queried a second time.
          Invoices? _findInvoice = await _context.Invoice!.Where(x => x.id_invoice == _invoice.id_invoice).FirstOrDefaultAsync();
          CfdiCancellations? _findCodeCancellation= await _context.CfdiCancellations.Where(x=>x.code==_invoice.cancellation_code).FirstOrDefaultAsync();
          int? _id_invoice_related = null;
          // For reason "01" the replacement is looked up by stored UUID. If no invoice has that
          // UUID, the related id stays null but the cancellation is still recorded.
          if (_invoice.cancellation_code == "01") // Comprobantes emitidos con errores con relación.
          {
            Invoices? findInvoiceRelated = await _context.Invoice!.Where(x => x.UUID == _invoice.uuid_to).FirstOrDefaultAsync();
            if(findInvoiceRelated != null) {
              _id_invoice_related = findInvoiceRelated.id_invoice;
            }
          }
          // An invoice or cancellation code that is not found is skipped here, even though the tax
          // service has already accepted the batch.
          if (_findInvoice != null && _findCodeCancellation!=null) {
            // Status 2 marks the cancellation; GetInvoiceById still returns such an invoice with
            // allowAllInvoices true, but not with false.
            _findInvoice.status_invoice = 2;
            _findInvoice.date_cancellation = DateTime.Now;
            _findInvoice.id_user_cancellation = id_user;
            _findInvoice.id_cfdi_cancellation = _findCodeCancellation.id_cfdi_cancellation;
            _findInvoice.id_invoice_related = _id_invoice_related;
            // Changes are saved per invoice, so a failure partway through leaves the earlier
            // invoices already updated.
            await _context.SaveChangesAsync();
          }
        }
      }
      else {
        // On a rejected batch the service message comes through the uuid_invoice field, and no
        // invoice is changed.
        throw new KernelConflictException(responseSatCancellation.uuid_invoice);
      }
    }
    /// <summary>
    /// Only a status-0 invoice reaches MakeInvoice; any other status raises the not-found exception
    /// from GetInvoiceById.
    /// </summary>
    public async Task<string> CreateInvoiceDocument(int id_invoice) {
      InvoiceHeaderViewModel invoice = await GetInvoiceById(id_invoice, false);
      return _CreatePdfUtility.MakeInvoice(invoice, _config);
    }
    /// <summary>
    /// Accepts an invoice of any non-negative status, cancelled ones included, and returns whatever
    /// string MakeInvoiceSupport produces.
    /// </summary>
    public async Task<string> CreateInvoiceSupport(int id_invoice) {
      InvoiceHeaderViewModel invoice = await GetInvoiceById(id_invoice, true);
      return _CreatePdfUtility.MakeInvoiceSupport(invoice, _config);
    }
  }
}
