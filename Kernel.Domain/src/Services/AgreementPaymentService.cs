/*
 * Records payments against an agreement's billing periods and reports them. Create stores one
 * payment row, then walks the agreement's open or still unpaid periods oldest first. It splits the
 * amount into per-period rows and stamps a period's payment_at once its balance is covered, all
 * inside one database transaction. Delete undoes a payment and clears the paid stamp on each
 * period it touched. List returns the rows for one period chosen by position, and ListAgreements
 * gathers every period row for each agreement of a company.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.AgreementPayment;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class AgreementPaymentService : IAgreementPaymentService
    {
        /// <summary>
        /// The one context shared by every method; Create opens its transaction on it, so each save
        /// in the loop joins that transaction.
        /// </summary>
        private readonly DbContextKernel _context;

        public AgreementPaymentService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// Spreads model.amount over the agreement's periods in id order: earlier periods take up
        /// to their balance, and only the last period in the list may take more than it owes, and
        /// only while it is still open.
        /// </summary>
        public async Task Create(CreateAgreementPaymentViewModel model)
        {
            // Running remainder that the loop reduces; model.amount is still written unchanged as
            // the total on the payment row.
            decimal amount = model.amount;

            // Candidates are the open period with no end date plus closed periods that require
            // payment and have no payment_at yet; the financing method is loaded because the
            // balance formula depends on its name.
            var listPeriods = await _context.AgreementPeriod
                .Include(a => a.Agreement)
                .ThenInclude(a => a.FinancingMethods)
                .Where(a => a.id_agreement == model.id_agreement &&
                    (a.to == null || (a.payment_required == true && a.payment_at == null)))
                .OrderBy(a => a.id_agreement_period)
                .ToListAsync();

            using (var transaction = _context.Database.BeginTransaction())
            {
                // Set only when the last-period branch has already rolled back, so the catch block
                // does not roll back a second time.
                bool rolledBack = false;

                try
                {
                    var newPayment = new AgreementPayments()
                    {
                        id_user = model.id_user,
                        amount = model.amount
                    };

                    _context.AgreementPayments.Add(newPayment);
                    // Saved first so the generated id_agreement_payment exists before any period
                    // row references it.
                    await _context.SaveChangesAsync();

                    // With an id of 0, or with no candidate periods, no period rows are written
                    // but the payment row is still committed.
                    if (newPayment.id_agreement_payment != 0)
                    {
                        // counter and index single out the last period in the list, which gets the
                        // separate branch below.
                        int counter = listPeriods.Count();
                        int index = 0;

                        foreach (var period in listPeriods)
                        {
                            index++;

                            decimal sumAmount = 0;
                            decimal sumAmountPayment = 0;

                            // The transaction sum is negated, so charges recorded as negative
                            // amounts give a positive balance owed; for "SALDO" agreements, rows
                            // flagged as period transactions are left out.
                            if (period.Agreement.FinancingMethods.name == "SALDO")
                                sumAmount = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement).Where(x => x.id_agreement_period == period.id_agreement_period && x.is_period_transaction == false).Sum(x => x.amount) * -1;
                            else
                                sumAmount = _context.AgreementTransaction.Where(x => x.id_agreement == period.id_agreement && x.id_agreement_period == period.id_agreement_period).Sum(x => x.amount) * -1;

                            // Amount already applied to this period by earlier payments.
                            sumAmountPayment = _context.AgreementPaymentPeriod.Where(x => x.id_agreement_period == period.id_agreement_period).Sum(x => x.amount);

                            // Example: charges totalling -300 give 300; with 120 already paid, the
                            // period still owes 180.
                            sumAmount -= sumAmountPayment;

                            if (index == counter) // solo si el periodo es el ultimo, se toma en cuenta el valor f/v_diferida
                            {
                                if (amount > 0) //caso sobrante/SI
                                {
                                    // Surplus case: the open period takes the whole remainder and
                                    // is not marked paid. Example: 200 against balances 100 and 80
                                    // (last, open): the first period takes 100 and is marked paid,
                                    // the last gets a row of 100.
                                    if (amount > sumAmount)// si sobrante es mayor que saldo a pagar del periodo
                                    {
                                        if (period.to == null)
                                        {
                                            var newPeriodPayment = new AgreementPaymentPeriod()
                                            {
                                                id_agreement_period = period.id_agreement_period,
                                                id_agreement_payment = newPayment.id_agreement_payment,
                                                amount = amount
                                            };

                                            _context.AgreementPaymentPeriod.Add(newPeriodPayment);
                                            await _context.SaveChangesAsync();
                                        }
                                        else
                                        {
                                            // Ocurre cuando un cliente que dejó de pagar regresa
                                            // a cancelar su crédito antes de llegar a la fecha del siguiente periodo
                                            transaction.Rollback();
                                            // Tells the catch block the transaction is already
                                            // rolled back; the exception leaves as a new
                                            // KernelNotFoundException thrown from the catch.
                                            rolledBack = true;
                                            throw new KernelNotFoundException();
                                        }
                                    }
                                    else if (sumAmount > amount)
                                    {
                                        // Partial payment of the last period: the whole remainder
                                        // is applied and the period stays unpaid.
                                        var newPeriodPayment = new AgreementPaymentPeriod()
                                        {
                                            id_agreement_period = period.id_agreement_period,
                                            id_agreement_payment = newPayment.id_agreement_payment,
                                            amount = amount
                                        };

                                        _context.AgreementPaymentPeriod.Add(newPeriodPayment);
                                        await _context.SaveChangesAsync();

                                        amount = 0; // recetar valor de solicitud a cero
                                    }
                                    else
                                    {
                                        // Reached only when the remainder equals the balance
                                        // exactly, so amount drops to 0 and the period is settled.
                                        amount -= sumAmount;

                                        var newPeriodPayment = new AgreementPaymentPeriod()
                                        {
                                            id_agreement_period = period.id_agreement_period,
                                            id_agreement_payment = newPayment.id_agreement_payment,
                                            amount = sumAmount
                                        };

                                        _context.AgreementPaymentPeriod.Add(newPeriodPayment);
                                        await _context.SaveChangesAsync();

                                        // Re-reads the period through the context to stamp
                                        // payment_at; a missing row throws, and the catch block
                                        // rolls everything back.
                                        var period_at_end = await _context.AgreementPeriod.Where(x => x.id_agreement_period == period.id_agreement_period).FirstOrDefaultAsync();

                                        if (period_at_end == null)
                                            throw new KernelNotFoundException();

                                        period_at_end.payment_at = DateTime.Now;
                                        await _context.SaveChangesAsync();
                                    }
                                }
                            }
                            else if (amount > 0)
                            {
                                // Earlier periods: a remainder smaller than the balance is applied
                                // in full and ends the distribution, since later periods are
                                // skipped once amount is 0. Example: 150 against balances 100 and
                                // 80 (last): the first gets 100 and payment_at, the last gets a
                                // partial row of 50.
                                if (sumAmount > amount)
                                {
                                    var newPeriodPayment = new AgreementPaymentPeriod()
                                    {
                                        id_agreement_period = period.id_agreement_period,
                                        id_agreement_payment = newPayment.id_agreement_payment,
                                        amount = amount
                                    };

                                    _context.AgreementPaymentPeriod.Add(newPeriodPayment);
                                    await _context.SaveChangesAsync();

                                    amount = 0;
                                }
                                else
                                {
                                    // A balance of exactly 0 also lands here, writing a row of 0
                                    // and marking the period paid.
                                    amount -= sumAmount;

                                    var newPeriodPayment = new AgreementPaymentPeriod()
                                    {
                                        id_agreement_period = period.id_agreement_period,
                                        id_agreement_payment = newPayment.id_agreement_payment,
                                        amount = sumAmount
                                    };

                                    _context.AgreementPaymentPeriod.Add(newPeriodPayment);
                                    await _context.SaveChangesAsync();

                                    var period_at_end = await _context.AgreementPeriod.Where(x => x.id_agreement_period == period.id_agreement_period).FirstOrDefaultAsync();

                                    if (period_at_end == null)
                                        throw new KernelNotFoundException();

                                    period_at_end.payment_at = DateTime.Now;

                                    await _context.SaveChangesAsync();
                                }
                            }
                        }
                    }

                    // Payment row, period rows and payment_at stamps become visible together only
                    // here.
                    transaction.Commit();
                }
                catch (Exception)
                {
                    if (rolledBack)
                        throw new KernelNotFoundException();

                    // Any other failure, including the KernelNotFoundException from a missing
                    // period, rolls back here and rethrows the original exception.
                    transaction.Rollback();
                    throw;
                }
            }
        }



        /// <summary>
        /// Throws KernelNotFoundException when no payment has the given id.
        /// </summary>
        public async Task Delete(int id_agreement_payment)
        {
            var payment = await _context.AgreementPayments.Where(a => a.id_agreement_payment == id_agreement_payment).FirstOrDefaultAsync();

            if (payment == null)
                throw new KernelNotFoundException();

            // The periods this payment went to are no longer paid; its period rows go with it.
            foreach (var paid in await _context.AgreementPaymentPeriod.Include(x => x.AgreementPeriod).Where(x => x.id_agreement_payment == id_agreement_payment).ToListAsync())
                paid.AgreementPeriod.payment_at = null;

            // The cleared payment_at values and the removal are written in one SaveChangesAsync
            // call; each touched period is cleared even if this payment covered only part of it.
            _context.AgreementPayments.Remove(payment);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// number_period is a 1-based position in id order: 3 takes the first three periods and
        /// uses the third; with fewer periods, the last existing one is used.
        /// </summary>
        public async Task<List<ListAgreementPayment>> List(int id_agreement, int number_period)
        {

            var list = await _context.AgreementPeriod
                .Where(x => x.id_agreement == id_agreement)
                .OrderBy(x => x.id_agreement_period)
                .Take(number_period)
                .ToListAsync();

            // Last() throws InvalidOperationException when the agreement has no periods or
            // number_period is 0 or less.
            var newPeriod = list.Last();

            // Rows come oldest first; time is built from unpadded parts, so 09:05:03 is returned
            // as "9:5:3".
            return await _context.AgreementPaymentPeriod
                .Include(a => a.AgreementPayments)
                .ThenInclude(p => p.User)
                .OrderBy(p => p.created_at)
                .Where(p => p.id_agreement_period == newPeriod.id_agreement_period)
                .Select(p => new ListAgreementPayment
                {
                    id_agreement_payment = p.id_agreement_payment,
                    id_user = p.AgreementPayments.User.id_user,
                    amount = p.amount,
                    name_user = p.AgreementPayments.User.name + " " + p.AgreementPayments.User.paternal_surname + " " + p.AgreementPayments.User.maternal_surname,
                    date = p.created_at.ToString("dd/MM/yyyy"),
                    time = p.created_at.Hour.ToString() + ":" + p.created_at.Minute.ToString() + ":" + p.created_at.Second.ToString()
                })
                .ToListAsync();
        }

        /// <summary>
        /// Runs one payment query per agreement, so the cost grows with the company's agreement
        /// count.
        /// </summary>
        public async Task<List<ListAgreementByClient>> ListAgreements(int id_company)
        {
            var lista = new List<ListAgreementByClient>();

            var agreements = await _context.Agreements
                .Where(a => a.id_company == id_company)
                .ToListAsync();

            // With no agreements the empty list is returned.
            if (agreements.Count >= 1)
            {
                foreach (var agreement in agreements)
                {
                    // Rows come from every period of the agreement; periodo shows "from - to", or
                    // the from date followed by " A la fecha. " for an open period, and time uses
                    // the culture's short time format.
                    var listPayments = await _context.AgreementPaymentPeriod
                        .Include(x => x.AgreementPeriod)
                        .Include(x => x.AgreementPayments)
                        .ThenInclude(x => x.User)
                        .Where(x => x.AgreementPeriod.id_agreement == agreement.id_agreement)
                        .Select(x => new ListPayments
                        {
                            id_user = x.AgreementPayments.id_user,
                            name_user = x.AgreementPayments.User.name + " " + x.AgreementPayments.User.paternal_surname + " " + x.AgreementPayments.User.maternal_surname,
                            amount = x.amount,
                            date = (x.created_at.ToString("dd/MM/yyyy")),
                            time = x.created_at.ToShortTimeString(),
                            periodo = (x.AgreementPeriod.from.ToString("dd/MM/yyyy") + " - " + (x.AgreementPeriod.to == null ? " A la fecha. " : x.AgreementPeriod.to.Value.ToString("dd/MM/yyyy")))
                        }).ToListAsync();


                    // code_agreement carries the contract number; agreements without payments
                    // still get an entry with an empty list.
                    lista.Add(new ListAgreementByClient
                    {
                        id_agreement = agreement.id_agreement,
                        code_agreement = agreement.contract_number,
                        ListPayments = listPayments
                    });
                }
            }

            return lista;
        }
    }
}
