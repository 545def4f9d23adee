/*
 * Builds the JSON request for an external invoicing service, with the request method set to
 * "nueva_factura". CreateObjectInvoice reads account settings from configuration and looks up the
 * pay form, currency, tax regime and CFDI use codes through the EF Core context. It then builds
 * concept lines in one of three ways, chosen by the detail rows' type_invoice_company: one merged
 * concept, one concept per exam or profile, or one concept per undeleted detail. Along the way it
 * adds up subtotal, transferred tax, withheld tax and discount. It fills the header, tax summary
 * and receiver data only when the model's own type_invoice_company is "1", "2" or "3", then
 * serializes the assembled object with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Kernel.Data;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.CfdiCatalogs;
using Kernel.Entities.Security;
using QRCoder;
using System.Drawing.Imaging;
using Microsoft.EntityFrameworkCore;
using ClosedXML.Excel;
using System.Data;
using Kernel.Domain.DTO.Configuration.Invoices;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System.Data.SqlClient;
using Kernel.Domain.Interfaces;

namespace Kernel.Domain.Services
{
    public partial class InvoiceService : IInvoicesService
    {
        /// <summary>
        /// Supplies the PayMethod, Coins, TaxRegimes and UseCfdi lookups that turn the model's ids
        /// into the codes the invoicing service expects.
        /// </summary>
        private readonly DbContextKernel _context;
        /// <summary>
        /// Read for the ServerInvoice section: account, user name, password, send flag and CFDI
        /// version, each read again on every call.
        /// </summary>
        private readonly IConfiguration _config;
        /// <summary>
        /// Created inline for each InvoiceService instance rather than passed to the constructor.
        /// </summary>
        private readonly Kernel.Domain.Utilities.ICreatePdfUtility _CreatePdfUtility = new Kernel.Domain.Utilities.ICreatePdfUtility();

        /// <summary>
        /// Both dependencies are stored as given with no null check, so a null context fails only
        /// at the first catalog query.
        /// </summary>
        public InvoiceService(DbContextKernel context, IConfiguration config)
        {
            _context = context;
            _config = config;
        }

        /// <summary>
        /// Returns the payload as a JSON string and sends nothing itself; _serie and _folio go into
        /// the header unchanged. In the merged and default modes it writes price_retentions back
        /// onto the caller's detail rows, so the model passed in is modified.
        /// </summary>
        private async Task<String> CreateObjectInvoice(Kernel.Domain.DTO.Configuration.Invoices.CreateViewModel model, String _serie, String _folio)
        {
            string UserAccount = _config["ServerInvoice:UserAccount"];
            string Username = _config["ServerInvoice:Username"];
            string PasswordAccount = _config["ServerInvoice:PasswordAccount"];
            // Convert.ToBoolean yields false when the key is missing and throws FormatException
            // for text that is not a true or false value.
            bool IsSendInvoice = Convert.ToBoolean(_config["ServerInvoice:IsSendInvoice"]);
            string VersionCfdi = _config["ServerInvoice:VersionCfdi"];

            // The pair false for the issuer and true for the receptor is the only combination that
            // turns on the 1.25% withholding anywhere in this method.
            bool typePersonIssuing = false;
            bool typePersonReceptor = false;



            InvoiceObjectModel invoiceObject = new InvoiceObjectModel();
            HeaderInvoice invoiceHeader = new HeaderInvoice();
            HeaderTaxes invoiceHeaderTaxes = new HeaderTaxes();
            List<TransfersTaxes> invoiceTransfersTaxes = new List<TransfersTaxes>();
            List<TransfersRetentions> invoiceTransfersRetentions = new List<TransfersRetentions>();
            InformationClientInvoice invoiceClientInformation = new InformationClientInvoice();
            List<ConceptsInvoice> invoiceConcepts = new List<ConceptsInvoice>();

            // Each code stays empty when its catalog row isn't found, and the empty string then
            // goes into the payload; nothing here rejects a missing catalog entry.
            string _code_pay_form = "";
            string _code_tax_regime_issuing = "";
            string _code_coin = "";
            string _code_tax_regime_receptor = "";
            string _code_use_cfdi = "";

            // The pay method's abbreviation, rather than a code column, becomes FormaPago.
            PayMethod payMethod = await _context.PayMethod.Where(x => x.id_pay_method == model.id_pay_form).FirstOrDefaultAsync();
            if (payMethod != null)
            {
                _code_pay_form = payMethod.abbreviation;
            }

            Coins coin = await _context.Coins.Where(x => x.id_coin == model.id_coin).FirstOrDefaultAsync();
            if (coin != null)
            {
                _code_coin = coin.code;
            }

            TaxRegime taxRegimeIssuing = await _context.TaxRegimes.Where(x => x.id_tax_regime == model.id_tax_regime_issuing).FirstOrDefaultAsync();
            if (taxRegimeIssuing != null)
            {
                _code_tax_regime_issuing = taxRegimeIssuing.code;
            }

            TaxRegime taxRegimeReceptor = await _context.TaxRegimes.Where(x => x.id_tax_regime == model.id_tax_regime_receptor).FirstOrDefaultAsync();
            if (taxRegimeReceptor != null)
            {
                _code_tax_regime_receptor = taxRegimeReceptor.code;
            }

            UseCfdi UseCfdi = await _context.UseCfdi.Where(x => x.id_use_cfdi == model.id_use_cfdi).FirstOrDefaultAsync();
            if (UseCfdi != null)
            {
                _code_use_cfdi = UseCfdi.code;
            }

            // Set before any concept is built because every withholding check below reads these
            // two locals.
            typePersonIssuing = model.type_person_issuing;
            typePersonReceptor = model.type_person_receptor;

            // These running totals are shared by all three concept modes and read afterwards for
            // the header: totalArmed becomes SubTotal, taxes the transferred total and rententions
            // the withheld total. taxes is decimal while the others are double, so it is cast
            // wherever they mix.
            double subTotal = 0;
            double totalArmed = 0;
            decimal taxes = 0;
            double rententions = 0;
            double totalDiscount = 0;

            // Mode is chosen from the detail rows, testing "2" before "3", so a list holding both
            // values takes the merged mode. These Any checks include deleted rows, while the loops
            // below skip them.
            if (model.listInvoiceDetails.Any(x => x.type_invoice_company == "2"))
            {
                ConceptsInvoice conceptDetail = new ConceptsInvoice();
                ConceptsTaxes invoiceConceptTaxes = new ConceptsTaxes();
                List<TransfersTaxes> invoiceConceptTransfersTaxes = new List<TransfersTaxes>();
                List<ListTransfersRetentions> invoiceConceptTransfersRetentions = new List<ListTransfersRetentions>();

                // Each pass replaces conceptDetail, so only the concept built from the last item
                // is kept. Its prices come from priceGlobal and description_global, while the tax
                // nodes after the loop use the sums over every undeleted item. The Any check above
                // guarantees at least one item, so conceptDetail is never the empty instance.
                foreach (ListInvoiceDetails invoice in model.listInvoiceDetails.Where(x => !x.is_deleted))
                {
                    // Line amount is the base price plus the urgent surcharge; this sum, not
                    // priceGlobal, feeds the totals.
                    double priceTotalDetail = ((double)invoice.price + (double)invoice.price_urgent);
                    double _priceRetentionsDetail = 0;

                    if (!typePersonIssuing && typePersonReceptor)
                    {
                        // Withholding is 1.25% of the line amount rounded to cents; the scale,
                        // round, truncate and rescale step that follows keeps that two-decimal
                        // value. Example: 1000 gives 12.5; 333.33 gives 4.1666…, which becomes
                        // 4.17.
                        _priceRetentionsDetail = priceTotalDetail * 1.25 / 100;
                        _priceRetentionsDetail = Math.Round(_priceRetentionsDetail, 2);
                        _priceRetentionsDetail = System.Math.Truncate(Math.Round(_priceRetentionsDetail * 100)) / 100;
                        // Writes the withheld amount back onto the caller's detail row.
                        invoice.price_retentions = (decimal)_priceRetentionsDetail;
                        rententions += _priceRetentionsDetail;
                    }
                    // Actualiza los totales generales
                    totalArmed += priceTotalDetail;
                    // price_tax is taken as supplied on the row; this mode does not compute the
                    // 16% itself.
                    taxes += invoice.price_tax;
                    totalDiscount += (double)invoice.total_discount;

                    // Crea el detalle del concepto
                    conceptDetail = new ConceptsInvoice()
                    {
                        ClaveProdServ = invoice.product_code_service,
                        ClaveUnidad = invoice.code_unit,
                        Cantidad = "1",
                        ValorUnitario = invoice.priceGlobal,
                        Importe = invoice.priceGlobal,
                        descripcion = invoice.description_global,
                        ObjetoImp = "02",
                    };
                }

                // Merged mode puts one retention node and one transfer node on the single concept,
                // both based on the summed totalArmed. The concept's tax base can therefore differ
                // from its Importe, which is the last row's priceGlobal.
                if (!typePersonIssuing && typePersonReceptor)
                {
                    // Amount is the sum of per-row rounded withholdings, so it can differ by a
                    // cent from 1.25% of the base. Example: two rows of 333.33 give 4.17 + 4.17 =
                    // 8.34, while 666.66 × 1.25% rounds to 8.33.
                    invoiceConceptTransfersRetentions.Add(new ListTransfersRetentions()
                    {
                        Base = totalArmed,
                        Impuesto = "001",
                        TipoFactor = "Tasa",
                        TasaOCuota = "0.0125",
                        Importe = rententions
                    });
                }

                // Agrega los traslados
                invoiceConceptTransfersTaxes.Add(new TransfersTaxes()
                {
                    Base = totalArmed,
                    Impuesto = "002",
                    TipoFactor = "Tasa",
                    TasaOCuota = "0.160000",
                    Importe = (double)taxes,
                });

                invoiceConceptTaxes.Traslados = invoiceConceptTransfersTaxes;

                // Retenciones is attached only under the same person-type condition; otherwise it
                // stays unset on the concept's tax object.
                if (!typePersonIssuing && typePersonReceptor)
                {
                    invoiceConceptTaxes.Retenciones = invoiceConceptTransfersRetentions;
                }
                // If every detail row is deleted, the loop runs zero times and these taxes, with
                // base 0, attach to the instance created before the loop.
                conceptDetail.Impuestos = invoiceConceptTaxes;

                // Agrega el detalle del concepto a la lista
                invoiceConcepts.Add(conceptDetail);
            }
            else if (model.listInvoiceDetails.Any(x => x.type_invoice_company == "3"))
            {


                // This mode iterates model.ListInvoicesExamsAndProfiles, not the detail rows that
                // selected it, and applies no is_deleted filter. It computes the 16% tax itself
                // instead of reading price_tax.
                foreach (ListInvoicesExamsAndProfiles invoice in model.ListInvoicesExamsAndProfiles)
                {
                    // Fresh tax containers per item, so each concept carries only its own transfer
                    // and retention nodes.
                    ConceptsTaxes invoiceConceptTaxes = new ConceptsTaxes();
                    List<TransfersTaxes> invoiceConceptTransfersTaxes = new List<TransfersTaxes>();
                    List<ListTransfersRetentions> invoiceConceptTransfersRetentions = new List<ListTransfersRetentions>();

                    // Unit value is price divided by quantity, truncated to cents, so it can fall
                    // short of the line amount. Example: price 250 with amount "3" gives 83.33,
                    // and 83.33 × 3 = 249.99, not 250. A non-numeric amount makes int.Parse throw.
                    // An amount of "0" throws DivideByZeroException.
                    decimal _valueUnit = Math.Truncate((decimal)invoice.price / int.Parse(invoice.amount) * 100) / 100;

                    double _priceRetentionsDetail = 0;
                    if (!typePersonIssuing && typePersonReceptor)
                    {
                        // Same 1.25% withholding as the other modes, but on the item price alone
                        // with no urgent surcharge, and nothing is written back to the item.
                        _priceRetentionsDetail = invoice.price * 1.25 / 100;
                        _priceRetentionsDetail = Math.Round(_priceRetentionsDetail, 2);
                        _priceRetentionsDetail = System.Math.Truncate(Math.Round(_priceRetentionsDetail * 100)) / 100;

                        rententions = rententions + _priceRetentionsDetail;
                        invoiceConceptTransfersRetentions.Add(new ListTransfersRetentions()
                        {
                            Base = invoice.price,
                            Impuesto = "001",
                            TipoFactor = "Tasa",
                            TasaOCuota = "0.0125",
                            Importe = _priceRetentionsDetail
                        });
                    }

                    // Transferred tax is 16% of the price truncated, not rounded, to cents.
                    // Example: 99.99 × 0.16 = 15.9984; × 100 = 1599.84, truncated to 1599, giving
                    // 15.99.
                    decimal _amountTotalDetail = Math.Truncate(((decimal)invoice.price * 0.16m) * 100) / 100;
                    totalArmed = totalArmed + invoice.price;
                    taxes = taxes + _amountTotalDetail;
                    // The discount total takes priceDiscount here, while the other two modes add
                    // total_discount.
                    totalDiscount = totalDiscount + invoice.priceDiscount;

                    invoiceConceptTransfersTaxes.Add(new TransfersTaxes()
                    {
                        Base = invoice.price,
                        Impuesto = "002",
                        TipoFactor = "Tasa",
                        TasaOCuota = "0.160000",
                        Importe = (double)_amountTotalDetail
                    });


                    invoiceConceptTaxes.Traslados = invoiceConceptTransfersTaxes;

                    if (!typePersonIssuing && typePersonReceptor)
                    {
                        invoiceConceptTaxes.Retenciones = invoiceConceptTransfersRetentions;
                    }

                    // Unit key is fixed to E48 and Cantidad carries the amount text as received.
                    // Importe is the full price, so ValorUnitario times Cantidad can fall short of
                    // it by the truncated cents.
                    invoiceConcepts.Add(new ConceptsInvoice()
                    {
                        ClaveProdServ = invoice.code,
                        ClaveUnidad = "E48",
                        Cantidad = invoice.amount,
                        ValorUnitario = (double)_valueUnit,
                        Importe = invoice.price,
                        descripcion = invoice.NameExamAndProfile,
                        ObjetoImp = "02",
                        Impuestos = invoiceConceptTaxes
                    });

                }
            }
            else
            {
                // Default mode, used when no detail row has type "2" or "3": one concept per
                // undeleted row, with price plus price_urgent as both unit value and amount at a
                // quantity of 1.
                foreach (ListInvoiceDetails invoice in model.listInvoiceDetails.Where(x => !x.is_deleted))
                {
                    ConceptsTaxes invoiceConceptTaxes = new ConceptsTaxes();
                    List<TransfersTaxes> invoiceConceptTransfersTaxes = new List<TransfersTaxes>();
                    List<ListTransfersRetentions> invoiceConceptTransfersRetentions = new List<ListTransfersRetentions>();

                    double priceTotalDetail = ((double)invoice.price + (double)invoice.price_urgent);
                    double _priceRetentionsDetail = 0;
                    if (!typePersonIssuing && typePersonReceptor)
                    {
                        _priceRetentionsDetail = priceTotalDetail * 1.25 / 100;
                        _priceRetentionsDetail = Math.Round(_priceRetentionsDetail, 2);
                        _priceRetentionsDetail = System.Math.Truncate(Math.Round(_priceRetentionsDetail * 100)) / 100;

                        // Writes the withheld amount back onto the caller's detail row, as the
                        // merged mode does.
                        invoice.price_retentions = (decimal)_priceRetentionsDetail;
                        rententions = rententions + _priceRetentionsDetail;
                        invoiceConceptTransfersRetentions.Add(new ListTransfersRetentions()
                        {
                            Base = priceTotalDetail,
                            Impuesto = "001",
                            TipoFactor = "Tasa",
                            TasaOCuota = "0.0125",
                            Importe = _priceRetentionsDetail
                        });

                    }

                    totalArmed = totalArmed + priceTotalDetail;
                    // price_tax comes from the row as supplied and becomes this concept's transfer
                    // amount unchanged.
                    taxes = taxes + invoice.price_tax;
                    totalDiscount = totalDiscount + (double)invoice.total_discount;

                    invoiceConceptTransfersTaxes.Add(new TransfersTaxes()
                    {
                        Base = ((double)invoice.price + (double)invoice.price_urgent),
                        Impuesto = "002",
                        TipoFactor = "Tasa",
                        TasaOCuota = "0.160000",
                        Importe = (double)invoice.price_tax
                    });


                    invoiceConceptTaxes.Traslados = invoiceConceptTransfersTaxes;

                    if (!typePersonIssuing && typePersonReceptor)
                    {
                        invoiceConceptTaxes.Retenciones = invoiceConceptTransfersRetentions;
                    }

                    invoiceConcepts.Add(new ConceptsInvoice()
                    {
                        ClaveProdServ = invoice.product_code_service,
                        ClaveUnidad = invoice.code_unit,
                        Cantidad = "1",
                        ValorUnitario = ((double)invoice.price + (double)invoice.price_urgent),
                        Importe = ((double)invoice.price + (double)invoice.price_urgent),
                        descripcion = invoice.description,
                        ObjetoImp = "02",
                        Impuestos = invoiceConceptTaxes
                    });





                }
            }

            // Total is subtotal plus transferred tax minus withholding, rounded to cents once at
            // the end. Example: 1000 + 160 − 12.50 = 1147.50. The discount total is not subtracted
            // here.
            double totalGlobal = Math.Round((totalArmed + (double)taxes) - rententions, 2);

            //Creating Detail Data Heder

            if (model.type_invoice_company == "1")
            {
                // Header fills only when the model's own type_invoice_company is "1", "2" or "3",
                // which is checked apart from the detail rows that chose the concept mode. For any
                // other value, invoiceObject keeps its freshly constructed state and is serialized
                // that way.
                invoiceTransfersTaxes.Add(new TransfersTaxes()
                {
                    Base = totalArmed,
                    Impuesto = "002",
                    TipoFactor = "Tasa",
                    TasaOCuota = "0.160000",
                    Importe = (double)taxes
                });
                // Withholding summary is always built, even at 0, but is attached below only under
                // the person-type condition. TotalImpuestosRetenidos is set either way and is 0
                // when nothing was withheld.
                invoiceTransfersRetentions.Add(new TransfersRetentions()
                {
                    Impuesto = "001",
                    Importe = rententions
                });
                // Matches the Importe of the single header transfer node, both taken from the same
                // taxes total.
                invoiceHeaderTaxes.TotalImpuestosTrasladados = (double)taxes;
                invoiceHeaderTaxes.TotalImpuestosRetenidos = rententions;
                invoiceHeaderTaxes.Traslados = invoiceTransfersTaxes;

                if (!typePersonIssuing && typePersonReceptor)
                {
                    invoiceHeaderTaxes.Retenciones = invoiceTransfersRetentions;
                }


                //Creating Header clases Invoice

                invoiceHeader.Version = VersionCfdi;
                invoiceHeader.FormaPago = _code_pay_form;
                invoiceHeader.Serie = _serie;
                invoiceHeader.Folio = _folio;
                invoiceHeader.TipoCambio = model.type_change_coin.ToString();
                // MetodoPago takes the model's name_pay_method text directly, while FormaPago
                // above comes from the catalog lookup.
                invoiceHeader.MetodoPago = model.name_pay_method;
                invoiceHeader.RegimenFiscal = _code_tax_regime_issuing;
                invoiceHeader.LugarExpedicion = model.expedition_place;
                invoiceHeader.Moneda = _code_coin;
                invoiceHeader.TipoDeComprobante = "I";
                invoiceHeader.Exportacion = "01";
                invoiceHeader.SubTotal = totalArmed;
                invoiceHeader.comentarios = model.additional_comments;
                invoiceHeader.Total = totalGlobal;
                invoiceHeader.Impuestos = invoiceHeaderTaxes;

                // Client id falls back from the patient id to the company id, and to 1 when both
                // are null.
                invoiceClientInformation.id = model.id_patient != null ? (int)model.id_patient : (model.id_company != null ? (int)model.id_company : 1);
                invoiceClientInformation.UsoCFDI = _code_use_cfdi;
                invoiceClientInformation.Nombre = model.name_receptor;
                invoiceClientInformation.Rfc = model.rfc_receptor;
                invoiceClientInformation.DomicilioFiscalReceptor = model.postal_code_receptor;
                invoiceClientInformation.RegimenFiscalReceptor = _code_tax_regime_receptor;
                // A null or empty receptor email is replaced by a fixed fallback address.
                invoiceClientInformation.correo = model.email_receptor != "" && model.email_receptor != null ? model.email_receptor : "billing@mail.example";
                // Account credentials from configuration travel inside the serialized payload
                // itself.
                invoiceObject.cuenta = UserAccount;
                invoiceObject.user = Username;
                invoiceObject.password = PasswordAccount;
                invoiceObject.getPdf = "true";
                // The send flag is passed as the text "true" or "false", while getPdf is always
                // "true".
                invoiceObject.enviarFactura = IsSendInvoice ? "true" : "false";
                invoiceObject.conceptos = invoiceConcepts;
                invoiceObject.datos_factura = invoiceHeader;
                invoiceObject.method = "nueva_factura";
                invoiceObject.cliente = invoiceClientInformation;
                
            }
            // Branch "2" fills the header and client data exactly as branch "1" does; only the
            // concepts built earlier differ between modes.
            if (model.type_invoice_company == "2")
            {
                invoiceTransfersTaxes.Add(new TransfersTaxes()
                {
                    Base = totalArmed,
                    Impuesto = "002",
                    TipoFactor = "Tasa",
                    TasaOCuota = "0.160000",
                    Importe = (double)taxes
                });
                invoiceTransfersRetentions.Add(new TransfersRetentions()
                {
                    Impuesto = "001",
                    Importe = rententions
                });
                invoiceHeaderTaxes.TotalImpuestosTrasladados = (double)taxes;
                invoiceHeaderTaxes.TotalImpuestosRetenidos = rententions;
                invoiceHeaderTaxes.Traslados = invoiceTransfersTaxes;

                if (!typePersonIssuing && typePersonReceptor)
                {
                    invoiceHeaderTaxes.Retenciones = invoiceTransfersRetentions;
                }


                //Creating Header clases Invoice

                invoiceHeader.Version = VersionCfdi;
                invoiceHeader.FormaPago = _code_pay_form;
                invoiceHeader.Serie = _serie;
                invoiceHeader.Folio = _folio;
                invoiceHeader.TipoCambio = model.type_change_coin.ToString();
                invoiceHeader.MetodoPago = model.name_pay_method;
                invoiceHeader.RegimenFiscal = _code_tax_regime_issuing;
                invoiceHeader.LugarExpedicion = model.expedition_place;
                invoiceHeader.Moneda = _code_coin;
                invoiceHeader.TipoDeComprobante = "I";
                invoiceHeader.Exportacion = "01";
                invoiceHeader.SubTotal = totalArmed;
                invoiceHeader.comentarios = model.additional_comments;
                invoiceHeader.Total = totalGlobal;
                invoiceHeader.Impuestos = invoiceHeaderTaxes;

                invoiceClientInformation.id = model.id_patient != null ? (int)model.id_patient : (model.id_company != null ? (int)model.id_company : 1);
                invoiceClientInformation.UsoCFDI = _code_use_cfdi;
                invoiceClientInformation.Nombre = model.name_receptor;
                invoiceClientInformation.Rfc = model.rfc_receptor;
                invoiceClientInformation.DomicilioFiscalReceptor = model.postal_code_receptor;
                invoiceClientInformation.RegimenFiscalReceptor = _code_tax_regime_receptor;
                invoiceClientInformation.correo = model.email_receptor != "" && model.email_receptor != null ? model.email_receptor : "billing@mail.example";
                invoiceObject.cuenta = UserAccount;
                invoiceObject.user = Username;
                invoiceObject.password = PasswordAccount;
                invoiceObject.getPdf = "true";
                invoiceObject.enviarFactura = IsSendInvoice ? "true" : "false";
                invoiceObject.conceptos = invoiceConcepts;
                invoiceObject.datos_factura = invoiceHeader;
                invoiceObject.method = "nueva_factura";
                invoiceObject.cliente = invoiceClientInformation;
            }
            // Branch "3" repeats the same header and client assignments, so a change to any one of
            // the three blocks has to be copied to the other two to keep them identical.
            if (model.type_invoice_company == "3")
            {
                invoiceTransfersTaxes.Add(new TransfersTaxes()
                {
                    Base = totalArmed,
                    Impuesto = "002",
                    TipoFactor = "Tasa",
                    TasaOCuota = "0.160000",
                    Importe = (double)taxes
                });
                invoiceTransfersRetentions.Add(new TransfersRetentions()
                {
                    Impuesto = "001",
                    Importe = rententions
                });
                invoiceHeaderTaxes.TotalImpuestosTrasladados = (double)taxes;
                invoiceHeaderTaxes.TotalImpuestosRetenidos = rententions;
                invoiceHeaderTaxes.Traslados = invoiceTransfersTaxes;

                if (!typePersonIssuing && typePersonReceptor)
                {
                    invoiceHeaderTaxes.Retenciones = invoiceTransfersRetentions;
                }


                //Creating Header clases Invoice

                invoiceHeader.Version = VersionCfdi;
                invoiceHeader.FormaPago = _code_pay_form;
                invoiceHeader.Serie = _serie;
                invoiceHeader.Folio = _folio;
                invoiceHeader.TipoCambio = model.type_change_coin.ToString();
                invoiceHeader.MetodoPago = model.name_pay_method;
                invoiceHeader.RegimenFiscal = _code_tax_regime_issuing;
                invoiceHeader.LugarExpedicion = model.expedition_place;
                invoiceHeader.Moneda = _code_coin;
                invoiceHeader.TipoDeComprobante = "I";
                invoiceHeader.Exportacion = "01";
                invoiceHeader.SubTotal = totalArmed;
                invoiceHeader.comentarios = model.additional_comments;
                invoiceHeader.Total = totalGlobal;
                invoiceHeader.Impuestos = invoiceHeaderTaxes;

                invoiceClientInformation.id = model.id_patient != null ? (int)model.id_patient : (model.id_company != null ? (int)model.id_company : 1);
                invoiceClientInformation.UsoCFDI = _code_use_cfdi;
                invoiceClientInformation.Nombre = model.name_receptor;
                invoiceClientInformation.Rfc = model.rfc_receptor;
                invoiceClientInformation.DomicilioFiscalReceptor = model.postal_code_receptor;
                invoiceClientInformation.RegimenFiscalReceptor = _code_tax_regime_receptor;
                invoiceClientInformation.correo = model.email_receptor != "" && model.email_receptor != null ? model.email_receptor : "billing@mail.example";
                invoiceObject.cuenta = UserAccount;
                invoiceObject.user = Username;
                invoiceObject.password = PasswordAccount;
                invoiceObject.getPdf = "true";
                invoiceObject.enviarFactura = IsSendInvoice ? "true" : "false";
                invoiceObject.conceptos = invoiceConcepts;
                invoiceObject.datos_factura = invoiceHeader;
                invoiceObject.method = "nueva_factura";
                invoiceObject.cliente = invoiceClientInformation;
            }


            // Serialized with Newtonsoft.Json using the default serializer settings; whatever the
            // model objects hold at this point, including members left unset in the skipped
            // branches, becomes the returned request body.
            return JsonConvert.SerializeObject(invoiceObject);
        }



    }
}
