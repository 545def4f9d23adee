using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.Text.Json;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Operation;

namespace Kernel.Domain.Services {
    public partial class WorkOrderService: IWorkOrderService {

        /// <summary>
        /// Builds the cash cut. Domestic and foreign receipts are merged and then summed per
        /// currency and nationality pair. Each group's total is returned as es-MX currency text.
        /// </summary>
        public async Task<WorkOrderCut> GetCashCut(int id_branch, string date_from, string date_to) {

            WorkOrderCut result=new WorkOrderCut();

            List<WorkOrderDetailCut> pre_cut_cfd=await GetCFDsCut(id_branch, date_from, date_to);
            List<WorkOrderDetailCut> pre_cut_foreigns=await GetForeignCut(id_branch, date_from, date_to);

            List<WorkOrderDetailCut> total_cut = new List<WorkOrderDetailCut>();

            // Incluimos los CFD
            if(pre_cut_cfd.Count>0)
                pre_cut_cfd.ForEach(x => total_cut.Add(x));

            // Incluimos los comprobantes extranjeros
            if(pre_cut_foreigns.Count>0)
                pre_cut_foreigns.ForEach(x=>total_cut.Add(x));

            // Se agrupa el total de corte por moneda
            total_cut=total_cut.GroupBy(x=>new {
                    x.currency, 
                    x.nationality
                })
                .OrderByDescending(x=>Convert.ToDecimal(x.Sum(y=>Convert.ToDecimal(y.total)*Convert.ToDecimal(y.exchange_rate))))
                .Select(x=>new WorkOrderDetailCut{
                    total=x.Sum(s=>Convert.ToDecimal(s.total)).ToString("C2", System.Globalization.CultureInfo.CreateSpecificCulture("es-MX")),
                    currency=x.ElementAt(0).currency,
                    nationality=x.ElementAt(0).nationality,
                }).ToList();

            result.items=total_cut;

            return result;

        }
        
        /// <summary>
        /// Computes the peso total of the cut. It converts every receipt group and credit group to
        /// MXN, subtracts dollar sales converted to MXN, and then adds the credits.
        /// </summary>
        public async Task<WorkOrderCashCredit> DetailCreditCash(int id_branch, string date_from, string date_to) {

            WorkOrderCashCredit result = new WorkOrderCashCredit();

            // Recuperamos el corte de caja para calcular el total en MXN
            List<WorkOrderDetailCut> pre_cut_cfd=await GetCFDsCut(id_branch, date_from, date_to);
            List<WorkOrderDetailCut> pre_cut_foreigns=await GetForeignCut(id_branch, date_from, date_to);

            // Recuperamos los créditos
            WorkOrderCredit operation_credit=new WorkOrderCredit(_context);
            List<WorkOrderDetailCredit> credits=operation_credit.GetCredit(id_branch, date_from, date_to);

            List<WorkOrderDetailCut> total_cut = new List<WorkOrderDetailCut>();

            // Incluimos los CFD
            if(pre_cut_cfd.Count>0)
                pre_cut_cfd.ForEach(x => total_cut.Add(x));
            

            // Incluimos los comprobantes extranjeros
            if(pre_cut_foreigns.Count>0)
                pre_cut_foreigns.ForEach(x=>total_cut.Add(x));


            // Obtenemos el total por moneda
            List<WorkOrderDetailCut> total_cut_by_currency=total_cut.GroupBy(x=>new {
                    x.currency, 
                    x.nationality
                })
                .OrderBy(x=>x.Key.currency)
                .Select(x=>new WorkOrderDetailCut{
                    total=x.Sum(s=>Convert.ToDecimal(s.total)).ToString("C2", System.Globalization.CultureInfo.CreateSpecificCulture("es-MX")),
                    currency=x.ElementAt(0).currency,
                    nationality=x.ElementAt(0).nationality,
                    exchange_rate=x.ElementAt(0).exchange_rate
                }).ToList();

            // This stays 0 when the period has no credits.
            decimal total_credit = 0;

            // Agrupamos el total de los créditos por moneda
            List<WorkOrderDetailCredit> credits_by_currencies=credits.GroupBy(x=>new {
                x.currency,
                x.nationality
            }).Select(x=>new WorkOrderDetailCredit {
                currency = x.Key.currency,
                nationality = x.Key.nationality,
                total = x.Sum(s=>Convert.ToDecimal(s.total)).ToString("C2", System.Globalization.CultureInfo.CreateSpecificCulture("es-MX"))
            }).ToList();

            // Calculamos y convertimos a MXN el total de los créditos
            if(credits_by_currencies.Count>0) {

                foreach(WorkOrderDetailCredit credit_item in credits_by_currencies) {

                    // The total was formatted with es-MX "C2", so it is parsed back with the same
                    // culture and NumberStyles.Currency. When nationality contains "NACIONAL",
                    // "XXX" is passed as the source currency instead of the group's own currency.
                    string total_credit_in_pesos = await KernelDomain.Instance.CurrencyService.ConvertCurrency(Decimal.Parse(credit_item.total, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.CreateSpecificCulture("es-MX")), credit_item.nationality.Contains("NACIONAL") ? "XXX" : credit_item.currency, "MXN");

                    // Se le quita la nomenclatura de moneda para realizar la sumatoria
                    total_credit_in_pesos=total_credit_in_pesos.Replace("$", "").Replace(",", "");

                    // Convert.ToDecimal parses with the current thread culture, not es-MX.
                    total_credit+=Convert.ToDecimal(total_credit_in_pesos);

                }

            }

            // Calculamos el total de los cortes de caja que incluye los comprobantes en dolares
            decimal total_cut_pesos=0;

            if(total_cut_by_currency.Count>0) {

                foreach(WorkOrderDetailCut cut_currency in total_cut_by_currency) {

                    // This uses the same parse and "NACIONAL" source-currency rule as the credit
                    // conversion above, so both sums follow identical conversion rules.
                    string total_cut_in_pesos=await KernelDomain.Instance.CurrencyService.ConvertCurrency(Decimal.Parse(cut_currency.total, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.CreateSpecificCulture("es-MX")), cut_currency.nationality.Contains("NACIONAL")?"XXX":cut_currency.currency, "MXN");

                    // Se le quita la nomenclatura de moneda para realizar la sumatoria
                    total_cut_in_pesos=total_cut_in_pesos.Replace("$","").Replace(",","");

                    total_cut_pesos+=Convert.ToDecimal(total_cut_in_pesos);

                }

            }

            // Obtenemos el total de la venta de dolares
            Task<List<WorkOrderDetailCash>> tsk_sales = GetDollarSales(id_branch, date_from, date_to);

            decimal total_sales_usd_in_pesos = 0;

            // The dollar-sales task is started before this variable is declared and is awaited
            // only here.
            List<WorkOrderDetailCash > sales_usd=await tsk_sales;

            // Si existe venta en USD, se procede a calcular el total en pesos
            if(sales_usd.Count>0) {

                if(sales_usd.Count>0) {

                    foreach(WorkOrderDetailCash sale_usd in sales_usd) {

                        string total_usd = await KernelDomain.Instance.CurrencyService.ConvertCurrency(Convert.ToDecimal(sale_usd.total), "USD", "MXN");
                        // This result goes to Convert.ToDecimal without the "$" and "," removal
                        // used for the cut and the credits.
                        total_sales_usd_in_pesos += Convert.ToDecimal(total_usd);

                    }

                }

            }

            // Se descuenta la venta de dólares del corte de caja
            total_cut_pesos-=total_sales_usd_in_pesos;

            // El total del crédito se suma al corte de caja sin ventas en dólares y se redondea a dos decimales
            decimal final_total=Decimal.Round((total_cut_pesos+total_credit),2);

            // operations gets the merged, ungrouped receipt list, not total_cut_by_currency.
            result.operations=total_cut;
            result.credits=credits_by_currencies;
            // The {0:C} format follows the current thread culture, unlike the es-MX formatting
            // used for the item totals.
            result.final_total=String.Format("{0:C}", final_total);

            return result;
        }

        /// <summary>
        /// GetCashDolars is called synchronously. The async wrapper only returns its list as a
        /// completed task.
        /// </summary>
        private async Task<List<WorkOrderDetailCash>> GetDollarSales(int id_branch, string date_from, string date_to) {

            Kernel.Entities.Operation.WorkOrderCash operation_dollars=new Kernel.Entities.Operation.WorkOrderCash(_context);
            return operation_dollars.GetCashDolars(id_branch, date_from, date_to);

        }

    }
}
