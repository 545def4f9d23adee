/*
 * Builds an aging report for one agreement as a list of chart series: one current balance followed
 * by four overdue buckets by days since a period ended. Open periods (no end date) feed the
 * current value. Closed periods that need payment and have no payment date are spread into the
 * buckets. Both passes compute a per-period amount in the same way. Agreements whose financing
 * method is named "SALDO" use a formula over two kinds of transaction, and all others use the
 * negated sum of their transactions. Each sum is a separate database query run inside the loop.
 */
using Kernel.Domain.DTO.Configuration.Agreement;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static System.Collections.Specialized.BitVector32;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.EntityFrameworkCore;
using Kernel.Entities;
using System.IO.Pipes;

namespace Kernel.Domain.Services
{
    public partial class AgreementService : IAgreementService
    {
        /// <summary>
        /// Returns exactly five series in a fixed order: the single current value, then the 1-30,
        /// 30-60 and 60-90 day buckets, then the over-90 bucket. Each bucket holds zero or one
        /// value.
        /// </summary>
        public async Task<List<ReportSeriesAgreementStatus>> ReportAgreementStatus(int id_agreement)
        {

            var _data = new List<ReportSeriesAgreementStatus>();
            // saldo and totalAPagar are summed over all open periods. Their difference becomes the
            // one value of the first series.
            decimal saldo = 0;
            decimal totalAPagar = 0;

            // Selects only open periods (to is null) of this agreement. The loop reads
            // Agreement.FinancingMethods, so both are eager-loaded here.
            var agreement_periods = await _context.AgreementPeriod
                .Include(a => a.Agreement)
                .ThenInclude(a => a.FinancingMethods)
                .Where(a => a.to == null)
                .Where(a => a.id_agreement == id_agreement)
                .ToListAsync();

            foreach (var period in agreement_periods)
            {
                decimal abono = 0;
                decimal cargo = 0;

                // Sum runs the query at once, one round trip per period. For an open period, to is
                // null, so the OR filter always holds and every payment row of the period is
                // counted.
                var payments_periods = _context.AgreementPaymentPeriod.Include(x => x.AgreementPeriod)
                    .ThenInclude(x => x.Agreement)
                    .Where(x => x.AgreementPeriod.to == null || x.AgreementPeriod.payment_at == null)
                    .Where(x => x.AgreementPeriod.id_agreement_period == period.id_agreement_period)
                    .Sum(x => x.amount);

                // Payments are collected across all periods and subtracted once, when the first
                // series is built, not from each period.
                totalAPagar += payments_periods;

                // An exact, case-sensitive string match in memory on the loaded financing method.
                // Any other name, including a different casing, takes the else branch.
                if (period.Agreement.FinancingMethods.name == "SALDO")
                {
                    // abono counts only the transactions that are not period transactions.
                    // _totalTransactionPeriod on the next line counts only the ones that are.
                    abono = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Where(x => x.is_period_transaction == false).Sum(x => x.amount);

                    decimal _totalTransactionPeriod = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Where(x => x.is_period_transaction == true).Sum(x => x.amount);

                    cargo = abono * -1;

                    // Worked example: with _totalTransactionPeriod 30 and abono 20, cargo is -20.
                    // periodPosition is 30 + 20 - 100 = -50, and the next step turns that into 50.
                    decimal periodPosition = _totalTransactionPeriod - cargo - 100;

                    periodPosition *= -1;

                    saldo += periodPosition;
                }
                else
                {
                    // In this branch the is_period_transaction flag is ignored, so every
                    // transaction of the period is summed.
                    cargo = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Sum(x => x.amount);

                    // A missing credit_limit reads as zero. The result is not used afterwards.
                    decimal agreement_credit = (period.Agreement.credit_limit.GetValueOrDefault());

                    // The sign is flipped before adding. Transactions summing to -80 add 80 to
                    // saldo.
                    cargo = cargo * -1;

                    saldo += cargo;
                }
            }

            // Example: saldo 150 and totalAPagar 40 give a single current value of 110.
            _data.Add(new ReportSeriesAgreementStatus()
            {
                name = $"Vigente",
                data = new List<decimal>() { saldo - totalAPagar },
            });

            // Each bucket list is created empty. It gets its first value from the first period
            // that falls into it, and later periods add to that same value.
            List<decimal> thirthyDays = new List<decimal>();
            List<decimal> thirthyOneSixtyDays = new List<decimal>();
            List<decimal> sixtyOneNinetyDays = new List<decimal>();
            List<decimal> moreNinetyOneDays = new List<decimal>();

            // Candidates for aging: periods that have ended, require payment and have no payment
            // date.
            var agreement_periods_with_day = await _context.AgreementPeriod
                .Include(a => a.Agreement)
                .ThenInclude(a => a.FinancingMethods)
                .Where(a => a.to != null)
                .Where(a => a.payment_required == true)
                .Where(a => a.payment_at == null)
                .Where(a => a.id_agreement == id_agreement)
                .ToListAsync();

            foreach (var period in agreement_periods_with_day)
            {
                // Both operands are dates without a time, so ts is a whole number of days.
                // date2.Value cannot fail because the query keeps only periods whose to is set.
                DateTime date1 = DateTime.Now.Date;
                DateTime? date2 = period.to;

                TimeSpan ts = (date1 - date2.Value.Date);

                decimal abono = 0;
                decimal cargo = 0;

                // payment_at is null for every period selected above, so the OR filter holds and
                // all payment rows of the period are summed.
                var payments_periods = _context.AgreementPaymentPeriod.Include(x => x.AgreementPeriod)
                    .ThenInclude(x => x.Agreement)
                    .Where(x => x.AgreementPeriod.to == null || x.AgreementPeriod.payment_at == null)
                    .Where(x => x.AgreementPeriod.id_agreement_period == period.id_agreement_period)
                    .Sum(x => x.amount);

                if (period.Agreement.FinancingMethods.name == "SALDO")
                {
                    abono = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Where(x => x.is_period_transaction == false).Sum(x => x.amount);

                    decimal _totalTransactionPeriod = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Where(x => x.is_period_transaction == true).Sum(x => x.amount);

                    cargo = abono * -1;

                    decimal periodPosition = _totalTransactionPeriod - cargo - 100;

                    periodPosition *= -1;

                    // Unlike the current-value pass, payments are subtracted from each period here
                    // before it is bucketed.
                    periodPosition = periodPosition - payments_periods;

                    // Only a positive remainder is placed in a bucket. A period whose payments
                    // cover the amount adds nothing.
                    if (periodPosition > 0)
                    {
                        // Day 1 is the day after the period ended. When ts is 0 or negative (the
                        // period ends today or later), the amount is counted in the first bucket.
                        if ((ts.TotalDays <= 30))
                        {
                            // Because a value is added only when the list is empty, the list has
                            // at most one element. The loop therefore adds periodPosition to that
                            // single running total.
                            if (thirthyDays.Count >= 1)
                            {
                                for (int i = 0; i < thirthyDays.Count; i++)
                                {
                                    thirthyDays[i] += periodPosition;
                                }
                            }
                            else
                            {
                                thirthyDays.Add(periodPosition);
                            }
                        }
                        else if ((ts.TotalDays > 30 && ts.TotalDays <= 60))
                        {
                            // The same pattern repeats for the 31–60 day range. With whole days, a
                            // difference of exactly 60 days lands here, and 61 goes to the next
                            // bucket.
                            if (thirthyOneSixtyDays.Count >= 1)
                            {
                                for (int i = 0; i < thirthyOneSixtyDays.Count; i++)
                                {
                                    thirthyOneSixtyDays[i] += periodPosition;
                                }
                            }
                            else
                            {
                                thirthyOneSixtyDays.Add(periodPosition);
                            }
                        }
                        else if ((ts.TotalDays > 60 && ts.TotalDays <= 90))
                        {
                            if (sixtyOneNinetyDays.Count >= 1)
                            {
                                for (int i = 0; i < sixtyOneNinetyDays.Count; i++)
                                {
                                    sixtyOneNinetyDays[i] += periodPosition;
                                }
                            }
                            else
                            {
                                sixtyOneNinetyDays.Add(periodPosition);
                            }
                        }
                        else
                        {
                            // Anything over 90 days, that is 91 days or more, lands in the last
                            // bucket.
                            if (moreNinetyOneDays.Count >= 1)
                            {
                                for (int i = 0; i < moreNinetyOneDays.Count; i++)
                                {
                                    moreNinetyOneDays[i] += periodPosition;
                                }
                            }
                            else
                            {
                                moreNinetyOneDays.Add(periodPosition);
                            }
                        }
                    }
                }
                else
                {
                    // The non-SALDO amount is computed as in the first pass, then reduced by this
                    // period's payments.
                    cargo = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period).Sum(x => x.amount);

                    decimal agreement_credit = (period.Agreement.credit_limit.GetValueOrDefault());

                    cargo = cargo * -1;

                    // There is no positivity check in this branch. A zero or negative result is
                    // still added to its bucket and can lower that bucket's total.
                    cargo = cargo - payments_periods;

                    // Uses the same day boundaries as the SALDO branch. A period ending today or
                    // later is also counted in the first bucket.
                    if ((ts.TotalDays <= 30))
                    {
                        if (thirthyDays.Count >= 1)
                        {
                            for (int i = 0; i < thirthyDays.Count; i++)
                            {
                                thirthyDays[i] += cargo;
                            }
                        }
                        else
                        {
                            thirthyDays.Add(cargo);
                        }
                    }
                    else if ((ts.TotalDays > 30 && ts.TotalDays <= 60))
                    {
                        if (thirthyOneSixtyDays.Count >= 1)
                        {
                            for (int i = 0; i < thirthyOneSixtyDays.Count; i++)
                            {
                                thirthyOneSixtyDays[i] += cargo;
                            }
                        }
                        else
                        {
                            thirthyOneSixtyDays.Add(cargo);
                        }
                    }
                    else if ((ts.TotalDays > 60 && ts.TotalDays <= 90))
                    {
                        if (sixtyOneNinetyDays.Count >= 1)
                        {
                            for (int i = 0; i < sixtyOneNinetyDays.Count; i++)
                            {
                                sixtyOneNinetyDays[i] += cargo;
                            }
                        }
                        else
                        {
                            sixtyOneNinetyDays.Add(cargo);
                        }
                    }
                    else
                    {
                        if (moreNinetyOneDays.Count >= 1)
                        {
                            for (int i = 0; i < moreNinetyOneDays.Count; i++)
                            {
                                moreNinetyOneDays[i] += cargo;
                            }
                        }
                        else
                        {
                            moreNinetyOneDays.Add(cargo);
                        }
                    }
                }
            }
            // If no period fell into a range, its series is still added, with an empty data list.
            _data.Add(new ReportSeriesAgreementStatus()
            {
                name = $"1-30 días",
                data = thirthyDays,
            });

            _data.Add(new ReportSeriesAgreementStatus()
            {
                name = $"30-60 días",
                data = thirthyOneSixtyDays,
            });

            _data.Add(new ReportSeriesAgreementStatus()
            {
                name = $"60-90 días",
                data = sixtyOneNinetyDays,
            });

            _data.Add(new ReportSeriesAgreementStatus()
            {
                name = $"más de 90 días",
                data = moreNinetyOneDays,
            });

            // The list always holds the current-value series followed by the four buckets, in the
            // order they were added.
            return _data;
        }
    }
}
