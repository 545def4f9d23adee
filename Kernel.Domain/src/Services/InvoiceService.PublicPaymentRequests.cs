/*
 * Builds the JSON request bodies for the invoicing server for two kinds of CFDI documents. The
 * first is a global invoice to the general public that sums up a set of sale details. The second
 * is a payment complement that records payments against earlier invoices. Both private methods
 * read credentials from the ServerInvoice configuration section, turn catalog ids from the
 * CreateViewModel into catalog codes with sequential database queries, compute amounts, fill
 * nested DTOs and return them serialised with JsonConvert. The caller supplies series and folio;
 * neither method sends or saves anything, but the payment method writes each payment's new
 * outstanding balance back into the model.
 */
using Kernel.Domain.DTO.Configuration.Invoices;
using Kernel.Entities.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration.CfdiCatalogs;

namespace Kernel.Domain.Services
{
    public partial class InvoiceService : IInvoicesService
    {
        /*InvoiceObjectGeneralPublicModel = nueva_factura sirve para crear facturas nuevas*/
        private async Task<string> CreateObjectInvoiceGeneralPublic(CreateViewModel model, string _serie, string _folio)
        {
            /*Datos de facturación*/
            string UserAccount = _config["ServerInvoice:UserAccount"]; ;
            // Settings are read from configuration on every call. A missing key yields null, and
            // Convert.ToBoolean turns a null IsSendInvoice into false but throws FormatException
            // for any text other than a boolean.
            string Username = _config["ServerInvoice:Username"]; ;
            string PasswordAccount = _config["ServerInvoice:PasswordAccount"]; ;
            bool IsSendInvoice = Convert.ToBoolean(_config["ServerInvoice:IsSendInvoice"]);
            string VersionCfdi = _config["ServerInvoice:VersionCfdi"];

            //Clases
            InvoiceObjectGeneralPublicModel invoiceObject = new InvoiceObjectGeneralPublicModel();//Principal
            HeaderInvoiceGeneralPublic invoiceHeader = new HeaderInvoiceGeneralPublic();//Encabezado
            GlobalInformation globalInformation = new GlobalInformation();//Informcación global
            HeaderTaxes invoiceHeaderTaxes = new HeaderTaxes();//Impustos
            List<TransfersTaxes> invoiceTransfersTaxes = new List<TransfersTaxes>(); // Traslados impuestos
            InformationClientGeneralPublic invoiceClientInformation = new InformationClientGeneralPublic();//Informaión del cliente.
            List<ConceptsInvoiceGlobalInformation> invoiceConcepts = new List<ConceptsInvoiceGlobalInformation>();//Conceptos.

            //Catálogos cfdi --> identificar esas variables con el nombre que se esta enviando desde el frontend

            string _code_pay_form = string.Empty;
            string _code_tax_regime_issuing = string.Empty;
            string _code_coin = string.Empty;
            string _code_tax_regime_receptor = string.Empty;
            string _code_use_cfdi = string.Empty;
            string _code_month = string.Empty;
            string _code_periodicity = string.Empty;

            // Each catalog id is resolved to its code by a separate query that is awaited before
            // the next one starts, since a single DbContext does not allow concurrent operations.
            // When no row matches, the code stays an empty string and the invoice is still built.
            var paymethod = await _context.PayMethod.Where(x => x.id_pay_method == model.id_pay_form).FirstOrDefaultAsync(); //Aqui le mandamos el id del método de pago de la factura global
            if (paymethod != null) { _code_pay_form = paymethod.abbreviation; } // aqui nos retorna la abreviación del método de pago
            var coin = await _context.Coins.Where(x => x.id_coin == model.id_coin).FirstOrDefaultAsync();
            if (coin != null) { _code_coin = coin.code; }
            var taxRegimeIssuing = await _context.TaxRegimes.Where(x => x.id_tax_regime == model.id_tax_regime_issuing).FirstOrDefaultAsync();
            if (taxRegimeIssuing != null) { _code_tax_regime_issuing = taxRegimeIssuing.code; }
            var taxRegimeReceptor = await _context.TaxRegimes.Where(x => x.id_tax_regime == model.id_tax_regime_receptor).FirstOrDefaultAsync();
            if (taxRegimeReceptor != null) { _code_tax_regime_receptor = taxRegimeReceptor.code; }
            var useCdfi = await _context.UseCfdi.Where(x => x.id_use_cfdi == model.id_use_cfdi).FirstOrDefaultAsync();
            if (useCdfi != null) { _code_use_cfdi = useCdfi.code; }
            var month = await _context.CfdiMonth.Where(x => x.id_month == model.id_month).FirstOrDefaultAsync();
            if (month != null) { _code_month = month.code; }
            var periodicity = await _context.CfdiPeriodicity.Where(x => x.id_periodicity == model.id_periodicity).FirstOrDefaultAsync();
            if (periodicity != null) { _code_periodicity = periodicity.code; }

            // These doubles accumulate across all non-deleted details. Discount and tax are kept
            // apart from the subtotal so the total can be derived after the loop.
            double totalInvoice = 0.0;
            double subTotalInvoice = 0.0;
            double totalTax = 0.0;
            double totalDiscount = 0.0;

            // Details flagged is_deleted add neither a concept nor amounts. An empty or fully
            // deleted list yields no concepts and totals of zero.
            foreach (var item in model.listInvoiceDetails.Where(x => !x.is_deleted))
            {
                ConceptsTaxes invoiceCsConceptsTaxes = new ConceptsTaxes();
                List<TransfersTaxes> invoiceCsTransfersTaxes = new List<TransfersTaxes>();
                // The subtotal includes the urgent surcharge, so each detail contributes price
                // plus price_urgent before any discount.
                subTotalInvoice = subTotalInvoice + (double)item.price + (double)item.price_urgent;
                totalTax = totalTax + (double)item.price_tax;
                totalDiscount = totalDiscount + (double)item.total_discount;
                // The concept's tax base is price plus surcharge minus that detail's discount,
                // while the tax amount is copied from price_tax rather than recomputed from the
                // rate. For example, price 100, urgent 20 and discount 10 give Base 110, with
                // Importe equal to whatever price_tax holds.
                invoiceCsTransfersTaxes.Add(new TransfersTaxes { Base = ((double)item.price + (double)item.price_urgent) - (double)item.total_discount, Impuesto = "002", TipoFactor = "Tasa", TasaOCuota = "0.160000", Importe = (double)item.price_tax });
                invoiceCsConceptsTaxes.Traslados = invoiceCsTransfersTaxes;
                // Each detail becomes one concept of quantity 1 whose unit value and amount are
                // both the undiscounted price plus surcharge, so the discount shows only in tax
                // bases and header totals.
                invoiceConcepts.Add(
                  new ConceptsInvoiceGlobalInformation
                  {
                      ClaveProdServ = item.product_code_service,
                      ClaveUnidad = item.code_unit,
                      Cantidad = "1",
                      descripcion = "Venta",
                      ValorUnitario = (double)item.price + (double)item.price_urgent,
                      Importe = (double)item.price + (double)item.price_urgent,
                      ObjetoImp = "02",
                      Impuestos = invoiceCsConceptsTaxes
                  });
            }
            // Worked example: a subtotal of 120, a discount of 10 and a tax of 17.6 give 127.6.
            totalInvoice = (subTotalInvoice - totalDiscount) + totalTax;

            globalInformation.Periodicidad = _code_periodicity;
            globalInformation.Meses = _code_month;
            // model.year must have a value, because .Value on a null year throws
            // InvalidOperationException before any JSON is produced.
            globalInformation.Año = model.year.Value.ToString();

            // The single header tax line repeats the per-concept pattern at invoice level. Its
            // base is the summed subtotal less summed discounts, and its amount is the sum of all
            // price_tax values, the same figure as TotalImpuestosTrasladados.
            invoiceTransfersTaxes.Add(new TransfersTaxes { Base = subTotalInvoice - totalDiscount, Impuesto = "002", TipoFactor = "Tasa", TasaOCuota = "0.160000", Importe = totalTax });
            invoiceHeaderTaxes.TotalImpuestosTrasladados = totalTax;
            invoiceHeaderTaxes.Traslados = invoiceTransfersTaxes;

            /*DATOS DE LA FACTURA*/

            invoiceHeader.Version = VersionCfdi;
            invoiceHeader.FormaPago = _code_pay_form;
            invoiceHeader.Serie = _serie;
            invoiceHeader.Folio = _folio;
            invoiceHeader.TipoCambio = "1";
            invoiceHeader.MetodoPago = model.name_pay_method;
            invoiceHeader.RegimenFiscal = _code_tax_regime_issuing;
            invoiceHeader.LugarExpedicion = model.expedition_place; // SE TOMA EL CODIGO POSTAL DESDE LA CONFIGURACIÓN DE LA SUCURSAL O CLINICA.
            invoiceHeader.Moneda = _code_coin;
            invoiceHeader.TipoDeComprobante = "I"; //"I" - Ingreso
            invoiceHeader.Exportacion = "01";
            invoiceHeader.SubTotal = subTotalInvoice;
            // SubTotal is sent as accumulated, while Total goes through decimal and is cut rather
            // than rounded. For example, 127.678 becomes 127.67 and 127.999 becomes 127.99.
            invoiceHeader.Total = (double)(Math.Truncate((decimal)totalInvoice * 100) / 100); //Se trunca el monto a dos decimales.
            invoiceHeader.Impuestos = invoiceHeaderTaxes;
            invoiceHeader.InformacionGlobal = globalInformation;

            /*INFORMACION DEL CLIENTE*/

            invoiceClientInformation.id = model.id_patient != null ? model.id_patient.Value : model.id_company != null ? model.id_company.Value : 1;
            invoiceClientInformation.UsoCFDI = _code_use_cfdi;
            invoiceClientInformation.Nombre = "PÚBLICO EN GENERAL";
            invoiceClientInformation.Rfc = model.rfc_receptor;
            invoiceClientInformation.DomicilioFiscalReceptor = model.expedition_place; // SE TOMA EL CODIGO POSTAL DESDE LA CONFIGURACIÓN DE LA SUCURSAL O CLINICA.
            invoiceClientInformation.RegimenFiscalReceptor = _code_tax_regime_receptor;
            invoiceClientInformation.correo = "desarrollo@facturacion.example";

            /*Objeto final*/
            invoiceObject.cuenta = UserAccount;
            invoiceObject.user = Username;
            invoiceObject.password = PasswordAccount;
            // In this request getPdf and enviarFactura are fixed strings, whereas the payment
            // request sets real booleans.
            invoiceObject.getPdf = "true";
            invoiceObject.enviarFactura = "false";
            invoiceObject.conceptos = invoiceConcepts;
            invoiceObject.datos_factura = invoiceHeader;
            invoiceObject.method = "nueva_factura";
            invoiceObject.cliente = invoiceClientInformation;
            // The nested object graph is serialised with Newtonsoft's default settings, so any
            // property left null is written as JSON null.
            return JsonConvert.SerializeObject(invoiceObject);
        }

        /// <summary>
        /// Builds a payment complement that treats every entry of model.ListInvoicesPayments as
        /// part of one payment. Header and concept carry zero amounts. Each paid invoice becomes a
        /// related document with its own base and tax split at 16%, and the summed payments give
        /// the payment amount and totals. model.id_company must have a value, and outside_balance
        /// is written into each payment item of the caller's model.
        /// </summary>
        private async Task<string> CreateObjectInvoicePayment(CreateViewModel model, string _serie, string _folio)
        {
            /*Datos de facturación*/
            string UserAccount = _config["ServerInvoice:UserAccount"]; ;
            string Username = _config["ServerInvoice:Username"]; ;
            string PasswordAccount = _config["ServerInvoice:PasswordAccount"]; ;
            bool IsSendInvoice = Convert.ToBoolean(_config["ServerInvoice:IsSendInvoice"]);
            string VersionCfdi = _config["ServerInvoice:VersionCfdi"];

            ResponseSendInvoiceComplementPayment _complementPayment = new ResponseSendInvoiceComplementPayment();
            List<ComplementPaymentConcepts> _complementPaymentConceps = new List<ComplementPaymentConcepts>();
            ComplementPaymentHeader _complementHeader = new ComplementPaymentHeader();
            ComplementPaymentClient _complementClient = new ComplementPaymentClient();
            List<ComplementPaymentPays> _complementPayments = new List<ComplementPaymentPays>();
            List<ComplementPaymentPay> _complementDetailPay = new List<ComplementPaymentPay>();
            ComplementPaymentDetail _complementPaymentPay = new ComplementPaymentDetail();
            List<ComplementPaymentRelatedDocs> _complementDoctoRelated = new List<ComplementPaymentRelatedDocs>();
            List<ComplementTraslateP> _complementListTranslateP = new List<ComplementTraslateP>();
            ComplementTraslatesP _complementTranslatesP = new ComplementTraslatesP();
            ComplementPaymentsTaxesP _complementPaymentsTaxesP = new ComplementPaymentsTaxesP();
            //Catálogos cfdi --> identificar esas variables con el nombre que se esta enviando desde el frontend

            string _code_tax_regime_issuing = string.Empty;
            string _code_tax_regime_receptor = string.Empty;
            string _code_coin = string.Empty;
            string _code_use_cfdi = string.Empty;
            // The payment date is the server's local time when the request is built. The literal T
            // separates date and 24-hour time, and no time zone offset is included.
            string _date_payment = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            string _code_pay_form = string.Empty;
            double _amount_payments = 0;
            double _amount_based = 0;
            double _amount_tax = 0;

            var taxRegimeIssuing = await _context.TaxRegimes.Where(x => x.id_tax_regime == model.id_tax_regime_issuing).FirstOrDefaultAsync();
            // As in the global invoice, a catalog id with no matching row becomes an empty code
            // instead of an error.
            _code_tax_regime_issuing = taxRegimeIssuing != null ? taxRegimeIssuing.code : "";
            var taxRegimeReceptor = await _context.TaxRegimes.Where(x => x.id_tax_regime == model.id_tax_regime_receptor).FirstOrDefaultAsync();
            _code_tax_regime_receptor = taxRegimeReceptor != null ? taxRegimeReceptor.code : "";
            var coin = await _context.Coins.Where(x => x.id_coin == model.id_coin).FirstOrDefaultAsync();
            _code_coin = coin != null ? coin.code : "";
            var useCdfi = await _context.UseCfdi.Where(x => x.id_use_cfdi == model.id_use_cfdi).FirstOrDefaultAsync();
            _code_use_cfdi = useCdfi != null ? useCdfi.code : "";
            var paymethod = await _context.PayMethod.Where(x => x.id_pay_method == model.id_pay_form).FirstOrDefaultAsync(); //Aqui le mandamos el id del método de pago
            _code_pay_form = paymethod != null ? paymethod.abbreviation : ""; // aqui nos retorna la abreviación del método de pago;
            /*FIN DE LOS CATÁLOGOS CFDI*/
            _complementHeader.Version = "4.0";
            _complementHeader.RegimenFiscal = _code_tax_regime_issuing;
            _complementHeader.LugarExpedicion = model.expedition_place;
            _complementHeader.Moneda = "XXX";
            _complementHeader.TipoDeComprobante = model.type_document;
            _complementHeader.numero_de_pago = "1";
            // cantidad_de_pagos counts the payment entries, yet all of them are folded into one
            // Pago node with numero_de_pago and NumOperacion fixed at 1.
            _complementHeader.cantidad_de_pagos = model.ListInvoicesPayments.Count;
            _complementHeader.Exportacion = "01";
            _complementHeader.SubTotal = 0; //En el caso de pagos tiene que ser siempre en 0
            _complementHeader.Total = 0; //Total del pago siempre con un 0 en el caso de pagos de una factura
            // The complement carries exactly one concept with quantity 1 and every amount set to
            // "0".
            _complementPaymentConceps.Add(new ComplementPaymentConcepts { ClaveProdServ = "84111506", ClaveUnidad = "ACT", Importe = "0", Cantidad = "1", Descripcion = "Pago", ValorUnitario = "0", ObjetoImp = "01" });

            // .Value throws InvalidOperationException when id_company is null. Unlike the global
            // invoice, there is no patient or default fallback here.
            _complementClient.id = model.id_company.Value;
            _complementClient.UsoCFDI = _code_use_cfdi;
            _complementClient.nombre = model.name_receptor;
            _complementClient.rfc = model.rfc_receptor;
            _complementClient.RegimenFiscalReceptor = _code_tax_regime_receptor;
            _complementClient.DomicilioFiscalReceptor = model.postal_code_receptor;

            foreach (var item in model.ListInvoicesPayments)
            {
                ComplementTransfersDR _complementTransferDR = new ComplementTransfersDR();
                ComplementTaxesDR _complementTaxesDR = new ComplementTaxesDR();
                List<ComplementTransferDR> _complementListTransferDr = new List<ComplementTransferDR>();
                // Payments are treated as tax-inclusive. The base is the payment divided by 1.16
                // and truncated to two decimals, and the tax is the remainder, truncated through
                // decimal. For example, a payment of 100 gives 86.2068…, cut to 86.20, with tax
                // 13.80; a payment of 116 gives 100 and 16.
                double basedTotal = (Math.Truncate(((double)item.payment_amount / 1.16) * 100) / 100);
                double taxTotal = (double)(Math.Truncate(((decimal)item.payment_amount - (decimal)basedTotal) * 100) / 100);
                _complementListTransferDr.Add(new ComplementTransferDR { BaseDR = basedTotal, ImpuestoDR = "002", TipoFactorDR = "Tasa", TasaOCuotaDR = "0.160000", ImporteDR = taxTotal });
                _amount_payments = _amount_payments + (double)item.payment_amount;
                _complementTransferDR.TrasladoDR = _complementListTransferDr;
                _complementTaxesDR.TrasladosDR = _complementTransferDR;
                // The new balance is written back into the model item, so the caller sees it after
                // the call. For example, a previous amount of 500 with 200 paid leaves 300, and
                // paying more than the previous amount leaves a negative balance.
                item.outside_balance = item.previous_amount - item.payment_amount;
                // The amounts in each related document are sent as strings from ToString(), which
                // formats numbers using the current culture.
                _complementDoctoRelated.Add(new ComplementPaymentRelatedDocs
                {
                    Folio = item.folio,
                    IdDocumento = item.uuid,
                    MonedaDR = item.code_coin,
                    EquivalenciaDR = 1,
                    NumParcialidad = item.parciality_number.ToString(),
                    ImpSaldoAnt = item.previous_amount.ToString(),
                    ImpPagado = item.payment_amount.ToString(),
                    ImpSaldoInsoluto = item.outside_balance.ToString(),
                    Serie = item.serie,
                    ObjetoImpDR = "02",
                    ImpuestosDR = _complementTaxesDR
                });
            }

            // Payment-level base and tax are recomputed from the summed payments with the same
            // truncation instead of being summed from the documents. Two payments of 100 therefore
            // give 172.41 and 27.59 here, while each document carries 86.20, which adds up to
            // 172.40.
            _amount_based = (Math.Truncate(((double)_amount_payments / 1.16) * 100) / 100);
            _amount_tax = (double)(Math.Truncate(((decimal)_amount_payments - (decimal)_amount_based) * 100) / 100);
            _complementListTranslateP.Add(new ComplementTraslateP
            {
                BaseP = _amount_based,
                ImpuestoP = "002",
                TipoFactorP = "Tasa",
                TasaOCuotaP = "0.160000",
                ImporteP = _amount_tax
            });
            _complementTranslatesP.TrasladoP = _complementListTranslateP;
            _complementPaymentsTaxesP.TrasladosP = _complementTranslatesP;

            _complementPaymentPay.FechaPago = _date_payment;
            _complementPaymentPay.FormaDePagoP = _code_pay_form;
            _complementPaymentPay.MonedaP = _code_coin;
            _complementPaymentPay.TipoCambioP = "1";
            // Monto is the plain sum of all payment_amount values, without truncation.
            _complementPaymentPay.Monto = _amount_payments;
            _complementPaymentPay.NumOperacion = 1;
            _complementPaymentPay.DoctoRelacionado = _complementDoctoRelated;
            _complementPaymentPay.ImpuestosP = _complementPaymentsTaxesP;

            // The same payment-level figures feed both the TrasladoP line and the Totales node, so
            // these two parts of the complement always agree.
            _complementDetailPay.Add(new ComplementPaymentPay
            {
                Pago = _complementPaymentPay,
                Version = "2.0",
                Totales = new ComplementPaymentTotal
                {
                    TotalTrasladosBaseIVA16 = _amount_based,
                    TotalTrasladosImpuestoIVA16 = _amount_tax,
                    MontoTotalPagos = _amount_payments
                }
            });


            // One Pagos list with a single entry is wrapped as the only complement of the request.
            _complementPayments.Add(new ComplementPaymentPays { Pagos = _complementDetailPay });

            _complementPayment.id_transaccion = 0;
            _complementPayment.cuenta = UserAccount;
            _complementPayment.user = Username;
            _complementPayment.password = PasswordAccount;
            _complementPayment.getPdf = true;
            // Here enviarFactura follows the IsSendInvoice setting, getPdf is a boolean true, and
            // id_transaccion is always 0.
            _complementPayment.enviarFactura = IsSendInvoice;
            _complementPayment.conceptos = _complementPaymentConceps;
            _complementPayment.datos_factura = _complementHeader;
            _complementPayment.method = "nueva_factura";
            _complementPayment.cliente = _complementClient;
            _complementPayment.Complementos = _complementPayments;

            // Serialisation uses Newtonsoft's default settings, the same as for the global invoice
            // request.
            return JsonConvert.SerializeObject(_complementPayment);
        }
    }
}
