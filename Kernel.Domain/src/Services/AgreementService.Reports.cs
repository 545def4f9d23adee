/*
 * Builds the agreement reports: a six-month sales chart, a per-company pie of what is owed on
 * unpaid periods, a company's agreement list, and a per-agreement status with balances and a
 * per-type transaction breakdown. Every figure comes from querying _context directly, often one
 * query per agreement or period inside a loop. Transaction amounts are signed, so the methods
 * negate or take absolute values to report positive sums. GetReportAgreementStatus calls
 * getCurrentBalance for each agreement to fill its series, and that helper pads the result with
 * zero entries for the seeded chart types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Domain.Helper;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Http;

namespace Kernel.Domain.Services
{
    public partial class AgreementService : IAgreementService
    {
        /// <summary>
        /// Returns sales for the current month and the five before it, oldest first, plus their
        /// total in salesGlobal. If it runs in February, the categories go from Septiembre through
        /// Febrero.
        /// </summary>
        public async Task<ChartMonthlySell> GetMonthlySales(){
            List<string> categories = new List<string>();
            List<decimal> data = new List<decimal>();
            decimal sumValue=0;
            // Starting five months back makes the six-step loop end on the current month; only
            // Month and Year of these dates are used, so the day and time play no part.
            DateTime from = DateTime.Now.AddMonths(-5);

            // Spanish month names are read at Month-1, since DateTime.Month runs from 1 to 12.
            string[] MonthNames = new string[]{
                "Enero",
                "Febrero",
                "Marzo",
                "Abril",
                "Mayo",
                "Junio",
                "Julio",
                "Agosto",
                "Septiembre",
                "Octubre",
                "Noviembre",
                "Diciembre"
            };
            
            
            for (int i = 0; i < 6; i++)
            {
                DateTime fromMonth = from.AddMonths(i);
                decimal value = 0;
                categories.Add(MonthNames[fromMonth.Month-1]);
                // Each month is matched on both month and year, so a window that crosses a year
                // boundary does not mix in the same month from another year. Top-ups (period
                // transactions) are left out, and purchases, stored negative, show as positive sales.
                value = _context.AgreementTransaction
                .Where(a => a.created_at.Month == fromMonth.Month && a.created_at.Year == fromMonth.Year)
                .Where(a => a.is_period_transaction == false)
                .Sum(a => a.amount) * -1;
                // categories and data are filled in step, so index k of each refers to the same
                // month.
                data.Add(value);
                sumValue +=value;
            }
                    
            // The single series is labeled "Ventas", and salesGlobal is the sum of the six monthly
            // values.
            return new ChartMonthlySell()
            {
                Categories = categories,
                Series = new List<ChartDataMonthlySell<decimal>>{
                    new ChartDataMonthlySell<decimal>{
                        name = "Ventas",
                        data = data
                    }
                },
                salesGlobal = sumValue
            };
        
        }

        /// <summary>
        /// Builds one pie slice per company for what its agreements still owe on closed periods
        /// that require payment and have no payment date. The loop emits a slice each time the
        /// company id changes and once more after the last period. An empty period list gives empty
        /// labels and series and a total of 0.
        /// </summary>
        public async Task<PieChartViewModel> GetPieExpiredClient(){
            List<string> listLabels = new List<string>();
            List<decimal> listSeries = new List<decimal>();

            // Ordering by company keeps each company's periods together; without it one company
            // could appear as several slices. The includes load the financing method name and
            // company name read below.
            List<AgreementPeriod> agreementsPeriodExpired = await _context.AgreementPeriod
                        .OrderBy(a => a.Agreement.id_company)
                        .Include(x => x.Agreement).ThenInclude(x => x.FinancingMethods)
                        .Include(x => x.Agreement).ThenInclude(x => x.Company)
                        .Where(a=>a.to != null)
                        .Where(a => a.payment_required == true)
                        .Where(a => a.payment_at == null)
                        .ToListAsync();
            // Running loop state: the current company, its name, the balance of its open slice,
            // and totalCompany, which is never reset and becomes the total across all companies.
            int idCompany = 0;
            string companyName = "";
            decimal balance = 0;
            decimal totalCompany = 0;
            int i = 0;
            foreach (AgreementPeriod period in agreementsPeriodExpired)
            {
                //Ventas
                decimal totalTransactions = 0;
                decimal totalPayment = 0;
                decimal resultTransaction = 0;
                
                // The first period seeds the current company, since 0 means none is set yet.
                if(idCompany == 0){
                    idCompany =(int) period.Agreement.id_company;
                    companyName = period.Agreement.Company.name;
                }
                
                if(idCompany == period.Agreement.id_company){
                    // For SALDO agreements the debt is spending beyond the top-ups, less the fixed
                    // 100. Example: top-ups of 500 and purchases summing to -300 give totalPayment
                    // 300 and resultTransaction 500-300-100 = 100, so balance falls by 100.
                    if(period.Agreement.FinancingMethods.name=="SALDO"){
                        totalTransactions = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Where(x => x.is_period_transaction == false).Sum(x => x.amount);
                        decimal totalPaymentPeriod = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Where(x => x.is_period_transaction == true).Sum(x => x.amount);
                        totalPayment = totalTransactions * (-1);
                        resultTransaction = (totalPaymentPeriod - totalPayment) - 100; //discount 100 bs of default
                        balance += resultTransaction * (-1);
                        totalCompany += resultTransaction * (-1);
                    }else{
                        // For other methods every transaction on the period counts, negated, so
                        // net purchases of -250 add 250 to the balance.
                        totalTransactions = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Sum(x => x.amount);
                        decimal credit_limit = period.Agreement.credit_limit.GetValueOrDefault();
                        balance += (totalTransactions*(-1));
                        totalCompany += (totalTransactions*(-1));
                    }
                }else{
                    // A new company closes the previous slice with its balance, and the new slice
                    // starts from 0.
                    listLabels.Add(companyName);
                    listSeries.Add(balance);
                    balance = 0;

                    // Continue
                    idCompany =(int) period.Agreement.id_company;
                    companyName = period.Agreement.Company.name;
                    if(idCompany == period.Agreement.id_company){
                        if(period.Agreement.FinancingMethods.name=="SALDO"){
                            totalTransactions = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Where(x => x.is_period_transaction == false).Sum(x => x.amount);
                            decimal totalPaymentPeriod = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Where(x => x.is_period_transaction == true).Sum(x => x.amount);
                            totalPayment = totalTransactions * (-1);
                            resultTransaction = (totalPaymentPeriod - totalPayment) - 100; //discount 100 bs of default
                            balance += resultTransaction * (-1);
                            totalCompany += resultTransaction * (-1);
                        }else{
                            totalTransactions = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Sum(x => x.amount);
                            decimal credit_limit = period.Agreement.credit_limit.GetValueOrDefault();
                            balance += (totalTransactions*(-1));
                            totalCompany += (totalTransactions*(-1));
                        }
                    }
                    
                }
                // Payments made on the period lower what is owed, as in ReportAgreementStatus.
                decimal paymentsPeriod = _context.AgreementPaymentPeriod.Where(x => x.id_agreement_period == period.id_agreement_period).Sum(x => x.amount);
                balance -= paymentsPeriod;
                totalCompany -= paymentsPeriod;

                // The last period flushes the open slice, because no later change of company would
                // add it.
                if(i == (agreementsPeriodExpired.Count()-1)){
                    listLabels.Add(companyName);
                    listSeries.Add(balance);
                    balance = 0;
                    idCompany =0;
                }
                i++;

            }
            
            return new PieChartViewModel()
                {
                    Labels = listLabels,
                    Series = listSeries,
                    totalGlobal = totalCompany,
                };
        }
        

        /// <summary>
        /// Returns all of one company's agreements ordered by id. total and totalFiltered are both
        /// the count, since no filter beyond the company applies.
        /// </summary>
        public async Task<GetAllAgreementsCompany> GetAllAgreementsByCompany(int id_company)
        {
            List<Agreement> agreements = await _context.Agreements
                .Include(a => a.FinancingMethods)
                .Where(a => a.id_company == id_company)
                .OrderBy(a => a.id_agreement)
                .ToListAsync();

            return new GetAllAgreementsCompany()
            {
                agreements = agreements,
                total = agreements.Count,
                totalFiltered = agreements.Count
            };
        }

        /// <summary>
        /// Produces one status row per agreement of the company, with balances, payment totals and
        /// the per-type series. It runs several queries for each agreement.
        /// </summary>
        public async Task<List<ReportAgreementStatus>> GetReportAgreementStatus(int id_company){
            List<ReportAgreementStatus> listAgreementStatus = new List<ReportAgreementStatus>();
            List<Agreement> agreements = await _context.Agreements.Include(a => a.FinancingMethods)
                .Where(a => a.id_company == id_company)
                .OrderBy(a => a.id_agreement)
                .ToListAsync();
            foreach (Agreement agreement in agreements)
            {
                string name_agreement = agreement.contract_number;
                // The balance sums transactions in periods that are either unpaid or still open
                // (to is null).
                decimal total_balance = _context.AgreementTransaction
                    .Include(t=>t.AgreementPeriod)
                    .Where(t=>t.AgreementPeriod.payment_at == null || t.AgreementPeriod.to == null)
                    .Where(t=>t.Agreement.id_agreement == agreement.id_agreement)
                    .Sum(t=> t.amount);

                // Overdue sums transactions in periods that have no payment date.
                decimal total_overdue = _context.AgreementTransaction
                    .Include(t=>t.AgreementPeriod)
                    .Where(t=>t.AgreementPeriod.payment_at == null)
                    .Where(t=>t.Agreement.id_agreement == agreement.id_agreement)
                    .Sum(t=> t.amount);

                // The current total sums transactions in the open period, the one with no end
                // date.
                decimal current_total = _context.AgreementTransaction
                    .Include(t=>t.AgreementPeriod)
                    .Where(t=>t.AgreementPeriod.to == null)
                    .Where(t=>t.Agreement.id_agreement == agreement.id_agreement)
                    .Sum(t=> t.amount);

                List<ReportSeriesAgreementStatus> series = await getCurrentBalance(agreement.id_agreement);

                // This is the total of the amounts applied to this agreement's periods.
                decimal paymentPeriodBalance = _context.AgreementPaymentPeriod
                .Include(x=>x.AgreementPeriod).ThenInclude(x=>x.Agreement)
                .Where(x=>x.AgreementPeriod.id_agreement == agreement.id_agreement)
                .Sum(x=>x.amount);

                // This sums the full payments behind those applications, and positive_balance
                // below subtracts the applied part. Example: one payment of 300 with 200 applied
                // gives a positive_balance of 100.
                decimal paymentPositiveBalancePeriod = _context.AgreementPaymentPeriod
                .Include(x=>x.AgreementPayments)
                .Where(x=>x.AgreementPeriod.id_agreement == agreement.id_agreement)
                .Sum(x=>x.AgreementPayments.amount);

                // Negative sums are flipped to positive, and total_balance subtracts
                // paymentPeriodBalance after that flip. payment_method shows CREDITO as Crédito
                // and otherwise capitalizes the name, so SALDO becomes Saldo; the name must be
                // non-empty because Substring(0,1) throws otherwise.
                listAgreementStatus.Add(new ReportAgreementStatus(){
                    payment_condition = "Pago a " + agreement.payment_periodicity.ToString() + " días ",
                    total_balance =  (total_balance < 0 ? total_balance *(-1):total_balance) - paymentPeriodBalance,
                    total_overdue = total_overdue < 0 ? total_overdue *(-1):total_overdue,
                    current_total =  current_total < 0 ? current_total *(-1):current_total,
                    name_agreement =  name_agreement,
                    id_agreement = agreement.id_agreement,
                    series = series,
                    balance_paid = paymentPeriodBalance,
                    positive_balance = paymentPositiveBalancePeriod-paymentPeriodBalance,
                    payment_method = agreement.FinancingMethods.name == "CREDITO"? "Crédito" : agreement.FinancingMethods.name.Substring(0,1).ToUpper()+agreement.FinancingMethods.name.Substring(1).ToLower(),
                    id_financing_method = agreement.id_financing_methods
                });
            }
            return listAgreementStatus;
        }
        /// <summary>
        /// Sums an agreement's transactions per transaction type. It then adds a zero entry for
        /// each seeded chart type that has none, so the chart always lists those types.
        /// </summary>
        private async Task<List<ReportSeriesAgreementStatus>> getCurrentBalance(int id_agreement){
            // Grouping runs in memory after AsEnumerable, and each group takes its name from its
            // first transaction.
            var series = _context.AgreementTransaction.Include(a => a.TypeAgreementTransactions).Where(a => a.id_agreement == id_agreement).AsEnumerable()
                .GroupBy(a => a.id_type_agreement_transaction)
                .SelectMany(t => new List<ReportSeriesAgreementStatus>{ new ReportSeriesAgreementStatus{
                    type_transaction = t.First().TypeAgreementTransactions.name,
                    total = t.Sum(x=>x.amount)
                }})
                .ToList();
            List<ReportSeriesAgreementStatus> listSeries = new List<ReportSeriesAgreementStatus>();

            foreach (ReportSeriesAgreementStatus serie in series)
            {
                listSeries.Add(
                        new ReportSeriesAgreementStatus(){
                            type_transaction = serie.type_transaction,
                            total = serie.total
                        }
                    );

            }

            // The first element of each seeded entry is the type name. Matching is by that name,
            // and the zero entries come after the real ones.
            foreach (List<object> serieOfTypeTransaction in SeedData.GetArrayOfTypeAgreementTransactionChart())
            {
                if(!series.Any(t=> t.type_transaction == (string) serieOfTypeTransaction[0])){
                    listSeries.Add(
                        new ReportSeriesAgreementStatus(){
                            type_transaction = (string) serieOfTypeTransaction[0],
                            total = 0
                        }
                     );
                }
            }
            return listSeries;
        }
    }
}
