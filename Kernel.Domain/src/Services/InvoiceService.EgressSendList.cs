/*
 * Builds an invoice request as JSON from a view model that lists related documents, posts such
 * JSON to the configured invoicing endpoint, and returns paged lists of stored invoices.
 * CreateObjectInvoiceEgreess resolves catalog ids to codes through _context, derives each line's
 * base and tax, and returns a JSON string. That string has the same shape as the input
 * SendInvoiceSat posts as the form field "invoice". SendInvoiceSat folds the reply into a
 * ResponseSendInvoiceSat. GetListInvoices builds a filter expression step by step over
 * _context.Invoice and pages the result. Settings come from _config under the ServerInvoice
 * section.
 */
using System;
using System.Threading.Tasks;
using Kernel.Domain.DTO;
using System.Collections.Generic;
using Kernel.Domain.Interfaces;
using Kernel.Data;
using Microsoft.Extensions.Configuration;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.CfdiCatalogs;
using Kernel.Domain.DTO.Configuration.Invoices;
using Newtonsoft.Json;
using Kernel.Domain.DTO.Configuration.Invoices.ResponsesAPI;
using System.Net.Http;
using System.Net;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.Utilities;
using System.Linq.Expressions;
using System.Linq;


namespace Kernel.Domain.Services
{
    public partial class InvoiceService : IInvoicesService
    {
        private async Task<string> CreateObjectInvoiceEgreess(CreateViewModel model, string _serie, string _folio)
        {

            // Credentials and flags are read from configuration on every call; the null-forgiving
            // operator only silences warnings, so a missing key still yields null here.
            string UserAccount = _config["ServerInvoice:UserAccount"]!;
            string Username = _config["ServerInvoice:Username"]!;
            string PasswordAccount = _config["ServerInvoice:PasswordAccount"]!;
            bool IsSendInvoice = Convert.ToBoolean(_config["ServerInvoice:IsSendInvoice"]!);
            string VersionCfdi = _config["ServerInvoice:VersionCfdi"]!;

            ResponseSendEgreess _ResponseSendEgreess = new();

            DatosFactura _DatosFactura = new();
            Cliente _DatosCliente = new();


            List<Concepto> _Concepto = new();
            List<Traslado> Traslados = new();
            List<CfdiRelacionado> _ListCfdiRelated = new();


            string _code_tax_regime_issuing = "";
            string _code_tax_regime_receptor = "";
            string _code_coin = "";
            string _code_use_cfdi = "";
            string _code_type_releationship = "";
            string date = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            string _code_pay_method = "";

            decimal _totalInvoice = 0;
            decimal _subtotalInvoice = 0;
            decimal _taxInvoice = 0;

            // Each catalog lookup tolerates a missing row: the code falls back to an empty string
            // instead of throwing, so an unknown id produces an empty field in the payload rather
            // than an error.
            TaxRegime _rfi = await _context.TaxRegimes.FirstOrDefaultAsync(x => x.id_tax_regime == model.id_tax_regime_issuing);
            _code_tax_regime_issuing = _rfi != null ? _rfi.code : "";
            TaxRegime _rfr = await _context.TaxRegimes.FirstOrDefaultAsync(x => x.id_tax_regime == model.id_tax_regime_receptor);
            _code_tax_regime_receptor = _rfr != null ? _rfr.code : "";
            Coins _coins = await _context.Coins.FirstOrDefaultAsync(x => x.id_coin == model.id_coin);
            _code_coin = _coins != null ? _coins.code : "";
            UseCfdi _uscfd = await _context.UseCfdi.FirstOrDefaultAsync(x => x.id_use_cfdi == model.id_use_cfdi);
            _code_use_cfdi = _uscfd != null ? _uscfd.code : "";
            // The model's pay-form id is matched against PayMethod, and its abbreviation, not its
            // code, becomes FormaPago later.
            PayMethod _paymthd = await _context.PayMethod.FirstOrDefaultAsync(x => x.id_pay_method == model.id_pay_form);
            _code_pay_method = _paymthd != null ? _paymthd.abbreviation : "";

            TypeRelationship _typerelation = await _context.TypeRelationship.FirstOrDefaultAsync(x => x.id_type_releationship == model.id_type_releationship);
            _code_type_releationship = _typerelation != null ? _typerelation.code : "";

            // Each entry yields one concept, one transfer in that concept's own list, one matching
            // transfer in the invoice-level list, and one related-document UUID, so all four stay
            // aligned one to one. Duplicate UUIDs are not merged.
            foreach (ListInvoicesEgreess _concept in model.ListInvoicesEgreesses)
            {
                List<Traslado> ListTraslados = new();
                string _classification_sat_unit = "";

                // The unit is matched case-insensitively by lowering both sides; when no unit
                // matches, the concept's unit name is left empty.
                CfdiUnits _cunit = await _context.CfdiUnits.Where(x => x.code.ToLower() == _concept.unitCode.ToLower()).FirstOrDefaultAsync();
                _classification_sat_unit = _cunit != null ? _cunit.name : string.Empty;

                // The entry's discount value is taken as the gross amount of the line, tax
                // included.
                Decimal _TotalConcept = _concept.discount;
                // The base is the gross amount divided by 1.16 and truncated, not rounded, to two
                // decimals. For a gross of 100.00: 100 / 1.16 = 86.2068…, times 100 is 8620.68…,
                // truncated to 8620, so the base is 86.20.
                Decimal _Subtotal = Math.Truncate(_concept.discount / 1.16m * 100) / 100;
                // Tax is the remainder, also truncated, so base plus tax equals the gross whenever
                // the gross has two decimals. In the example, 100.00 − 86.20 = 13.80.
                Decimal _TaxIva = Math.Truncate((_TotalConcept - _Subtotal) * 100) / 100;

                _totalInvoice += _TotalConcept;
                _subtotalInvoice += _Subtotal;
                _taxInvoice += _TaxIva;

                // Per-concept transfer; its rate text matches the 1.16 divisor used above.
                ListTraslados.Add(new Traslado
                {
                    Base = _Subtotal,
                    Impuesto = "002",
                    TipoFactor = "Tasa",
                    TasaOCuota = "0.160000",
                    Importe = _TaxIva
                });

                // The same values are added again as a separate object to the invoice-level list,
                // so the invoice carries one transfer per concept rather than a single summed one.
                Traslados.Add(new Traslado
                {
                    Base = _Subtotal,
                    Impuesto = "002",
                    TipoFactor = "Tasa",
                    TasaOCuota = "0.160000",
                    Importe = _TaxIva
                });

                // Every concept is sent with quantity 1, so the unit value and the amount both
                // equal the truncated base.
                _Concepto.Add(new Concepto
                {
                    ClaveProdServ = _concept.productCode,
                    ClaveUnidad = _concept.unitCode,
                    unidad = _classification_sat_unit,
                    Importe = _Subtotal,
                    noIdentificacion = "377",
                    Cantidad = 1,
                    descripcion = _concept.concept,
                    ValorUnitario = _Subtotal,
                    Impuestos = new Impuestos
                    {
                        TotalImpuestosTrasladados = _TaxIva,
                        Traslados = ListTraslados
                    }
                });

                _ListCfdiRelated.Add(new CfdiRelacionado
                {
                    UUID = _concept.uuid
                });

            }

            // The version is written as a literal here; the VersionCfdi setting read above is not
            // used for it.
            _DatosFactura.Version = "4.0";
            _DatosFactura.no_sucursal = "0";
            _DatosFactura.folio_recibo = _folio;
            _DatosFactura.serie_recibo = _serie;
            _DatosFactura.FormaPago = _code_pay_method;
            _DatosFactura.TipoCambio = "1";
            // MetodoPago takes the model's name as given, while FormaPago comes from the catalog
            // lookup.
            _DatosFactura.MetodoPago = model.name_pay_method;
            _DatosFactura.RegimenFiscal = _code_tax_regime_issuing;
            _DatosFactura.LugarExpedicion = model.expedition_place;
            _DatosFactura.Moneda = _code_coin;
            _DatosFactura.NumCtaPago = "";
            // Two distinct properties whose names differ only in case are both filled: one from
            // the model's document type and one with the series.
            _DatosFactura.TipoDeComprobante = model.type_document;
            _DatosFactura.tipoDeComprobante = _serie;
            _DatosFactura.CondicionesDePago = "";
            // SubTotal and the invoice-level tax total are the sums of the truncated per-line
            // values, so they match the concepts exactly.
            _DatosFactura.SubTotal = _subtotalInvoice;
            _DatosFactura.Impuestos = new Impuestos
            {
                TotalImpuestosTrasladados = _taxInvoice,
                Traslados = Traslados,

            };
            _DatosFactura.CfdiRelacionados = new CfdiRelacionados
            {
                TipoRelacion = _code_type_releationship,
                CfdiRelacionado = _ListCfdiRelated
            };
            _DatosFactura.comentarios = "";
            _DatosFactura.Exportacion = "01";
            _DatosFactura.numero_de_pago = 1;
            _DatosFactura.cantidad_de_pagos = 1;

            _ResponseSendEgreess.datos_factura = _DatosFactura;
            _ResponseSendEgreess.method = "nueva_factura";
            _ResponseSendEgreess.cuenta = UserAccount;
            _ResponseSendEgreess.user = Username;
            _ResponseSendEgreess.password = PasswordAccount;
            // These flags are sent as strings. Requesting the PDF is what lets SendInvoiceSat read
            // pdfBase64 from the reply.
            _ResponseSendEgreess.getPdf = "true";
            _ResponseSendEgreess.enviarFactura = "false";

            _ResponseSendEgreess.cliente = new Cliente
            {
                id = model.id_patient != null ? (int)model.id_patient : model.id_company != null ? (int)model.id_company : 1,
                UsoCFDI = _code_use_cfdi,
                Nombre = model.name_receptor,
                Rfc = model.rfc_receptor,
                RegimenFiscalReceptor = _code_tax_regime_receptor,
                DomicilioFiscalReceptor = model.postal_code_receptor

            };

            _ResponseSendEgreess.conceptos = _Concepto;

            // Serialized with default Newtonsoft settings, so the JSON property names are the DTO
            // property names as declared.
            return JsonConvert.SerializeObject(_ResponseSendEgreess);
        }

        /// <summary>
        /// Returns a result whose uuid_invoice carries different things by outcome. On success it
        /// holds the UUID, or "" for a cancellation. On a service error it holds the error text
        /// with that retcode. On an exception it holds the exception message with a null retCode.
        /// On a status other than 200 or 202, every field stays null.
        /// </summary>
        private async Task<ResponseSendInvoiceSat> SendInvoiceSat(string jsonInvoice, bool is_cancelled = false)
        {
            ResponseSendInvoiceSat _responseModel = new();

            String serverUrl = _config["ServerInvoice:UrlInvoice"]!;

            string? message_return = null;
            string? _retCodeReturn = null;

            string name_pdf_invoice = null;
            string name_xml_invoice = null;
            try
            {
                HttpClient client = new HttpClient();

                //  Generar los parámetros de la petición con el tipo de petición y el JSON de factura generado
                var _values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("invoice", jsonInvoice)
                };

                FormUrlEncodedContent _content = new FormUrlEncodedContent(_values);

                // The default content headers are cleared and Content-Type is added back
                // explicitly, so the request carries exactly this one content header.
                _content.Headers.Clear();
                _content.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                //  Generar la petición con la url correspondiente
                HttpResponseMessage response = await client.PostAsync(serverUrl, _content);

                // Only 200 and 202 bodies are read; any other status skips parsing entirely and
                // leaves every result field null.
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Accepted)
                {
                    //  Obtener la respuesta del servicio
                    var responsestring = await response.Content.ReadAsStringAsync();
                    //  convertiremos la respuesta a una clase
                    responsestring = RemoveLineEndings(responsestring!);

                    ResponseServiceInvoice respuesta = JsonConvert.DeserializeObject<ResponseServiceInvoice>(responsestring!);

                    // A retcode of "1" is the only value treated as success; any other value
                    // passes the service's error text back as the message.
                    if (respuesta.result.retcode != "1")
                    {
                        _retCodeReturn = respuesta.result.retcode;
                        message_return = respuesta.result.error;
                    }
                    else
                    {
                        _retCodeReturn = respuesta.result.retcode;

                        // Cancellations return an empty message and save no files, so the PDF and
                        // XML names stay null.
                        if (!is_cancelled)
                        {
                            message_return = respuesta.result.UUID;
                            // Si no es es una cancelación manda PDF
                            name_pdf_invoice = await SaveInvoicePDF(respuesta.result.pdfBase64, respuesta.result.UUID, "");

                            //Si no es es una cancelación manda XML
                            if (!string.IsNullOrEmpty(respuesta.result.data))
                            {
                                // XML is saved only when the reply's data field is non-empty;
                                // otherwise its name stays null while the PDF name is set.
                                var result_xml = RemoveLinesXml(respuesta.result.data);
                                name_xml_invoice = SaveXmlInvoice(result_xml);
                            }
                        }
                        else
                        {
                            message_return = "";
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a network error, a JSON parse error or a file save error,
                // ends here. The empty file names distinguish this path from the non-OK-status
                // path, where they remain null.
                _retCodeReturn = null;
                message_return = ex.Message;
                name_pdf_invoice = "";
                name_xml_invoice = "";
            }

            _responseModel.retCode = _retCodeReturn;
            _responseModel.uuid_invoice = message_return;
            _responseModel.name_pdf_invoice = name_pdf_invoice;
            _responseModel.name_xml_invoice = name_xml_invoice;

            return _responseModel;
        }

        public async Task<PageResult<ListInvoicesViewModel>> GetListInvoices(IPaginationUtility pagination, int? id_branch = null, string search = null, string serie = null,
        string folio = null, string rfc = null, string typeDocument = null, string typePayMethod = null, string dateIni = null, string dateEnd = null)
        {
            PageResult<ListInvoicesViewModel> _PageResult = new();

            // Soft-deleted rows are always excluded. Each optional filter below is added with And,
            // so every supplied filter must hold.
            Expression<Func<Invoices, bool>> condition = i => i.deleted_at == null;

            if (id_branch != null)
                condition = condition.And(i => i.id_branch == id_branch);

            if (!string.IsNullOrEmpty(serie))
                condition = condition.And(i => i.serie == serie);

            if (!string.IsNullOrEmpty(folio))
                condition = condition.And(i => i.folio == folio);

            if (!string.IsNullOrEmpty(rfc))
                condition = condition.And(i => i.rfc_receptor == rfc);
            if (!string.IsNullOrEmpty(typeDocument))
                condition = condition.And(i => i.type_invoice == typeDocument);

            if (!string.IsNullOrEmpty(typePayMethod))
                condition = condition.And(i => i.name_pay_method == typePayMethod);

            if (!string.IsNullOrEmpty(dateIni) || !string.IsNullOrEmpty(dateEnd))
            {
                if (!string.IsNullOrEmpty(dateIni) && !string.IsNullOrEmpty(dateEnd))
                {
                    // The input is parsed, reformatted to the start or end of its day and parsed
                    // again, which widens the range to whole days. For example, an end of 14:30
                    // becomes 23:59:59 of the same day. Unparsable text makes DateTime.Parse
                    // throw.
                    var _parseDateIni = DateTime.Parse(dateIni!).ToString("yyyy-MM-dd 00:00:00");
                    var _parseDateEnd = DateTime.Parse(dateEnd!).ToString("yyyy-MM-dd 23:59:59");
                    DateTime _DateIni = DateTime.Parse(_parseDateIni);
                    DateTime _DateEnd = DateTime.Parse(_parseDateEnd);

                    // created_at is compared with both whole-day bounds inside the expression.
                    condition = condition.And(i => DateTime.Compare(i.created_at, _DateIni) >= 0 && DateTime.Compare(i.created_at, _DateEnd) <= 0);
                }
                else
                {
                    // With only one bound supplied, the range is open on the other side.
                    if (!string.IsNullOrEmpty(dateIni))
                    {
                        var _parseDateIni = DateTime.Parse(dateIni!).ToString("yyyy-MM-dd 00:00:00");
                        DateTime _DateIni = DateTime.Parse(_parseDateIni);
                        condition = condition.And(i => DateTime.Compare(i.created_at, _DateIni) >= 0);
                    }
                    else
                    {
                        var _parseDateEnd = DateTime.Parse(dateEnd!).ToString("yyyy-MM-dd 23:59:59");
                        DateTime _DateEnd = DateTime.Parse(_parseDateEnd);
                        condition = condition.And(i => DateTime.Compare(i.created_at, _DateEnd) <= 0);
                    }
                }
            }

            // Only null skips the search; an empty or blank string still adds the condition. RFC
            // and name are compared in lower case on both sides, while folio and serie are
            // compared against the lowered value without lowering the column.
            if (search != null)
            {
                string searchValue = search!.ToLower().Trim();

                condition = condition.And(i => i.rfc_receptor!.ToLower().Contains(searchValue)
                    || i.name_receptor!.ToLower().Contains(searchValue)
                    || !string.IsNullOrEmpty(i.folio!) && i.folio!.Contains(searchValue)
                    || !string.IsNullOrEmpty(i.serie!) && i.serie!.Contains(searchValue));
            }

            // Non-positive page values are corrected on the caller's own pagination object, which
            // is then attached to the result. For example, page 0 and size 0 become page 1 and
            // size 25.
            pagination.Page = pagination.Page <= 0 ? 1 : pagination.Page;
            pagination.PageSize = pagination.PageSize <= 0 ? 25 : pagination.PageSize;
            _PageResult.Pagination = pagination;

            // TotalPages receives the number of matching rows, counted with the same condition
            // before paging.
            _PageResult.TotalPages = await _context.Invoice.Where(condition).CountAsync();

            // With no matches, the method returns early and Payload is left unassigned.
            if (_PageResult.TotalPages == 0)
                return _PageResult;

            // For example, page 3 with a size of 25 skips 50 rows.
            int _RowsToSkip = (pagination.Page - 1) * pagination.PageSize;

            _PageResult.Payload = await _context.Invoice.Where(condition)
                .AsNoTracking()
                .OrderByDescending(item => item.id_invoice)
                .Skip(_RowsToSkip)
                .Take(pagination.PageSize)
                .Select(x => new ListInvoicesViewModel
                {
                    id_invoice = x.id_invoice,
                    serie = x.serie,
                    folio = x.folio,
                    rfc = x.rfc_receptor,
                    full_name = x.name_receptor,
                    postal_code = x.postal_code_receptor,
                    type_pay_method = x.name_pay_method,
                    total_invoice = x.InvoiceDetails!.Sum(d => (d.price + d.price_urgent + d.price_tax) - d.price_retentions),
                    created_at = x.created_at,
                    updated_at = x.updated_at,
                    type_document = x.type_invoice,
                    id_patient = x.id_patient,
                    file_invoice = x.name_pdf_invoice,
                    file_xml_invoice = x.name_xml_invoice,
                    id_payment = null,
                    id_purchase = null,
                    uuid_related = null
                })
                .ToListAsync();

            return _PageResult;
        }
    }
}
