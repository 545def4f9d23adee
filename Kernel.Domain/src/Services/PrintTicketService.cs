/*
 * Builds the printable outputs for one work order: a receipt ticket listing each exam and profile
 * with its price, discount, tax and urgency charge, and a set of 25x55 mm specimen labels. Each
 * public method loads the order through the shared DbContextKernel and throws
 * KernelNotFoundException when no order matches the id. Each one then assembles view models from
 * exams, profiles, discounts, payments and specimens and returns the string produced by a
 * renderer: ICreatePdfUtility for tickets, IStickerService for labels. Configuration shapes the
 * output: Server:UrlHost switches price visibility, barcode format and ticket size; ConfigPrices
 * supplies the tax switch and rate; ConfigApp sets label grouping and the profiles that print
 * several labels. The WOUpdate variants leave out exams by cancelled status, and the ticket
 * variant works from stored discount percentages instead of stored amounts.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.PrintTicket;
using Kernel.Domain.DTO.Configuration.Sticker;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// All per-order figures live in method locals. The fields only hold the context, the
    /// configuration and the two renderers.
    /// </summary>
    public class PrintTicketService : IPrintTicketService
    {
        private readonly DbContextKernel _context;
        private readonly IConfiguration _config;
        /// <summary>
        /// Built inline rather than received through the constructor. Both ticket methods pass
        /// their finished PrintTicketViewModel to it, together with the configuration.
        /// </summary>
        private readonly ICreatePdfUtility _createPdfUtility = new ICreatePdfUtility();
        /// <summary>
        /// Turns the label list built by printStickers and printStickersWOUpdate into output from
        /// the 25x55 mm template.
        /// </summary>
        private readonly IStickerService _stickerService;
        private static IFromFileUtility fromFileUtility = new IFromFileUtility();

        /// <summary>
        /// Takes the data context, configuration and sticker renderer from the caller. The PDF
        /// utility is not among them.
        /// </summary>
        public PrintTicketService(DbContextKernel context, IConfiguration config, IStickerService stickerService)
        {
            _context = context;
            _config = config;
            _stickerService = stickerService;
        }

        /// <summary>
        /// Produces the receipt for one order using stored discount amounts, rounding prices and
        /// taxes to two decimals at each step. Standalone exams are priced first, then profiles,
        /// into ListTestTicket entries while running totals build up in the locals below. Payments
        /// then add method names and unpaid credit, and the host setting picks the PDF layout.
        /// Throws KernelNotFoundException when the order id has no match.
        /// </summary>
        public async Task<string> makeTicket(int id_work_order)
        {
            // ConfigPrices:iva only governs profile pricing here; exams use their own enable_tax
            // flag. Convert returns false and 0 for a missing key, so a missing rate yields zero
            // tax everywhere.
            var config_tax = Convert.ToBoolean(_config["ConfigPrices:iva"]);
            var value_tax = Convert.ToDouble(_config["ConfigPrices:value"]);
            var value_urgency = Convert.ToInt32(_config["ConfigPercentageUrgent:value_percentage"]);
            var service_host = _config["Server:UrlHost"];
            // Line entries, pending specimens before and after de-duplication, and payment method
            // names, all attached to the view model near the end.
            var listTestTicket = new List<ListTestTicket>();
            var listSpecimens = new List<ListPendingSpecimen>();
            var listPending = new List<ListPendingSpecimen>();
            var listPayMethods = new List<ListPayMethods>();
            var ticketPDF = "";
            // Precision passed to FormatTruncateNumber for every rounded price and tax amount.
            var takeNumberDecimals = 2;
            // Footer totals. Only the branch that shows prices adds to them.
            var subtotalW = 0.00;
            var totalUrgency = 0.00;
            var totalDiscountW = 0.00;
            var totalTaxW = 0.00;
            var totalCredit = 0.00;

            // Projects the order straight into PrintTicketViewModel inside the query, so only the
            // listed columns are read. The Include calls do not change what a Select projection
            // returns. FirstOrDefaultAsync yields null when no order has this id.
            var workOrder = await _context.WorkOrder
                .Include(x => x.User)
                .Include(x => x.branch)
                .ThenInclude(b => b.State)
                .Include(x => x.patient)
                .ThenInclude(x => x.Gender)
                .Include(x => x.WorkOrderExams)
                .Include(x => x.WorkOrderProfiles)
                .Where(x => x.id_work_order == id_work_order)
                .Select(x => new PrintTicketViewModel
                {
                    nim = x.nim,
                    password = x.password,
                    receptionist_name = x.User.name + " " + x.User.paternal_surname + " " + x.User.maternal_surname,
                    name_patient = x.patient.name,
                    p_surname = x.patient.paternal_surname,
                    m_surname = x.patient.maternal_surname,
                    email = x.patient.email,
                    phone = x.patient.phone,
                    birthday = x.patient.birthday.ToShortDateString(),
                    gender = x.patient.Gender.name,
                    date = x.created_at.ToString("dd/MM/yyyy hh:mm tt"),
                    type_admission = x.id_patient > 0 ? "PACIENTE" : "",
                    type_service = "Normal",
                    type_delivery = x.results_partial,
                    id_company = x.company.id_company,
                    name_company = x.company == null ? "" : x.company.code + " - " + x.company.name,
                    logo_branch = x.branch.logo,
                    code_branch = x.branch.code,
                    name_branch = x.branch.name,
                    address_branch = x.branch.address,
                    colony = x.branch.colony + ", " + x.branch.cp,
                    state_branch = x.branch.State.name,
                    phone_brach = x.branch.number_phone,
                    url_branch = x.branch.url,
                    whatsapp_branch = x.branch.whatsapp_phone == null ? "" : x.branch.whatsapp_phone,
                    send_email_patient = x.send_email,
                    send_results_doctor = x.send_doctor,
                    print_results = x.print_results,
                    observations = x.observations
                }).FirstOrDefaultAsync();

            if (workOrder != null)
            {
                // Takes the first doctor row linked to the order. An order without one prints an
                // empty doctor name.
                var doctorR = await _context.WorkOrderDoctors
                    .Include(x => x.Doctor)
                    .Where(x => x.id_work_order == id_work_order)
                    .FirstOrDefaultAsync();

                if (doctorR != null)
                {
                    workOrder.name_doctor = doctorR.Doctor.name;
                }
                else {
                    workOrder.name_doctor = "";
                }

                // Only exams that are not cancelled and belong to no profile. Exams inside
                // profiles are billed through their profile further down.
                var exams = await _context.WorkOrderExam
                .Include(x => x.exam)
                .ThenInclude(x => x.Specimen)
                .Include(x => x.Price)
                .Where(x => x.id_work_order == id_work_order && x.is_canceled == false && x.id_work_order_profile == null)
                .ToListAsync();

                // An empty result goes straight on to profiles; the count check only guards the
                // loop.
                if (exams.Count() > 0)
                {
                    foreach (var item in exams)
                    {
                        // List price and urgent surcharge of the exam. The surcharge is always
                        // recorded on the line and in totalUrgency, but is only added to price
                        // when is_urgent is set.
                        var price = (double)item.Price.price;
                        var urgency = (double)item.price_urgent;
                        var tax_iva = 0.00;
                        // Discounts are stored as absolute amounts per exam and summed; an exam
                        // with no discount rows gives 0.
                        var discount = await _context.WorkOrderDiscount
                            .Where(x => x.id_work_order_exam == item.id_work_order_exam)
                            .SumAsync(x => x.amount);

                        // The per-exam enable_tax flag, not the global setting, says the list
                        // price already includes tax. Example at a 16 rate: 116 / 1.16 = 100.00,
                        // an urgent 20 makes 120.00, a discount of 10 leaves 110, and tax is 110 ×
                        // 16 / 100 = 17.60.
                        if (item.enable_tax)
                        {
                            double CSF = 1 + (value_tax / 100);
                            price = price / CSF;
                            price = FormatTruncateNumber(price, takeNumberDecimals);
                            // The surcharge is added after the tax split, so it is treated as a
                            // net amount and is taxed.
                            if (item.is_urgent)
                            {
                                price = price + urgency;
                                price = FormatTruncateNumber(price, takeNumberDecimals);
                            }
                            tax_iva = ((price - (double)discount) * value_tax) / 100;
                            tax_iva = FormatTruncateNumber(tax_iva, takeNumberDecimals);
                        }
                        else
                        {
                            // Without enable_tax the list price is taken as net, and tax is still
                            // charged on top at the configured rate.
                            if (item.is_urgent)
                            {
                                price = price + urgency;
                                price = FormatTruncateNumber(price, takeNumberDecimals);
                            }
                            tax_iva = ((price - (double)discount) * value_tax) / 100;
                            tax_iva = FormatTruncateNumber(tax_iva, takeNumberDecimals);
                        }

                        // For the host compared here, the line is listed without its price and
                        // nothing is added to the running totals. The footer figures therefore
                        // leave these exams out.
                        if (service_host == "https://lab-one.example")
                        {
                            listTestTicket.Add(new ListTestTicket
                            {
                                id_exam = item.id_exam,
                                code = item.exam.code,
                                name = item.exam.name,
                                discount = (double)discount,
                                tax = tax_iva,
                                urgent_price = urgency,
                                delivery_time = item.exam.delivery_time == null ? "" : item.exam.delivery_time
                            });

                            // Exams whose specimen is not yet checked are listed as pending.
                            // Duplicates are removed after all lines are built.
                            if (item.check_specimen == false)
                            {
                                listSpecimens.Add(new ListPendingSpecimen
                                {
                                    id_specimen = item.exam.id_specimen,
                                    name_specimen = item.exam.Specimen.name
                                });
                            }
                        }
                        else
                        {
                            // The footer adds the rounded line figures, so it matches the sum of
                            // the printed lines.
                            subtotalW += price;
                            totalUrgency += urgency;
                            totalDiscountW += (double)discount;
                            totalTaxW += tax_iva;
                            listTestTicket.Add(new ListTestTicket
                            {
                                id_exam = item.id_exam,
                                code = item.exam.code,
                                name = item.exam.name,
                                price = price,
                                discount = (double)discount,
                                tax = tax_iva,
                                urgent_price = urgency,
                                delivery_time = item.exam.delivery_time == null ? "" : item.exam.delivery_time
                            });

                            if (item.check_specimen == false)
                            {
                                listSpecimens.Add(new ListPendingSpecimen
                                {
                                    id_specimen = item.exam.id_specimen,
                                    name_specimen = item.exam.Specimen.name
                                });
                            }
                        }

                    }
                }

                // Profiles that are not cancelled. Their member exams were kept out of the exam
                // loop above.
                var profiles = await _context.WorkOrderProfile
                .Include(x => x.profile)
                .Include(x => x.ProfilePrice)
                .Where(x => x.id_work_order == id_work_order && x.is_canceled == false)
                .ToListAsync();
                // As with exams, an empty list skips straight to payments.
                if (profiles.Count() > 0)
                {
                    foreach (var item in profiles)
                    {
                        string name_profile;
                        // Profile list price. For curve profiles it is replaced by the price
                        // stored in the first curve entry.
                        var price = (double)item.ProfilePrice.price;
                        var urgency = (double)item.price_urgent;
                        double taxIva = 0.00;
                        if (item.profile.is_curve)
                        {
                            // A curve profile's price is stored as JSON on its first non-cancelled
                            // member exam. If that exam has no curves text, or the array is empty,
                            // the ProfilePrice value stays.
                            var en_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_profile == item.id_work_order_profile && x.is_canceled == false).FirstOrDefaultAsync();
                            if (en_exam != null && !string.IsNullOrEmpty(en_exam.curves))
                            {
                                var _model = JsonConvert.DeserializeObject<List<CurveViewModel>>(en_exam.curves);
                                if (_model != null && _model.Count > 0)
                                {
                                    price = (double)_model[0].price;
                                }
                            }
                        }

                        // Profile discounts are summed the same way as exam discounts, keyed by
                        // the work-order profile.
                        var discount = await _context.WorkOrderDiscount
                        .Where(x => x.id_work_order_profile == item.id_work_order_profile)
                        .SumAsync(x => x.amount);
                        // Profiles follow the global ConfigPrices:iva switch; otherwise the
                        // arithmetic matches the exam branch. For example, 232 at a 16 rate gives
                        // 200.00 net.
                        if (config_tax)
                        {
                            double CSF = 1 + (value_tax / 100);
                            price = price / CSF;
                            price = FormatTruncateNumber(price, takeNumberDecimals);
                            if (item.is_urgent)
                            {
                                price = price + urgency;
                                price = FormatTruncateNumber(price, takeNumberDecimals);
                            }
                            taxIva = ((price - (double)discount) * value_tax) / 100;
                            taxIva = FormatTruncateNumber(taxIva, takeNumberDecimals);
                        }
                        else
                        {
                            if (item.is_urgent)
                            {
                                price = price + urgency;
                                price = FormatTruncateNumber(price, takeNumberDecimals);
                            }
                            taxIva = ((price - (double)discount) * value_tax) / 100;
                            taxIva = FormatTruncateNumber(taxIva, takeNumberDecimals);
                        }

                        // Member exams still waiting for their specimen, cancelled ones excluded.
                        // Only the branch that shows prices uses them, for the pending list and
                        // the curve name.
                        var test_profile = await _context.WorkOrderExam
                        .Include(x => x.exam)
                        .ThenInclude(x => x.Specimen)
                        .Where(x => x.id_work_order_profile == item.id_work_order_profile && x.check_specimen == false && x.is_canceled == false)
                        .ToListAsync();
                        var priceSpecimen = (double)item.ProfilePrice.price;
                        name_profile = item.profile.name;

                        // Same host split as for exams: no price, no totals, and no member
                        // specimens added to the pending list.
                        if (service_host == "https://lab-one.example")
                        {
                            listTestTicket.Add(new ListTestTicket
                            {
                                id_profile = item.id_profile,
                                code = item.profile.code,
                                name = name_profile,
                                discount = (double)discount,
                                tax = taxIva,
                                urgent_price = urgency,
                                delivery_time = null
                            });
                        }
                        else
                        {
                            subtotalW += price;
                            totalUrgency += urgency;
                            totalDiscountW += (double)discount;
                            totalTaxW += taxIva;
                            var priceSpecimen2 = (double)item.ProfilePrice.price;
                            name_profile = item.profile.name;
                            // For a curve profile, the display name gets a suffix built from
                            // number_sampling of the first curve entry. With several member exams,
                            // the last one that parses wins.
                            foreach (var test in test_profile)
                            {
                                if (item.profile.is_curve && test.curves != null)
                                {
                                    var _model = JsonConvert.DeserializeObject<List<CurvesViewModel>>(test.curves);
                                    if (_model != null && _model.Count > 0)
                                    {
                                        var price_curve = (double)_model[0].price;
                                        name_profile = item.profile.name + " - Curva de " + _model[0].number_sampling.ToString() + " tiempos";
                                    }
                                }
                                // Each unchecked member exam adds its specimen here, even when
                                // several exams share one specimen.
                                listSpecimens.Add(new ListPendingSpecimen
                                {
                                    id_specimen = test.exam.id_specimen,
                                    name_specimen = test.exam.Specimen.name
                                });
                            }
                            listTestTicket.Add(new ListTestTicket
                            {
                                id_profile = item.id_profile,
                                code = item.profile.code,
                                name = name_profile,
                                price = price,
                                discount = (double)discount,
                                tax = taxIva,
                                urgent_price = urgency,
                                delivery_time = null
                            });
                        }

                    }
                }
                // The line list is attached now. The totals are set further down, once the credit
                // is known.
                workOrder.test = listTestTicket;
                var payMethods = await _context.WorkOrderPayments
                .Include(x => x.PayMethod)
                .Where(x => x.id_work_order == id_work_order)
                .ToListAsync();

                // Walks every payment of the order, whatever its method.
                foreach (var item in payMethods)
                {
                    // A payment adds to the outstanding credit only when its method name is
                    // exactly CREDITO and it is not fully paid. Every payment, including repeats
                    // of the same method, adds a name to the list.
                    if (item.PayMethod.name == "CREDITO" && item.fully_paid == false)
                    {
                        totalCredit += (double)item.amount;
                    }
                    listPayMethods.Add(new ListPayMethods
                    {
                        name_paymethods = item.PayMethod.name
                    });
                }
                workOrder.payMethods = listPayMethods;
                // Keeps the first entry for each specimen id, in the order exams and then profiles
                // were processed. The lookup is linear, so the loop grows quadratically with the
                // number of entries.
                foreach (var specimens in listSpecimens)
                {
                    if (listPending.Find(x => x.id_specimen == specimens.id_specimen) == null)
                    {
                        listPending.Add(specimens);
                    }
                }
                // Footer totals are copied from the running sums. On the host where lines omit
                // prices, subtotal, urgency, discount and tax stay 0, while totalCredit is still
                // filled.
                workOrder.pendingSpecimens = listPending;
                workOrder.subtotal = subtotalW;
                workOrder.urgency = totalUrgency;
                workOrder.discount = totalDiscountW;
                workOrder.totalTax = totalTaxW;
                workOrder.totalCredit = totalCredit;
                // The host compared here gets the 58 mm layout, built synchronously. Every other
                // host goes through the asynchronous CreateTicket.
                if (service_host == "https://lab-two.example")
                {
                    ticketPDF = this._createPdfUtility.MakeTicket58mm(workOrder, _config);
                }
                else
                {
                    ticketPDF = await this._createPdfUtility.CreateTicket(workOrder, _config);
                }
            }
            else
            {
                // Raised only when the order id matched no row.
                throw new KernelNotFoundException("Ocurrio un error con la orden de compra");
            }
            return ticketPDF;
        }

        /// <summary>
        /// Builds the label set for an order. Profiles listed in
        /// ConfigApp:multiple_stickers_profiles come first, with several labels per specimen. The
        /// remaining exams then get one label per group, with grouping set by
        /// ConfigApp:type_agrupation. When ids_exams is given, it narrows only the grouped exams,
        /// not the multi-label profiles. is_pos adds one extra request label on a single host.
        /// </summary>
        public async Task<string> printStickers(int id_work_order, List<int> ids_exams = null, bool is_pos = false)
        {
            // Server:UrlHost must be present, because calling ToString on a missing value throws
            // before any query runs.
            var serverUlr = _config["Server:UrlHost"].ToString();
            // int.Parse throws when ConfigNim:no_caracteres is missing or is not an integer.
            var lenght_NIM_char = int.Parse(_config["ConfigNim:no_caracteres"]);

            var workOrder = await _context.WorkOrder
               .Include(x => x.patient)
               .ThenInclude(x => x.Gender)
               .Include(x => x.branch)
               .Where(x => x.id_work_order == id_work_order)
               .FirstOrDefaultAsync();

            if (workOrder == null)
            {
                throw new KernelNotFoundException("No se encontro la orden de trabajo seleccionada");
            }

            List<ProfileSticker>? profiles_multiples_stickers = new List<ProfileSticker>();
            // A malformed JSON setting is caught and treated as no multi-label profiles, so labels
            // still print in grouped form only.
            try
            {
                if (!string.IsNullOrEmpty(_config["ConfigApp:multiple_stickers_profiles"]))
                {
                    profiles_multiples_stickers = JsonConvert.DeserializeObject<List<ProfileSticker>>(_config["ConfigApp:multiple_stickers_profiles"]);
                }
            }
            catch (Exception e)
            {
                profiles_multiples_stickers = new List<ProfileSticker>();
            }

            // Ids of the profiles that print their own labels. Their exams are kept out of the
            // grouped query below so they are not labelled again in that pass.
            var ids_profiles_multiples_stickers = profiles_multiples_stickers.Select(x => x.id_profile).ToList();

            // The query is only composed here and runs at ToListAsync, after the optional id
            // filter is added. Exams that belong to no profile, or to a profile not in the
            // multi-label list, qualify.
            var exams = _context.WorkOrderExam
                .Include(x => x.exam)
                .ThenInclude(x => x.Specimen)
                .Include(x => x.exam)
                .ThenInclude(x => x.Section)
                .Include(x => x.workOrderProfile)
                .ThenInclude(x => x.profile)
                .Where(x => x.id_work_order == id_work_order &&
                       (x.workOrderProfile == null || (x.workOrderProfile != null && !ids_profiles_multiples_stickers.Contains(x.workOrderProfile.id_profile))));
            // A null list means all qualifying exams. An empty list matches none, which leaves
            // only the multi-label profile labels.
            if (ids_exams != null)
            {
                exams = exams.Where(x => ids_exams.Contains(x.id_exam));
            }
            var exam_list = await exams.ToListAsync();

            // Any value other than sections, including a missing setting, selects per-specimen
            // grouping.
            var type_agrupation = _config["ConfigApp:type_agrupation"];
            List<GroupSection> arreglo_secciones = new();
            List<GroupSpecimen> arreglo_specimens = new();

            // In sections mode exams are bucketed by section and then by specimen, giving one
            // label per section and specimen pair. For example, two exams on the same specimen but
            // in different sections give two labels.
            if (type_agrupation == "sections")
            {
                foreach (var item in exam_list)
                {
                    var id_seccion = item.exam.id_section;
                    var exam = item.exam;
                    var seccionArregloActual = arreglo_secciones.Where(x => x.id_section == id_seccion).FirstOrDefault();
                    if (seccionArregloActual != null)
                    {
                        var grupo = seccionArregloActual.grupos;

                        // The dictionary is changed in place, and reassigning grupos stores the
                        // same reference back.
                        if (grupo.ContainsKey(exam.id_specimen))
                        {
                            grupo[exam.id_specimen].Add(item);
                            seccionArregloActual.grupos = grupo;
                        }
                        else
                        {
                            grupo.Add(exam.id_specimen, new List<WorkOrderExam>() { item });
                            seccionArregloActual.grupos = grupo;
                        }
                    }
                    else
                    {
                        // The first exam of a new section opens its bucket, keyed by that exam's
                        // specimen.
                        var nuevaSeccion = new Dictionary<int, List<WorkOrderExam>>();
                        var specimenII = new List<WorkOrderExam>();
                        specimenII.Add(item);
                        nuevaSeccion.Add(exam.id_specimen, specimenII);
                        var dynamicObject2 = new GroupSection
                        {
                            id_section = id_seccion,
                            grupos = nuevaSeccion
                        };
                        arreglo_secciones.Add(dynamicObject2);
                    }
                }

            }
            else
            {
                foreach (var item in exam_list)
                {
                    var id_specimen = item.exam.id_specimen;
                    var exam = item.exam;
                    var seccionArregloActual = arreglo_specimens.Where(x => x.id_specimen == id_specimen).FirstOrDefault();
                    if (seccionArregloActual != null)
                    {
                        seccionArregloActual.datos.Add(item);
                    }
                    else
                    {
                        var specimenII = new List<WorkOrderExam>();
                        specimenII.Add(item);
                        var nuevaSeccion = new GroupSpecimen
                        {
                            id_specimen = id_specimen,
                            datos = specimenII
                        };
                        arreglo_specimens.Add(nuevaSeccion);
                    }

                }
            }



            // One group per specimen across all sections. The non-sections branch builds its
            // labels from these groups.
            var examsGroups = exam_list.GroupBy(x => x.exam.id_specimen).Select(x => new ExamGroups
            {
                id_specimen = x.Key,
                workOrderExams = x.ToList()
            }).ToList();



            var codigos = new List<Sticker25X55InfoViewModel>();
            var id_exams_profiles = new List<int>();
            var num_sticker = 0;
            // For each configured profile, each distinct specimen among its exams in this order
            // gets num_stickers labels, numbered as pages.
            foreach (var profile in profiles_multiples_stickers)
            {
                // Exams of this order that belong to the configured profile. No cancellation
                // filter is applied here.
                var exams_profile = await _context.WorkOrderExam
                .Include(x => x.workOrderProfile)
                .ThenInclude(x => x.profile)
                .Include(x => x.exam)
                .ThenInclude(x => x.Section)
                .Where(x => x.id_work_order == id_work_order && x.workOrderProfile.id_profile == profile.id_profile)
                .ToListAsync();

                // The label prefix is read from this row, so each configured id has to exist in
                // Profiles.
                var profile_db = await _context.Profiles.Where(p => p.id_profile == profile.id_profile).FirstOrDefaultAsync();

                // Distinct specimen ids, in first-seen order. Each one yields its own run of
                // labels.
                var specimens_exams = exams_profile.Select(e => e.exam.id_specimen).Distinct().ToList();
                foreach (var id_specimen in specimens_exams)
                {
                    var specimen = await _context.Specimens.Where(s => s.id_specimen == id_specimen).FirstOrDefaultAsync();
                    for (int i = 0; i < profile.num_stickers; i++)
                    {
                        // Transport is looked up from the first exam of this specimen, so every
                        // repetition of the inner loop gets the same result.
                        var id_exam = exams_profile.Where(e => e.exam.id_specimen == id_specimen).Select(e => e.id_exam).FirstOrDefault();
                        var exam_transport = await _context.SamplingExams.Include(x => x.SamplingItem).Where(x => x.id_exam == id_exam && x.id_sampling_item != null).FirstOrDefaultAsync();

                        // The exam label starts with the profile abbreviation and a dash, followed
                        // by exam abbreviations joined by commas. It stops at the first
                        // abbreviation that would push the length past 33; commas are not counted
                        // in that check. For example, PQ- with GLU and UREA gives PQ-GLU,UREA.
                        var barcode = profile_db.abbreviation + "-";
                        var abbreviations = exams_profile.Where(e => e.exam.id_specimen == id_specimen).Select(e => e.exam.abbreviation).ToList();
                        int j = 0;
                        foreach (var abbreviation in abbreviations)
                        {
                            if (barcode.Length + abbreviation.Length > 33)
                            {
                                break;
                            }
                            if (j > 0)
                            {
                                barcode += ",";
                            }
                            barcode += abbreviation;
                            j++;
                        }

                        // The specimen code is appended except on the host compared below.
                        // payload.nim keeps the bare number, while codebar carries the extended
                        // one.
                        var nim = workOrder.nim;
                        var payload = new Sticker25X55InfoViewModel();
                        payload.name = workOrder.patient.paternal_surname + " " + workOrder.patient.maternal_surname + " " + workOrder.patient.name;
                        payload.date = DateTime.Now.ToString("dd/MM/yyyy");

                        if (serverUlr != "https://lab-three.example")
                        {
                            nim += (specimen == null ? "" : specimen.code_specimen);
                        }

                        payload.nim = workOrder.nim;
                        // Branch code, a dash, then at most the first 10 characters of the branch
                        // name.
                        payload.branch_name = workOrder.branch.code + "-" + (workOrder.branch.name.Length > 10 ? workOrder.branch.name.Substring(0, 10) : workOrder.branch.name);
                        payload.gender = workOrder.patient.Gender.name;
                        // Age in whole years: elapsed days divided by 365, truncated. For example,
                        // 3,660 days gives 10.03, printed as 10.
                        payload.age = Math.Truncate((DateTime.Now - workOrder.patient.birthday).TotalDays / 365).ToString();
                        payload.birthday = workOrder.patient.birthday.ToString("yyyy/MM/dd");
                        payload.codebar = nim;
                        // Specimen name, followed by a slash and the sampling item abbreviation
                        // when the exam has a sampling entry. Either part may be empty.
                        payload.transport = (specimen == null ? "" : specimen.name) + (exam_transport == null ? "" : " / " + exam_transport.SamplingItem.abbreviation);
                        payload.exam_name = barcode;
                        // Distinct section abbreviations of this profile's exams on this specimen.
                        payload.section_name = String.Join(", ", exams_profile.Where(e => e.exam.id_specimen == id_specimen).Select(e => e.exam.Section.abbreviation).Distinct().ToList());
                        // Page text counts from 1, so the second of three labels reads 2 de 3.
                        payload.page = $"{(i + 1)} de {profile.num_stickers}"; ;
                        codigos.Add(payload);
                    }
                }
            }



            // Grouped pass: one label per section-and-specimen bucket in sections mode, or per
            // specimen group otherwise.
            if (type_agrupation == "sections")
            {
                foreach (var grupos in arreglo_secciones)
                {
                    var id_sc = grupos.id_section;
                    foreach (var grupo in grupos.grupos)
                    {
                        // Transport comes from the first exam in the bucket. Every bucket is
                        // created holding one exam, so it is never empty here.
                        var exam_transport = await _context.SamplingExams.Include(x => x.SamplingItem).Where(x => x.id_exam == grupo.Value.FirstOrDefault().id_exam && x.id_sampling_item != null).FirstOrDefaultAsync();
                        // When the bucket holds profile exams, the label is the profile
                        // abbreviations, a dash, then the exam abbreviations that fit in 33
                        // characters. Otherwise it is all exam abbreviations joined by a comma and
                        // a space.
                        var exams_profile = grupo.Value.Where(x => x.id_work_order_profile is not null).Select(x => x.workOrderProfile.profile.abbreviation).Distinct().ToList();
                        var nombres = String.Join(", ", grupo.Value.Select(x => x.exam.abbreviation).Distinct().ToList());
                        if (exams_profile.Count > 0)
                        {
                            nombres = String.Join(", ", exams_profile) + "-";
                            var profiles_name = grupo.Value.Select(x => x.exam.abbreviation).Distinct().ToList();
                            int i = 0;
                            foreach (var profile_name in profiles_name)
                            {
                                // In this branch an abbreviation that does not fit is skipped, and
                                // shorter ones later in the list can still be added. i advances
                                // for every item, so a comma precedes each appended abbreviation
                                // except the first one in the list.
                                if (nombres.Length + profile_name.Length <= 33)
                                {
                                    if (i > 0)
                                    {
                                        nombres += ",";
                                    }
                                    nombres += profile_name;
                                }
                                i++;
                            }

                        }
                        // The codebar defaults to the nim with the specimen code appended, except
                        // on the host compared below.
                        var barcode = workOrder.nim;
                        // Looked up for each bucket. If no specimen is found, the code and the
                        // transport name are left empty.
                        var specimen = await _context.Specimens.Where(x => x.id_specimen == grupo.Key).FirstOrDefaultAsync();
                        if (serverUlr != "https://lab-three.example")
                        {
                            barcode += (specimen == null ? "" : specimen.code_specimen);
                        }

                        var payload = new Sticker25X55InfoViewModel();
                        payload.name = workOrder.patient.paternal_surname + " " + workOrder.patient.maternal_surname + " " + workOrder.patient.name;
                        payload.date = DateTime.Now.ToString("dd/MM/yyyy");
                        // For the host compared here and a section id of 0, the codebar is rebuilt
                        // from four parts. These are the last two characters of the branch code,
                        // month and day as MMdd, the last three characters of the nim, and a fixed
                        // 5. For example, code ending 07, on 3 March, with a nim ending 412 gives
                        // 0703034125. A branch code shorter than 2 or a nim shorter than 3 makes
                        // Substring throw.
                        if (serverUlr == "https://lab-one.example" && id_sc == 0)
                        {
                            DateTime fecha_actual = DateTime.Now;
                            string branch_code_end = workOrder.branch.code.Substring(workOrder.branch.code.Length - 2);
                            string fecha_current = fecha_actual.ToString("MMdd");
                            string nim2 = workOrder.nim.Substring(workOrder.nim.Length - 3);
                            var categoria = 5;
                            string barcode2 = branch_code_end + fecha_current + nim2 + categoria.ToString();
                            payload.codebar = barcode2;
                        }
                        else
                        {
                            payload.codebar = barcode;
                        }
                        payload.nim = workOrder.nim;
                        payload.branch_name = workOrder.branch.code + "-" + (workOrder.branch.name.Length > 10 ? workOrder.branch.name.Substring(0, 10) : workOrder.branch.name);
                        payload.gender = workOrder.patient.Gender.name;
                        payload.age = Math.Truncate((DateTime.Now - workOrder.patient.birthday).TotalDays / 365).ToString();
                        payload.birthday = workOrder.patient.birthday.ToString("yyyy/MM/dd");
                        payload.transport = (specimen == null ? "" : specimen.name) + (exam_transport == null ? "" : " / " + exam_transport.SamplingItem.abbreviation);
                        payload.exam_name = nombres;
                        // Section names come only from exams outside any profile, so a bucket
                        // holding only profile exams gets an empty section line.
                        payload.section_name = String.Join(", ", grupo.Value.Where(x => !x.id_work_order_profile.HasValue).Select(x => x.exam.Section.abbreviation).Distinct().ToList());
                        codigos.Add(payload);

                    }
                }
            }
            else
            {
                // Specimen mode: one label per specimen group. The exam label is built as in the
                // sections branch, but stops at the first abbreviation that does not fit.
                foreach (var group in examsGroups)
                {

                    var exam_transport = await _context.SamplingExams.Include(x => x.SamplingItem).Where(x => x.id_exam == group.workOrderExams.FirstOrDefault().id_exam && x.id_sampling_item != null).FirstOrDefaultAsync();

                    var specimen2 = await _context.Specimens.Where(x => x.id_specimen == group.id_specimen).FirstOrDefaultAsync();
                    var barcode = workOrder.nim;
                    if (serverUlr != "https://lab-three.example")
                    {
                        barcode += (specimen2 == null ? "" : specimen2.code_specimen);
                    }
                    var payload = new Sticker25X55InfoViewModel();
                    var exams_profile = group.workOrderExams.Where(x => x.id_work_order_profile is not null).Select(x => x.workOrderProfile.profile.abbreviation).Distinct().ToList();
                    var nombres = String.Join(", ", group.workOrderExams.Select(x => x.exam.abbreviation).Distinct().ToList());
                    if (exams_profile.Count > 0)
                    {
                        nombres = String.Join(", ", exams_profile) + "-";
                        var profiles_name = group.workOrderExams.Select(x => x.exam.abbreviation).Distinct().ToList();
                        int i = 0;
                        foreach (var profile_name in profiles_name)
                        {
                            if (nombres.Length + profile_name.Length > 33)
                            {
                                break;
                            }
                            if (i > 0)
                            {
                                nombres += ",";
                            }
                            nombres += profile_name;
                            i++;
                        }
                    }

                    payload.name = workOrder.patient.paternal_surname + " " + workOrder.patient.maternal_surname + " " + workOrder.patient.name;
                    payload.date = DateTime.Now.ToString("dd/MM/yyyy");
                    payload.nim = workOrder.nim;

                    payload.codebar = barcode;
                    payload.branch_name = workOrder.branch.code + "-" + (workOrder.branch.name.Length > 10 ? workOrder.branch.name.Substring(0, 10) : workOrder.branch.name);
                    payload.gender = workOrder.patient.Gender.name;
                    payload.age = Math.Truncate((DateTime.Now - workOrder.patient.birthday).TotalDays / 365).ToString();
                    payload.birthday = workOrder.patient.birthday.ToString("yyyy/MM/dd");
                    payload.transport = (specimen2 == null ? "" : specimen2.name) + (exam_transport == null ? "" : " / " + exam_transport.SamplingItem.abbreviation);
                    payload.exam_name = nombres;
                    // Here every exam in the group contributes its section abbreviation, profile
                    // members included.
                    payload.section_name = String.Join(", ", group.workOrderExams.Select(x => x.exam.Section.abbreviation).Distinct().ToList());
                    var exams_profiles = group.workOrderExams.Where(x => x.check_specimen == true).ToList();
                    codigos.Add(payload);




                }
            }

            // At least one label must exist, because the extra label copies name, nim, codebar and
            // patient data from the first. It carries a fixed request text and leaves the section
            // and transport empty.
            if ((serverUlr == "https://lab-one.example" && codigos.Count > 0) && is_pos)
            {
                codigos.Add(new Sticker25X55InfoViewModel
                {
                    name = codigos[0].name,
                    date = codigos[0].date,
                    nim = codigos[0].nim,
                    codebar = codigos[0].codebar,
                    branch_name = codigos[0].branch_name,
                    gender = codigos[0].gender,
                    age = codigos[0].age,
                    exam_name = "Solicitud SIHO",
                    birthday = codigos[0].birthday,
                    section_name = "",
                    transport = ""
                });
            }


            // Returns whatever the sticker service renders from the label list and the template
            // name.
            var ticket = _stickerService.makeSticker25mmX55mm(codigos, "Label_Template.html");

            return ticket;
        }

        /// <summary>
        /// Rebuilds labels for every non-cancelled exam of an order in a single grouped pass. It
        /// has none of printStickers' multi-label profiles, id filter or POS label. Cancellation is
        /// judged by id_estatus_exam, and exam labels list standalone exams and then profile
        /// abbreviations, with no length limit.
        /// </summary>
        public async Task<string> printStickersWOUpdate(int id_work_order)
        {
            var workOrder = await _context.WorkOrder
              .Include(x => x.patient)
              .ThenInclude(x => x.Gender)
              .Include(x => x.branch)
              .Where(x => x.id_work_order == id_work_order)
              .FirstOrDefaultAsync();

            if (workOrder == null)
            {
                throw new KernelNotFoundException("No se encontro la orden de trabajo seleccionada");
            }

            // Also loads SpecimenProvenance. Exams with the cancelado status are left out.
            var exams = await _context.WorkOrderExam
               .Include(x => x.exam)
               .ThenInclude(x => x.Specimen)
               .Include(x => x.exam)
               .ThenInclude(x => x.Section)
               .Include(x => x.workOrderProfile)
               .ThenInclude(x => x.profile)
               .Include(x => x.exam)
               .ThenInclude(x => x.SpecimenProvenance)
               .Where(x => x.id_work_order == id_work_order && x.id_estatus_exam != (int)EnumStatusExams.cancelado)
               .ToListAsync();

            if (exams == null)
            {
                throw new KernelNotFoundException("No se han agregado examenes a la orden.");
            }
            var type_agrupation = _config["ConfigApp:type_agrupation"];
            List<GroupSection> arreglo_secciones = new();
            List<GroupSpecimen> arreglo_specimens = new();

            // Same section-then-specimen bucketing as in printStickers.
            if (type_agrupation == "sections")
            {
                foreach (var item in exams)
                {
                    var id_seccion = item.exam.id_section;
                    var exam = item.exam;
                    var seccionArregloActual = arreglo_secciones.Where(x => x.id_section == id_seccion).FirstOrDefault();
                    if (seccionArregloActual != null)
                    {
                        var grupo = seccionArregloActual.grupos;

                        if (grupo.ContainsKey(exam.id_specimen))
                        {
                            grupo[exam.id_specimen].Add(item);
                            seccionArregloActual.grupos = grupo;
                        }
                        else
                        {
                            grupo.Add(exam.id_specimen, new List<WorkOrderExam>() { item });
                            seccionArregloActual.grupos = grupo;
                        }
                    }
                    else
                    {
                        var nuevaSeccion = new Dictionary<int, List<WorkOrderExam>>();
                        var specimenII = new List<WorkOrderExam>();
                        specimenII.Add(item);
                        nuevaSeccion.Add(exam.id_specimen, specimenII);
                        var dynamicObject2 = new GroupSection
                        {
                            id_section = id_seccion,
                            grupos = nuevaSeccion
                        };
                        arreglo_secciones.Add(dynamicObject2);
                    }
                }

            }



            // Per-specimen groups, used when the grouping setting is not sections.
            var examsGroups = exams.GroupBy(x => x.exam.id_specimen).Select(x => new ExamGroups
            {
                id_specimen = x.Key,
                workOrderExams = x.ToList()
            }).ToList();

            var codigos = new List<Sticker25X55InfoViewModel>();
            var id_exams_profiles = new List<int>();

            if (type_agrupation == "sections")
            {
                foreach (var grupos in arreglo_secciones)
                {

                    foreach (var grupo in grupos.grupos)
                    {
                        var exam_transport = await _context.SamplingExams.Include(x => x.SamplingItem).Where(x => x.id_exam == grupo.Value.FirstOrDefault().id_exam && x.id_sampling_item != null).FirstOrDefaultAsync();

                        var exams_profile = grupo.Value.Where(x => x.id_work_order_profile is not null).Select(x => x.workOrderProfile.profile.abbreviation).Distinct().ToList();
                        // Standalone exam abbreviations come first, then profile abbreviations
                        // after a comma. For example, GLU and UREA plus profile PQ gives GLU,
                        // UREA,PQ; with no standalone exams only the profiles appear.
                        var nombres = String.Join(", ", grupo.Value.Where(x => !x.id_work_order_profile.HasValue).Select(x => x.exam.abbreviation).Distinct().ToList());
                        if (exams_profile.Count > 0)
                        {
                            if (nombres.Trim().Length > 0)
                            {
                                nombres = nombres + "," + string.Join(", ", exams_profile);
                            }
                            else
                            {
                                nombres = String.Join(", ", exams_profile);
                            }
                        }
                        // In sections mode the codebar is the bare nim, with no specimen code.
                        var barcode = workOrder.nim;

                        var payload = new Sticker25X55InfoViewModel();
                        payload.name = workOrder.patient.paternal_surname + " " + workOrder.patient.maternal_surname + " " + workOrder.patient.name;
                        payload.date = DateTime.Now.ToString("dd/MM/yyyy");
                        payload.nim = workOrder.nim;
                        payload.codebar = barcode;
                        payload.branch_name = workOrder.branch.code + "-" + (workOrder.branch.name.Length > 10 ? workOrder.branch.name.Substring(0, 10) : workOrder.branch.name);
                        payload.gender = workOrder.patient.Gender.name;
                        payload.age = Math.Truncate((DateTime.Now - workOrder.patient.birthday).TotalDays / 365).ToString();
                        payload.birthday = workOrder.patient.birthday.ToString("yyyy/MM/dd");
                        var specimen = await _context.Specimens.Where(x => x.id_specimen == grupo.Key).FirstOrDefaultAsync();
                        // The transport line uses the specimen abbreviation here, not its name.
                        payload.transport = (specimen == null ? "" : specimen.abbreviation) + (exam_transport == null ? "" : " / " + exam_transport.SamplingItem.abbreviation);
                        payload.exam_name = nombres;
                        payload.section_name = String.Join(", ", grupo.Value.Where(x => !x.id_work_order_profile.HasValue).Select(x => x.exam.Section.abbreviation).Distinct().ToList());
                        codigos.Add(payload);
                    }
                }
            }
            else
            {
                foreach (var group in examsGroups)
                {

                    var exam_transport = await _context.SamplingExams.Include(x => x.SamplingItem).Where(x => x.id_exam == group.workOrderExams.FirstOrDefault().id_exam && x.id_sampling_item != null).FirstOrDefaultAsync();

                    var specimen = await _context.Specimens.Where(x => x.id_specimen == group.id_specimen).FirstOrDefaultAsync();
                    // In specimen mode the specimen code is appended whatever the host.
                    var _nim = workOrder.nim + (specimen == null ? "" : specimen.code_specimen);
                    var payload = new Sticker25X55InfoViewModel();
                    var exams_profile = group.workOrderExams.Where(x => x.id_work_order_profile is not null).Select(x => x.workOrderProfile.profile.abbreviation).Distinct().ToList();
                    var nombres = String.Join(", ", group.workOrderExams.Where(x => !x.id_work_order_profile.HasValue).Select(x => x.exam.abbreviation).Distinct().ToList());
                    if (exams_profile.Count > 0)
                    {
                        if (nombres.Trim().Length > 0)
                        {
                            nombres = nombres + "," + string.Join(", ", exams_profile);
                        }
                        else
                        {
                            nombres = String.Join(", ", exams_profile);
                        }
                    }

                    payload.name = workOrder.patient.paternal_surname + " " + workOrder.patient.maternal_surname + " " + workOrder.patient.name;
                    payload.date = DateTime.Now.ToString("dd/MM/yyyy");
                    payload.nim = workOrder.nim;
                    payload.codebar = _nim;
                    payload.branch_name = workOrder.branch.code + "-" + (workOrder.branch.name.Length > 10 ? workOrder.branch.name.Substring(0, 10) : workOrder.branch.name);
                    payload.gender = workOrder.patient.Gender.name;
                    payload.age = Math.Truncate((DateTime.Now - workOrder.patient.birthday).TotalDays / 365).ToString();
                    payload.birthday = workOrder.patient.birthday.ToString("yyyy/MM/dd");
                    payload.transport = (specimen == null ? "" : specimen.name) + (exam_transport == null ? "" : " / " + exam_transport.SamplingItem.abbreviation);
                    payload.exam_name = nombres;
                    // Section names include every exam of the group, profile members too.
                    payload.section_name = String.Join(", ", group.workOrderExams.Select(x => x.exam.Section.abbreviation).Distinct().ToList());
                    var exams_profiles = group.workOrderExams.Where(x => x.check_specimen == true).ToList();
                    codigos.Add(payload);

                }
            }

            // Same renderer and template as printStickers.
            var ticket = _stickerService.makeSticker25mmX55mm(codigos, "Label_Template.html");

            return ticket;
        }

        /**
         * Funcion para reducir el numero de decimales
         */
        private double FormatTruncateNumber(double quantity, Int32 nDecimals)
        {
            // This rounds rather than truncates: the value is scaled by 10^nDecimals, passed to
            // Math.Round (ties go to the even integer), then scaled back. For example, 100 / 1.16
            // = 86.2068… becomes 8620.68…, then 8621, then 86.21. The scale factor is an int, so
            // nDecimals must stay below 10.
            Int32 IntQuantity = (int)Math.Pow(10, nDecimals);
            return (Math.Round(
                (quantity * IntQuantity)
                ) / IntQuantity);
        }

        // Create ticket prepass
        public async Task<string> makeTicketWOUpdate(int id_work_order)
        {
            // Builds the same ticket view model as makeTicket, with several differences. Discounts
            // come from stored percentages, prices are not rounded, and the global
            // ConfigPrices:iva switch applies to exams and profiles alike. Footer totals are
            // summed from the finished lines. Every line carries its price on every host, and
            // totalCredit is not set.
            var config_tax = Convert.ToBoolean(_config["ConfigPrices:iva"]);
            var value_tax = Convert.ToDouble(_config["ConfigPrices:value"]);
            var value_urgency = Convert.ToInt32(_config["ConfigPercentageUrgent:value_percentage"]);
            var service_host = _config["Server:UrlHost"];
            var listTestTicket = new List<ListTestTicket>();
            var listSpecimens = new List<ListPendingSpecimen>();
            var listPending = new List<ListPendingSpecimen>();
            var ticketPDF = "";

            var workOrder = await _context.WorkOrder
                .Include(x => x.User)
                .Include(x => x.branch)
                .ThenInclude(b => b.State)
                .Include(x => x.patient)
                .ThenInclude(x => x.Gender)
                .Include(x => x.WorkOrderExams)
                .Include(x => x.WorkOrderProfiles)
                .Where(x => x.id_work_order == id_work_order)
                .Select(x => new PrintTicketViewModel
                {
                    nim = x.nim,
                    password = x.password,
                    receptionist_name = x.User.name + " " + x.User.paternal_surname + " " + x.User.maternal_surname,
                    name_patient = x.patient.name,
                    p_surname = x.patient.paternal_surname,
                    m_surname = x.patient.maternal_surname,
                    email = x.patient.email,
                    phone = x.patient.phone,
                    birthday = x.patient.birthday.ToShortDateString(),
                    gender = x.patient.Gender.name,
                    date = x.created_at.ToString("dd/MM/yyyy hh:mm tt"),
                    type_admission = x.id_patient > 0 ? "PACIENTE" : "",
                    type_service = "Normal",
                    type_delivery = x.results_partial,
                    id_company = x.company.id_company,
                    name_company = x.company == null ? "" : x.company.code + " - " + x.company.name,
                    logo_branch = x.branch.logo,
                    code_branch = x.branch.code,
                    name_branch = x.branch.name,
                    address_branch = x.branch.address,
                    colony = x.branch.colony + ", " + x.branch.cp,
                    state_branch = x.branch.State.name,
                    phone_brach = x.branch.number_phone,
                    url_branch = x.branch.url,
                    whatsapp_branch = x.branch.whatsapp_phone == null ? "" : x.branch.whatsapp_phone,
                    send_email_patient = x.send_email,
                    send_results_doctor = x.send_doctor,
                    print_results = x.print_results,
                    observations = x.observations
                }).FirstOrDefaultAsync();

            if (workOrder != null)
            {
                var doctorR = await _context.WorkOrderDoctors
                    .Include(x => x.Doctor)
                    .Where(x => x.id_work_order == id_work_order)
                    .FirstOrDefaultAsync();

                if (doctorR != null)
                {
                    workOrder.name_doctor = doctorR.Doctor.name;
                }
                else {
                    workOrder.name_doctor = "";
                }

                // Standalone exams whose status is not cancelado.
                var exams = await _context.WorkOrderExam
                .Include(x => x.exam)
                .ThenInclude(x => x.Specimen)
                .Include(x => x.Price)
                .Where(x => x.id_work_order == id_work_order && x.id_estatus_exam != (int)EnumStatusExams.cancelado && x.id_work_order_profile == null)
                .ToListAsync();

                if (exams.Count() > 0)
                {
                    foreach (var item in exams)
                    {
                        // Per-line accumulators start at zero for each exam, so each entry holds
                        // only its own amounts.
                        var subtotal = 0.00;
                        var totalUrgency = 0.00;
                        var totalDiscount = 0.00;
                        var taxIva = 0.00;
                        // Discount percentages for the exam are summed with a synchronous query.
                        // For example, 5 and 10 give 15 percent.
                        var discountP = _context.WorkOrderDiscount
                        .Where(x => x.id_work_order_exam == item.id_work_order_exam)
                        .Sum(x => x.percentage);
                        // With tax on, 116 at a 16 rate gives a price of 100, a 10 percent
                        // discount of 10, and tax of (100 − 10) × 16 / 100 = 14.4. For exams the
                        // urgent surcharge only goes to urgent_price, not into the price or the
                        // tax base.
                        if (config_tax)
                        {
                            var price = 0.00;
                            var discount = 0.00;
                            double CSF = 1 + (value_tax / 100);
                            price = (double)item.Price.price / CSF;
                            if (item.is_urgent)
                            {
                                totalUrgency += (double)item.price_urgent;
                            }
                            if (discountP > 0)
                            {
                                discount = price * (discountP / 100);
                            }
                            var tax_iva = (price - discount) * value_tax / 100;

                            subtotal += price;
                            totalDiscount += discount;
                            taxIva += tax_iva;

                        }
                        else
                        {
                            var price = 0.00;
                            var discount = 0.00;
                            // The list price is taken as net, and tax is still added at the
                            // configured rate.
                            price = (double)item.Price.price;
                            if (item.is_urgent)
                            {
                                totalUrgency += (double)item.price_urgent;
                            }
                            if (discountP > 0)
                            {
                                discount = price * (discountP / 100);
                            }
                            var tax_iva = (price - discount) * value_tax / 100;

                            subtotal += price;
                            totalDiscount += discount;
                            taxIva += tax_iva;
                        }
                        listTestTicket.Add(new ListTestTicket
                        {
                            id_exam = item.id_exam,
                            code = item.exam.code,
                            name = item.exam.name,
                            price = subtotal,
                            discount = totalDiscount,
                            tax = taxIva,
                            urgent_price = totalUrgency,
                            delivery_time = item.exam.delivery_time == null ? "" : item.exam.delivery_time
                        });

                        if (item.check_specimen == false)
                        {
                            listSpecimens.Add(new ListPendingSpecimen
                            {
                                id_specimen = item.exam.id_specimen,
                                name_specimen = item.exam.Specimen.name
                            });
                        }
                    }
                }

                // All profiles of the order, with no cancellation filter. A profile is only
                // printed if it has a non-cancelled member exam.
                var profiles = await _context.WorkOrderProfile
                .Include(x => x.profile)
                .Include(x => x.ProfilePrice)
                .Where(x => x.id_work_order == id_work_order)
                .ToListAsync();

                if (profiles.Count() > 0)
                {
                    foreach (var item in profiles)
                    {
                        var subtotal = 0.00;
                        var descuento = 0.00;
                        var tax_iva = 0.00;
                        var total_urgent_price = 0.00;
                        var price = 0.00;
                        // A curve profile with no curve JSON on a non-cancelled member keeps a
                        // price of 0 and does not fall back to ProfilePrice.
                        if (item.profile.is_curve)
                        {
                            var en_exam = await _context.WorkOrderExam.Where(x => x.id_work_order_profile == item.id_work_order_profile && x.id_estatus_exam != (int)EnumStatusExams.cancelado).FirstOrDefaultAsync();
                            if (en_exam != null && !string.IsNullOrEmpty(en_exam.curves))
                            {
                                var _model = JsonConvert.DeserializeObject<List<CurveViewModel>>(en_exam.curves);
                                if (_model != null && _model.Count > 0)
                                {
                                    price = (double)_model[0].price;
                                }
                            }
                        }
                        else
                        {
                            price = (double)item.ProfilePrice.price;
                        }

                        // Summed discount percentage for the profile.
                        var discount = _context.WorkOrderDiscount
                        .Where(x => x.id_work_order_profile == item.id_work_order_profile)
                        .Sum(x => x.percentage);
                        // For profiles the surcharge is part of the discount and tax base. For
                        // example, 232 at a 16 rate gives 200 net, urgent 50 makes a base of 250,
                        // and 20 percent gives a discount of 50. Tax is (250 − 50) × 0.16 = 32,
                        // and the line shows price 200 and urgent_price 50.
                        if (config_tax)
                        {
                            double CSF = 1 + (value_tax / 100);
                            var discount_amount = 0.00;
                            var price_urgent = 0.00;
                            if (item.is_urgent)
                            {
                                total_urgent_price += (double)item.price_urgent;
                                price_urgent = (double)item.price_urgent;
                            }
                            // With tax on, the net price is the curve or ProfilePrice value chosen
                            // above, divided by the tax factor.
                            price = price / CSF;
                            if (discount > 0)
                            {
                                discount_amount = (price + price_urgent) * (discount / 100d);
                            }
                            var tax = ((price + price_urgent) - discount_amount) * value_tax / 100;

                            subtotal += price;
                            descuento += discount_amount;
                            tax_iva += tax;
                        }
                        else
                        {
                            var discount_amount = 0.00;
                            var price_urgent = 0.00;
                            if (item.is_urgent)
                            {
                                total_urgent_price += (double)item.price_urgent;
                                price_urgent = (double)item.price_urgent;
                            }
                            if (discount > 0)
                            {
                                discount_amount = (price + price_urgent) * (discount / 100d);
                            }
                            var tax = ((price + price_urgent) - discount_amount) * value_tax / 100;

                            subtotal += price;
                            descuento += discount_amount;
                            tax_iva += tax;
                        }

                        // Unchecked member exams, cancelled ones included. They feed the pending
                        // specimens and the curve display name.
                        var test_profile = await _context.WorkOrderExam
                        .Include(x => x.exam)
                        .ThenInclude(x => x.Specimen)
                        .Where(x => x.id_work_order_profile == item.id_work_order_profile && x.check_specimen == false)
                        .ToListAsync();
                        var priceSpecimen = (double)item.ProfilePrice.price;
                        // Defaults to the profile name; curve members may replace it.
                        var name_profile = item.profile.name;

                        foreach (var test in test_profile)
                        {
                            if (item.profile.is_curve && test.curves != null)
                            {
                                var _model = JsonConvert.DeserializeObject<List<CurvesViewModel>>(test.curves);
                                if (_model != null && _model.Count > 0)
                                {
                                    var price_curve = (double)_model[0].price;
                                    name_profile = item.profile.name + " - Curva de " + _model[0].number_sampling.ToString() + " tiempos";
                                }
                            }
                            listSpecimens.Add(new ListPendingSpecimen
                            {
                                id_specimen = test.exam.id_specimen,
                                name_specimen = test.exam.Specimen.name
                            });
                        }

                        // A profile enters the line list only if at least one member exam is not
                        // cancelled. Its specimens were already added above either way.
                        var existe_en = await _context.WorkOrderExam.Where(x => x.id_work_order_profile == item.id_work_order_profile && x.id_estatus_exam != (int)EnumStatusExams.cancelado).FirstOrDefaultAsync();
                        if (existe_en != null)
                        {
                            listTestTicket.Add(new ListTestTicket
                            {
                                id_profile = item.id_profile,
                                code = item.profile.code,
                                name = name_profile,
                                price = subtotal,
                                discount = descuento,
                                tax = tax_iva,
                                urgent_price = total_urgent_price,
                                delivery_time = null
                            });
                        }

                    }
                }
                // Footer figures are sums over the line entries, so they agree with the printed
                // lines.
                workOrder.test = listTestTicket;
                workOrder.subtotal = listTestTicket.Sum(x => x.price);
                workOrder.urgency = listTestTicket.Sum(x => x.urgent_price);
                workOrder.discount = listTestTicket.Sum(x => x.discount);
                workOrder.totalTax = listTestTicket.Sum(x => x.tax);
                // Payment method names are projected in the query. No credit total is computed in
                // this method.
                var payMethods = await _context.WorkOrderPayments
                .Include(x => x.PayMethod)
                .Where(x => x.id_work_order == id_work_order)
                .Select(x => new ListPayMethods
                {
                    name_paymethods = x.PayMethod.name
                }).ToListAsync();
                workOrder.payMethods = payMethods;
                // Keeps the first entry for each specimen id, as in makeTicket.
                foreach (var specimens in listSpecimens)
                {
                    if (listPending.Find(x => x.id_specimen == specimens.id_specimen) == null)
                    {
                        listPending.Add(specimens);
                    }
                }
                workOrder.pendingSpecimens = listPending;
                // Same host-based choice between the 58 mm layout and CreateTicket as in
                // makeTicket.
                if (service_host == "https://lab-two.example")
                {
                    ticketPDF = this._createPdfUtility.MakeTicket58mm(workOrder, _config);
                }
                else
                {
                    ticketPDF = await this._createPdfUtility.CreateTicket(workOrder, _config);
                }
            }
            else
            {
                throw new KernelNotFoundException("Ocurrio un error con la orden de compra");
            }
            return ticketPDF;
        }
    }
}
