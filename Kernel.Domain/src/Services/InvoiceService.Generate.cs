/*
 * Creates or updates an invoice record inside one database transaction. It takes the update path
 * when the model carries an invoice id and the insert path otherwise. In both paths the header is
 * saved first, and the document type then decides what follows. "I" documents write detail lines
 * and flag the linked work-order exams, profiles and work orders as invoiced; "P" documents write
 * payment-complement rows and mark invoices whose balance reaches zero as paid; "E" documents
 * write relation rows to invoices found by UUID. Each step saves through the shared context as it
 * goes, nothing is committed until the end, and any exception rolls everything back and becomes a
 * conflict exception.
 */
using Kernel.Domain.DTO.Configuration.Invoices;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.Responses.Invoices;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class InvoiceService : IInvoicesService
    {
        /// <summary>
        /// Returns the id of the invoice it creates or updates. is_preinvoice decides whether the
        /// record is written as stamped, with UUID and file names, or as a pre-invoice. folio,
        /// serie and id_invoice_settings are read only on the insert path, and is_global there only
        /// decides whether periodicity and month are kept.
        /// </summary>
        public async Task<int> GenerateInvoiceAsync(
            CreateViewModel model, 
            bool is_preinvoice, 
            string doc_xml, 
            string doc_pdf,
            int type_visualization_invoice,
            string code_uuid,
            bool is_global,
            bool is_individual,
            string global_description,
            int? id_invoice_settings,
            string folio,
            string serie
        ) {
            // These are local copies, so the folio can be replaced by the settings value on insert
            // without touching the argument. The series is used exactly as passed.
            var _serie = serie;
            var _folio = folio;
            // One transaction spans every SaveChangesAsync below. Each intermediate save is
            // written inside it and becomes permanent only at Commit, and the using declaration
            // disposes it when the method exits.
            using var _contextTransaction = _context.Database.BeginTransaction();
            // Both branches assign the new or edited id before the return is reached, so a call
            // that completes normally never returns this initial 0.
            int result = 0;

            try
            {
                // A set id means the document already exists and is edited in place. A null id
                // means a new document that gets a folio from the settings.
                if (model.id_invoice is not null) //editar
                {
                    // Looks up the header by id. A missing row ends the update before anything is
                    // changed.
                    var _invoice = await _context.Invoice.Where(x => x.id_invoice == model.id_invoice).FirstOrDefaultAsync();

                    if (_invoice is null)
                    {
                        // This throw happens inside the try, so the catch below rolls back and
                        // replaces it with the conflict exception. Callers never receive the
                        // not-found type from here.
                        throw new KernelNotFoundException("No se encontraron resultados");
                    }

                    // Only these descriptive and catalog fields are refreshed on every update.
                    // Patient, company, branch, series, folio, settings, user and document type
                    // are left as stored.
                    _invoice.id_tax_regime_issuing = model.id_tax_regime_issuing;
                    _invoice.id_tax_regime_receptor = model.id_tax_regime_receptor;
                    _invoice.id_commercial_line = model.id_commercial_line;
                    _invoice.id_use_cfdi = model.id_use_cfdi;
                    _invoice.id_pay_form = model.id_pay_form;
                    _invoice.id_coin = model.id_coin;
                    _invoice.id_periodicity = model.id_periodicity;
                    _invoice.id_month = model.id_month;
                    _invoice.year = model.year;
                    _invoice.name_pay_method = model.name_pay_method;
                    _invoice.expedition_place = model.expedition_place;
                    _invoice.name_issuing = model.name_issuing;
                    _invoice.rfc_issuing = model.rfc_issuing;
                    _invoice.postal_code_issuing = model.postal_code_issuing;
                    _invoice.name_receptor = model.name_receptor;
                    _invoice.rfc_receptor = model.rfc_receptor;
                    _invoice.postal_code_receptor = model.postal_code_receptor;
                    _invoice.payment_conditions = model.payment_conditions;
                    _invoice.type_change_coin = model.type_change_coin;
                    _invoice.is_general_public = model.is_general_public;
                    _invoice.additional_comments = model.additional_comments;

                    // On a pre-invoice update, the status, stamp flags, UUID, file names and
                    // global description keep their stored values. This block runs only when the
                    // document is being stamped.
                    if (!is_preinvoice)
                    {
                        _invoice.status_invoice = (int)KernelStatusInvoice.Stamped;
                        _invoice.is_stamped = true;
                        _invoice.is_send_invoice = true;
                        // An "I" document counts as paid only when its pay method name is exactly
                        // "PUE"; any other name, such as "PPD", gives false. Every other document
                        // type is set to paid.
                        _invoice.is_paid = (model.type_document == "I") ? (model.name_pay_method == "PUE" ? true : false) : true;
                        // An empty comment string is stored as null here, replacing the raw value
                        // copied a few lines above; a pre-invoice update keeps the raw value.
                        _invoice.additional_comments = model.additional_comments == "" ? null : model.additional_comments;
                        _invoice.name_pdf_invoice = doc_pdf;
                        _invoice.name_xml_invoice = doc_xml;
                        _invoice.description_global = global_description;
                        _invoice.type_visualization_invoice = (byte)type_visualization_invoice;
                        _invoice.UUID = code_uuid;
                    }

                    // The header is saved before any detail work, so its changes are in the
                    // transaction even when the type matches none of the branches below.
                    await _context.SaveChangesAsync();

                    // Only "I", "P" and "E" have follow-up work; any other type value commits just
                    // the header changes.
                    if (model.type_document == "I") //factura
                    {
                        //agregas los nuevos y eliminar los no considerados
                        foreach (var detail in model.listInvoiceDetails)
                        {
                            // Lines are classified by id and flag. A stored line marked deleted is
                            // removed, and a line without an id is inserted. A stored line not
                            // marked deleted is left untouched, so edited prices or descriptions
                            // on existing lines are not written.
                            if (detail.id_invoice_detail != null && detail.is_deleted ) //eliminados
                            {
                                // If the stored line is no longer found, the request line is
                                // skipped without error.
                                var _detail = await _context.InvoiceDetails.Where(x => x.id_invoice_detail == detail.id_invoice_detail).FirstOrDefaultAsync();
                                
                                if (_detail is not null)
                                {
                                    // A line counts as a single exam only when it has an exam id
                                    // and no profile id. Any line with a profile id is treated as
                                    // a profile, even if it also carries an exam id.
                                    if (_detail.id_work_order_exam != null && _detail.id_work_order_profile == null) //examen
                                    {
                                        var examen = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == _detail.id_work_order_exam).FirstOrDefaultAsync();
                                        if (examen is not null)
                                        {
                                            // The exam returns to not invoiced before its line is
                                            // removed, so its flag matches the lines that remain.
                                            examen.is_invoiced = false;
                                            await _context.SaveChangesAsync();
                                        }
                                    }

                                    else if (_detail.id_work_order_profile != null)
                                    {
                                        var profile = await _context.WorkOrderProfile.Where(x => x.id_work_order_profile == _detail.id_work_order_profile).FirstOrDefaultAsync();
                                        
                                        if (profile is not null)
                                        {
                                            // Only active exams that are currently flagged as
                                            // invoiced are released, selected by the profile id on
                                            // the request line. Canceled exams keep their flag.
                                            var listExams = await _context.WorkOrderExam.Where(x => x.id_work_order_profile == detail.id_work_order_profile && x.is_canceled == false && x.is_invoiced == true).ToListAsync();
                                            foreach( var exam in listExams)
                                            {
                                                exam.is_invoiced = false;
                                                await _context.SaveChangesAsync();
                                            }
                                            // The profile flag is cleared after its exams, and
                                            // each change is saved on its own inside the
                                            // transaction.
                                            profile.is_invoiced = false;
                                            await _context.SaveChangesAsync();
                                        }
                                    }

                                    // The line is deleted only after the exam or profile it
                                    // referenced has been released.
                                    _context.InvoiceDetails.Remove(_detail);
                                    await _context.SaveChangesAsync();
                                }
                            } 
                            else if (detail.id_invoice_detail == null) //nuevos
                            {
                                // New lines copy the request values as they are. For a
                                // general-public invoice the description becomes "VENTA", while
                                // the line's own is_general_public flag is still copied from the
                                // request.
                                var _newDetail = new InvoiceDetails
                                {
                                    id_invoice = (int)_invoice.id_invoice,
                                    id_work_order = detail.id_work_order,
                                    id_work_order_exam = detail.id_work_order_exam,
                                    id_work_order_profile = detail.id_work_order_profile,
                                    id_price = detail.id_price,
                                    id_profile_price = detail.id_profile_price,
                                    id_profile_curve_price = detail.id_profile_curve_price,
                                    id_class_product_service = detail.id_class_product_service,
                                    id_unit = detail.id_unit,
                                    product_code_service = detail.product_code_service,
                                    code_unit = detail.code_unit,
                                    name_unit = detail.name_unit,
                                    nim = detail.nim,
                                    description = (model.is_general_public) ? "VENTA" : detail.description,
                                    price = detail.price,
                                    price_urgent = detail.price_urgent,
                                    total_discount = detail.total_discount,
                                    price_tax = detail.price_tax,
                                    price_retentions = detail.price_retentions,
                                    is_general_public = detail.is_general_public,
                                };

                                _context.InvoiceDetails.Add(_newDetail);
                                await _context.SaveChangesAsync();
                                // The save reads back the database-generated key, and exams and
                                // profiles are flagged only when that key is positive.
                                if (_newDetail.id_invoice_detail > 0)
                                {
                                    if (detail.id_work_order_exam != null && detail.id_work_order_profile == null) //examen
                                    {
                                        var examen = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == detail.id_work_order_exam).FirstOrDefaultAsync();
                                        if (examen is not null)
                                        {
                                            examen.is_invoiced = true;
                                            await _context.SaveChangesAsync();
                                        }
                                    }
                                    else if (detail.id_work_order_profile != null)
                                    {
                                        var profile = await _context.WorkOrderProfile.Where(x => x.id_work_order_profile == detail.id_work_order_profile).FirstOrDefaultAsync();
                                        if (profile is not null)
                                        {
                                            // Marks every active exam of the profile that is not
                                            // yet invoiced. Exams already flagged are left as they
                                            // are, and canceled exams stay unflagged.
                                            var listExams = await _context.WorkOrderExam.Where(x => x.id_work_order_profile == _newDetail.id_work_order_profile && x.is_canceled == false && x.is_invoiced == false).ToListAsync();
                                            foreach (var exam in listExams)
                                            {
                                                exam.is_invoiced = true;
                                                await _context.SaveChangesAsync();
                                            }
                                            profile.is_invoiced = true;
                                            await _context.SaveChangesAsync();
                                        }
                                    }
                                }

                            } 
                        }


                        // Every request line contributes its work order, including lines marked
                        // deleted, and a repeated work order is checked once per line. This pass
                        // only ever sets flags to true, so a work order left partly uninvoiced
                        // after deletions keeps its flag.
                        var workOrders = model.listInvoiceDetails.Select(x => x.id_work_order).ToList();
                        foreach (var item in workOrders)
                        {
                            var validWorkOrder = item;

                            // A work order counts as fully invoiced when no active standalone exam
                            // (one without a profile) and no active profile remains uninvoiced.
                            // For example, an order with two standalone exams and one profile, all
                            // three flagged, passes; if one exam is still false, nothing changes.
                            var listExams = await _context.WorkOrderExam.Where(x => x.id_work_order == validWorkOrder && x.id_work_order_profile == null && x.is_canceled == false && x.is_invoiced == false).ToListAsync();
                            var listProfiles = await _context.WorkOrderProfile.Where(x => x.id_work_order == validWorkOrder && x.is_canceled == false && x.is_invoiced == false).ToListAsync();
                            
                            if (listExams.Count == 0 && listProfiles.Count == 0)
                            {
                                // If the work order row is missing, the payment step below still
                                // runs.
                                var workOrder = await _context.WorkOrder.Where(x => x.id_work_order == validWorkOrder).FirstOrDefaultAsync();
                                if (workOrder is not null)
                                {
                                    workOrder.is_invoiced = true;
                                    await _context.SaveChangesAsync();
                                }
                                // Only the first matching payment is read: one for this work
                                // order, whose work order has a company and whose pay method id is
                                // 10. Only that payment is marked fully paid.
                                var payments = await _context.WorkOrderPayments.Where(x => x.id_work_order == validWorkOrder).Where(x => x.WorkOrder.id_company != null).Where(x => x.id_pay_method == 10).FirstOrDefaultAsync();
                                if (payments != null)
                                {
                                    payments.fully_paid = true;
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }

                    }
                    else if(model.type_document == "P") //complemento
                    {
                        // Each payment line becomes one complement row linked both to this
                        // document and to the invoice being paid, in place of the rows the document
                        // had. The exchange rate is fixed at 1, and the payment date is the server's
                        // local time at saving.
                        _context.InvoicePaymentComplement.RemoveRange(await _context.InvoicePaymentComplement.Where(x => x.id_invoice == _invoice.id_invoice).ToListAsync());
                        // The amounts are stored as sent. previous_amount, payment_amount and
                        // outside_balance are not recalculated here, and the version field is
                        // always the literal "4.0".
                        foreach (var item in model.ListInvoicesPayments)
                        {
                            var _payment = item;
                            var newComplement = new InvoicePaymentComplement
                            {
                                id_invoice = _invoice.id_invoice,
                                id_invoice_payment = _payment.id_invoice,
                                id_pay_method = _payment.id_pay_method,
                                id_coin = _payment.id_coin,
                                version = "4.0",
                                payment_date = DateTime.Now,
                                code_pay_method = _payment.code_pay_method,
                                code_coin = _payment.code_coin,
                                type_change = 1,
                                name_type_method = _payment.name_type_method,
                                parciality_number = _payment.parciality_number,
                                previous_amount = _payment.previous_amount,
                                payment_amount = _payment.payment_amount,
                                outside_balance = _payment.outside_balance,
                                uuid_invoice_payment = _payment.uuid,
                            };

                            _context.InvoicePaymentComplement.Add(newComplement);
                            await _context.SaveChangesAsync();

                            // A zero remaining balance closes the invoice being paid. For example,
                            // previous 1000.00, payment 1000.00 and balance 0 set that invoice's
                            // is_paid to true, while a balance of 0.01 leaves it unchanged.
                            // Nothing here sets is_paid back to false.
                            if (_payment.outside_balance == 0)
                            {
                                var _invoicePPD = await _context.Invoice.Where(x => x.id_invoice == _payment.id_invoice).FirstOrDefaultAsync();
                                 if(_invoicePPD is not null) 
                                {
                                    _invoicePPD.is_paid = true;
                                    await _context.SaveChangesAsync();
                                } 
                            }
                        }
                    }
                    else if (model.type_document == "E")
                    {
                        // Each credit line is matched by UUID to an existing invoice, and the
                        // relation row records both ids, in place of the rows the document had.
                        _context.InvoiceReleated.RemoveRange(await _context.InvoiceReleated.Where(x => x.id_invoice == _invoice.id_invoice).ToListAsync());
                        foreach (var item in model.ListInvoicesEgreesses)
                        {
                            var _egreess = item;

                            int id = 0;

                            //obtener id invoice
                            var _IdledInvoice = await _context.Invoice.Where(x => x.UUID == _egreess.uuid).FirstOrDefaultAsync();
                            id = _IdledInvoice.id_invoice;

                            decimal _total = _egreess.discount;
                            // The line's discount is treated as including 16% tax, and the net
                            // amount is truncated, not rounded, to two decimals. For 100.00: 100 /
                            // 1.16 = 86.2068..., which gives 86.20.
                            decimal _subtotal = Math.Truncate((_egreess.discount / 1.16m) * 100) / 100;
                            // Tax is the remainder, truncated again: 100.00 - 86.20 = 13.80. When
                            // the entered total has at most two decimals, this truncation changes
                            // nothing, so subtotal plus tax equals the total.
                            decimal _total_tax = Math.Truncate((_total - _subtotal) * 100) / 100;

                            InvoiceReleated _releated = null;

                            // The relation row stores this document's id, the matched invoice's id
                            // and UUID, the three amounts, and the product, unit and concept text
                            // from the request line.
                            _releated = new InvoiceReleated
                            {
                                id_invoice = (int)_invoice.id_invoice,
                                id_invoice_relationship = id,
                                UUID_releated = _egreess.uuid,
                                total = _total,
                                subtotal = _subtotal,
                                total_tax = _total_tax,
                                productCode = _egreess.productCode,
                                unitCode = _egreess.unitCode,
                                concept = _egreess.concept
                            };
                            
                            _context.InvoiceReleated.Add(_releated);
                            await _context.SaveChangesAsync();
                        }
                    }

                    // Commit happens only after every header, line and flag change above has been
                    // saved. An exception before this point rolls all of them back.
                    _contextTransaction.Commit();
                    result = (int)_invoice.id_invoice;
                }
                else
                {
                    // A folio is requested from the invoice settings for every new document. It
                    // replaces the folio passed in whenever the settings give one.
                    var res_folio = await GetFolio(id_invoice_settings);
                    if (res_folio != null)
                    {
                        _folio = res_folio;
                    }

                    // The status follows is_preinvoice: a pre-invoice is unstamped, unsent, unpaid
                    // and has no UUID, while a stamped one gets the UUID and the same paid rule as
                    // on update. Periodicity and month are kept only for global invoices, a
                    // missing settings id is stored as 0, and "P" documents get an empty pay
                    // method name. Names and RFCs are uppercased, so a null there throws and ends
                    // in the conflict exception.
                    Invoices _invoice = new Invoices
                    {
                        id_patient = model.id_patient,
                        id_company = model.id_company,
                        id_company_business_name = model.id_company_business_name,
                        id_commercial_line = model.id_commercial_line,
                        id_use_cfdi = model.id_use_cfdi,
                        id_pay_form = model.id_pay_form,
                        id_coin = model.id_coin,
                        id_periodicity = (is_global) ? model.id_periodicity : null,
                        id_month = (is_global) ? model.id_month : null,
                        year = model.year,
                        id_invoice_settings = id_invoice_settings ?? 0,
                        id_tax_regime_issuing = model.id_tax_regime_issuing,
                        id_tax_regime_receptor = model.id_tax_regime_receptor,
                        id_user = model.id_user,
                        id_branch = model.id_branch,
                        serie = _serie,
                        folio = _folio,
                        name_pay_method = (model.type_document == "P") ? "" : model.name_pay_method,
                        expedition_place = model.expedition_place,
                        payment_conditions = (model.payment_conditions == "") ? null : model.payment_conditions,
                        type_change_coin = model.type_change_coin,
                        is_general_public = model.is_general_public,
                        status_invoice = (int)((is_preinvoice) ? (int?)KernelStatusInvoice.PreInvoice : (int?)KernelStatusInvoice.Stamped),
                        is_detail_information = false,
                        is_stamped = (is_preinvoice ) ? false: true,
                        is_send_invoice = (is_preinvoice) ? false : true,
                        is_paid = (is_preinvoice) ? false : (model.type_document == "I") ? (model.name_pay_method == "PUE" ? true : false) : true,
                        additional_comments = (model.additional_comments == "") ? null : model.additional_comments,
                        name_issuing = model.name_issuing.ToUpper(),
                        name_receptor = model.name_receptor.ToUpper(),
                        postal_code_issuing = model.postal_code_issuing,
                        postal_code_receptor = model.postal_code_receptor,
                        rfc_issuing = model.rfc_issuing.ToUpper(),
                        rfc_receptor = model.rfc_receptor.ToUpper(),
                        UUID = (is_preinvoice) ? null : code_uuid,
                        type_invoice = model.type_document,
                        name_pdf_invoice = doc_pdf,
                        name_xml_invoice = doc_xml,
                        description_global = global_description ,
                        type_visualization_invoice = (byte)type_visualization_invoice,

                    };

                    // Saving the header first gives it a generated id, which every detail,
                    // complement and relation row below references.
                    _context.Invoice.Add(_invoice);
                    await _context.SaveChangesAsync();

                    // Creation follows the same steps as the update path, but without deletions.
                    // Each request line is inserted, then its exam or profile is flagged, then
                    // each work order is checked.
                    if (model.type_document == "I") //factura
                    {
                        foreach (var detail in model.listInvoiceDetails)
                        {
                            // Every line is inserted, including any marked deleted, because a new
                            // document has no stored lines to compare against.
                            InvoiceDetails _detail = null;

                            _detail = new InvoiceDetails
                            {
                                id_invoice = _invoice.id_invoice,
                                id_work_order = detail.id_work_order,
                                id_work_order_exam = detail.id_work_order_exam,
                                id_work_order_profile = detail.id_work_order_profile,
                                id_price = detail.id_price,
                                id_profile_price = detail.id_profile_price,
                                id_profile_curve_price = detail.id_profile_curve_price,
                                id_class_product_service = detail.id_class_product_service,
                                id_unit = detail.id_unit,
                                product_code_service = detail.product_code_service,
                                code_unit = detail.code_unit,
                                name_unit = detail.name_unit,
                                nim = detail.nim,
                                description = (model.is_general_public) ? "VENTA" : detail.description,
                                price = detail.price,
                                price_urgent = detail.price_urgent,
                                total_discount = detail.total_discount,
                                price_tax = detail.price_tax,
                                price_retentions = detail.price_retentions,
                                is_general_public = detail.is_general_public,
                            };

                            _context.InvoiceDetails.Add(_detail);
                            await _context.SaveChangesAsync();

                            // Flagging happens only after the line has a positive generated key.
                            if (_detail.id_invoice_detail > 0)
                            {
                                // This is the same split as on update: an exam id without a
                                // profile id means a single exam, and any profile id means a
                                // profile.
                                if ( detail.id_work_order_exam != null && detail.id_work_order_profile == null) //examen
                                {
                                    var examen = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == detail.id_work_order_exam).FirstOrDefaultAsync();
                                    if (examen is not null)
                                    {
                                        examen.is_invoiced = true;
                                        await _context.SaveChangesAsync();
                                    }
                                }
                                else if (detail.id_work_order_profile != null)
                                {
                                    var profile = await _context.WorkOrderProfile.Where(x => x.id_work_order_profile == detail.id_work_order_profile).FirstOrDefaultAsync();
                                    if (profile is not null)
                                    {
                                        // Active exams of the profile that are still unflagged are
                                        // marked, with one save per exam, before the profile
                                        // itself.
                                        var listExams = await _context.WorkOrderExam.Where(x => x.id_work_order_profile == _detail.id_work_order_profile && x.is_canceled == false && x.is_invoiced == false).ToListAsync();
                                        foreach (var exam in listExams)
                                        {
                                            exam.is_invoiced = true;
                                            await _context.SaveChangesAsync();
                                        }
                                        profile.is_invoiced = true;
                                        await _context.SaveChangesAsync();
                                    }
                                }
                            }
                            
                        }

                        // This is the same completeness check as on update, run once for each
                        // request line's work order.
                        var workOrders = model.listInvoiceDetails.Select(x => x.id_work_order).ToList();
                        foreach (var item in workOrders)
                        {
                            var validWorkOrder = item;
                            
                            var listExams = await _context.WorkOrderExam.Where(x => x.id_work_order == validWorkOrder && x.id_work_order_profile == null && x.is_canceled == false && x.is_invoiced == false).ToListAsync();
                            var listProfiles = await _context.WorkOrderProfile.Where(x => x.id_work_order == validWorkOrder && x.is_canceled == false && x.is_invoiced == false).ToListAsync();
                            if (listExams.Count == 0 && listProfiles.Count == 0)
                            {
                                var workOrder = await _context.WorkOrder.Where(x => x.id_work_order == validWorkOrder).FirstOrDefaultAsync();
                                if (workOrder is not null)
                                {
                                    workOrder.is_invoiced = true;
                                    await _context.SaveChangesAsync();
                                }
                                
                                // This is the same single-payment rule as on update: the first
                                // payment of this work order with a company and pay method id 10.
                                var payments = await _context.WorkOrderPayments.Where(x => x.id_work_order == validWorkOrder).Where(x => x.WorkOrder.id_company != null).Where(x => x.id_pay_method == 10).FirstOrDefaultAsync();
                                if (payments != null)
                                {
                                    payments.fully_paid = true;
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }
                    }
                    else if (model.type_document == "P") //complemento de pago
                    {
                        // A new document has no earlier complement rows, so rows are only added,
                        // one save each, with the same fixed values as on update.
                        foreach (var item in model.ListInvoicesPayments)
                        {
                            var _payment = item;
                            // The complement row copies the payment line as it is. Only the
                            // version, date and exchange rate are set here.
                            var newComplement = new InvoicePaymentComplement
                            {
                                id_invoice = _invoice.id_invoice,
                                id_invoice_payment = _payment.id_invoice,
                                id_pay_method = _payment.id_pay_method, 
                                id_coin = _payment.id_coin,
                                version = "4.0",
                                payment_date = DateTime.Now,
                                code_pay_method = _payment.code_pay_method,
                                code_coin = _payment.code_coin,
                                type_change = 1,
                                name_type_method = _payment.name_type_method,
                                parciality_number = _payment.parciality_number,
                                previous_amount = _payment.previous_amount,
                                payment_amount = _payment.payment_amount,
                                outside_balance = _payment.outside_balance,
                                uuid_invoice_payment = _payment.uuid,
                            };
                           
                            _context.InvoicePaymentComplement.Add(newComplement);
                            await _context.SaveChangesAsync();

                            // As on update, a zero balance marks the invoice being paid as paid.
                            if (_payment.outside_balance == 0)
                            {
                                var _invoicePPD = await _context.Invoice.Where(x => x.id_invoice == _payment.id_invoice).FirstOrDefaultAsync();
                                if (_invoicePPD is not null)
                                {
                                    _invoicePPD.is_paid = true;
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }
                    }
                    else if (model.type_document == "E")
                    {
                        // A new document has no earlier relation rows, so each credit line only
                        // adds one row, again taking the first invoice that matches the UUID.
                        foreach (var item in model.ListInvoicesEgreesses)
                        {
                            var _egreess = item;

                            int id = 0;

                            //obtener id invoice
                            var _IdledInvoice = await _context.Invoice.Where(x => x.UUID == _egreess.uuid).FirstOrDefaultAsync();
                            id = _IdledInvoice.id_invoice;
                            
                            decimal _total = _egreess.discount;
                            // As in the edit branch, the amount is treated as tax-inclusive at
                            // 16%: net is the amount divided by 1.16 and tax the remainder, both
                            // truncated to two decimals. For example, 58.00 gives net 50.00 and
                            // tax 8.00.
                            decimal _subtotal = Math.Truncate((_egreess.discount / 1.16m) * 100) / 100;
                            decimal _total_tax = Math.Truncate((_total - _subtotal) * 100) / 100;

                            InvoiceReleated _releated = null;

                            // The row links this new document to the invoice found by UUID, with
                            // the amounts from the truncation above.
                            _releated = new InvoiceReleated
                            {
                                id_invoice = (int)_invoice.id_invoice,
                                id_invoice_relationship = id,
                                UUID_releated = _egreess.uuid,
                                total = _total,
                                subtotal = _subtotal,
                                total_tax = _total_tax,
                                productCode = _egreess.productCode,
                                unitCode = _egreess.unitCode,
                                concept = _egreess.concept
                            };

                            _context.InvoiceReleated.Add(_releated);
                            await _context.SaveChangesAsync();
                        }
                    }

                    // The new id is returned only after the commit succeeds.
                    _contextTransaction.Commit();
                    result = _invoice.id_invoice;
                }
            } 
            catch (Exception) {
                // Any failure, including the not-found case on update, undoes every save made in
                // this call.
                _contextTransaction.Rollback();
                // The caught exception is not attached, so callers see only this conflict
                // exception and its message.
                throw new KernelConflictException("Hubo un error al generar la factura");
            }

            return result;
        }
    }
}
