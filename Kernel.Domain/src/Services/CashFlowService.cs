/*
 * Records cash-register closings and builds printable tickets for them from Entity Framework data.
 * Create saves a closing row with its bounding work-order ids, then one payment row that points at
 * the new closing. CreateGlobal saves a summary deposit for a closing. PrintTicket reads a closing
 * back and works out the time window it covers from the same user's and branch's closings made
 * today. It then sums refunds, discounts and payments over that window and work-order range, and
 * hands the totals to the PDF utility. PrintCashClosing loads the users named in a supplied report
 * and passes them to the same utility.
 */
using Kernel.Domain.DTO.Configuration.CashFlow;
using Newtonsoft.Json;
using Kernel.Domain.Exceptions;
using Kernel.Entities.Configuration;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Utilities;
using Microsoft.Extensions.Configuration;
using Kernel.Entities.Security;

namespace Kernel.Domain.Services;

public class CashFlowService : Interfaces.ICashFlowService
{
    private readonly DbContextKernel _context;
    private readonly IConfiguration _config;
    /// <summary>
    /// Created here, not passed to the constructor; both print methods render through this one
    /// instance.
    /// </summary>
    private readonly Utilities.ICreatePdfUtility _createPdfUtility = new Utilities.ICreatePdfUtility();

    public CashFlowService(DbContextKernel context, IConfiguration config)
    {
        _context = context;
        _config = config;
    }

    /// <summary>
    /// Returns the new closing id. A work-order id that is null, zero or negative is set to null,
    /// so the closing stores no bound for it. A positive id must exist in WorkOrder, or
    /// KernelNotFoundException is thrown before anything is written.
    /// </summary>
    public async Task<int> Create(Kernel.Domain.DTO.Configuration.CashFlow.CreateViewModel model, int id_user)
    {
        if(model.id_work_order_first != null && model.id_work_order_first > 0)
        {
            var lastWorkOrder = await this._context.WorkOrder.Where(wo => wo.id_work_order == model.id_work_order_first).FirstOrDefaultAsync();
            if(lastWorkOrder == null) throw new KernelNotFoundException("No Existe el id_work_order_last en Work Order");
        }
        else model.id_work_order_first = null;

        if(model.id_work_order_last != null && model.id_work_order_last > 0)
        {
            var lastWorkOrder = await this._context.WorkOrder.Where(wo => wo.id_work_order == model.id_work_order_last).FirstOrDefaultAsync();
            if(lastWorkOrder == null) throw new KernelNotFoundException("No Existe el id_work_order_first en Work Order");
        }
        else model.id_work_order_last = null;

        Console.WriteLine(JsonConvert.SerializeObject(model));

        try
        {
            var cashFlow = new Entities.Configuration.CashFlow()
            {
                id_user = id_user,
                id_work_order_first = model.id_work_order_first,
                id_work_order_last = model.id_work_order_last,
                id_branch = model.id_branch,
                code_cash_flow = "CashFlow",
                comments = model.comments
            };
            this._context.CashFlow.Add(cashFlow);
            // This save has to run before the payment is built, because the generated id_cash_flow
            // is only filled in after the insert, and the payment row refers to it.
            await this._context.SaveChangesAsync();

            if(cashFlow.id_cash_flow > 0)
            {
                // The payment uses pay method 1 and keeps both the system amount and the amount
                // the user captured. PrintTicket reads them back as its two capture totals.
                var createPayment = new CashFlowPayments()
                {
                    id_cash_flow = cashFlow.id_cash_flow,
                    id_pay_method = 1,
                    amount = model.amount,
                    capture_amount = model.capture_amount
                };
                this._context.CashFlowPayments.Add(createPayment);
                await this._context.SaveChangesAsync();
            }

            return cashFlow.id_cash_flow;
        }
        catch (System.Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Wraps the single record in a list, inserts it through AddRange, and returns the id generated
    /// on save.
    /// </summary>
    public async Task<int> CreateGlobal(CreateViewModelGlobal model, int id_user)
    {
        List<GlobalCashFlow> cashGlobals = new List<GlobalCashFlow>();
        try
        {
            
            var cashGlobal = new GlobalCashFlow()
            {
                id_user_capture = id_user,
                total_amount = model.total_amount,
                amount_deposit = model.amount_deposit,
                id_cash_flow = model.id_cash_flow
            };
            cashGlobals.Add(cashGlobal);
            this._context.GlobalCashFlow.AddRange(cashGlobals);
            await this._context.SaveChangesAsync();

            return cashGlobal.id_global_cash_flow;
        }
        catch (System.Exception e)
        {
            throw e;
        }
    }
    
    /// <summary>
    /// Throws KernelNotFoundException when the closing does not exist. Otherwise it returns the
    /// string produced by MakeTicketCashFlow.
    /// </summary>
    public async Task<string> PrintTicket(int id_cash_flow)
    {
        var dateIni = "";
        var dateEnd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        PrintTicketCashFlowViewModel info_ticket = new PrintTicketCashFlowViewModel();
        bool iva = Convert.ToBoolean(this._config["ConfigPrices:iva"]);
        double value_iva = Convert.ToDouble(this._config["ConfigPrices:value"]);
        // Payments made with this pay-method id are rounded to whole units before they are added
        // to their movement line.
        int id_pay_method = Convert.ToInt32(this._config["ConfigApp:cash_id_pay_method"]);
        
        var cash_flow =  await this._context.CashFlow
                .Include(x => x.User)
                .Include(x => x.Branch).ThenInclude(x => x.CommercialLine)
                .Where(x => x.id_cash_flow == id_cash_flow).FirstOrDefaultAsync();
        
        if(cash_flow == null) throw new KernelNotFoundException("No se encontro el corte de caja seleccionado");

        // Midnight of the current day as text. It is parsed back to a DateTime in the queries and
        // used as the default start of the window.
        var filterDate = DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00";

        // Newest first. Only closings created today by the same user at the same branch are
        // loaded, measured from the current date, not from the date of the requested closing.
        var listCashFlows = await this._context.CashFlow
            .OrderByDescending(x => x.created_at)
            .Where(x => x.id_user == cash_flow.id_user && x.id_branch == cash_flow.id_branch && x.created_at >= DateTime.Parse(filterDate) && x.created_at <= DateTime.Now)
            .ToListAsync();

        if(listCashFlows.Count == 1)
        {
            // With exactly one closing today, the window runs from midnight to that closing's
            // creation time.
            dateIni = filterDate;
            dateEnd = listCashFlows[0].created_at.ToString("yyyy-MM-dd HH:mm:ss");
        }
        else if(listCashFlows.Count > 1)
        {
            // Walks from newest to oldest. The requested closing sets the end of the window, and
            // the next older closing sets its start. Example: with closings at 10:00, 14:00 and
            // 18:00, asking for 14:00 gives 10:00 to 14:00. Asking for 10:00 finds nothing older,
            // so the start falls back to midnight.
            bool searchFirstWorkOrder = false;
            foreach (var item in listCashFlows)
            {
                if(item.id_cash_flow == id_cash_flow)
                {
                    searchFirstWorkOrder = true;
                    dateEnd = item.created_at.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else if(searchFirstWorkOrder)
                {
                    dateIni = item.created_at.ToString("yyyy-MM-dd HH:mm:ss");
                    break;
                }
            }
            if(dateIni == "") dateIni = filterDate;
        }
        else
        {
            // No closings today, for example when reprinting an older closing. The window is then
            // that closing's own day, from midnight to its creation time.
            dateIni = cash_flow.created_at.ToString("yyyy-MM-dd") + " 00:00:00";
            dateEnd = cash_flow.created_at.ToString("yyyy-MM-dd HH:mm:ss");
        }

        var cashFlowPayment = await this._context.CashFlowPayments
            .Where(x => x.id_cash_flow == cash_flow.id_cash_flow)
            .FirstOrDefaultAsync();

        List<WorkOrder> workOrders = new List<WorkOrder>();
        // Work orders load only when both bounds are set. Otherwise the list stays empty and the
        // method returns early below.
        if(cash_flow.id_work_order_first != null && cash_flow.id_work_order_last != null)
        {
            workOrders = await this._context.WorkOrder
                .Include(x => x.WorkOrderExams)
                .Include(x => x.WorkOrderProfiles)
                .Where(x => x.id_user == cash_flow.id_user && x.id_branch == cash_flow.id_branch 
                    && x.id_work_order >= cash_flow.id_work_order_first && x.id_work_order <= cash_flow.id_work_order_last)
                .ToListAsync();     
        }

        var listMovements = new Dictionary<int, ListMovementViewModel>();

        var amount_devolutions = 0D;
        var amount_discounts = 0D;
        var amount_total = 0D;

        if(workOrders.Count > 0)
        {
            foreach (var item in workOrders)
            {
                // A fully refunded order adds the whole sum of its refund amounts. Any other order
                // adds amount minus discount plus iva for each refund not marked as total.
                // Example: amount 100, discount 10, iva 14.4 adds 104.4.
                if(item.id_estatus_order == (int)EnumStatusWorkOrder.devolution_total)
                {
                    var amountDevolution = await this._context.WorkOrderDevolution
                        .Where(x => x.id_work_order == item.id_work_order).SumAsync(x => x.amount);
                    
                    amount_devolutions += (double)amountDevolution;
                }
                else
                {
                    var amountDevolution = await this._context.WorkOrderDevolution
                        .Where(x => x.id_work_order == item.id_work_order && x.id_status_work_order != (int)EnumStatusWorkOrder.devolution_total)
                        .SumAsync(x => (double)(x.amount - x.discount_amount) + x.iva);

                    amount_devolutions += amountDevolution;
                }

                if(item.WorkOrderExams.Count > 0)
                {
                    foreach (var wExams in item.WorkOrderExams)
                    {
                        // Cancelled exams and profiles are skipped. The discounts of the rest are
                        // summed with one query per exam or profile.
                        if(wExams.id_estatus_exam == (int)EnumStatusExams.cancelado || wExams.is_canceled) continue;
                        
                        var discount_examdecimal = await this._context.WorkOrderDiscount
                            .Where(x => x.id_work_order_exam == wExams.id_work_order_exam).SumAsync(x => x.amount);
                        
                        amount_discounts += (double)discount_examdecimal;
                    }
                }

                if(item.WorkOrderProfiles.Count > 0)
                {
                    foreach (var wProfiles in item.WorkOrderProfiles)
                    {
                        if(wProfiles.is_canceled) continue;
                        var discount_profideadecimal = await this._context.WorkOrderDiscount
                            .Where(x => x.id_work_order_profile == wProfiles.id_work_order_profile).SumAsync(x => x.amount);
                        
                        amount_discounts += (double)discount_profideadecimal;
                    }
                }
            }
        }

        // With no work orders, the ticket model and the movement map are both still empty when
        // they are rendered.
        if(workOrders.Count <= 0)
            return this._createPdfUtility.MakeTicketCashFlow(info_ticket, listMovements, this._config);

        // Payments are picked by user, branch and the date window, not by the work-order range.
        // They are ordered by pay method, so movement lines are created in that order.
        var listWorkOrderPayments = await this._context.WorkOrderPayments
            .Include(x => x.PayMethod)
            .Where(x => x.WorkOrder.id_estatus_order != (int)EnumStatusWorkOrder.cancelado 
                && x.id_user == cash_flow.id_user 
                && x.id_branch == cash_flow.id_branch
                && x.created_at >= DateTime.Parse(dateIni) 
                && x.created_at <= DateTime.Parse(dateEnd))
            .OrderBy(x => x.id_pay_method)
            .ToListAsync();

        foreach (var item in listWorkOrderPayments)
        {
            // Fully paid credit entries are dropped. Other credit payments still get a movement
            // line but are left out of amount_total.
            if(item.PayMethod.name == "CREDITO" && item.fully_paid) continue;

            if(item.PayMethod.name != "CREDITO")
                amount_total += (double)item.amount;

            var info = new ListMovementViewModel();
            // The map is keyed by pay-method id. The first payment of a method creates its line,
            // and later ones add to it. Example: cash-method payments of 10.4 and 20.6 are rounded
            // to 10 and 21, giving 31.
            if(listMovements.Count > 0)
            {
                if(listMovements.ContainsKey(item.id_pay_method))
                {
                    var element = listMovements[item.id_pay_method];
                    if(item.id_pay_method == id_pay_method) {
                        element.amount += Math.Round((double)item.amount);
                    }
                    else {
                        element.amount += (double)item.amount;
                    }
                }
                else
                {
                    info.id_pay_method = item.id_pay_method;
                    info.pay_method = item.PayMethod.name.ToUpper();
                    info.amount = item.id_pay_method == id_pay_method ? Math.Round((double)item.amount) : (double)item.amount;
                    listMovements.Add(item.id_pay_method, info);
                }
            }
            else
            {
                info.id_pay_method = item.id_pay_method;
                info.pay_method = item.PayMethod.name.ToUpper();
                info.amount = item.id_pay_method == id_pay_method ? Math.Round((double)item.amount) : (double)item.amount;
                listMovements.Add(item.id_pay_method, info);
            }
        }
    
        // The earliest and latest orders by created_at give the ticket's start and end time, date
        // and nim. The list is non-empty here because of the early return above.
        var objWorkOrderFirst = workOrders.OrderBy(x => x.created_at).FirstOrDefault();

        var objWorkOrderEnd = workOrders.OrderByDescending(x => x.created_at).FirstOrDefault();
    
        // When the closing has no branch, the fields taken from the branch become empty strings.
        info_ticket.nameCommercialLine = cash_flow.Branch != null ? cash_flow.Branch.CommercialLine.long_name : "";
        info_ticket.logotipo = cash_flow.Branch != null ? cash_flow.Branch.logo : "";
        info_ticket.rfc = cash_flow.Branch != null ? cash_flow.Branch.CommercialLine.rfc : "";
        info_ticket.name_branch = cash_flow.Branch != null ? cash_flow.Branch.name.ToUpper() : "";
        // The address lines are always sent blank.
        info_ticket.address = "";
        info_ticket.colony = "";
        info_ticket.name_states = "";
        info_ticket.name_user = cash_flow.User.name + " " + cash_flow.User.paternal_surname + " " + cash_flow.User.maternal_surname;
        info_ticket.time_ini = objWorkOrderFirst.created_at.ToString("HH:mm");
        info_ticket.time_end = objWorkOrderEnd.created_at.ToString("HH:mm");
        info_ticket.date_ini = objWorkOrderFirst.created_at.ToString("dd MMM");
        info_ticket.date_end = objWorkOrderEnd.created_at.ToString("dd MMM");
        info_ticket.nim_ini = objWorkOrderFirst.nim;
        info_ticket.nim_end = objWorkOrderEnd.nim;
        // All totals are rounded to whole units. Both capture amounts are 0 when the closing has
        // no payment row.
        info_ticket.amount_devolutions = Math.Round(amount_devolutions);
        info_ticket.amount_discounts = Math.Round(amount_discounts);
        info_ticket.amout_capture_system = cashFlowPayment != null ?  Math.Round((double)cashFlowPayment.amount) : 0;
        info_ticket.amount_capture_user = cashFlowPayment != null ? Math.Round((double)cashFlowPayment.capture_amount) : 0;
        info_ticket.amount_total = Math.Round(amount_total);
        info_ticket.comments = cash_flow.comments;

        return this._createPdfUtility.MakeTicketCashFlow(info_ticket,listMovements,
            this._config);
    }

    public async Task<string> PrintCashClosing(PrintCashClosingViewModel model)
    {
        // Duplicate user ids are removed, so each user is fetched once. The users are read without
        // change tracking and passed along with the model.
        var ids_users = model.WorkOrderDetailCash.Select(x => x.id_user).Distinct().ToList();

        var list_users = await this._context.Users.AsNoTracking()
            .Where(u => ids_users.Contains(u.id_user))
            .ToListAsync();

        return await this._createPdfUtility.MakeCashClosing(model,this._config, list_users);
    }
}
