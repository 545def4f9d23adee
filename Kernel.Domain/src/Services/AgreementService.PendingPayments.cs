/*
 * Builds the list of agreement periods still awaiting payment, each as a pending-pay record with
 * contract, client, contact details, amount and expiration date. Periods are loaded once with
 * their agreement, financing method and company. Each period then gets its own transaction and
 * payment sums from separate queries. Periods whose financing method is named SALDO get a balance
 * from period charges and other transactions, and are listed only when that balance is below zero.
 * Every other period is listed with its net transaction total.
 */
using System;
using System.Collections.Generic;
using Kernel.Entities;
using System.Linq;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.DTO.Configuration.Agreement;

namespace Kernel.Domain.Services
{


    public partial class AgreementService : IAgreementService
    {
        /// <summary>
        /// Returns an empty list when no period matches the filter; no ordering is applied to the
        /// query, so list order is whatever the database returns.
        /// </summary>
        public async Task<List<AgreementPendingPay>> GetPagosPendientes()
        {
            List<Kernel.Domain.DTO.Configuration.Agreement.AgreementPendingPay> saldos = new System.Collections.Generic.List<AgreementPendingPay>()
            {
            };
            // Keeps only periods with an end date set, no payment date and payment required. The
            // includes let the loop read the agreement's financing method, company and contact
            // fields directly.
            System.Collections.Generic.List<AgreementPeriod> periodos = await Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.ToListAsync(System.Linq.Queryable.Where(System.Linq.Queryable.Where(System.Linq.Queryable.Where(this._context.AgreementPeriod.Include(x => x.Agreement).Include(x => x.Agreement).ThenInclude(x => x.FinancingMethods).Include(x => x.Agreement).ThenInclude(x => x.Company), (x => (x.to != null))), (x => (x.payment_at == null))), (x => (x.payment_required == true))));
            foreach (Kernel.Entities.Configuration.AgreementPeriod periodo in periodos)
            {
                decimal pagado = default(decimal);
                decimal debe = default(decimal);
                // Payments made on the period lower what is owed, as in ReportAgreementStatus.
                decimal abonado = this._context.AgreementPaymentPeriod.Where(x => x.id_agreement_period == periodo.id_agreement_period).Sum(x => x.amount);
                if ((periodo.Agreement.FinancingMethods.name == "SALDO"))
                {
                    // Transactions on this agreement and period are split on
                    // is_period_transaction: pagado sums those that are not, and cargosk below
                    // sums those that are.
                    pagado = System.Linq.Queryable.Sum(System.Linq.Queryable.Where(System.Linq.Queryable.Where(System.Linq.Queryable.Where(this._context.AgreementTransaction, (x => (x.id_agreement == periodo.id_agreement))), (x => (x.id_agreement_period == periodo.id_agreement_period))), (x => (x.is_period_transaction == false))), (x => x.amount));
                    decimal cargosk = System.Linq.Queryable.Sum(System.Linq.Queryable.Where(System.Linq.Queryable.Where(System.Linq.Queryable.Where(this._context.AgreementTransaction, (x => (x.id_agreement == periodo.id_agreement))), (x => (x.id_agreement_period == periodo.id_agreement_period))), (x => (x.is_period_transaction == true))), (x => x.amount));
                    debe = (pagado * (decimal)(-1));
                    // Since debe is pagado negated, saldo equals cargosk + pagado - 100 + abonado;
                    // e.g. cargosk 500, pagado -700, abonado 50 gives -250, which is listed.
                    decimal saldo = ((cargosk - debe) - (decimal)(100)) + abonado;
                    Kernel.Domain.DTO.Configuration.Agreement.AgreementPendingPay a = new Kernel.Domain.DTO.Configuration.Agreement.AgreementPendingPay()
                    {
                        id_agreement = (int)periodo.id_agreement,
                        contract_number = periodo.Agreement.contract_number,
                        name_client = periodo.Agreement.Company.name,
                        financing_method = periodo.Agreement.FinancingMethods.name,
                        payment_email = periodo.Agreement.payment_email,
                        payment_name = periodo.Agreement.payment_name,
                        payment_phone = periodo.Agreement.payment_phone,
                        amount = saldo,
                    };
                    System.DateTime? hasta = periodo.to;
                    // Value cannot throw because the query kept only periods whose to is set; the
                    // / in the format becomes the current culture's date separator.
                    a.expiration_date = hasta.Value.ToString("dd/MM/yyyy");
                    Kernel.Domain.DTO.Configuration.Agreement.AgreementPendingPay view = a;
                    // SALDO periods with a zero or positive balance are left out of the result.
                    if ((saldo < new decimal()))
                    {
                        saldos.Add(view);
                    }
                }
                else
                {
                    {
                        // Unlike the SALDO case, every transaction for the agreement and period is
                        // summed regardless of is_period_transaction.
                        pagado = System.Linq.Queryable.Sum(System.Linq.Queryable.Where(System.Linq.Queryable.Where(this._context.AgreementTransaction, (x => (x.id_agreement == periodo.id_agreement))), (x => (x.id_agreement_period == periodo.id_agreement_period))), (x => x.amount));
                        // Reads zero if the agreement has no credit limit; the value is
                        // not used further.
                        decimal quotaagreemnet = periodo.Agreement.credit_limit.GetValueOrDefault();
                        debe = (pagado * (decimal)(-1));
                        // -debe is pagado again, so amount is the transaction total plus payments;
                        // e.g. transactions -300 and payments 120 give -180, added whatever its
                        // sign.
                        Kernel.Domain.DTO.Configuration.Agreement.AgreementPendingPay b = new Kernel.Domain.DTO.Configuration.Agreement.AgreementPendingPay()
                        {
                            id_agreement = (int)periodo.id_agreement,
                            contract_number = periodo.Agreement.contract_number,
                            name_client = periodo.Agreement.Company.name,
                            financing_method = periodo.Agreement.FinancingMethods.name,
                            payment_email = periodo.Agreement.payment_email,
                            payment_name = periodo.Agreement.payment_name,
                            payment_phone = periodo.Agreement.payment_phone,
                            amount = -debe + abonado,
                        };
                        System.DateTime? hasta = periodo.to;
                        b.expiration_date = hasta.Value.ToString("dd/MM/yyyy");
                        saldos.Add(b);
                    }
                }
            }

            return saldos;
        }
    }
}
