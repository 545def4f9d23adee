/*
 * Builds account views of customer agreements and runs a pass that suspends and reactivates
 * agreements, all through the shared database context. ListAgreementsFromCompany and
 * UpdateFromPeriod follow the same path: load an agreement with its lookups, pick a period, and
 * compute the used amount and the limit by financing method. "SALDO" takes the prepaid branch and
 * any other method takes the credit branch. Each transaction of that period then becomes a typed,
 * labelled movement, and the period's payments are attached. The first method uses each
 * agreement's period with the highest id and numbers all its periods from 1, while the second
 * takes a 0-based period index for one agreement. ListAgreementsPendingPay changes the status of
 * tracked agreements and writes them with one SaveChanges call at its end, while GetExpiredWallet
 * only reads data and gathers three lists for a chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.Interfaces;
using Kernel.Data;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public partial class AgreementService : IAgreementService
    {
        //Agreement List -- List Agreement and transaction -- Get Period with de last number
        public async Task<CompanyAgreementViewModel> ListAgreementsFromCompany(int id_company)
        {
            //Agreement detail
            CompanyAgreementViewModel newCompanyAgreement = new CompanyAgreementViewModel();
            //Cpmpany
            var company = await _context.Company.Include(x => x.CompanyBusinessName).Where(x => x.id_company == id_company).FirstOrDefaultAsync();
            // This throws if no company has the given id. The RFC comes from the default business
            // name and is null when there is none.
            var rfc = company.CompanyBusinessName.Where(x => x.is_default).Select(x => x.rfc).FirstOrDefault();
            //Company detail
            newCompanyAgreement.id_company = id_company;
            // The name and code come straight from the company row; only the RFC needed the
            // business-name lookup above.
            newCompanyAgreement.name = company.name;
            newCompanyAgreement.rfc = rfc;
            newCompanyAgreement.code = company.code;

            //List of agreements
            var listOfAgreements = await _context.Agreements
                .Include(x => x.FinancingMethods)//Invoice 
                .Include(x => x.CommercialLine)
                .Include(x => x.PayMethod)
                .Include(x => x.Company)
                .Include(x => x.Seller)
                .Where(x => x.id_company == id_company)
                .ToListAsync();

            // This is the number of agreements loaded for the company, including inactive ones.
            newCompanyAgreement.cont_agreements = listOfAgreements.Count();

            // The list is created before the loop, so a company with no agreements returns an
            // empty list rather than null.
            newCompanyAgreement.agreementViews = new List<AgreementDetail>();

            //Detail for each agreement
            foreach (var item in listOfAgreements)
            {
                //List of period
                var newAgreementPeriod = _context.AgreementPeriod
                .Where(x => x.id_agreement == item.id_agreement)
                .OrderByDescending(x => x.id_agreement_period)
                .FirstOrDefault();
                // An agreement with no period yet has no movements to show.
                var id_period = newAgreementPeriod?.id_agreement_period;

                // The list keeps database order. The label numbers assigned below follow that
                // order, starting at 1.
                var cont_periods = _context.AgreementPeriod.Where(x => x.id_agreement == item.id_agreement).ToList();
                // This count is the same figure stored later as cont_periods, since both count the
                // same loaded list.
                var number_period = cont_periods.Count();

                // Numbering starts at 1, so with three periods the labels carry values 1, 2 and 3
                // in the order the list was returned.
                int number = 1;
                List<ListPeriods> lista_periodos = new List<ListPeriods>();
                foreach (var p in cont_periods)
                {
                    // An open period, where "to" is null, is shown as running to today.
                    string toperiod = "Al día de hoy";
                    // A closed period shows its end date in the current culture's short date
                    // pattern, the same "d" format used for the start.
                    if (p.to != null)
                    {
                        toperiod = p.to.Value.Date.ToString("d");
                    }
                    // For an open period the label reads "Periodo: <start> -- Al día de hoy"; for
                    // a closed one the second part is the end date.
                    var new_period = new ListPeriods
                    {
                        label = "Periodo: " + p.from.Date.ToString("d") + " -- " + toperiod,
                        value = number
                    };

                    lista_periodos.Add(new_period);
                    // The value is a 1-based position. UpdateFromPeriod indexes its id-ordered
                    // list with a 0-based number, so callers must line these up.
                    number++;
                }

                //Balance/Consumption
                decimal consumption = 0;
                // abonos is filled only in the SALDO branch; saldo and limite are assigned in both
                // branches before they are used.
                decimal abonos = 0;
                decimal saldo;
                decimal limite;
                // Financing method "SALDO" is prepaid. Consumption sums the non-period
                // transactions, and the limit is the sum of the period top-ups.
                if (item.FinancingMethods.name == "SALDO")
                {
                    // Both sums filter by agreement and by the latest period's id, so they cover
                    // one period, not the agreement's whole history.
                    consumption = _context.AgreementTransaction
                    .Where(x => x.id_agreement == item.id_agreement)
                    .Where(x => x.id_agreement_period == id_period)
                    .Where(x => x.is_period_transaction == false)
                    .Sum(x => x.amount);

                    // Top-ups are the transactions flagged as period transactions; their total
                    // becomes the limit below.
                    abonos = _context.AgreementTransaction
                    .Where(x => x.id_agreement == item.id_agreement)
                    .Where(x => x.id_agreement_period == id_period)
                    .Where(x => x.is_period_transaction == true)
                    .Sum(x => x.amount);

                    // The sign is flipped so that negative transaction amounts show as a positive
                    // amount used.
                    saldo = consumption * -1;
                    limite = abonos;
                }
                else
                {
                    // Credit agreements sum every transaction in the period, including period
                    // transactions. The limit is the agreement's credit_limit, and Value throws
                    // when it is null.
                    consumption = _context.AgreementTransaction
                    .Where(x => x.id_agreement == item.id_agreement)
                    .Where(x => x.id_agreement_period == id_period)
                    .Sum(x => x.amount);

                    limite = item.credit_limit.Value;

                    // Because this sum includes period transactions, a credit-line entry recorded
                    // as a period transaction also moves the used amount.
                    saldo = consumption * -1;
                }

                //Transactions all
                List<TransactionAgreement> listTransactions = new List<TransactionAgreement>();
                // These are the transactions of the latest period for this agreement, projected to
                // a view model and classified one by one in the loop below.
                var transacciones = await _context.AgreementTransaction
                    .Where(x => x.id_agreement == item.id_agreement)
                    .Where(x => x.id_agreement_period == id_period)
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
                    })
                    .ToListAsync();


                //List Payment made in period
                var transactionsPayments = await _context.AgreementPaymentPeriod.OrderBy(x => x.created_at)
                .Include(x => x.AgreementPayments)
                .ThenInclude(x => x.User)
                .Where(x => x.id_agreement_period == id_period)
                .Select(x => new TransactionPaymentPeriods
                {
                    id_agreement_payment = x.id_agreement_payment,
                    id_user = x.AgreementPayments.User.id_user,
                    amount = x.amount,
                    name_user = x.AgreementPayments.User.name + " " + x.AgreementPayments.User.paternal_surname + " " + x.AgreementPayments.User.maternal_surname,
                    date = x.created_at.ToString("dd/MM/yyyy"),
                    time = x.created_at.Hour + ":" + x.created_at.Minute + ":" + x.created_at.Second
                })
                .ToListAsync();


                // The checks run in a fixed order: discount, exam purchase, profile purchase,
                // return, then period transaction. A transaction that matches none keeps "-" as
                // its type, concept and movement.
                foreach (var transaction in transacciones)
                {
                    string type = "-";
                    string concept = "-";
                    string movement = "-";
                    // A transaction that carries a discount id is always classed as a discount,
                    // whatever other ids it has.
                    if (transaction.id_work_order_discount != null)
                    {
                        type = "Descuento";
                        // Only the discount percentage is read; no other column of the discount
                        // row reaches the concept.
                        var descuento = await _context.WorkOrderDiscount
                                .Where(x => x.id_work_order_discount == transaction.id_work_order_discount)
                                .Select(x => x.percentage)
                                .FirstOrDefaultAsync();


                        string reference = "-";

                        // The exam label is used only when the transaction is not a return.
                        // Otherwise the profile id is looked up, and it may be null.
                        if (transaction.id_work_order_exam != null && transaction.id_return_reason == null)
                        {
                            // The exam appears as name followed by code in brackets, so the
                            // reference becomes " al examen Name[CODE]".
                            reference = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == transaction.id_work_order_exam)
                                            .Include(x => x.exam)
                                            .Select(x => x.exam.name + "[" + x.exam.code + "]")
                                            .FirstOrDefaultAsync();

                            reference = " al examen " + reference;
                        }
                        else
                        {
                            // This branch also handles discounts on returns and discounts with no
                            // exam id. If no profile row is found, FirstOrDefaultAsync yields null
                            // and the reference is just " al perfil ".
                            reference = await _context.WorkOrderProfile.Where(x => x.id_work_order_profile == transaction.id_work_order_profiles)
                                            .Include(x => x.profile)
                                            .Select(x => x.profile.name + "[" + x.profile.abbreviation + "]")
                                            .FirstOrDefaultAsync();

                            reference = " al perfil " + reference;
                        }


                        // If no discount row is found, the percentage is the type's default value.
                        concept = "Descuento aplicado por un porcentaje de: " + descuento.ToString() + "%" + reference;
                        // A discount counts as money coming in ("ingreso"), while purchases and
                        // returns below are recorded as "egreso".
                        movement = "ingreso";
                    }
                    else
                    {
                        // Exam purchases exclude returns, so a return that still carries an exam
                        // or profile id falls through to the "Devolución" branch.
                        if (transaction.id_work_order_exam != null && transaction.id_return_reason == null)
                        {
                            type = "Examen";
                            var test = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == transaction.id_work_order_exam)
                                            .Include(x => x.exam)
                                            .Select(x => x.exam.name + "[" + x.exam.code + "]")
                                            .FirstOrDefaultAsync();

                            // If the exam row is not found, test is null and the concept ends
                            // after "Examen comprado: ".
                            concept = "Examen comprado: " + test;
                            movement = "egreso";
                        }
                        else if (transaction.id_work_order_profiles != null && transaction.id_return_reason == null)
                        {
                            // Profile purchases are checked only after exam purchases, so a
                            // transaction carrying both ids is shown as an exam.
                            type = "Perfil";
                            var profile = await _context.WorkOrderProfile.Where(x => x.id_work_order_profile == transaction.id_work_order_profiles)
                                            .Include(x => x.profile)
                                            .Select(x => x.profile.name + "[" + x.profile.abbreviation + "]")
                                            .FirstOrDefaultAsync();

                            concept = "Perfil comprado: " + profile;
                            movement = "egreso";

                        }
                        else if (transaction.id_return_reason != null)
                        {
                            // The return concept shows the stored amount with the decimal's
                            // default formatting, not as formatted currency.
                            type = "Devolución";
                            concept = "Devolución por la cantidad de $ " + transaction.amount;
                            movement = "egreso";
                        }
                        else if (transaction.is_period_transaction)
                        {
                            // Period transactions are labelled by financing method: a prepaid
                            // top-up is "Abono", and a credit agreement's entry is a change to its
                            // credit line.
                            if (item.FinancingMethods.name == "SALDO")
                            {
                                type = "Abono";
                                concept = "Se abono la cantidad de $" + transaction.amount;
                                movement = "ingreso";
                            }
                            else
                            {
                                type = "Crédito";
                                concept = "Modificación en linea de  $" + transaction.amount;
                                movement = "ingreso";
                            }
                        }
                    }

                    // The payment times above join Hour, Minute and Second without padding, so
                    // 9:05:07 gives "9:5:7". This date instead uses the 12-hour "hh:mm tt" pattern
                    // with the culture's AM/PM designator.
                    listTransactions.Add(new TransactionAgreement
                    {
                        amount = transaction.amount,
                        type = type,
                        name_concept = concept,
                        date = transaction.created_at.ToString("dd/MM/yyyy hh:mm tt"),
                        movement = movement
                    });
                }

                // "En curso" is shown when the latest period is open and also when the agreement
                // has no period at all, since the null-conditional check below covers both.
                string periodActF = "En curso";

                if (newAgreementPeriod?.to != null)
                {
                    periodActF = newAgreementPeriod.to.Value.Date.ToString("d");
                }

                bool alertValidity = false;
                // The alert flag only compares dates, so an agreement whose validity ends today is
                // not flagged.
                if (item.validity.Date < DateTime.Now.Date)
                {
                    alertValidity = true;
                }

                //Save info structure
                AgreementDetail newAgreementView = new AgreementDetail
                {
                    abbrevition_pay_method = item.contract_number,
                    code_company = item.contract_number,
                    contract_number = item.contract_number,
                    id_agreement = item.id_agreement,
                    id_commercial_line = item.id_commercial_line,
                    id_company = item.id_company.Value,
                    id_financing_methods = item.id_financing_methods,//Invoice or Cashback
                    id_pay_method = item.id_pay_method,
                    id_use_cfdi = item.id_use_cfdi.Value,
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
                    alertValidity = alertValidity,//Alert on screen if is True
                    from = newAgreementPeriod?.from.Date.ToString("d"),
                    to = periodActF,
                    used = (float)saldo,
                    limit = (float)limite,
                    cont_periods = cont_periods.Count(),
                    number_period = number_period,
                    periods = lista_periodos,
                    listTransactions = listTransactions,
                    listPaymentPeriods = transactionsPayments
                };

                // Agreements are added in the order they were loaded from the database.
                newCompanyAgreement.agreementViews.Add(newAgreementView);
            }

            return newCompanyAgreement;
        }

        /// <summary>
        /// Rebuilds one agreement's detail for the period at position number_period in id order.
        /// isReportStatementClient switches the used and limit figures to statement totals taken
        /// from the last periods, and isReportCurrent then chooses which period's top-ups form a
        /// prepaid limit. The transactions and payments always come from the selected period,
        /// whatever the flags.
        /// </summary>
        public async Task<AgreementDetail> UpdateFromPeriod(int id_agreement, int number_period, bool isReportStatementClient = false, bool isReportCurrent = true)
        {
            // The agreement is loaded with the same lookups as in ListAgreementsFromCompany,
            // because the returned detail reads the commercial line, pay method, company and
            // seller names.
            var item = await _context.Agreements
                    .Include(x => x.FinancingMethods)
                    .Include(x => x.CommercialLine)
                    .Include(x => x.PayMethod)
                    .Include(x => x.Company)
                    .Include(x => x.Seller)
                    .Where(x => x.id_agreement == id_agreement)                    
                    .FirstOrDefaultAsync();

            AgreementDetail newCompanyAgreement = new AgreementDetail();

            // Periods are sorted by id so that number_period selects by creation order.
            List<AgreementPeriod> newAgreementPeriod = (from x in _context.AgreementPeriod
            where x.id_agreement == int.Parse(item.id_agreement.ToString())
            select x).ToList();

            // The sort runs in memory on the loaded list. With period ids 7, 9 and 12, a
            // number_period of 0 selects 7 and a number_period of 2 selects 12.
            newAgreementPeriod = newAgreementPeriod.OrderBy(x => x.id_agreement_period).ToList();

            // Every branch below assigns limite and saldo; previous_balance is set only in the
            // credit statement branch, where it feeds saldo.
            decimal limite = 0;
            decimal saldo = 0;
            decimal previous_balance = 0;


            // This second query loads the same periods again to report their count, which equals
            // newAgreementPeriod's count.
            var cont_periods = _context.AgreementPeriod.Where(x => x.id_agreement == item.id_agreement).ToList();
            var number_period_contrato = cont_periods.Count();

            // number_period is a 0-based index into that list. Out-of-range values throw. The item
            // is dereferenced without a null check, so an unknown id_agreement throws earlier.
            var selectedPeriod = newAgreementPeriod[number_period];

            // The statement-report totals ignore selectedPeriod. With two or more periods they
            // take the last as current and the one before it as previous; with one, it is current.
            if (isReportStatementClient)
            {
                // For a prepaid statement, the used amount comes only from the non-period
                // transactions of the last period.
                if (item.FinancingMethods.name == "SALDO")
                {
                    decimal periodo_anterior = 0;
                    decimal periodo_actual = 0;

                    // At least one period exists here, because the index lookup above would
                    // already have thrown on an empty list.
                    if(newAgreementPeriod.Count() >= 2)
                    {
                        periodo_anterior = (from x in _context.AgreementTransaction
                        where x.id_agreement_period == newAgreementPeriod[newAgreementPeriod.Count() - 2].id_agreement_period
                        select x.amount).Sum();

                        // Current consumption excludes period transactions, so top-ups do not
                        // offset the used amount.
                        periodo_actual = (from x in _context.AgreementTransaction
                        where x.id_agreement_period == newAgreementPeriod.Last().id_agreement_period
                        where x.is_period_transaction == false
                        select x.amount).Sum();
                    }
                    else
                    {
                        // With a single period, index 0 is also the last one.
                        periodo_actual = (from x in _context.AgreementTransaction
                        where x.id_agreement_period == newAgreementPeriod[0].id_agreement_period
                        where x.is_period_transaction == false
                        select x.amount).Sum();
                    }



                    // The SALDO limit is the top-ups of the last period for the current report,
                    // and of the first period otherwise.
                    if(isReportCurrent)
                    {
                        limite = (from x in _context.AgreementTransaction
                        where x.id_agreement_period == newAgreementPeriod.Last().id_agreement_period
                        where x.is_period_transaction == true
                        select x.amount).Sum();
                    }
                    else
                    {
                        limite = (from x in _context.AgreementTransaction
                        where x.id_agreement_period == newAgreementPeriod[0].id_agreement_period
                        where x.is_period_transaction == true
                        select x.amount).Sum();
                    }

                    // For example, non-period transactions summing to -450 give a used amount of
                    // 450.
                    saldo = periodo_actual * -1;
                }
                else
                {
                    decimal periodo_anterior = 0;
                    decimal periodo_actual = 0;

                    // In the credit statement both sums include period transactions, unlike the
                    // prepaid branch.
                    if(newAgreementPeriod.Count() >= 2)
                    {
                        periodo_anterior = (from x in _context.AgreementTransaction
                        where x.id_agreement_period == newAgreementPeriod[newAgreementPeriod.Count() - 2].id_agreement_period
                        select x.amount).Sum();

                        periodo_actual = (from x in _context.AgreementTransaction
                        where x.id_agreement_period == newAgreementPeriod.Last().id_agreement_period
                        select x.amount).Sum();
                    }
                    else
                    {
                        periodo_actual = (from x in _context.AgreementTransaction
                        where x.id_agreement_period == newAgreementPeriod[0].id_agreement_period
                        select x.amount).Sum();
                    }

                    // For credit accounts, the negated balance of the previous period is added to
                    // the negated current one. For example, a previous sum of -300 and a current sum
                    // of -200 give 200 + 300 = 500.
                    previous_balance = periodo_anterior * decimal.MinusOne;
                    // A missing credit limit becomes 0 here, whereas ListAgreementsFromCompany
                    // reads credit_limit.Value.
                    limite = item.credit_limit ?? 0;
                    saldo = periodo_actual * decimal.MinusOne + previous_balance;
                }

            }
            else
            {
                //Balance/Consumption
                decimal consumption = 0;
                // Without the report flag, the figures come from the selected period alone,
                // computed in the same way ListAgreementsFromCompany computes them for the latest
                // period.
                decimal abonos = 0;
                if (item.FinancingMethods.name == "SALDO")
                {
                    // These sums filter by period only, not by agreement. This matches the
                    // ListAgreementsFromCompany totals only while a period belongs to one
                    // agreement.
                    consumption = (from x in _context.AgreementTransaction
                        where x.id_agreement_period == selectedPeriod.id_agreement_period && x.is_period_transaction == false
                        select x.amount).Sum();

                    // The top-ups of the selected period form the prepaid limit.
                    abonos = (from x in _context.AgreementTransaction
                        where x.id_agreement_period == selectedPeriod.id_agreement_period && x.is_period_transaction == true
                        select x.amount).Sum();

                    limite = abonos;
                    saldo = consumption * decimal.MinusOne;
                }                
                else
                {
                    // For credit agreements every transaction of the selected period counts,
                    // period transactions included.
                    consumption = (from x in _context.AgreementTransaction
                        where x.id_agreement_period == selectedPeriod.id_agreement_period
                        select x.amount).Sum();

                    limite = item.credit_limit ?? 0;
                    saldo = consumption * decimal.MinusOne;
                }
            }

            //Transactions all
            List<TransactionAgreement> listTransactions = new List<TransactionAgreement>();
            // Unlike the sums above, this list filters by agreement as well as by the selected
            // period.
            var transacciones = await _context.AgreementTransaction
                .Where(x => x.id_agreement == item.id_agreement)
                .Where(x => x.id_agreement_period == selectedPeriod.id_agreement_period)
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
                })
                .ToListAsync();


            //List Payment made in period
            var transactionsPayments = await _context.AgreementPaymentPeriod
            .Include(x => x.AgreementPayments)
            .ThenInclude(x => x.User)
            .Where(x => x.id_agreement_period == selectedPeriod.id_agreement_period)
            .Select(x => new TransactionPaymentPeriods
            {
                id_agreement_payment = x.id_agreement_payment,
                id_user = x.AgreementPayments.User.id_user,
                amount = x.amount,
                name_user = x.AgreementPayments.User.name + " " + x.AgreementPayments.User.paternal_surname + " " + x.AgreementPayments.User.maternal_surname,
                date = x.created_at.ToString("dd/MM/yyyy"),
                time = x.created_at.Hour + ":" + x.created_at.Minute + ":" + x.created_at.Second
            })
            .ToListAsync();


            // The classification mirrors ListAgreementsFromCompany, so a change to the types or
            // concepts there needs the same change here.
            foreach (var transaction in transacciones)
            {
                string type = "-";
                string concept = "-";
                string movement = "-";
                if (transaction.id_work_order_discount != null)
                {
                    type = "Descuento";
                    var descuento = await _context.WorkOrderDiscount
                            .Where(x => x.id_work_order_discount == transaction.id_work_order_discount)
                            .Select(x => x.percentage)
                            .FirstOrDefaultAsync();


                    string reference = "-";

                    if (transaction.id_work_order_exam != null && transaction.id_return_reason == null)
                    {
                        reference = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == transaction.id_work_order_exam)
                                        .Include(x => x.exam)
                                        .Select(x => x.exam.name + "[" + x.exam.code + "]")
                                        .FirstOrDefaultAsync();

                        reference = " al examen " + reference;
                    }
                    else
                    {
                        reference = await _context.WorkOrderProfile.Where(x => x.id_work_order_profile == transaction.id_work_order_profiles)
                                        .Include(x => x.profile)
                                        .Select(x => x.profile.name + "[" + x.profile.abbreviation + "]")
                                        .FirstOrDefaultAsync();

                        reference = " al perfil " + reference;
                    }


                    concept = "Descuento aplicado por un porcentaje de: " + descuento.ToString() + "%" + reference;
                    movement = "ingreso";
                }
                else
                {
                    if (transaction.id_work_order_exam != null && transaction.id_return_reason == null)
                    {
                        type = "Examen";
                        var test = await _context.WorkOrderExam.Where(x => x.id_work_order_exam == transaction.id_work_order_exam)
                                        .Include(x => x.exam)
                                        .Select(x => x.exam.name + "[" + x.exam.code + "]")
                                        .FirstOrDefaultAsync();

                        concept = "Examen comprado: " + test;
                        movement = "egreso";
                    }
                    else if (transaction.id_work_order_profiles != null && transaction.id_return_reason == null)
                    {
                        type = "Perfil";
                        var profile = await _context.WorkOrderProfile.Where(x => x.id_work_order_profile == transaction.id_work_order_profiles)
                                        .Include(x => x.profile)
                                        .Select(x => x.profile.name + "[" + x.profile.abbreviation + "]")
                                        .FirstOrDefaultAsync();

                        concept = "Perfil comprado: " + profile;
                        movement = "egreso";

                    }
                    else if (transaction.id_return_reason != null)
                    {
                        type = "Devolución";
                        concept = "Devolución por la cantidad de $ " + transaction.amount;
                        movement = "egreso";
                    }
                    else if (transaction.is_period_transaction)
                    {
                        if (item.FinancingMethods.name == "SALDO")
                        {
                            type = "Abono";
                            concept = "Se abono la cantidad de $" + transaction.amount;
                            movement = "ingreso";
                        }
                        else
                        {
                            type = "Crédito";
                            concept = "Modificación en linea de  $" + transaction.amount;
                            movement = "ingreso";
                        }
                    }
                }

                // Dates use the 12-hour pattern with the culture's AM/PM designator, as in
                // ListAgreementsFromCompany.
                listTransactions.Add(new TransactionAgreement
                {
                    amount = transaction.amount,
                    type = type,
                    name_concept = concept,
                    date = transaction.created_at.ToString("dd/MM/yyyy hh:mm tt"),
                    movement = movement
                });
            }

            // The end shown is that of the selected period, which need not be the latest one.
            string periodActF = "En curso";

            if (selectedPeriod.to != null)
            {
                periodActF = selectedPeriod.to.Value.Date.ToString("d");
            }

            //Agreement detail
            bool alertValidity = false;
            // Validity is checked against today whichever period is selected.
            if (item.validity.Date < DateTime.Now.Date)
            {
                alertValidity = true;
            }

            //Save info structure
            AgreementDetail newAgreementView = new AgreementDetail
            {
                abbrevition_pay_method = item.contract_number,
                code_company = item.contract_number,
                contract_number = item.contract_number,
                id_agreement = item.id_agreement,
                id_commercial_line = item.id_commercial_line,
                id_company = item.id_company ?? 0,
                id_financing_methods = item.id_financing_methods,//Invoice or Cashback
                id_pay_method = item.id_pay_method,
                id_use_cfdi = item.id_use_cfdi ?? 0,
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
                alertValidity = alertValidity,//Alert on screen if is True
                from = selectedPeriod.from.Date.ToString("d"),
                to = periodActF,
                used = (float)saldo,
                limit = (float)limite,
                cont_periods = cont_periods.Count(),
                number_period = number_period_contrato,
                periods = null,
                listTransactions = listTransactions,
                listPaymentPeriods = transactionsPayments
            };


            // periods is left null, so this result carries no period list; cont_periods and
            // number_period both hold the agreement's period count.
            return newAgreementView;
        }

        /// <summary>
        /// Loads active agreements and suspends each one whose latest period ended yesterday. For
        /// those with at least two periods it builds a pending-pay entry with tax. It then sets
        /// status back to true for suspended agreements whose latest period started on today's day
        /// of month, and saves every status change at once.
        /// </summary>
        public async Task<List<AgreementPendingPay>> ListAgreementsPendingPay()
        {
            List<AgreementPendingPay> lstAgreement = new List<AgreementPendingPay>();
            // Only active agreements are loaded and tracked; their status changes below are
            // written by the final SaveChanges.
            var lstOfAgreements = await _context.Agreements.Include(x => x.Company).Where(x => x.status == true).ToListAsync();
            // Maps each agreement id to the day of month on which its latest period started.
            var originalDayOfMonth = new Dictionary<int, int>();

            foreach (var agreement in lstOfAgreements)
            {
                // The periods are not ordered here, so the current period is the last one in the
                // order the database returns them.
                var lst_periods = _context.AgreementPeriod.Where(x => x.id_agreement == agreement.id_agreement).ToList();
                // An agreement with no period yet has nothing to collect.
                var actual = lst_periods.LastOrDefault();
                if (actual == null)
                    continue;

                // Each agreement's period start day is kept. The reactivation check near the end
                // compares today against each agreement's own day.
                originalDayOfMonth[agreement.id_agreement] = actual.from.Day;

                // This is the period end minus five days. For example, a "to" of the 20th gives a
                // payment deadline of the 15th. It is null while the period is open.
                var limite_pago5dias = actual.to?.AddDays(-1).AddDays(-4);

                // The amount due is the sum of the current period's non-period transactions before
                // tax, and the filter uses the period id only.
                var sumtotal = await _context.AgreementTransaction.Where(x => x.id_agreement_period == actual.id_agreement_period).Where(x => x.is_period_transaction == false).SumAsync(x => x.amount);

                // For example, a group_career of 3 gives the name "Grupo3".
                var grupo = "Grupo" + agreement.group_career;
                // An agreement is selected only on the day after its current period ended. A job
                // run on any other day skips it.
                if (actual.to?.Date == DateTime.Today.AddDays(-1))
                {
                    // Suspension changes only the tracked entity; nothing is written until
                    // SaveChanges below.
                    if(agreement.status)
                    {
                        agreement.status = false;
                    }

                    // Agreements that have only their first period are suspended but get no
                    // pending-pay entry.
                    if (lst_periods.Count() >= 2)
                    {
                        // Amounts are cut to two decimals toward zero: a sum of 100.555 gives
                        // 100.55, and with the 16% tax 116.6438 gives 116.64. limite_pago5dias has
                        // a value here because this branch requires a non-null period end.
                        AgreementPendingPay modelAgreement = new AgreementPendingPay()
                        {
                            id_agreement = agreement.id_agreement,
                            amount = decimal.Round(sumtotal, 2, MidpointRounding.ToZero),
                            contract_number = agreement.contract_number,
                            corporate_reason = agreement.Company.name,
                            amount_with_tax = decimal.Round(sumtotal * (decimal)1.16, 2, MidpointRounding.ToZero),
                            group_career = agreement.group_career,
                            name_group = grupo,
                            telephone = agreement.Company.phone_number,
                            limit_date = limite_pago5dias.Value.Date.ToString(),
                            email_pay = agreement.payment_email
                        };

                        lstAgreement.Add(modelAgreement);
                    }
                }
            }

            // The reactivation pass runs only when at least one agreement's period start day
            // equals today's day of month.
            if (originalDayOfMonth.ContainsValue(DateTime.Today.Day))
            {
                // December is fixed at 31 days, which matches DaysInMonth for that month; other
                // months use DaysInMonth for the current year.
                var lastDayOfMonth = 0;
                // Conditional Expression
                lastDayOfMonth = (DateTime.Today.Month == 12) ? 31 : DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);

                if (DateTime.Today.Day <= lastDayOfMonth)
                {
                    // Since only active agreements were loaded, the ones with a false status here
                    // are those suspended in the loop above.
                    foreach (var agreement in lstOfAgreements)
                    {
                        // Reactivates every agreement loaded at the start whose period starts on
                        // today's day, including ones suspended earlier in this same run.
                        if (!agreement.status && originalDayOfMonth.GetValueOrDefault(agreement.id_agreement) == DateTime.Today.Day)
                        {
                            agreement.status = true;
                        }
                    }
                }
            }

            // One save persists both the suspensions and the reactivations that were made on
            // tracked entities.
            _context.SaveChanges();

            // The list holds only agreements suspended in this run that have two or more periods.
            return lstAgreement;
        }

        /// <summary>
        /// Gathers three separate lists for the expired-wallet chart: inactive agreements,
        /// reminders sent today and expiry notices sent today. Each entry is labelled with the
        /// company's default RFC and its name.
        /// </summary>
        public async Task<ChartExpiredWalletViewModel> GetExpiredWallet()
        {
            // Today is taken after shifting the current local time back one hour. This makes the
            // date roll over at 1 AM. The same shift is applied to the send times below.
            var TodayWithTimeZero = DateTime.Now.AddHours(-1).Date;
            // Every inactive agreement is listed as "Vencida", whatever the reason its status is
            // false. Each entry reads "<RFC>-<company name>" and fills only the idExpired and
            // nameExpired fields.
            var WalletExpired = await _context.Agreements.Include(x => x.Company).ThenInclude(x => x.CompanyBusinessName)
                .Where(x => x.status == false).Select(x => new WalletViewModel
                {
                    className_status = "Vencida",
                    idExpired = x.id_agreement,
                    nameExpired = x.Company.CompanyBusinessName.Where(x => x.is_default).Select(x => x.rfc).FirstOrDefault() + "-" + x.Company.name
                }).ToListAsync();

            // The same one-hour shift applies on both sides of the comparison, so a reminder sent
            // at 00:30 counts toward the previous day.
            var LastReminders = await _context.AgreementNotification.Include(x => x.Agreement)
                .ThenInclude(x => x.Company).ThenInclude(x => x.CompanyBusinessName)
                .Where(x => x.sent_at.AddHours(-1).Date == TodayWithTimeZero)
                .Select(x => new WalletViewModel
                {
                    className_status = "Recordatorio",
                    idReminder = x.id_agreement_notification,
                    nameReminder = x.Agreement.Company.CompanyBusinessName.Where(x => x.is_default).Select(x => x.rfc).FirstOrDefault() + "-" + x.Agreement.Company.name
                })
                .ToListAsync();

            // Expiry notices are matched on send_at rather than sent_at, and fill only the
            // idExpiredToday and nameExpiredToday fields.
            var ExpiredWalletToday = await _context.AgreementNotificationExpired.Include(x => x.Agreement)
                .ThenInclude(x => x.Company).ThenInclude(x => x.CompanyBusinessName)
                .Where(x => x.send_at.AddHours(-1).Date == TodayWithTimeZero)
                .Select(x => new WalletViewModel
                {
                    className_status = "Aviso",
                    idExpiredToday = x.id_agreement_notification,
                    nameExpiredToday = x.Agreement.Company.CompanyBusinessName.Where(x => x.is_default).Select(x => x.rfc).FirstOrDefault() + "-" + x.Agreement.Company.name
                })
                .ToListAsync();




            // The three lists are returned as separate properties and are not merged or
            // deduplicated, so one agreement can appear in more than one of them.
            return new ChartExpiredWalletViewModel()
            {
                Expired = WalletExpired,
                ExpiredToday = ExpiredWalletToday,
                Reminder = LastReminders
            };
        }

    }
}
