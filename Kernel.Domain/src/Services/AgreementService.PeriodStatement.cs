/*
 * Builds the account statement for one agreement: it loads the agreement with its company, pay
 * method, commercial line, financing method and seller, picks the list of periods offered for
 * selection and the single period being reported, and turns that period's transactions and payment
 * records into display rows. Which periods qualify depends on two flags. For a client statement,
 * only unpaid, payment-required periods count, either still open or already closed. Otherwise
 * every period of the agreement counts. The balance figures depend on whether the financing method
 * is named "SALDO", and all results are packed into one AgreementDetail.
 */
using System.Linq.Expressions;
using Kernel.Domain.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Microsoft.IdentityModel.Tokens;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Data;
using Microsoft.AspNetCore.Http.Features;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.DTO;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Drawing.Imaging;
using Microsoft.AspNetCore.Mvc.Formatters;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http.Extensions;

namespace Kernel.Domain.Services;


public partial class AgreementService : IAgreementService
{
        /// <summary>
        /// number_period is a 1-based position in the ordered period list, not a period id.
        /// isReportCurrent only has effect when isReportStatementClient is true.
        /// </summary>
        public async Task<AgreementDetail> AgreementFind(int id_agreement, bool isReportStatementClient, int number_period, bool isReportCurrent)
        {
            try
            {
                // FirstOrDefaultAsync yields null when no agreement has this id, and the first
                // later access to item then throws. The includes are needed because the financing
                // method name, company, pay method, commercial line and seller are all read
                // further down.
                var item = await this._context.Agreements.Include(x => x.Company).Include(x => x.PayMethod).Include(x => x.CommercialLine).Include(x => x.FinancingMethods).Include(x=>x.Seller).Where(x => x.id_agreement == id_agreement).FirstOrDefaultAsync();
                AgreementPeriod newAgreementPeriod;
                List<AgreementPeriod> getAgreementPeriod = new List<AgreementPeriod>();
                List<AgreementPeriod>? getAgreementPeriodGral = new List<AgreementPeriod>();
                // Two lists are built in each branch. getAgreementPeriod fills the selector and
                // cont_periods. getAgreementPeriodGral is cut to the first number_period rows so
                // its last row can be chosen.
                if (isReportStatementClient)
                {
                    // Current statements look only at open periods (to is null) that started on or
                    // before today.
                    if (isReportCurrent)
                    {
                        getAgreementPeriod = this._context.AgreementPeriod.Where(x => x.id_agreement == item.id_agreement && x.payment_required == true && x.to == null && x.payment_at == null && x.from.Date <= DateTime.Now.Date).OrderBy(x => x.id_agreement_period).ToList();
                        // OrderBy runs before Take, so number_period counts rows in period id
                        // order.
                        getAgreementPeriodGral = this._context.AgreementPeriod.Where(x => x.id_agreement == item.id_agreement && x.payment_required == true && x.to == null && x.payment_at == null && x.from.Date <= DateTime.Now.Date).OrderBy(x => x.id_agreement_period).Take(number_period).ToList();

                    }
                    else
                    {
                        // Closed periods (to has a value) that are still unpaid. Unlike this list
                        // query, the Gral query below does not check that the period has started,
                        // so the two lists can differ in length.
                        getAgreementPeriod = this._context.AgreementPeriod.Where(x => x.id_agreement == item.id_agreement && x.payment_required == true && x.to != null && x.payment_at == null && x.from.Date <= DateTime.Now.Date).OrderBy(x => x.id_agreement_period).ToList();
                        getAgreementPeriodGral = await this._context.AgreementPeriod.Where(x => x.id_agreement == item.id_agreement && x.payment_required == true && x.to != null && x.payment_at == null).OrderBy(x => x.id_agreement_period).Take(number_period).ToListAsync();
                    }
                }
                else
                {
                    // Outside the client statement, every period of the agreement is listed,
                    // whatever its payment state.
                    getAgreementPeriod = this._context.AgreementPeriod.Where(x => x.id_agreement == item.id_agreement).OrderBy(x => x.id_agreement_period).ToList();
                    getAgreementPeriodGral = await this._context.AgreementPeriod.Where(x => x.id_agreement == item.id_agreement).OrderBy(x => x.id_agreement_period).Take(number_period).ToListAsync();
                }
                // The last row taken is the period the rest of the method reports on. For example,
                // number_period 3 selects the third row taken. When no period matches the filters
                // above, or number_period is 0, an empty period gives an empty statement.
                newAgreementPeriod = getAgreementPeriodGral.LastOrDefault() ?? new AgreementPeriod();
                // Option values are 1-based positions in getAgreementPeriod, so selecting value n
                // and passing it back as number_period lets Take(n) pick that same row when both
                // lists share filters. For example, with three periods, value 2 selects the second
                // period.
                int count = 1;
                var optionPeriods = new List<ListPeriods>();
                foreach (var period in getAgreementPeriod)
                {
                    // A period with no end date is shown as running up to today.
                    var to = "Al día de hoy";
                    if (period.to != null)
                    {
                        // The "d" format gives the short date pattern of the current culture, so
                        // the label text depends on the server's culture settings.
                        to = period.to.Value.Date.ToString("d");
                    }

                    optionPeriods.Add(new ListPeriods { label = "Periodo: " + period.from.Date.ToString("d") + " -- " + to, value = count });
                    count++;

                }

                decimal debit = 0;
                decimal payments = 0;
                decimal saldoAnterior = 0;
                decimal saldoMostradoEnDetalleYApartadoCuenta = 0;

                // The balance rule is chosen by an exact, case-sensitive match on the financing
                // method's name.
                if (item.FinancingMethods.name == "SALDO")
                {
                    // For "SALDO" agreements, non-period transactions (purchases, discounts,
                    // returns) and period transactions (payments) are summed separately. Both sums
                    // cover only the selected period.
                    debit = this._context.AgreementTransaction.Where(x => x.id_agreement == item.id_agreement && x.id_agreement_period == newAgreementPeriod.id_agreement_period && x.is_period_transaction == false).Sum(x => x.amount);
                    payments = this._context.AgreementTransaction.Where(x => x.id_agreement == item.id_agreement && x.id_agreement_period == newAgreementPeriod.id_agreement_period && x.is_period_transaction == true).Sum(x => x.amount);
                    // The used amount is the negated non-period sum. For example, transactions
                    // summing to -450 give a used amount of 450. The shown limit is the sum of
                    // payments in the period.
                    saldoAnterior = debit * -1;
                    saldoMostradoEnDetalleYApartadoCuenta = payments;
                }
                else
                {
                    // For other financing methods, every transaction of the period is summed,
                    // including period transactions, and the shown limit is the agreement's
                    // configured credit limit.
                    debit = this._context.AgreementTransaction.Where(x => x.id_agreement == item.id_agreement && x.id_agreement_period == newAgreementPeriod.id_agreement_period).Sum(x => x.amount);
                    saldoMostradoEnDetalleYApartadoCuenta = (decimal)item.credit_limit;
                    saldoAnterior = debit * -1;
                }


                // Payment records of the selected period in creation order, each with the full
                // name of the user who registered it. The time is built from unpadded parts, so
                // 9:05:03 shows as "9:5:3".
                var transactionPaymentPeriods = await this._context.AgreementPaymentPeriod
                    .OrderBy(x => x.created_at)
                    .Include(x => x.AgreementPayments)
                    .ThenInclude(x => x.User)
                    .Where(x => x.id_agreement_period == newAgreementPeriod.id_agreement_period)
                    .Select(x => new TransactionPaymentPeriods
                    {
                        id_agreement_payment = x.id_agreement_payment,
                        id_user = x.AgreementPayments.User.id_user,
                        amount = x.amount,
                        name_user = x.AgreementPayments.User.name + " " + x.AgreementPayments.User.paternal_surname +
                                    " " + x.AgreementPayments.User.maternal_surname,
                        date = x.created_at.ToString("dd/MM/yyyy"),
                        time = x.created_at.Hour + ":" + x.created_at.Minute + ":" + x.created_at.Second,
                        
                    }).ToListAsync();

                var transactions = new List<TransactionAgreement>();


                // All transactions of the selected period, of both kinds. There is no OrderBy, so
                // row order is whatever the database returns.
                var listTransactions = await this._context.AgreementTransaction
                    .Where(x => x.id_agreement == item.id_agreement &&
                                x.id_agreement_period == newAgreementPeriod.id_agreement_period)
                    .Select(x => new AgreementTransactionViewModel
                    {
                        id_agreement_period = x.id_agreement_period,
                        amount = x.amount,
                        id_agreement = x.id_agreement,
                        id_agreement_transaction = x.id_agreement_transaction,
                        id_work_order = x.id_work_order,
                        id_work_order_discount = x.id_work_order_discount,
                        id_work_order_exam = x.id_work_order_exam,
                        id_work_order_profiles = x.id_work_order_profiles,
                        id_return_reason = x.id_return_reason,
                        is_period_transaction = x.is_period_transaction,
                        created_at = x.created_at
                    }).ToListAsync();


                // Each transaction is classified by the first matching branch, so order matters. A
                // discount id wins even when an exam or profile id is also set. Purchases of exams
                // or profiles need no return reason. Period transactions come next, and returns
                // come last. A row matching none keeps "-" for type, concept and movement.
                foreach (var transaction in listTransactions)
                {
                    var type = "-";
                    var name_concept = "-";
                    var movement = "-";
                    if (transaction.id_work_order_discount != null)
                    {
                        type = "Descuento";
                        // One extra query per discount row, plus another for the exam or profile
                        // name, so large periods mean many round trips.
                        var percentage = await this._context.WorkOrderDiscount.Where(x =>
                            x.id_work_order_discount == transaction.id_work_order_discount).Select(x => x.percentage).FirstOrDefaultAsync();
                        var conceptName = "-";
                        // The discount is described against the exam when an exam id is set,
                        // otherwise against the profile.
                        if (transaction.id_work_order_exam != null)
                        {
                            var examName = await this._context.WorkOrderExam.Include(x => x.exam).Where(x =>
                                    x.id_work_order_exam == transaction.id_work_order_exam)
                                .Select(x => x.exam.name + "[" + x.exam.code + "]").FirstOrDefaultAsync();
                            conceptName = " al examen " + examName;
                        }
                        else
                        {
                            var examName = await this._context.WorkOrderProfile.Include(x => x.profile).Where(x =>
                                    x.id_work_order_profile == transaction.id_work_order_profiles)
                                .Select(x => x.profile.name + "[" + x.profile.abbreviation + "]").FirstOrDefaultAsync();
                            conceptName = " al perfil " + examName;
                        }

                        name_concept = "Descuento aplicado por un porcentaje de: " +
                                       percentage + "%" + conceptName;
                        // Movement is "ingreso" for discounts, payments, credit changes and
                        // returns, and "egreso" for purchases.
                        movement = "ingreso";
                    }
                    else if (transaction.id_work_order_exam != null && transaction.id_return_reason == null)
                    {
                        type = "Examen";
                        // The concept shows the exam name followed by its code in brackets.
                        var examName = await this._context.WorkOrderExam.Include(x => x.exam).Where(x =>
                                x.id_work_order_exam == transaction.id_work_order_exam)
                            .Select(x => x.exam.name + "[" + x.exam.code + "]").FirstOrDefaultAsync();

                        name_concept = "Examen comprado: " + examName;
                        movement = "egreso";
                    } else if (transaction.id_work_order_profiles != null && transaction.id_return_reason == null)
                    {
                        type = "Perfil";
                        // Profiles are shown by name followed by their abbreviation in brackets.
                        var examName = await this._context.WorkOrderProfile.Include(x => x.profile).Where(x =>
                                x.id_work_order_profile == transaction.id_work_order_profiles)
                            .Select(x => x.profile.name + "[" + x.profile.abbreviation + "]").FirstOrDefaultAsync();
                        
                        name_concept = "Perfil comprado: " + examName;
                        movement = "egreso";
                    } else if (transaction.is_period_transaction == true)
                    {
                        // A period transaction is a payment on "SALDO" agreements and a change to
                        // the credit line on all others, matching the split used when the balances
                        // were summed.
                        if (item.FinancingMethods.name == "SALDO") 
                        { 
                            type = "Abono";
                            name_concept = "Se abono la cantidad de $" + transaction.amount.ToString();
                            movement = "ingreso";
                        } else
                        {
                            type = "Crédito";
                            name_concept = "Modificación en linea de  $" + transaction.amount.ToString();
                            movement = "ingreso";
                        }
                       
                    }
                    else if (transaction.id_return_reason != null)
                    {
                        type = "Devolución";

                        // A return names the exam when only an exam id is set and the profile when
                        // only a profile id is set. With both set, or neither, the return reason
                        // text is used instead.
                        if(transaction.id_work_order_exam != null && transaction.id_work_order_profiles == null)
                        {
                            // Returns also show the work order's NIM, which is why the work order
                            // is joined here.
                            var examName = await this._context.WorkOrderExam.Include(x => x.exam)
                            .Include(x => x.workOrder)
                            .Where(x => x.id_work_order_exam == transaction.id_work_order_exam)
                            .Select(x => x.exam.name + "[" + x.exam.code + "] del NIM " + x.workOrder.nim)
                            .FirstOrDefaultAsync();
                            name_concept = "Devolución por el examen: " + examName;
                        } 
                        else if(transaction.id_work_order_exam == null && transaction.id_work_order_profiles != null)
                        {
                            var examName = await this._context.WorkOrderProfile
                          .Include(x => x.profile)
                          .Include(x => x.workOrder)
                          .Where(x => x.id_work_order_profile == transaction.id_work_order_profiles)
                          .Select(x => x.profile.name + "[" + x.profile.abbreviation + "] del NIM: " + x.workOrder.nim)
                          .FirstOrDefaultAsync();
                            name_concept = "Devolución por el perfil: " + examName;
                        }
                        else
                        {
                            // Used for returns tied to neither a single exam nor a single profile.
                            // A missing reason row leaves the concept ending in an empty value.
                            var ReturnReason = await this._context.ReturnReason.Where(x =>
                                x.id_return_reason == transaction.id_return_reason).Select(x => x.reason).FirstOrDefaultAsync();
                            name_concept = "Devolución por el concepto: " + ReturnReason;
                        }

                        movement = "ingreso";
                    }

                    // The date uses a 12-hour clock with the culture's AM/PM designator, unlike
                    // the 24-hour parts of the payment records.
                    transactions.Add(new TransactionAgreement
                    {
                        amount = transaction.amount,
                type = type,
                        name_concept = name_concept,
                        date = transaction.created_at.ToString("dd/MM/yyyy hh:mm tt"),
                        movement = movement
                    }); ;
                    type = null;
                }

                // The selected period's end is shown as still running when it has no end date.
                var to_parse = "En curso";
                if (newAgreementPeriod.to != null)
                {
                    to_parse = newAgreementPeriod.to.Value.Date.ToString("d");
                }

                var alertValidity = false;
                // The alert is raised only when the validity date is strictly before today. An
                // agreement that expires today is not flagged.
                if (item.validity.Date < DateTime.Now.Date)
                {
                    alertValidity = true;
                }


                // used and limit are converted from decimal to float for the result. cont_periods
                // counts the selector list, not the list cut by number_period. from and to
                // describe the selected period.
                var agreement = new AgreementDetail
                {
                    abbrevition_pay_method = item.contract_number,
                    code_company = item.contract_number,
                    contract_number = item.contract_number,
                    id_agreement = item.id_agreement,
                    id_commercial_line = item.id_commercial_line,
                    id_company = (int)item.id_company,
                    id_financing_methods = item.id_financing_methods,
                    id_pay_method = item.id_pay_method,
                    id_use_cfdi = (int)item.id_use_cfdi,
                    id_seller = (int)item.id_seller,
                    name_commercial_line = item.CommercialLine.short_name,
                    name_company = item.Company.name,
                    name_pay_method = item.PayMethod.name,
                    observations = item.observations,
                    payment_email = item.payment_email,
                    payment_name = item.payment_name,
                    payment_phone = item.payment_phone,
                    sales_email = item.sales_email,
                    sales_name = item.sales_name,
                    sales_phone = item.sales_phone,
                    seller_name = item.Seller.name + " " + item.Seller.paternal_surname + " " + item.Seller.maternal_surname,
                    status = item.status,
                    validity = item.validity.Date.ToString(),
                    alertValidity = alertValidity,
                    used = (float)saldoAnterior,
                    limit = (float)saldoMostradoEnDetalleYApartadoCuenta,
                    cont_periods = getAgreementPeriod.Count,
                    number_period = number_period,
                    listTransactions = transactions,
                    from = newAgreementPeriod.from.Date.ToString("d"),
                    to = to_parse,
                    periods = optionPeriods,
                    listPaymentPeriods = transactionPaymentPeriods,

                };

                return agreement;

            }
            catch (Exception ex)
            {
                // throw; rethrows the same exception with its original stack trace, so callers see
                // the failure unchanged.
                throw;
            }

        }
}
