/*
 * Reads invoices and work orders through the shared EF Core context `_context` and reshapes them
 * into view DTOs. Work orders are searched by patient name or nim. Invoices are filtered for the
 * pending list. A single invoice is expanded into the values for its next payment complement. Each
 * invoice total is summed in memory from the invoice's loaded detail lines, so no stored total is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.Interfaces;
using Kernel.Data;
using System.Linq;
using System.Net.Mime;
using Kernel.Entities.Configuration;
using Kernel.Domain.DTO.Configuration.Invoices;
using Kernel.Entities.Configuration.CfdiCatalogs;

namespace Kernel.Domain.Services
{
  public partial class InvoiceService : IInvoicesService
    {
      /// <summary>
      /// Matches `query` case-insensitively against either the patient's three name parts joined by
      /// single spaces or the nim, with results ordered newest first. For example, name "Ana",
      /// surnames "Lopez" and "Ruiz" give "ana lopez ruiz", which matches "lopez r".
      /// </summary>
      public async Task<List<ListFilterWorkOrders>> GetFilterWorkOrders(string query)
        {
            return await (from x in _context.WorkOrder.Include(x => x.patient).OrderByDescending(x => x.created_at)
                          where (x.patient.name + " " + x.patient.paternal_surname + " " + x.patient.maternal_surname).ToLower().Contains(query.ToLower())
                          || (x.nim).ToLower().Contains(query.ToLower())
                          select new ListFilterWorkOrders
                          {
                              // The label reads "nim / NAME surname surname / dd-MM-yyyy", and
                              // only the first name is uppercased.
                              id_component = x.id_work_order,
                              component = x.nim + " / " + x.patient.name.ToUpper() + " " + x.patient.paternal_surname + " " + x.patient.maternal_surname + " / " + x.created_at.ToString("dd-MM-yyyy")
                          }).ToListAsync();
        }

      /// <summary>
      /// Get the invoices list for pending invoice list view
      /// </summary>
      /// <param name="type_invoice">Invoice type: "P" payments, "I" invoices</param>
      /// <param name="id_company">Company id</param>
      /// <param name="id_patient">Patient id</param>
      /// <param name="is_general_pubic">True:yes, False:no</param>
        public async Task<List<ListInvoices>> FilterInvoices(string type_invoice, int? id_company = null, int? id_patient = null, bool? is_general_pubic = null)
        { 
            var listFilterInvoices = new List<ListInvoices>();
            // For "P" this matches only unpaid invoices with status 1 for the given company.
            // Otherwise it matches status 1 and type "I" and then (id_company given ? company
            // match : (row has a patient ? patient match : general-public flag match)). The status
            // and type checks therefore apply on every branch.
            var invoices = await _context.Invoice.Where(x => type_invoice == "P" ?  x.id_company == id_company && x.is_paid == false && x.status_invoice == 1
                    : x.status_invoice == 1 && x.type_invoice == "I" && (id_company != null ? x.id_company == id_company :  x.id_patient != null ? x.id_patient == id_patient : x.is_general_public == is_general_pubic)).Include(x => x.Coins).Include(x => x.InvoiceDetails).Include(x => x.PayMethod).ToListAsync();
           
            // Totals come from the detail lines loaded by the Include above, so an invoice with no
            // detail lines gets zero for all three.
            foreach(var item in invoices)
            {
                double total = 0;
                decimal _subtotal = 0;
                decimal _total_taxes = 0;
                // Example: one line with price 100, urgent 20, tax 19.2 and retentions 10 gives
                // total 129.2, subtotal 120 and taxes 19.2. Retentions reduce only the total, and
                // only the total is converted to double.
                total = (double)item.InvoiceDetails.Sum(x => (x.price + x.price_urgent + x.price_tax - x.price_retentions));
                _subtotal = item.InvoiceDetails.Sum(x => (x.price + x.price_urgent));
                _total_taxes = item.InvoiceDetails.Sum(x => x.price_tax);

                // Folio is serie and folio joined with no separator, and the date is formatted as
                // dd/MM/yyyy. Coins and PayMethod are dereferenced directly.
                listFilterInvoices.Add(new ListInvoices
                {
                    id_invoice = item.id_invoice,
                    id_pay_form = item.id_pay_form,
                    folio = item.serie + item.folio,
                    date = item.created_at.ToString("dd/MM/yyyy"),
                    total = total,
                    subtotal = _subtotal,
                    totalTax = _total_taxes,
                    code_coin = item.Coins.code,
                    code_pay_form = item.PayMethod.abbreviation,
                    name_pay_form = item.PayMethod.name,
                    uuid = item.UUID,
                    is_paid = item.is_paid
                });
            }
            return listFilterInvoices;
        }

    /// <summary>
    /// If no invoice has this id, an empty ListFilterInvoices is returned rather than null.
    /// </summary>
    public async Task<ListFilterInvoices> GetDetailInvoice(int id_invoice)
    {
      var filterInvoice = new ListFilterInvoices();
      var _detailInvoice = await _context.Invoice.Where(x => x.id_invoice == id_invoice).Include(x => x.Coins).Include(x => x.PayMethod).Include(x => x.InvoiceDetails).FirstOrDefaultAsync();

      if(_detailInvoice != null)
      {
        double _total = 0;
        double _subtotal = 0;
        double _total_taxes = 0;

        // This uses the same formula as FilterInvoices, but all three values are converted to
        // double here.
        _total = (double)_detailInvoice.InvoiceDetails.Sum(x => (x.price + x.price_urgent + x.price_tax - x.price_retentions));
        _subtotal = (double)_detailInvoice.InvoiceDetails.Sum(x => (x.price + x.price_urgent));
        _total_taxes = (double)_detailInvoice.InvoiceDetails.Sum(x => x.price_tax);

        int _parcialityNumber = 1;
        decimal previous_amount = 0;
        decimal payment_amount = 0;
        decimal balance = 0;

        // The complement with the highest id for this invoice is taken as the latest payment made
        // against it.
        var _complement = await _context.InvoicePaymentComplement.OrderByDescending(x => x.id_invoice_payment_complement).Where(x => x.id_invoice_payment == id_invoice).FirstOrDefaultAsync();

        // With an earlier complement, the next payment covers that complement's remaining balance
        // in full. For example, parciality 2 with outside_balance 500 gives previous 500, payment
        // 500 and parciality 3. Without one, this is the first parciality and both amounts equal
        // the invoice total.
        if (_complement != null)
        {
            previous_amount = _complement.outside_balance;
            payment_amount = _complement.outside_balance;
            // Balance stays 0 on both branches because the payment amount always equals the
            // previous amount.
            balance = 0;
            _parcialityNumber = _complement.parciality_number + 1;
        }else{
            previous_amount = (decimal)_total;
            payment_amount = (decimal)_total;
            balance = 0;
            _parcialityNumber = 1;
        }

        filterInvoice.id_invoice = _detailInvoice.id_invoice;
        filterInvoice.id_pay_method = _detailInvoice.id_pay_form;
        filterInvoice.id_coin = _detailInvoice.id_coin;
        filterInvoice.uuid = _detailInvoice.UUID;
        filterInvoice.serie = _detailInvoice.serie;
        filterInvoice.folio = _detailInvoice.folio;
        // This view uses yyyy-MM-dd, while the pending list uses dd/MM/yyyy.
        filterInvoice.date = _detailInvoice.created_at.ToString("yyyy-MM-dd");
        filterInvoice.total = _total;
        filterInvoice.subtotal = _subtotal;
        filterInvoice.total_taxes = _total_taxes;
        filterInvoice.code_coin = _detailInvoice.Coins.code;
        filterInvoice.version = "";
        filterInvoice.code_pay_method = _detailInvoice.PayMethod.abbreviation;
        filterInvoice.type_change = _detailInvoice.type_change_coin;
        // The method name comes from the invoice's own name_pay_method field, whereas
        // code_pay_method comes from the joined PayMethod row.
        filterInvoice.name_type_method = _detailInvoice.name_pay_method;
        filterInvoice.parciality_number = _parcialityNumber;
        filterInvoice.previous_amount = previous_amount;
        filterInvoice.payment_amount = payment_amount;
        filterInvoice.outside_balance = balance;
      }
      return filterInvoice;
    }
  }
}
