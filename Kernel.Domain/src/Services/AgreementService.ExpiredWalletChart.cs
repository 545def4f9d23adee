/*
 * Builds an aging chart of unpaid money for one agreement. GetChartExpiredWallet loads the
 * agreement's periods that have a due date, require payment and are not yet paid. It works out
 * what each period still owes and adds that amount to one of four buckets by days past due: up to
 * 30, 31 to 60, 61 to 90, and over 90. How the owed amount is computed depends on whether the
 * agreement's financing method is named SALDO. Each bucket becomes a chart series, returned
 * together with a grand total of all amounts.
 */
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class AgreementService : IAgreementService
    {
        #region PERIODS management

        public async Task<ChartExpiredWalletViewModel> GetChartExpiredWallet(int IdAgreement)
        {
            // Each bucket list gets at most one element, a running sum, so each series carries one
            // value or, if no period landed in it, none.
            var series = new List<ChartSeriesViewModel<decimal>>();
            decimal totalGlobal = 0;

            var first = new List<decimal>();
            var second = new List<decimal>();
            var third = new List<decimal>();
            var mayor = new List<decimal>();

            // The loop reads Agreement, its FinancingMethods and credit_limit, so those
            // navigations are loaded together with the periods in this one query.
            var Periods = await _context.AgreementPeriod
                .Include(a => a.Agreement)
                    .ThenInclude(a => a.FinancingMethods)
                .Where(a => a.to != null)
                .Where(a => a.payment_required == true)
                .Where(a => a.payment_at == null)
                .Where(a => a.id_agreement == IdAgreement)
                .ToListAsync();

            // Each period costs two or three extra database queries below, run synchronously inside
            // this async method.
            foreach (var period in Periods)
            {
                var today = DateTime.Now.Date;
                // to.Value cannot fail here because the query kept only periods whose to is set;
                // both sides are cut to the date, so the difference is in whole days.
                var dueDate = period.to.Value.Date;
                // Periods due today give 0 and periods due later give a negative value; both are
                // counted in the 1-30 bucket.
                TimeSpan difference = today - dueDate;

                decimal leftAmount = 0;
                decimal rightAmount = 0;
                // Payments made on the period lower what is owed, as in ReportAgreementStatus.
                decimal paymentsPeriod = _context.AgreementPaymentPeriod.Where(x => x.id_agreement_period == period.id_agreement_period).Sum(x => x.amount);

                // The name must match exactly; any other method name, including a differently
                // cased one, takes the else branch.
                if (period.Agreement.FinancingMethods.name == "SALDO")
                {
                    // Transactions not flagged as period transactions form the base amount; the
                    // flagged ones are summed separately below into percentage.
                    leftAmount = _context.AgreementTransaction
                        .Where(x => x.id_agreement == period.id_agreement && x.id_agreement_period == period.id_agreement_period && x.is_period_transaction == false)
                        .Sum(x => x.amount);

                    var percentage = _context.AgreementTransaction
                        .Where(x => x.id_agreement == period.id_agreement && x.id_agreement_period == period.id_agreement_period && x.is_period_transaction == true)
                        .Sum(x => x.amount);

                    rightAmount = leftAmount * -1;

                    // Worked example: leftAmount -500 gives rightAmount 500; with percentage 20
                    // this is 20 - 500 - 100 = -580, and with 80 already paid TotalAmount is 580 -
                    // 80 = 500.
                    decimal TotalAmounbrutLesFees = percentage - rightAmount - 100;
                    decimal TotalAmount = TotalAmounbrutLesFees * -1 - paymentsPeriod;
                    // The total takes every SALDO period's amount, even a zero or negative one,
                    // while only positive amounts reach a bucket, so the total can differ from the
                    // sum of the bucket values.
                    totalGlobal = totalGlobal + TotalAmount;

                    if (TotalAmount > 0)
                    {
                        // Day 30 itself still falls in the first bucket; a period due 45 days ago
                        // has TotalDays 45 and goes to the second.
                        if (difference.TotalDays <= 30)
                        {
                            // Since the list holds at most one element, this loop just adds to
                            // that single running sum; the same pattern repeats for every bucket
                            // below.
                            if (first.Count >= 1)
                            {
                                for (int i = 0; i < first.Count; i++)
                                {
                                    first[i] = first[i] + TotalAmount;
                                }
                            }
                            else
                                first.Add(TotalAmount);
                        }
                        else if (difference.TotalDays > 30 && difference.TotalDays <= 60)
                        {
                            if (second.Count >= 1)
                            {
                                for (int i = 0; i < second.Count; i++)
                                {
                                    second[i] = second[i] + TotalAmount;
                                }
                            }
                            else
                                second.Add(TotalAmount);
                        }
                        else if (difference.TotalDays > 60 && difference.TotalDays <= 90)
                        {
                            if (third.Count >= 1)
                            {
                                for (int i = 0; i < third.Count; i++)
                                {
                                    third[i] = third[i] + TotalAmount;
                                }
                            }
                            else
                                third.Add(TotalAmount);
                        }
                        else
                        {
                            // Anything more than 90 days past due lands here.
                            if (mayor.Count >= 1)
                            {
                                for (int i = 0; i < mayor.Count; i++)
                                {
                                    mayor[i] = mayor[i] + TotalAmount;
                                }
                            }
                            else
                                mayor.Add(TotalAmount);
                        }
                    }
                }
                else
                {
                    // Here all transactions of the period count, whatever their
                    // is_period_transaction flag.
                    leftAmount = _context.AgreementTransaction
                        .Where(x => x.id_agreement == period.id_agreement && x.id_agreement_period == period.id_agreement_period)
                        .Sum(x => x.amount);

                    // The credit limit is read and discarded; a null value is allowed.
                    _ = period.Agreement.credit_limit;
                    // Example: transactions summing to -300 and payments of 50 give 300 - 50 =
                    // 250.
                    rightAmount = leftAmount * -1 - paymentsPeriod;

                    totalGlobal = totalGlobal + rightAmount;

                    // Unlike the SALDO branch there is no positivity check, so a zero or negative
                    // amount is also added to its bucket.
                    if (difference.TotalDays <= 30)
                    {
                        if (first.Count >= 1)
                        {
                            for (int i = 0; i < first.Count; i++)
                            {
                                first[i] = first[i] + rightAmount;
                            }
                        }
                        else
                            first.Add(rightAmount);
                    }
                    else if (difference.TotalDays > 30 && difference.TotalDays <= 60)
                    {
                        if (second.Count >= 1)
                        {
                            for (int i = 0; i < second.Count; i++)
                            {
                                second[i] = second[i] + rightAmount;
                            }
                        }
                        else
                            second.Add(rightAmount);
                    }
                    else if (difference.TotalDays > 60 && difference.TotalDays <= 90)
                    {
                        if (third.Count >= 1)
                        {
                            for (int i = 0; i < third.Count; i++)
                            {
                                third[i] = third[i] + rightAmount;
                            }
                        }
                        else
                            third.Add(rightAmount);
                    }
                    else
                    {
                        if (mayor.Count >= 1)
                        {
                            for (int i = 0; i < mayor.Count; i++)
                            {
                                mayor[i] = mayor[i] + rightAmount;
                            }
                        }
                        else
                            mayor.Add(rightAmount);
                    }
                }
            }

            // The four series are always added in this order, even when empty, so the chart has
            // one series per bucket; with no matching periods all four are empty and the total is
            // 0.
            series.Add(new ChartSeriesViewModel<decimal>() { name = "1-30 dias", data = first });
            series.Add(new ChartSeriesViewModel<decimal>() { name = "30-60 dias", data = second });
            series.Add(new ChartSeriesViewModel<decimal>() { name = "60-90 dias", data = third });
            series.Add(new ChartSeriesViewModel<decimal>() { name = "más de 90 dias", data = mayor });

            // The grand total is returned next to the series, as accumulated in the loop, rather
            // than derived from the bucket values.
            var serie = new ChartExpiredWalletViewModel
            {
                totalGlobal = totalGlobal,
                Series = series
            };

            return serie;
        }

        #endregion
    }
}
