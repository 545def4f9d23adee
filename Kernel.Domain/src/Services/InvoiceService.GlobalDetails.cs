/*
 * Builds the detail lines for a global invoice, either from every non-cancelled work order of a
 * company created within a date range or from one given work order. Each uninvoiced exam on those
 * orders becomes a line: its name comes from the exam or its profile, and its price comes from the
 * list price or, for curve profiles, from the stored curve JSON. The urgency charge and the summed
 * discounts are then applied, and tax and possibly retention are worked out, with each
 * intermediate amount passed through truncate_number using the coin's decimal count. Exams that
 * share a work-order profile collapse into one line. The coin is checked first, and the
 * product-class and unit fields are filled only for the ADMISION invoice type.
 */
using Kernel.Domain.DTO.Configuration.Invoices;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class InvoiceService : IInvoicesService
    {
        /// <summary>
        /// When id_work_order is 0, the company, date-range path is used; otherwise only that order
        /// is read and id_company, dateFrom and dateTo are ignored. type_person together with
        /// whether the order has a company picks which of the two tax formulas applies, and only
        /// one of those formulas produces a retention.
        /// </summary>
        public async Task<List<ListDetailWorkOrder>> GetDetailOrdersForGlobal(int id_coin, int id_company, string dateFrom, string dateTo, int id_work_order, string type_invoice, bool type_person)
        {
            // Accumulator returned at the end; it also serves as the duplicate check for profile
            // and exam lines across every order processed in the range path.
            List<ListDetailWorkOrder> array = new List<ListDetailWorkOrder>();
            // The coin supplies the decimal precision used by every truncate_number and Math.Round
            // call below, so the method refuses to run without it.
            var g_coin = await _context.Coins.Where(x => x.id_coin == id_coin).FirstOrDefaultAsync();
            int id_class_product_service = 0;
            string code_class_product_service = "";
            int? id_product_code_service = null;
            string code_product_code_service = "";
            int id_unit = 0;
            string code_unit = "";
            string name_unit = "";
            double g_value_iva = Convert.ToDouble(_config["ConfigPrices:value"]);
            // Default precision; it is replaced by the coin's decimals just below, because a
            // missing coin throws instead of falling back.
            int g_decimals = 2;

            if(g_coin != null)
                g_decimals = g_coin.decimals;
            else
                throw new KernelNotFoundException("Es necesario ingresar la moneda");

            // Only ADMISION invoices get a product/service class and a unit, looked up by fixed
            // codes; for any other type these stay 0 or empty. id_product_code_service stays null
            // on both paths.
            if (type_invoice == "ADMISION")
            {
                var service = await _context.ClasesProductServices.Where(x => x.code == "85121800").FirstOrDefaultAsync();
                id_class_product_service = service.id_class_product_service;
                code_class_product_service = service.code;
                var unit = await _context.CfdiUnits.Where(x => x.code == "E48").FirstOrDefaultAsync();
                id_unit = unit.id_unit;
                code_unit = unit.code;
                name_unit = unit.name;
            }
            else
            {
                id_class_product_service = 0;
                code_class_product_service = "";
                id_product_code_service = null;
                code_product_code_service = "";
                id_unit = 0;
                code_unit = "";
                name_unit = "";
            }

            // A zero id_work_order means no single order was requested, so the lines are collected
            // for a company over a date range instead.
            if (id_work_order == 0)
            {
                // Both bounds compare calendar dates only, so orders created at any time on
                // dateFrom or dateTo are included; cancelled orders are excluded by status.
                var work_orders = await _context.WorkOrder.Where(x => x.id_company == id_company && x.created_at.Date >= DateTime.Parse(dateFrom).Date && x.created_at.Date <= DateTime.Parse(dateTo).Date && x.id_estatus_order != (int)Kernel.Entities.Enumerations.Common.EstatusWorkOrder.Cancelado).ToListAsync();

                foreach (WorkOrder item in work_orders)
                {
                    // Orders linked to a company qualify for the branch that divides out a fixed
                    // factor and computes retention, provided type_person is false.
                    bool b_enable_tax = item.id_company != null;
                    // Only exams not yet marked invoiced are read, eager-loading the order,
                    // patient, exam price and profile price, because all of these are dereferenced
                    // later when the line is built.
                    List<WorkOrderExam> test = await _context.WorkOrderExam.Include(x => x.workOrder).ThenInclude(x => x.patient)
                            .Include(x => x.Price).Include(x => x.workOrderProfile).ThenInclude(x => x.ProfilePrice).Where(x => x.id_work_order == item.id_work_order && x.is_invoiced == false).ToListAsync();

                    foreach (WorkOrderExam _test in test)
                    {
                        // Set only when the profile is a curve, to the id of the curve entry whose
                        // price is used.
                        int? id_profile_curve_price = null;

                        //validar que el examen no exista ya en la relaci??n a facturar
                        if (!array.Any(x => _test.id_work_order_profile != null ? x.id_work_order_profile == _test.id_work_order_profile : x.id_work_order_exam == _test.id_work_order_exam))
                        {
                            //datos de cada examen
                            string name = "";
                            // Becomes true only for profile exams whose profile is flagged as a
                            // curve; it switches the price source to the curve JSON.
                            bool b_is_curve = false;
                            decimal price = 0;
                            decimal price_tax = 0;
                            decimal retention = 0;

                            // Exams outside a profile are named from the exam row; exams inside a
                            // profile are named from the profile. Query filters are ignored in
                            // both lookups, so rows those filters would hide still resolve, and
                            // only a truly absent row throws KernelNotFoundException.
                            if (_test.id_work_order_profile == null)
                            {
                                var exam = await _context.Exams.IgnoreQueryFilters().Where(x => x.id_exam == _test.id_exam).FirstOrDefaultAsync();

                                if (exam == null)
                                    throw new KernelNotFoundException("El examen con el identificador: " + _test.id_exam + ", ya no existe en los registros");
                                else
                                    name = exam.code + " " + exam.name;
                            }
                            else
                            {
                                var profile = await _context.Profiles.IgnoreQueryFilters().Where(x => x.id_profile == _test.workOrderProfile.id_profile).FirstOrDefaultAsync();

                                if (profile == null)
                                    throw new KernelNotFoundException("El perfil con el identificador: " + _test.workOrderProfile.id_profile + ", ya no existe en los registros");
                                else
                                {
                                    name = profile.code + " " + profile.name;
                                    b_is_curve = profile.is_curve;
                                }
                            }

                            // The curves JSON is walked to its end, so the price and id left are
                            // those of the last entry. An empty list leaves price at 0 and the id
                            // null.
                            if (b_is_curve)
                            {
                                List<ListCurvesInvoice> list_curves = JsonConvert.DeserializeObject<List<ListCurvesInvoice>>(_test.curves);

                                foreach (ListCurvesInvoice i_curves in list_curves)
                                {
                                    price = i_curves.price;
                                    id_profile_curve_price = i_curves.id_profile_curve_price;
                                }
                            }
                            else
                                price = _test.id_work_order_profile != null ? _test.workOrderProfile.ProfilePrice.price : _test.Price.price;

                            //calcular la urgencia y descuento sobre el precio
                            decimal price_urgent = _test.id_work_order_profile != null ? _test.workOrderProfile.price_urgent : _test.price_urgent;

                            //obtener el descuento
                            decimal discount = await _context.WorkOrderDiscount.Where(x => _test.id_work_order_profile != null ? x.id_work_order_profile == _test.id_work_order_profile : x.id_work_order_exam == _test.id_work_order_exam).SumAsync(x => x.amount);

                            // enable_tax means the stored price already includes tax, so the tax
                            // is divided out before the urgency charge and discount are applied.
                            // Otherwise the price is treated as a net amount.
                            if (_test.enable_tax)
                            {
                                // Company orders with type_person false: dividing by the fixed
                                // factor gives the base, e.g. 114.75 / 1.1475 = 100.00. With a
                                // rate of 16, the tax is then 16.00 and the retention 100 × 0.0125
                                // = 1.25, both computed after urgency and discount.
                                if (!type_person && b_enable_tax)
                                {
                                    price = (decimal)((double)price / 1.1475);
                                    price = truncate_number((double)price, g_decimals);

                                    if (price_urgent > 0)
                                    {
                                        price = (decimal)((double)price + (double)price_urgent);
                                        price = truncate_number((double)price, g_decimals);
                                    }

                                    // Any nonzero discount total is subtracted here, so a negative
                                    // sum would raise the price.
                                    if (discount != 0)
                                    {
                                        price = (decimal)((double)price - (double)discount);
                                        price = truncate_number((double)price, g_decimals);
                                    }

                                    //calcular iva
                                    price_tax = (decimal)((double)price * g_value_iva) / 100;
                                    price_tax = truncate_number((double)price_tax, g_decimals);

                                    // Retention is computed only in this branch and in its
                                    // counterpart for non-tax-inclusive prices; every other case
                                    // leaves it at 0.
                                    retention = (decimal)((double)price * 0.0125);
                                    retention = truncate_number((double)retention, g_decimals);
                                }
                                else
                                {

                                    // Strips the configured rate from a tax-inclusive price: with
                                    // a rate of 16, div is 1.16 and 116 becomes 100. No retention
                                    // is computed here.
                                    double div = (1 + (g_value_iva / 100));
                                    price = (decimal)((double)price / div);
                                    price = truncate_number((double)price, g_decimals);

                                    if (price_urgent > 0)
                                    {
                                        price = (decimal)((double)price + (double)price_urgent);
                                        price = truncate_number((double)price, g_decimals);
                                    }

                                    if (discount != 0)
                                    {
                                        price = (decimal)((double)price - (double)discount);
                                        price = truncate_number((double)price, g_decimals);
                                    }

                                    price_tax = (decimal)((double)price * g_value_iva) / 100;
                                    price_tax = truncate_number((double)price_tax, g_decimals);
                                }
                            }
                            else
                            {
                                // Net price for a company order with type_person false. Tax is
                                // added to get a gross total, which is then divided by the fixed
                                // factor to recover a base, so the final base differs from the net
                                // price. Example at 2 decimals and a rate of 16: 100 + 16 = 116,
                                // 116 / 1.1475 rounds to 101.09, tax 16.17, retention 1.26.
                                if (!type_person && b_enable_tax)
                                {
                                    if (price_urgent > 0)
                                    {
                                        price = (decimal)((double)price + (double)price_urgent);
                                        price = truncate_number((double)price, g_decimals);
                                    }

                                    if (discount != 0)
                                    {
                                        price = (decimal)((double)price - (double)discount);
                                        price = truncate_number((double)price, g_decimals);
                                    }

                                    price_tax = (decimal)((double)price * g_value_iva / 100);
                                    price_tax = truncate_number((double)price_tax, g_decimals);

                                    decimal total = price + price_tax;

                                    // Math.Round is applied before truncate_number here, so these
                                    // values are rounded to the coin's decimals rather than only
                                    // cut off.
                                    price = (decimal)Math.Round((double)total / (1.1475), g_decimals);
                                    price = truncate_number((double)price, g_decimals);

                                    price_tax = Math.Round((decimal)((double)price * g_value_iva / 100), g_decimals);
                                    price_tax = truncate_number((double)price_tax, g_decimals);

                                    retention = (decimal)Math.Round((double)price * 0.0125, g_decimals);
                                    retention = truncate_number((double)retention, g_decimals);
                                }
                                else
                                {
                                    // Plain net price: urgency and discount adjust it, and tax is
                                    // added on top of the result with no retention.
                                    if (price_urgent > 0)
                                    {
                                        price = (decimal)((double)price + (double)price_urgent);
                                        price = truncate_number((double)price, g_decimals);
                                    }

                                    if (discount != 0)
                                    {
                                        price = (decimal)((double)price - (double)discount);
                                        price = truncate_number((double)price, g_decimals);
                                    }

                                    price_tax = (decimal)((double)price * g_value_iva / 100);
                                    price_tax = truncate_number((double)price_tax, g_decimals);
                                }
                            }

                            // These reported amounts go through the same truncate_number step as
                            // the computed ones, so every amount on the line uses the coin's
                            // precision.
                            price_urgent = truncate_number((double)price_urgent, g_decimals);
                            discount = truncate_number((double)discount, g_decimals);

                            // Profile lines carry the profile and profile price ids and a null
                            // exam id; standalone exam lines keep the exam id. nim is copied into
                            // both nim and identification_code, and a missing patient yields a
                            // null patient name.
                            array.Add(new ListDetailWorkOrder()
                            {
                                id_work_order = _test.id_work_order,
                                id_work_order_exam = _test.id_work_order_exam,
                                id_work_order_profile = _test.id_work_order_profile,
                                id_exam = _test.id_work_order_profile != null ? null : _test.id_exam,
                                id_profile = _test.workOrderProfile != null ? _test.workOrderProfile.id_profile : null,
                                id_price = _test.id_price,
                                id_profile_price = _test.id_work_order_profile != null ? _test.workOrderProfile.id_profile_price : null,
                                id_profile_curve_price = id_profile_curve_price,
                                id_class_product_service = id_class_product_service,
                                id_product_code_service = id_product_code_service,
                                id_unit = id_unit,
                                nim = _test.workOrder.nim,
                                identification_code = _test.workOrder.nim,
                                name = name,
                                price = price,
                                price_urgent = price_urgent,
                                total_discount = discount,
                                price_tax = price_tax,
                                retention = retention,
                                class_product_code_service = code_class_product_service,
                                product_code_service = code_product_code_service,
                                code_unit = code_unit,
                                name_unit = name_unit,
                                name_patient = _test.workOrder.id_patient == null ? null : _test.workOrder.patient.name + " " + _test.workOrder.patient.paternal_surname + " " + _test.workOrder.patient.maternal_surname
                            });


                            id_profile_curve_price = null;
                            name = null;
                        }
                    }
                }
            }
            else
            {
                // FirstAsync throws when the order does not exist or is cancelled, unlike the
                // range path, which simply skips cancelled orders.
                var rs_work_order = await _context.WorkOrder.Where(x => x.id_work_order == id_work_order && x.id_estatus_order != (int)Kernel.Entities.Enumerations.Common.EstatusWorkOrder.Cancelado).FirstAsync();

                bool b_enable_tax = rs_work_order.id_company != null;
                List<WorkOrderExam> test = await _context.WorkOrderExam.Include(x => x.workOrder).ThenInclude(x => x.patient)
                        .Include(x => x.Price).Include(x => x.workOrderProfile).ThenInclude(x => x.ProfilePrice).Where(x => x.id_work_order == id_work_order && x.is_invoiced == false).ToListAsync();

                // Same per-exam processing as the range path; here the duplicate check only ever
                // sees lines from this one order.
                foreach (WorkOrderExam _test in test)
                {
                    int? id_profile_curve_price = null;

                    //validar que el examen no exista ya en la relaci??n a facturar
                    if (!array.Any(x => _test.id_work_order_profile != null ? x.id_work_order_profile == _test.id_work_order_profile : x.id_work_order_exam == _test.id_work_order_exam))
                    {
                        //datos de cada examen
                        string name = "";
                        bool b_is_curve = false;
                        decimal price = 0;
                        decimal price_tax = 0;
                        decimal retention = 0;

                        if (_test.id_work_order_profile == null)
                        {
                            var exam = await _context.Exams.IgnoreQueryFilters().Where(x => x.id_exam == _test.id_exam).FirstOrDefaultAsync();

                            if (exam == null)
                                throw new KernelNotFoundException("El examen con el identificador: " + _test.id_exam + ", ya no existe en los registros");
                            else
                                name = exam.code + " " + exam.name;
                        }
                        else
                        {
                            var profile = await _context.Profiles.IgnoreQueryFilters().Where(x => x.id_profile == _test.workOrderProfile.id_profile).FirstOrDefaultAsync();

                            if (profile == null)
                                throw new KernelNotFoundException("El perfil con el identificador: " + _test.workOrderProfile.id_profile + ", ya no existe en los registros");
                            else
                            {
                                name = profile.code + " " + profile.name;
                                b_is_curve = profile.is_curve;
                            }
                        }

                        // Curve profiles again take the price and curve id of the last JSON entry.
                        if (b_is_curve)
                        {
                            List<ListCurvesInvoice> list_curves = JsonConvert.DeserializeObject<List<ListCurvesInvoice>>(_test.curves);

                            foreach (ListCurvesInvoice i_curves in list_curves)
                            {
                                price = i_curves.price;
                                id_profile_curve_price = i_curves.id_profile_curve_price;
                            }
                        }
                        else
                            price = _test.id_work_order_profile != null ? _test.workOrderProfile.ProfilePrice.price : _test.Price.price;

                        //calcular la urgencia y descuento sobre el precio
                        decimal price_urgent = _test.id_work_order_profile != null ? _test.workOrderProfile.price_urgent : _test.price_urgent;

                        //obtener el descuento
                        decimal discount = await _context.WorkOrderDiscount.Where(x => _test.id_work_order_profile != null ? x.id_work_order_profile == _test.id_work_order_profile : x.id_work_order_exam == _test.id_work_order_exam).SumAsync(x => x.amount);

                        // Tax-inclusive prices: in the company branch below, only a positive
                        // discount total is subtracted. The non-company branch subtracts any
                        // nonzero total.
                        if (_test.enable_tax)
                        {
                            if (!type_person && b_enable_tax)
                            {
                                price = (decimal)((double)price / 1.1475);
                                price = truncate_number((double)price, g_decimals);

                                if (price_urgent > 0)
                                {
                                    price = (decimal)((double)price + (double)price_urgent);
                                    price = truncate_number((double)price, g_decimals);
                                }

                                // A zero or negative discount sum leaves the price unchanged in
                                // this branch.
                                if (discount > 0)
                                {
                                    price = (decimal)((double)price - (double)discount);
                                    price = truncate_number((double)price, g_decimals);
                                }

                                price_tax = (decimal)((double)price * g_value_iva) / 100;
                                price_tax = truncate_number((double)price_tax, g_decimals);

                                retention = (decimal)((double)price * 0.0125);
                                retention = truncate_number((double)retention, g_decimals);
                            }
                            else
                            {
                                // Divides out the configured rate, then applies urgency and
                                // discount, then computes tax on the result, with no retention.
                                double div = (1 + (g_value_iva / 100));
                                price = (decimal)((double)price / div);
                                price = truncate_number((double)price, g_decimals);

                                if (price_urgent > 0)
                                {
                                    price = (decimal)((double)price + (double)price_urgent);
                                    price = truncate_number((double)price, g_decimals);
                                }

                                if (discount != 0)
                                {
                                    price = (decimal)((double)price - (double)discount);
                                    price = truncate_number((double)price, g_decimals);
                                }

                                price_tax = (decimal)((double)price * g_value_iva) / 100;
                                price_tax = truncate_number((double)price_tax, g_decimals);
                            }
                        }
                        else
                        {
                            // Net price for a company order: a gross total is rebuilt and divided
                            // by the fixed factor, and price, tax and retention are each rounded
                            // and then truncated. Only a positive discount total is subtracted
                            // here.
                            if (!type_person && b_enable_tax)
                            {
                                if (price_urgent > 0)
                                {
                                    price = (decimal)((double)price + (double)price_urgent);
                                    price = truncate_number((double)price, g_decimals);
                                }

                                if (discount > 0)
                                {
                                    price = (decimal)((double)price - (double)discount);
                                    price = truncate_number((double)price, g_decimals);
                                }

                                price_tax = (decimal)((double)price * g_value_iva / 100);
                                price_tax = truncate_number((double)price_tax, g_decimals);

                                decimal total = price + price_tax;

                                // E.g. a total of 116 at 2 decimals gives 101.09 here, from which
                                // the tax and retention below are derived.
                                price = (decimal)Math.Round((double)total / (1.1475), g_decimals);
                                price = truncate_number((double)price, g_decimals);

                                price_tax = Math.Round((decimal)((double)price * g_value_iva / 100), g_decimals);
                                price_tax = truncate_number((double)price_tax, g_decimals);

                                retention = (decimal)Math.Round((double)price * 0.0125, g_decimals);
                                retention = truncate_number((double)retention, g_decimals);
                            }
                            else
                            {
                                // Plain net price: urgency is added, any nonzero discount is
                                // subtracted, and tax is computed on the result.
                                if (price_urgent > 0)
                                {
                                    price = (decimal)((double)price + (double)price_urgent);
                                    price = truncate_number((double)price, g_decimals);
                                }

                                if (discount != 0)
                                {
                                    price = (decimal)((double)price - (double)discount);
                                    price = truncate_number((double)price, g_decimals);
                                }

                                price_tax = (decimal)((double)price * g_value_iva / 100);
                                price_tax = truncate_number((double)price_tax, g_decimals);
                            }
                        }

                        // Normalizes the reported urgency and discount to the coin's precision
                        // before they are stored on the line.
                        price_urgent = truncate_number((double)price_urgent, g_decimals);
                        discount = truncate_number((double)discount, g_decimals);

                        // Same line shape as the range path, except that an order without a
                        // patient gets an empty patient name instead of null.
                        array.Add(new ListDetailWorkOrder()
                        {
                            id_work_order = _test.id_work_order,
                            id_work_order_exam = _test.id_work_order_exam,
                            id_work_order_profile = _test.id_work_order_profile,
                            id_exam = _test.id_work_order_profile != null ? null : _test.id_exam,
                            id_profile = _test.workOrderProfile != null ? _test.workOrderProfile.id_profile : null,
                            id_price = _test.id_price,
                            id_profile_price = _test.id_work_order_profile != null ? _test.workOrderProfile.id_profile_price : null,
                            id_profile_curve_price = id_profile_curve_price,
                            id_class_product_service = id_class_product_service,
                            id_product_code_service = id_product_code_service,
                            id_unit = id_unit,
                            nim = _test.workOrder.nim,
                            identification_code = _test.workOrder.nim,
                            name = name,
                            price = price,
                            price_urgent = price_urgent,
                            total_discount = discount,
                            price_tax = price_tax,
                            retention = retention,
                            class_product_code_service = code_class_product_service,
                            product_code_service = code_product_code_service,
                            code_unit = code_unit,
                            name_unit = name_unit,
                            name_patient = _test.workOrder.id_patient == null ? "" : _test.workOrder.patient.name + " " + _test.workOrder.patient.paternal_surname + " " + _test.workOrder.patient.maternal_surname
                        });


                        id_profile_curve_price = null;
                        name = null;
                    }
                }
            }

            // The order of lines follows the query order of orders and their exams. An order with
            // no uninvoiced exams adds nothing, and the list can come back empty.
            return array;
        }

    }
}
