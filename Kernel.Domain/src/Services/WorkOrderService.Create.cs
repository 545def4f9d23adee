/*
 * Creates a work order together with everything attached to it. First it checks the branch,
 * patient, client company, payment methods and additionals outside any transaction. Then, in one
 * database transaction, it inserts the order and its status log, the profiles and single exams
 * with their JSON exam logs, discounts, agreement debits and credits, payments and doctors. The
 * decimal amountAdditionals carries the running charge through additionals, prices, curves and
 * discounts, and is then checked against the payment total. After that the order gets a unique
 * ten-character password, sticker and ticket files are built, print tasks are queued, the
 * transaction commits, and an HTTP alert goes to the printer API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Entities.Configuration;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Exceptions;
using Newtonsoft.Json;
using Kernel.Domain.DTO.Configuration.ExamsLogs;
using Kernel.Domain.DTO.Configuration.Sticker;
using Kernel.Domain.DTO.Configuration.TabPrice;
using System.Net.Http;
using Microsoft.EntityFrameworkCore;


namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : Interfaces.IWorkOrderService
    {
        /// <summary>
        /// Method to create new WorkOrder
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id_user"></param>
        /// <returns></returns>
        public async Task<ResultViewModel> Create(CreateViewModel model, int id_user)
        {
            // These three settings steer later branches. The cash pay method id decides which
            // payment line absorbs change. enable_tracking_toma picks whether check_forwarded or
            // check_specimen becomes an exam's stored check_specimen. ConfigPrices:iva is copied
            // into enable_tax on every profile and exam row. Convert.ToInt32 and Convert.ToBoolean
            // turn a missing (null) key into 0 and false, so an absent cash id only matches a pay
            // method whose id is 0.
            int cash_id_pay_method = Convert.ToInt32(_config["ConfigApp:cash_id_pay_method"]);
            bool toma_traking = Convert.ToBoolean(_config["UseToma:enable_tracking_toma"]);
            bool iva           = Convert.ToBoolean(_config["ConfigPrices:iva"]);
            int id_WorkOrder = 0;
            int patient = model.id_patient;
            int branch = model.id_branch;
            // A company id of 0 becomes null, so company.HasValue later means a real client. The
            // order is then stored with id_company null, and the consecutive-number and agreement
            // checks treat it as having no client.
            int? company = model.id_company == 0 ? null : model.id_company;
            int? id_work_order_priority = model.id_work_order_priority;
            // An empty string is turned into null so the order stores no observations instead of
            // an empty value.
            string observations = model.observations == "" ? null : model.observations;
            string observations_sample = model.observations_sample == "" ? null : model.observations_sample;
            bool print_results = model.print_results;
            bool send_email = model.send_email;
            bool send_whatsapp = model.send_whatsapp;
            bool send_doctor = model.send_doctor;
            bool results_partial = model.results_partial;
            string medical_orders_string = "";
            bool consecutive_number = false;
            // The order starts as paid. Only the no-client loop below clears this, and only when a
            // payment line uses a method named CREDITO.
            bool paid = true;
            // Status 1 is written both to the new order and to its first log row. id_estatus is
            // reused per exam and switched between 1 and 14 depending on the specimen checks.
            int id_estatus_order = 1;
            short id_estatus = 1;
            // redeemed is set right after a manual transaction.Rollback() and before throwing. The
            // outer catch uses it to skip a second Rollback and to throw KernelNotFoundException
            // instead of the original exception.
            bool redeemed = false;
            // messageEx is only filled by the agreement/pay-method conflict in the exam loop. When
            // it is non-empty, the outer catch rolls back and rethrows that text as a
            // KernelConflictException.
            string messageEx = "";
            // Both lookups run before the transaction opens. The patient query also loads Gender
            // through Include. A null result for either one stops the method with no writes.
            var obj_branch = await _context.Branch.FirstOrDefaultAsync(x => x.id_branch == branch);
            var obj_patient = await _context.Patients.Include(x => x.Gender).FirstOrDefaultAsync(x => x.id_patient == patient);
            // A branch must exist and must have a code, because the code is the prefix of the
            // order's nim. A missing branch throws KernelConflictException. A branch without a
            // code throws KernelNotFoundException with the branch name in the message.
            if (obj_branch != null)
            {
                if (string.IsNullOrEmpty(obj_branch.code))
                {
                    throw new KernelNotFoundException(
                        $"LA SUCURSAL {obj_branch.name} NO TIENE UN CÓDIGO DE SUCURSAL");
                }
            }
            else
            {
                throw new KernelConflictException("NO EXISTE LA SUCURSAL DE ORIGEN");
            }

            // A missing patient stops the method here, before any file is stored or any row is
            // written.
            if (obj_patient == null)
                throw new KernelConflictException("NO SE ENCONTRO EL REGISTRO DEL PACIENTE");

            // Only a real client is looked up. Its consecutive_number flag decides whether the
            // insert takes the mutex path with per-company numbering. An is_block value of 0
            // throws before anything is written.
            if (company.HasValue && company > 0)
            {
                var objCompany = await _context.Company.FirstOrDefaultAsync(c => c.id_company == company);
                consecutive_number = objCompany.consecutive_number;
                if (objCompany.is_block == 0)
                    throw new KernelConflictException("EL CLIENTE SELECCIONADO BLOQUEADO, NO SE PUEDE REALIZAR LA ADMISIÓN");
            }

            // Each payment line must name a distinct pay method that exists. Duplicate ids make
            // the distinct list shorter than the input, and unknown ids make the query return
            // fewer rows; either case throws KernelNotFoundException. Example: methods [1, 1, 3]
            // give distinct [1, 3], so 2 differs from 3 and the call throws. A null or empty list
            // skips this check.
            if(model.listPayMethods != null && model.listPayMethods.Count > 0){
                var idsPayMethods = model.listPayMethods.Select(x => x.id_pay_method).Distinct().ToList();
                if(idsPayMethods.Count != model.listPayMethods.Count){
                    throw new KernelNotFoundException();
                }
                var valPayments = await _context.PayMethod.Where(pm => idsPayMethods.Contains(pm.id_pay_method)).ToListAsync();
                if(valPayments.Count != idsPayMethods.Count){
                    throw new KernelNotFoundException();
                }
            }
            // Additionals are checked the same way: ids must be distinct and all must exist in
            // Additionals. This guarantees that the price lookup inside the transaction finds a
            // row for every line. Example: ids [4, 4] give a distinct count of 1 against 2 lines
            // and throw the "number does not match" message.
            if(model.additional_work_orders != null && model.additional_work_orders.Count > 0){
                var idsAdditionals = model.additional_work_orders.Select(x => x.id_additional).Distinct().ToList();
                if(idsAdditionals.Count != model.additional_work_orders.Count){
                    throw new KernelNotFoundException("El numero de Adicionales no Coincide.");
                }
                var additionals = await _context.Additionals.Where(a => idsAdditionals.Contains(a.id_additional)).ToListAsync();
                if(additionals.Count != idsAdditionals.Count){
                    throw new KernelNotFoundException("Varios Adicionales no se han encontrado");
                }
            }
            

            if (model.medical_order != null && model.medical_order.Length > 0)
            {
                // The uploaded medical order is stored by fromFileUtility.loadImage under
                // Storage/Work_Orders/Medical_Orders, with prefix medical_order_ and one of the
                // listed extensions. The returned string is saved on the order. With no file the
                // order keeps an empty string, not null. This happens before the transaction, so a
                // later rollback does not remove the stored file.
                medical_orders_string = fromFileUtility.loadImage(model.medical_order, "medical_order_", new string[] { "Storage", "Work_Orders", "Medical_Orders" }, new string[] { "jpg", "png", "jpeg", "pdf" });
            }

            // For orders without a client, the first payment line whose method is named CREDITO
            // marks the order unpaid and ends the loop. model.listPayMethods is iterated directly
            // here, so it must be non-null whenever id_company is null or 0.
            if (!model.id_company.HasValue || model.id_company == 0)
            {
                foreach (var pays in model.listPayMethods)
                {
                    var p = await _context.PayMethod.Where(c => c.id_pay_method == pays.id_pay_method).FirstOrDefaultAsync();

                    // The method name is compared as the exact string CREDITO. Any other name,
                    // including a different case, leaves paid as true.
                    if (p.name == "CREDITO")
                    {
                        paid = false;
                        break;
                    }
                }
            }

            // These are filled inside the transaction. workOrder stays tracked by the context
            // until the end, so later assignments such as the password can be saved with a plain
            // SaveChangesAsync.
            WorkOrder workOrder = null;
            WorkOrderLogs workOrderLog = null;
            WorkOrderExamLogs workOrderExamLog = null;

            // The transaction only opens when patient and branch are non-zero. Otherwise control
            // reaches the KernelNotFoundException at the end of the method. Every insert below
            // belongs to this one transaction, so an exception rolls everything back in the outer
            // catch, except where a branch has already rolled back itself.
            if (patient != 0 && branch != 0)
            {
                var transaction = _context.Database.BeginTransaction();
                try
                {
                    // One timestamp supplies the date part of the nim and every
                    // check_specimen_date set for this order, so all exams checked at admission
                    // share the same time.
                    var date_now = DateTime.Now;

                    //We Contemplate the error if 2 users do account to patient at the sime time
                    string number = _workOrderDayService.MakeNumberWorkOrder(branch, date_now);
                    // The nim is the branch code, then the date as six yyMMdd digits, then the
                    // daily sequence from MakeNumberWorkOrder. Example: code "AB" and sequence
                    // "0042" give "AB", six date digits, then "0042".
                    string numberWorkOrder = $"{obj_branch.code}{date_now.ToString("yyMMdd")}{number}";

                    ///Transaccion bloqueante si esta activa
                    if (consecutive_number)
                    {
                        // blocked_list is a Mutex held while the company's highest consecutive
                        // number is read and the new order is saved. Admissions that share this
                        // mutex therefore cannot read the same maximum and store equal numbers.
                        // The finally releases it even when SaveChanges throws, so a failed insert
                        // does not leave the mutex held.
                        blocked_list.WaitOne();
                        try
                        {
                            int CompanyConsecutiveNumber = 1;
                            // Takes the company's order with the highest
                            // company_consecutive_number, using a synchronous query. Example: a
                            // highest value of 41 gives 42. No earlier order, or a top row whose
                            // number is null, gives 1.
                            var workorder =  _context.WorkOrder.Where(w => w.id_company == company).OrderByDescending(w => w.company_consecutive_number).FirstOrDefault();

                            if (workorder != null)
                                CompanyConsecutiveNumber = (workorder.company_consecutive_number == null ? 1 : (int)workorder.company_consecutive_number + 1);

                            // Only this path sets company_consecutive_number. Apart from that
                            // field, the order is built the same way as in the non-locked branch.
                            workOrder = new WorkOrder
                            {
                                id_patient = patient,
                                id_branch = branch,
                                id_company = company,
                                id_income_type = model.id_income_type,
                                id_work_order_priority = null,
                                id_user = id_user,
                                medical_order = medical_orders_string,
                                nim = numberWorkOrder,
                                observations = observations,
                                observations_sample = model.observations_sample,
                                observations_general = model.observations_general,
                                print_results = print_results,
                                send_email = send_email,
                                send_whatsapp = send_whatsapp,
                                send_doctor = send_doctor,
                                results_partial = results_partial,
                                company_consecutive_number = CompanyConsecutiveNumber,
                                id_estatus_order = id_estatus_order,
                                paid = paid,
                                is_pay_for_company = model.is_pay_for_company,
                                required_invoice = model.requiered_invoice
                            };
                            _context.WorkOrder.Add(workOrder);

                            // Saving here makes the database assign id_work_order, which the log
                            // row below needs as its foreign key. The save happens inside the
                            // mutex, so the number is stored before another admission can read the
                            // maximum.
                            _context.SaveChanges();

                            workOrderLog = new WorkOrderLogs
                            {
                                id_work_order = workOrder.id_work_order,
                                id_estatus = id_estatus_order,
                                id_user = id_user,
                            };

                            // The first status log records the same status as the order and the
                            // creating user.
                            _context.Work_Order_Logs.Add(workOrderLog);

                            _context.SaveChanges();
                        }
                        finally
                        {
                            blocked_list.ReleaseMutex(); //liberamos el acceso a la seccion critica
                        }


                    }
                    else {
                        // Without consecutive numbering no lock is taken, and the order is saved
                        // with async calls. company_consecutive_number stays unset.
                        workOrder = new WorkOrder
                        {
                            id_patient = patient,
                            id_branch = branch,
                            id_company = company,
                            id_income_type = model.id_income_type,
                            id_work_order_priority = null,
                            id_user = id_user,
                            nim = numberWorkOrder,
                            medical_order = medical_orders_string,
                            observations = observations,
                            observations_sample = model.observations_sample,
                            observations_general = model.observations_general,
                            print_results = print_results,
                            send_email = send_email,
                            send_whatsapp = send_whatsapp,
                            send_doctor = send_doctor,
                            results_partial = results_partial,
                            id_estatus_order = id_estatus_order,
                            paid = paid,
                            is_pay_for_company = model.is_pay_for_company,
                            required_invoice = model.requiered_invoice
                        };
                        _context.WorkOrder.Add(workOrder);

                        // The async save gives the order its id before the log row refers to it.
                        await _context.SaveChangesAsync();

                        // The log uses a fixed status of 1, which equals id_estatus_order in this
                        // method.
                        workOrderLog = new WorkOrderLogs
                        {
                            id_work_order = workOrder.id_work_order,
                            id_estatus = 1,
                            id_user = id_user,
                        };

                        _context.Work_Order_Logs.Add(workOrderLog);

                        _context.SaveChanges();
                        
                    }
                    // id_WorkOrder is the key every child row below points to. A value of 0 would
                    // skip all children but still run the password and printing steps.
                    id_WorkOrder = workOrder.id_work_order;

                    // WorkOrderExamsIds collects the ids of saved profile rows. examtoma collects
                    // the id of every created WorkOrderExam, and those ids are later linked to the
                    // sticker print task.
                    List<int> WorkOrderExamsIds = new List<int>();
                    List<int> examtoma = new List<int>();
                    if (id_WorkOrder != 0)
                    {
                        //Validate Quoter
                        if (model.id_quoter != null && model.id_quoter != 0)
                        {
                            // A quote referenced by the model gets used_at stamped inside the
                            // transaction. An id that matches no quote is skipped without error.
                            var quote = await _context.Quoter.Where(x => x.id_quoter == model.id_quoter).FirstOrDefaultAsync();

                            if (quote != null)
                            {
                                quote.used_at = DateTime.Now;

                                await _context.SaveChangesAsync();
                            }
                        }

                        //Validate Additonals
                        decimal amountAdditionals = 0.0m;
                        // Additionals are read again because only their ids were checked before
                        // the transaction. Each line is inserted and saved one at a time, and adds
                        // amount times catalogue price to the running total. Example: amount 2 of
                        // an additional priced 150 adds 300. The earlier validation is what
                        // ensures addData is found.
                        if(model.additional_work_orders != null && model.additional_work_orders.Count >= 1){
                            var idsAdditionals = model.additional_work_orders.Select(x => x.id_additional).Distinct().ToList();
                            var additionals = await _context.Additionals.Where(a => idsAdditionals.Contains(a.id_additional)).ToListAsync();
                            
                            foreach (var add in model.additional_work_orders)
                            {
                                var addData = additionals.Where(a => a.id_additional == add.id_additional).FirstOrDefault();
                                _context.WorkOrderAdditionals.Add(new WorkOrderAdditional(){
                                    id_additional = add.id_additional,
                                    id_work_order = id_WorkOrder,
                                    amount = add.amount
                                });
                                await _context.SaveChangesAsync();
                                amountAdditionals += Convert.ToDecimal(add.amount) * addData.price;
                            }
                        }

                        // model.listExamProfile is read without a null check, so it must be
                        // present. An empty list creates an order with no exams.
                        List<ListExamProfile> listExamProfiles = model.listExamProfile;

                        //We Storage The Profiles and exams
                        if (listExamProfiles.Count >= 1)
                        {
                            
                            // payMethodSelector is the payment line whose pay method id is 10, or
                            // null when there is none. It only matters for the agreement check
                            // just below.
                            var payMethodSelector = model.listPayMethods.Find(x => x.id_pay_method == 10);

                            foreach (var item in listExamProfiles)
                            {

                                // For a client order, an item without an agreement is rejected
                                // only when the id-10 payment line is present. messageEx is set
                                // first, so the outer catch reports this same text after rolling
                                // back.
                                if (company.HasValue && (item.id_agreement == null || item.id_agreement == 0))
                                {
                                    if (payMethodSelector != null)
                                    {
                                        messageEx = $"El examen/perfil {item.name} no se encuentra en el convenio del cliente, selecciona otro metodo de pago";
                                        throw new KernelConflictException($"El examen/perfil {item.name} no se encuentra en el convenio del cliente, selecciona otro metodo de pago");
                                    }
                                }

                                // An item with id_profile becomes a profile with all its exams.
                                // Otherwise an item with id_exam becomes a single exam. An item
                                // with neither id is ignored.
                                if (item.id_profile != null)
                                {
                                    var profile = await _context.Profiles.Where(p => p.id_profile == item.id_profile).FirstOrDefaultAsync();

                                    int idWorkOrderProfile = 0;
                                    if (profile == null)
                                    {
                                        // A profile id that matches no row aborts the whole order.
                                        throw new KernelNotFoundException(
                                            $"No se encontro un perfil");
                                    }
                                    else
                                    {
                                        try
                                        {

                                            // The profile's catalogue price plus its urgent
                                            // surcharge is charged only when a price id is given
                                            // and there are no curves. Curve items are charged
                                            // from the curve price further down. A price id with
                                            // no matching row adds nothing.
                                            if (item.id_price > 0 && item.curves_aux == null)
                                            {
                                                //Extracion de precio del perfil escogido
                                                var existProfilePrice = await _context.ProfilePrices.Where(x => x.id_profile_price == item.id_price).FirstOrDefaultAsync();
                                                if (existProfilePrice != null)
                                                    amountAdditionals += existProfilePrice.price + item.urgent_price;
                                            }

                                            // id_price of null or 0 is stored as a null
                                            // id_profile_price. price_urgent and is_urgent come
                                            // straight from the item.
                                            WorkOrderProfile addWorkOrderProfile= new WorkOrderProfile
                                            {
                                                id_work_order = id_WorkOrder,
                                                id_profile = profile.id_profile,
                                                id_profile_price = item.id_price == null || item.id_price == 0 ? null : item.id_price,
                                                is_urgent = item.is_urgent,
                                                is_canceled = false,
                                                price_urgent = item.urgent_price,
                                                enable_tax = iva
                                            };

                                            _context.WorkOrderProfile.Add(addWorkOrderProfile);
                                            // Saving gives the profile row its id. Every exam of
                                            // this profile links to it through
                                            // id_work_order_profile, and its discounts and
                                            // agreement transactions use it too.
                                            await _context.SaveChangesAsync();

                                            idWorkOrderProfile = addWorkOrderProfile.id_work_order_profile;
                                            if (idWorkOrderProfile != 0)
                                                WorkOrderExamsIds.Add(idWorkOrderProfile);
                                            // Each exam of the profile becomes its own
                                            // WorkOrderExam row. A profile with no exams aborts
                                            // the order with the message below.
                                            var list_ProfileExams = await _context.ProfileExams.Where(pe => pe.id_profile == item.id_profile).ToListAsync();
                                            if (list_ProfileExams.Count >= 1)
                                            {
                                                foreach (var profileExam in list_ProfileExams)
                                                {
                                                    var exam = await _context.Exams.Where(exa => exa.id_exam == profileExam.id_exam).FirstOrDefaultAsync();
                                                    // A profile exam whose exam row no longer exists is
                                                    // skipped, so the profile is saved with fewer exams.
                                                    if (exam != null)
                                                    {
                                                        var id_exam = profileExam.id_exam;
                                                        bool is_imagenology = false;

                                                        // The exam is loaded again with its Section to learn
                                                        // whether it belongs to imagenology. Those exams
                                                        // need no exam method, and they store a null method
                                                        // id.
                                                        var examen = await _context.Exams.Include(x => x.Section).FirstOrDefaultAsync(x => x.id_exam == id_exam);

                                                        if (examen == null)
                                                            throw new KernelNotFoundException("No se encontro el examen o su sección");

                                                        is_imagenology = examen.Section != null ? examen.Section.is_imagenology : false;
                                                        double priceExam = 0;
                                                        // The exam's price comes from _tabPriceExamService
                                                        // for the branch's commercial line. It is used only
                                                        // to split the profile price across exams.
                                                        var temp_price = await _tabPriceExamService.GetPriceExamByCommercialLine(id_exam, obj_branch.id_commercial_line);

                                                        // Picks the newest percentage row for this profile
                                                        // exam and commercial line, ordered by descending
                                                        // id. Older rows for the same pair are ignored.
                                                        var pecl = await _context.ProfileExamCommercialLines
                                                                                .Where(x => x.id_commercial_line == obj_branch.id_commercial_line)
                                                                                .Where(x => x.id_profile_exam == profileExam.id_profile_exam)
                                                                                .OrderByDescending(x => x.id_profile_exam_commercial_line)
                                                                                .FirstOrDefaultAsync();

                                                        // The exam's share of the profile is its price minus
                                                        // that percentage. Example: price 200 with 15
                                                        // percent gives 200 - 30 = 170. With no percentage
                                                        // row the full price is used, and with no price the
                                                        // share is 0. This share is only stored as
                                                        // price_exam_profile and is not added to
                                                        // amountAdditionals.
                                                        if (temp_price != null && pecl != null)
                                                        {
                                                            double percOp = ((double)temp_price.price * pecl.percentage) / 100;
                                                            priceExam = (double)temp_price.price - percOp;
                                                        }
                                                        else if (temp_price != null && pecl == null)
                                                        {
                                                            priceExam = (double)temp_price.price;
                                                        }

                                                        // A non-imagenology exam must have an active method
                                                        // marked firstOption, otherwise the order is
                                                        // aborted. The method id is written to the exam row
                                                        // and to its log entry.
                                                        var exam_method = await _context.ExamMethods.FirstOrDefaultAsync(em => em.id_exam == examen.id_exam && em.firstOption == true && em.is_active == true);
                                                        if (exam_method == null && !is_imagenology)
                                                            throw new KernelNotFoundException($"No se encontro el metodo del examen seleccionado {examen.name}");

                                                        try
                                                        {
                                                            // The specimen entry sent for this profile that
                                                            // matches the exam's specimen decides the exam's
                                                            // status and check flags. item.array_specimens must
                                                            // be non-null here.
                                                            var specimenTemp = item.array_specimens.Where(x => x.id_specimen == examen.id_specimen)
                                                                .Select(x =>
                                                                    new ExamSpecimenViewModel
                                                                    {
                                                                        id_specimen = x.id_specimen,
                                                                        check_specimen = x.check_specimen,
                                                                        specimen_name = x.specimen_name,
                                                                        check_forwarded = x.check_forwarded
                                                                    }).FirstOrDefault();

                                                            var curves = "";
                                                            // The curves are stored as the JSON of curves_aux.
                                                            // An empty string is later saved as null. Only the
                                                            // price of the first curve is charged.
                                                            if (item.curves_aux != null && item.curves_aux.Count > 0)
                                                            {
                                                                curves = JsonConvert.SerializeObject(item.curves_aux);
                                                                // The curve is priced once for the profile, not once per exam.
                                                                if (profileExam == list_ProfileExams[0])
                                                                    amountAdditionals += item.curves_aux[0].price;
                                                            }

                                                            // Status 14 marks an exam whose specimen was not
                                                            // sent with the profile, and status 1 marks one that
                                                            // was. The same value goes to the exam row and its
                                                            // first log entry.
                                                            id_estatus = 1;

                                                            if (specimenTemp != null)
                                                            {
                                                                id_estatus = 1;
                                                            }
                                                            else
                                                            {
                                                                id_estatus = 14;
                                                            }

                                                            bool check_specimen = false;

                                                            // With tracking enabled, the stored check_specimen
                                                            // copies check_forwarded. Otherwise it copies the
                                                            // sent check_specimen. check_specimen_date always
                                                            // follows the sent check_specimen flag and is set to
                                                            // date_now only when that flag is true.
                                                            if (toma_traking)
                                                            {
                                                                check_specimen = specimenTemp != null ? specimenTemp.check_forwarded : false;
                                                            }
                                                            else
                                                            {
                                                                check_specimen = specimenTemp != null ? specimenTemp.check_specimen : false;
                                                            }

                                                            var wOrderExam = new WorkOrderExam
                                                            {
                                                                id_work_order = id_WorkOrder,
                                                                id_work_order_profile = idWorkOrderProfile,
                                                                id_exam = id_exam,
                                                                id_exam_method = is_imagenology ? null : (int?)exam_method.id_exam_method,
                                                                check_forwarded = specimenTemp != null ? specimenTemp.check_forwarded : false,
                                                                check_specimen = check_specimen,
                                                                check_specimen_date = specimenTemp == null || !specimenTemp.check_specimen ? null : (DateTime?)date_now,
                                                                curves = curves.Length > 0 ? curves : null,
                                                                is_canceled = false,
                                                                price_exam_profile = (decimal)priceExam,
                                                                id_estatus_exam = (int?)id_estatus,
                                                                is_wo_modified = false,
                                                                enable_tax = iva
                                                            };

                                                            _context.WorkOrderExam.Add(wOrderExam);

                                                            // The exam row must be saved before its log so that
                                                            // id_work_order_exam exists.
                                                            await _context.SaveChangesAsync();

                                                            var examLogs = new List<ExamLog>();

                                                            // Looks for an existing log row for the new exam id
                                                            // before writing. With no row, a new
                                                            // WorkOrderExamLogs holding a one-entry JSON array
                                                            // is added. With a row whose logs are null, a
                                                            // separate new row is still added. Otherwise the
                                                            // stored array is deserialised, extended with this
                                                            // entry and written back.
                                                            var workOrderExamLogs = await _context.WorkOrderExamLog.Where(x => x.id_work_order_exam == wOrderExam.id_work_order_exam).FirstOrDefaultAsync();
                                                            var logE = new ExamLog();
                                                            // created_at is a string in dd/MM/yyyy hh:mm tt
                                                            // format, a 12-hour time with the culture's AM/PM
                                                            // designator, not a DateTime value.
                                                            logE.created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt");
                                                            logE.id_estatus = id_estatus;
                                                            logE.id_user = id_user;
                                                            logE.id_exam = id_exam;
                                                            logE.capture = "N/A";
                                                            // Imagenology exams log method 0 because exam_method
                                                            // can be null for them. capture is N/A and the
                                                            // analyte fields are 0 for this admission entry.
                                                            logE.id_exam_method = is_imagenology ? 0 : exam_method.id_exam_method;
                                                            logE.id_type_analyte = 0;
                                                            logE.id_analyte = 0;

                                                            if (workOrderExamLogs != null)
                                                            {

                                                                if (workOrderExamLogs.logs == null)
                                                                {
                                                                    examLogs.Add(logE);
                                                                    var jsonNoExist = JsonConvert.SerializeObject(examLogs);
                                                                    workOrderExamLog = new WorkOrderExamLogs
                                                                    {
                                                                        id_work_order = workOrder.id_work_order,
                                                                        id_work_order_exam = wOrderExam.id_work_order_exam,
                                                                        logs = jsonNoExist
                                                                    };
                                                                    _context.WorkOrderExamLog.Add(workOrderExamLog);
                                                                    _context.SaveChanges();
                                                                }
                                                                else
                                                                {
                                                                    // The existing JSON must parse as a List of ExamLog.
                                                                    // The new entry is appended at the end, so entries
                                                                    // stay in the order they were written.
                                                                    examLogs = JsonConvert.DeserializeObject<List<ExamLog>>(workOrderExamLogs.logs);

                                                                    examLogs.Add(logE);
                                                                    var logsString = JsonConvert.SerializeObject(examLogs);
                                                                    workOrderExamLogs.id_work_order = workOrder.id_work_order;
                                                                    workOrderExamLogs.id_work_order_exam = wOrderExam.id_work_order_exam;
                                                                    workOrderExamLogs.logs = logsString;

                                                                    await _context.SaveChangesAsync();


                                                                }
                                                            }
                                                            else
                                                            {
                                                                examLogs.Add(logE);
                                                                var json = JsonConvert.SerializeObject(examLogs);

                                                                workOrderExamLog = new WorkOrderExamLogs
                                                                {
                                                                    id_work_order = workOrder.id_work_order,
                                                                    id_work_order_exam = wOrderExam.id_work_order_exam,
                                                                    logs = json
                                                                };
                                                                _context.WorkOrderExamLog.Add(workOrderExamLog);
                                                                _context.SaveChanges();
                                                            }

                                                            // Only saved exams with a real id are queued for the
                                                            // sticker link at the end.
                                                            if (wOrderExam.id_work_order_exam != 0)
                                                                examtoma.Add(wOrderExam.id_work_order_exam);
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            throw e;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A profile with no exams throws inside the
                                                // per-profile try, which rethrows to the outer catch
                                                // and rolls back.
                                                throw new KernelNotFoundException($"El perfil: {item.name} no tiene exámenes asignados");
                                            }

                                            //We Add his discounts
                                            if (item.id_common_discount > 0)
                                            {
                                                // A common discount only produces a row when
                                                // auto_redeem is set. Without it nothing is
                                                // recorded, and the special and agreement branches
                                                // are not tried because the else-if chain has
                                                // already taken this branch.
                                                if (item.auto_redeem)
                                                {
                                                    // The price is read with AsNoTracking, so replacing
                                                    // its price with amountAdditionals for curve items
                                                    // only changes this in-memory copy. For curve items
                                                    // the discount base is therefore the whole running
                                                    // total at this point, not the catalogue price.
                                                    var profilePrice = await _context.ProfilePrices.AsNoTracking().FirstOrDefaultAsync(x => x.id_profile_price == item.id_price);

                                                    if (item.curves_aux != null && item.curves_aux.Count > 0)
                                                    {
                                                        profilePrice.price = amountAdditionals;
                                                    }

                                                    // amountDis is the base price times item.discount /
                                                    // 100. It is stored on the WorkOrderDiscount row
                                                    // tied to the profile row and then subtracted from
                                                    // the running total.
                                                    decimal amountDis = profilePrice.price * (item.discount / 100);
                                                    var workOrderDicount = new WorkOrderDiscount
                                                    {
                                                        id_work_order_profile = addWorkOrderProfile.id_work_order_profile,
                                                        id_work_order_exam = null,
                                                        id_common_discount = item.id_common_discount ?? 0,
                                                        id_agreement = null,
                                                        amount = amountDis,
                                                        percentage = (float)item.discount,
                                                    };
                                                    _context.WorkOrderDiscount.Add(workOrderDicount);
                                                    //Validation
                                                    await _context.SaveChangesAsync();

                                                    amountAdditionals = amountAdditionals - Math.Abs(amountDis);
                                                }
                                            }
                                            else if (item.id_special_discount > 0)
                                            {
                                                // A special discount is applied whenever its id is
                                                // set, using the profile catalogue price as the
                                                // base. FindAsync returns a tracked entity, and the
                                                // special discount's used_at stamp is saved with the
                                                // new discount row.
                                                var profilePrice = await _context.ProfilePrices.FindAsync(item.id_price);
                                                decimal amountDis = profilePrice.price * (item.discount / 100);

                                                var workOrderSpecialDicount = new WorkOrderDiscount
                                                {

                                                    id_work_order_profile = addWorkOrderProfile.id_work_order_profile,
                                                    id_work_order_exam = null,
                                                    id_special_discount = item.id_special_discount ?? 0,
                                                    id_agreement = null,
                                                    amount = amountDis,
                                                    percentage = (float)item.discount,
                                                };

                                                var SpecDiscount = await _context.SpecialDiscount.Where(x => x.id_special_discount == item.id_special_discount).FirstOrDefaultAsync();
                                                SpecDiscount.used_at = DateTime.Now;

                                                _context.WorkOrderDiscount.Add(workOrderSpecialDicount);
                                                //Validation
                                                await _context.SaveChangesAsync();

                                                amountAdditionals = amountAdditionals - Math.Abs(amountDis);

                                                //Validate discount Special

                                                var woSpecialList = await _context.WorkOrder.Where(x => x.id_patient == patient && x.created_at.Date == DateTime.Now.Date).Select(x => x.id_work_order).ToListAsync();

                                                // After saving, the patient's discounts are summed
                                                // over every order whose created_at falls on today's
                                                // date. The total is compared with
                                                // ConfigApp:limit_discount_special. Example: a limit
                                                // of 300, 200 already discounted today and 150 now
                                                // give 350, which fails.
                                                decimal amounWO = 0;
                                                decimal limitDisSpecial = Convert.ToDecimal(_config["ConfigApp:limit_discount_special"]);


                                                foreach (var woId in woSpecialList)
                                                {
                                                    // Each order costs two synchronous sum queries:
                                                    // exam-level discounts through workOrderExam, and
                                                    // profile-level discounts through workOrderProfile.
                                                    // Both are added to amounWO.
                                                    decimal amountExam = _context.WorkOrderDiscount.Include(x => x.workOrderExam).Where(x => x.id_work_order_exam != null).Where(x => x.workOrderExam.id_work_order == woId).Sum(x => x.amount);

                                                    decimal amountProfile = _context.WorkOrderDiscount.Include(x => x.workOrderExam).Where(x => x.id_work_order_profile != null).Where(x => x.workOrderProfile.id_work_order == woId).Sum(x => x.amount);

                                                    amounWO = amountExam + amountProfile + amounWO;
                                                }

                                                if (amounWO > limitDisSpecial)
                                                {
                                                    // This branch rolls back and sets redeemed itself.
                                                    // The outer catch then skips its own Rollback and
                                                    // throws KernelNotFoundException, so the caller
                                                    // receives that exception rather than this conflict
                                                    // message.
                                                    transaction.Rollback();
                                                    redeemed = true;
                                                    throw new KernelConflictException($"El total del descuento excedio el limite de descuento de: {limitDisSpecial}");
                                                }

                                            }
                                            else if (item.id_agreement > 0)
                                            {

                                                var profilePrice = await _context.ProfilePrices.FindAsync(item.id_price);
                                                decimal amountDis = profilePrice.price * (item.discount / 100);

                                                // First throws if the agreement id does not exist.
                                                // Company and FinancingMethods are loaded because
                                                // the balance checks below read both.
                                                var agreemntp = _context.Agreements.Include(x => x.Company).Include(x => x.FinancingMethods).Where(x => x.id_agreement == item.id_agreement).First();

                                                var workOrderDiscountAgree = new WorkOrderDiscount
                                                {

                                                    id_work_order_profile = addWorkOrderProfile.id_work_order_profile,
                                                    id_work_order_exam = null,
                                                    id_agreement = item.id_agreement,
                                                    id_agreement_test_range = item.id_agreement_test_range,
                                                    amount = amountDis,
                                                    percentage = (float)item.discount,
                                                };

                                                _context.WorkOrderDiscount.Add(workOrderDiscountAgree);
                                                //Validation
                                                await _context.SaveChangesAsync();

                                                // A negative discount amount works as a surcharge:
                                                // it is made positive and added to the total, while
                                                // a positive one is subtracted. Example: -20 adds
                                                // 20, and 20 subtracts 20. After this step amountDis
                                                // is never negative, and that is the value the
                                                // balance checks and the discount transaction use.
                                                if (amountDis < 0)
                                                {
                                                    amountDis = amountDis * -1;
                                                    amountAdditionals = amountAdditionals + Math.Abs(amountDis);
                                                }
                                                else
                                                {
                                                    amountAdditionals = amountAdditionals - Math.Abs(amountDis);
                                                }


                                                // Balance tracking only applies to company
                                                // agreements without a doctor. The open period (to
                                                // is null, newest id) is reused. If none exists, one
                                                // starting now is added and saved so its id can be
                                                // used below.
                                                if (agreemntp.id_company != null && agreemntp.id_doctor == null)
                                                {
                                                    var newAgreementPeriod = _context.AgreementPeriod.Where(x => x.id_agreement == item.id_agreement && x.to == null).OrderByDescending(x => x.id_agreement_period).FirstOrDefault();

                                                    if (newAgreementPeriod == null)
                                                    {
                                                        newAgreementPeriod = new AgreementPeriod
                                                        {
                                                            id_agreement = item.id_agreement ?? 0,
                                                            from = DateTime.Now
                                                        };
                                                        _context.AgreementPeriod.Add(newAgreementPeriod);
                                                        //Validation
                                                        await _context.SaveChangesAsync();
                                                    }

                                                    // For agreements financed on credit, the period's
                                                    // transaction sum minus this item's net price is
                                                    // negated to give the owed balance including this
                                                    // item. Example: transactions summing -800 and a net
                                                    // price of 200 give -1000, negated to 1000, which is
                                                    // then compared with the credit limit.
                                                    if (agreemntp.FinancingMethods.name == "CREDITO")
                                                    {
                                                        double AmmountCredit = (double)agreemntp.credit_limit;
                                                        var agreementTranstPerAmount = _context.AgreementTransaction
                                                            .Where(x => x.id_agreement == item.id_agreement).Where(x => x.id_agreement_period == newAgreementPeriod.id_agreement_period).Sum(x => x.amount);
                                                        agreementTranstPerAmount -= (profilePrice.price - amountDis);
                                                        agreementTranstPerAmount = agreementTranstPerAmount * -1;

                                                        // Category 1 skips the limit check. Category 2
                                                        // raises the limit by percentage_credit_limit when
                                                        // that value is positive; for example, a limit of
                                                        // 1000 with 10 percent allows up to 1100. Every
                                                        // other category compares with the plain
                                                        // credit_limit.
                                                        switch (agreemntp.Company.category)
                                                        {
                                                            case 1:

                                                                break;
                                                            case 2:

                                                                double percentageFor = 0;

                                                                if (agreemntp.percentage_credit_limit.GetValueOrDefault() > 0)
                                                                {
                                                                    percentageFor = AmmountCredit * (double)agreemntp.percentage_credit_limit / 100;
                                                                    AmmountCredit = AmmountCredit + percentageFor;

                                                                    if ((double)agreementTranstPerAmount > AmmountCredit)
                                                                    {
                                                                        transaction.Rollback();
                                                                        redeemed = true;
                                                                        throw new KernelConflictException("El saldo acumulado es mayor al saldo asignado al cliente");
                                                                    }
                                                                }
                                                                else if (agreementTranstPerAmount > agreemntp.credit_limit)
                                                                {
                                                                    transaction.Rollback();
                                                                    redeemed = true;
                                                                    throw new KernelConflictException("El saldo acumulado es mayor al limite de credito del cliente");
                                                                }

                                                                break;
                                                            default:
                                                                if (agreementTranstPerAmount > agreemntp.credit_limit)
                                                                {
                                                                    transaction.Rollback();
                                                                    redeemed = true;
                                                                    throw new KernelConflictException("El saldo acumulado es mayor al limite de credito del cliente");
                                                                }

                                                                break;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // Otherwise, two sums are taken for the open period:
                                                        // ordinary transactions and period transactions.
                                                        // Their total is the available balance, and this
                                                        // item's net price must not exceed it.
                                                        var agreementTranstPerAmount = _context.AgreementTransaction
                                                                                    .Where(x => x.id_agreement == item.id_agreement)
                                                                                    .Where(x => x.id_agreement_period == newAgreementPeriod.id_agreement_period)
                                                                                    .Where(x => x.is_period_transaction == false)
                                                                                    .Sum(x => x.amount);

                                                        var agreementTranstPer = _context.AgreementTransaction
                                                                                    .Where(x => x.id_agreement == item.id_agreement)
                                                                                    .Where(x => x.id_agreement_period == newAgreementPeriod.id_agreement_period)
                                                                                    .Where(x => x.is_period_transaction == true)
                                                                                    .Sum(x => x.amount);

                                                        switch (agreemntp.Company.category)
                                                        {
                                                            case 1:
                                                                break;
                                                            case 2:
                                                                double percentageForM = 0;
                                                                // In category 2, a positive percentage first
                                                                // enlarges the period-transaction part. Example:
                                                                // period 1000, ordinary -700 and 10 percent give
                                                                // 1100 - 700 = 400 available, so a net price of 450
                                                                // leaves -50 and throws KernelForbiddenException
                                                                // after the rollback.
                                                                if (agreemntp.percentage_credit_limit.GetValueOrDefault() > 0)
                                                                {
                                                                    percentageForM = (double)agreementTranstPer * (double)agreemntp.percentage_credit_limit / 100;
                                                                    agreementTranstPer = agreementTranstPer + (decimal)percentageForM;

                                                                    if ((agreementTranstPerAmount + agreementTranstPer) - (profilePrice.price - amountDis) < 0)
                                                                    {
                                                                        transaction.Rollback();
                                                                        redeemed = true;
                                                                        throw new KernelForbiddenException("El cliente ya no cuenta con saldo para realizar esta operación");
                                                                    };
                                                                }
                                                                else
                                                                {
                                                                    if ((agreementTranstPerAmount + agreementTranstPer) - (profilePrice.price - amountDis) < 0)
                                                                    {
                                                                        transaction.Rollback();
                                                                        redeemed = true;
                                                                        throw new KernelForbiddenException("El cliente ya no cuenta con saldo para realizar esta operación");
                                                                    };
                                                                }
                                                                break;
                                                            default:
                                                                if ((agreementTranstPerAmount + agreementTranstPer) - (profilePrice.price - amountDis) < 0)
                                                                {
                                                                    transaction.Rollback();
                                                                    redeemed = true;
                                                                    throw new KernelForbiddenException("El cliente ya no cuenta con saldo para realizar esta operación");
                                                                };
                                                                break;
                                                        }
                                                    }

                                                    // The debit records the full profile price as a
                                                    // negative amount, and the credit records the
                                                    // discount linked to its WorkOrderDiscount row. Both
                                                    // go into the open period, so later sums for this
                                                    // agreement include them.
                                                    var agreemtTransDebit = new AgreementTransaction
                                                    {
                                                        id_agreement = item.id_agreement ?? 0,
                                                        id_agreement_period = newAgreementPeriod.id_agreement_period,
                                                        id_work_order = id_WorkOrder,
                                                        id_work_order_profiles = addWorkOrderProfile.id_work_order_profile,
                                                        id_type_agreement_transaction = 2, // Perfil
                                                        is_period_transaction = false,
                                                        amount = -profilePrice.price
                                                    };

                                                    var agreemtTransCredit = new AgreementTransaction
                                                    {
                                                        id_agreement = item.id_agreement ?? 0,
                                                        id_agreement_period = newAgreementPeriod.id_agreement_period,
                                                        id_work_order = id_WorkOrder,
                                                        id_work_order_profiles = addWorkOrderProfile.id_work_order_profile,
                                                        id_work_order_discount = workOrderDiscountAgree.id_work_order_discount,
                                                        id_type_agreement_transaction = 3, // Descuento
                                                        is_period_transaction = false,
                                                        amount = amountDis
                                                    };

                                                    _context.Add(agreemtTransDebit);
                                                    _context.Add(agreemtTransCredit);
                                                    // Both transactions are saved together, after the
                                                    // balance check has passed.
                                                    await _context.SaveChangesAsync();
                                                }
                                            }

                                        }
                                        catch (Exception e)
                                        {
                                            throw e;
                                        }
                                    }
                                }
                                else if (item.id_exam != null)
                                {
                                    // A single exam follows the same steps as a profile exam. The
                                    // difference is that its price comes from the Price table and
                                    // its specimen flags come from the item instead of a specimen
                                    // entry.
                                    bool is_imagenology = false;

                                    var exam = await _context.Exams.Where(exa => exa.id_exam == item.id_exam).FirstOrDefaultAsync();
                                    // An unknown exam id is skipped with continue, so the rest of
                                    // the order is still created without it.
                                    if (exam == null)
                                        continue;

                                    //We validate if is a imagenology
                                    var examen = await _context.Exams.Include(x => x.Section).FirstOrDefaultAsync(x => x.id_exam == item.id_exam);

                                    if (examen == null)
                                        throw new KernelNotFoundException("No se encontro el examen o su sección");

                                    is_imagenology = examen.Section != null ? examen.Section.is_imagenology : false;

                                    var exam_method = await _context.ExamMethods.FirstOrDefaultAsync(em => em.id_exam == item.id_exam && em.firstOption == true && em.is_active == true);
                                    // A missing method throws KernelConflictException here, while
                                    // the profile branch throws KernelNotFoundException for the
                                    // same case.
                                    if (exam_method == null && !is_imagenology)
                                        throw new KernelConflictException($"El examen {item.name} no cuenta con un metodo");

                                    //Validar
                                    if (item.id_price != null && item.id_price > 0)
                                    {
                                        // The catalogue price plus the urgent surcharge is charged
                                        // when a price id is given. A price id with no row adds
                                        // nothing.
                                        var priceABls = await _context.Price.Where(x => x.id_price == item.id_price).FirstOrDefaultAsync();
                                        if (priceABls != null)
                                            amountAdditionals += priceABls.price + item.urgent_price;
                                    }
                                    try
                                    {
                                        id_estatus = 1;
                                        // Status 14 is used when the item's specimen is not
                                        // checked and status 1 when it is. The value goes to both
                                        // the exam row and the log entry.
                                        if (!item.check_specimen)
                                        {
                                            id_estatus = 14;
                                        }
                                        else
                                        {
                                            id_estatus = 1;
                                        }

                                        bool check_specimen = false;

                                        // With tracking enabled, check_specimen stores
                                        // check_forwarded. check_specimen_date still follows the
                                        // item's own check_specimen flag.
                                        if (toma_traking)
                                        {
                                            check_specimen = item.check_forwarded;
                                        }
                                        else
                                        {
                                            check_specimen = item.check_specimen;
                                        }

                                        var work_order_exam = new WorkOrderExam
                                        {
                                            id_work_order = id_WorkOrder,
                                            id_work_order_profile = null,
                                            id_exam = item.id_exam ?? 0,
                                            id_exam_method = is_imagenology ? null : exam_method.id_exam_method,
                                            id_price = item.id_price == 0 ? null : item.id_price,
                                            check_forwarded = item.check_forwarded,
                                            check_specimen = check_specimen,
                                            check_specimen_date = !item.check_specimen ? null : (DateTime?)date_now,
                                            is_urgent = item.is_urgent,
                                            is_canceled = false,
                                            id_estatus_exam = (int?)id_estatus,
                                            price_urgent = item.urgent_price,
                                            is_wo_modified = false,
                                            enable_tax = iva
                                        };

                                        // A single exam has no profile row, and a zero price id is
                                        // stored as null.
                                        _context.WorkOrderExam.Add(work_order_exam);

                                        await _context.SaveChangesAsync();

                                        var examLogs = new List<ExamLog>();

                                        // Uses the same log handling as profile exams: new row
                                        // when none exists or its logs are null, otherwise the
                                        // stored JSON is extended.
                                        var workOrderExamLogs = await _context.WorkOrderExamLog.Where(x => x.id_work_order_exam == work_order_exam.id_work_order_exam).FirstOrDefaultAsync();
                                        var logE = new ExamLog();
                                        logE.created_at = DateTime.Now.ToString("dd/MM/yyyy hh:mm tt");
                                        logE.id_estatus = id_estatus;
                                        logE.id_user = id_user;
                                        logE.id_exam = item.id_exam ?? 0;
                                        logE.capture = "N/A";
                                        logE.id_exam_method = is_imagenology ? 0 : exam_method.id_exam_method;
                                        logE.id_type_analyte = 0;
                                        logE.id_analyte = 0;

                                        if (workOrderExamLogs != null)
                                        {

                                            if (workOrderExamLogs.logs == null)
                                            {
                                                examLogs.Add(logE);
                                                var jsonNoExist = JsonConvert.SerializeObject(examLogs);
                                                workOrderExamLog = new WorkOrderExamLogs
                                                {
                                                    id_work_order = workOrder.id_work_order,
                                                    id_work_order_exam = work_order_exam.id_work_order_exam,
                                                    logs = jsonNoExist
                                                };
                                                _context.WorkOrderExamLog.Add(workOrderExamLog);
                                                _context.SaveChanges();
                                            }
                                            else
                                            {
                                                examLogs = JsonConvert.DeserializeObject<List<ExamLog>>(workOrderExamLogs.logs);

                                                examLogs.Add(logE);
                                                string logsString = JsonConvert.SerializeObject(examLogs);
                                                workOrderExamLogs.id_work_order = workOrder.id_work_order;
                                                workOrderExamLogs.id_work_order_exam = work_order_exam.id_work_order_exam;
                                                workOrderExamLogs.logs = logsString;

                                                await _context.SaveChangesAsync();


                                            }
                                        }
                                        else
                                        {
                                            examLogs.Add(logE);
                                            string json = JsonConvert.SerializeObject(examLogs);

                                            workOrderExamLog = new WorkOrderExamLogs
                                            {
                                                id_work_order = workOrder.id_work_order,
                                                id_work_order_exam = work_order_exam.id_work_order_exam,
                                                logs = json
                                            };
                                            _context.WorkOrderExamLog.Add(workOrderExamLog);
                                            _context.SaveChanges();
                                        }

                                        if (work_order_exam.id_work_order_exam != 0)
                                            examtoma.Add(work_order_exam.id_work_order_exam);

                                        //We Add his discounts
                                        if (item.id_common_discount > 0)
                                        {

                                            // Uses the same auto_redeem rule as profiles, but
                                            // FindAsync on Price gives the base. A price id with
                                            // no row makes price null at this point.
                                            if (item.auto_redeem)
                                            {

                                                var price = await _context.Price.FindAsync(item.id_price);

                                                decimal amountDis = price.price * (item.discount / 100);
                                                var workOrderDicount = new WorkOrderDiscount
                                                {
                                                    id_work_order_profile = null,
                                                    id_work_order_exam = work_order_exam.id_work_order_exam,
                                                    id_common_discount = item.id_common_discount ?? 0,
                                                    id_agreement = null,
                                                    amount = amountDis,
                                                    percentage = (float)item.discount,
                                                };
                                                _context.WorkOrderDiscount.Add(workOrderDicount);
                                                //Validation
                                                await _context.SaveChangesAsync();

                                                amountAdditionals -= Math.Abs(amountDis);
                                            }
                                        }
                                        else if (item.id_special_discount > 0)
                                        {
                                            // Special discounts for single exams use the exam's
                                            // Price as the base. The used_at stamp and the daily
                                            // limit check work the same way as in the profile
                                            // branch.
                                            var price = await _context.Price.FindAsync(item.id_price);
                                            decimal amountDis = price.price * (item.discount / 100);

                                            var workOrderSpecialDicount = new WorkOrderDiscount
                                            {

                                                id_work_order_profile = null,
                                                id_work_order_exam = work_order_exam.id_work_order_exam,
                                                id_special_discount = item.id_special_discount ?? 0,
                                                id_agreement = null,
                                                amount = amountDis,
                                                percentage = (float)item.discount,
                                            };

                                            var SpecDiscount = await _context.SpecialDiscount.Where(x => x.id_special_discount == item.id_special_discount).FirstOrDefaultAsync();
                                            SpecDiscount.used_at = DateTime.Now;

                                            _context.WorkOrderDiscount.Add(workOrderSpecialDicount);
                                            //Validation
                                            await _context.SaveChangesAsync();

                                            amountAdditionals = amountAdditionals - Math.Abs(amountDis);

                                            // Sums today's discounts for this patient across every
                                            // order created today, including exam and profile
                                            // discounts, and compares the total with the
                                            // configured limit.
                                            var woSpecialList = await _context.WorkOrder.Where(x => x.id_patient == patient && x.created_at.Date == DateTime.Now.Date).Select(x => x.id_work_order).ToListAsync();

                                            decimal amounWO = 0;
                                            decimal limitDisSpecial = Convert.ToDecimal(_config["ConfigApp:limit_discount_special"]);


                                            foreach (var woId in woSpecialList)
                                            {
                                                decimal amountExam = _context.WorkOrderDiscount.Include(x => x.workOrderExam).Where(x => x.id_work_order_exam != null).Where(x => x.workOrderExam.id_work_order == woId).Sum(x => x.amount);

                                                decimal amountProfile = _context.WorkOrderDiscount.Include(x => x.workOrderExam).Where(x => x.id_work_order_profile != null).Where(x => x.workOrderProfile.id_work_order == woId).Sum(x => x.amount);

                                                amounWO = amountExam + amountProfile + amounWO;
                                            }

                                            if (amounWO > limitDisSpecial)
                                            {
                                                transaction.Rollback();
                                                redeemed = true;
                                                throw new KernelConflictException($"El total del descuento excedio el limite de descuento de: { limitDisSpecial}");
                                            }

                                        }
                                        else if (item.id_agreement > 0)
                                        {

                                            // The agreement discount for a single exam uses the
                                            // Price row as its base. After saving the discount it
                                            // runs the same surcharge handling, open-period lookup
                                            // and balance checks as the profile branch.
                                            var price = await _context.Price.FindAsync(item.id_price);

                                            decimal amountDis = price.price * (item.discount / 100);

                                            var agreemntp = _context.Agreements.Include(x => x.Company).Include(x => x.FinancingMethods).Where(x => x.id_agreement == item.id_agreement).First();
                                            var workOrderDiscountAgree = new WorkOrderDiscount
                                            {

                                                id_work_order_profile = null,
                                                id_work_order_exam = work_order_exam.id_work_order_exam,
                                                id_agreement = item.id_agreement,
                                                id_agreement_test_range = item.id_agreement_test_range,
                                                amount = amountDis,
                                                percentage = (float)item.discount,
                                            };

                                            _context.WorkOrderDiscount.Add(workOrderDiscountAgree);
                                            //Validation
                                            await _context.SaveChangesAsync();

                                            if (amountDis < 0)
                                            {
                                                amountDis = amountDis * -1;
                                                amountAdditionals = amountAdditionals + Math.Abs(amountDis);
                                            }
                                            else
                                            {
                                                amountAdditionals = amountAdditionals - Math.Abs(amountDis);
                                            }

                                            if (agreemntp.id_company != null && agreemntp.id_doctor == null)
                                            {
                                                var newAgreementPeriod = await _context.AgreementPeriod.Where(x => x.id_agreement == item.id_agreement && x.to == null).OrderByDescending(x => x.id_agreement_period).FirstOrDefaultAsync();

                                                if (newAgreementPeriod == null)
                                                {
                                                    newAgreementPeriod = new AgreementPeriod
                                                    {
                                                        id_agreement = item.id_agreement ?? 0,
                                                        from = DateTime.Now
                                                    };
                                                    _context.AgreementPeriod.Add(newAgreementPeriod);
                                                    //Validation
                                                    await _context.SaveChangesAsync();
                                                }

                                                if (agreemntp.FinancingMethods.name == "CREDITO")
                                                {
                                                    double AmmountCredit = (double)agreemntp.credit_limit;
                                                    // Same owed-balance calculation as for profiles,
                                                    // using the exam price. Example: a sum of -500 and a
                                                    // net price of 100 give 600, which is compared with
                                                    // the limit.
                                                    var agreementTranstPerAmount = _context.AgreementTransaction
                                                        .Where(x => x.id_agreement == item.id_agreement).Where(x => x.id_agreement_period == newAgreementPeriod.id_agreement_period).Sum(x => x.amount);
                                                    agreementTranstPerAmount -= (price.price - amountDis);
                                                    agreementTranstPerAmount = agreementTranstPerAmount * -1;

                                                    switch (agreemntp.Company.category)
                                                    {
                                                        case 1:

                                                            break;
                                                        case 2:

                                                            double percentageFor = 0;

                                                            if (agreemntp.percentage_credit_limit.GetValueOrDefault() > 0)
                                                            {
                                                                percentageFor = AmmountCredit * (double)agreemntp.percentage_credit_limit / 100;
                                                                AmmountCredit = AmmountCredit + percentageFor;

                                                                if ((double)agreementTranstPerAmount > AmmountCredit)
                                                                {
                                                                    transaction.Rollback();
                                                                    redeemed = true;
                                                                    // These throws carry no message. Because redeemed is
                                                                    // set, the outer handlers replace them with
                                                                    // KernelNotFoundException in any case.
                                                                    throw new KernelConflictException();
                                                                }
                                                            }
                                                            else if (agreementTranstPerAmount > agreemntp.credit_limit)
                                                            {
                                                                transaction.Rollback();
                                                                redeemed = true;
                                                                throw new KernelConflictException();
                                                            }

                                                            break;
                                                        default:
                                                            if (agreementTranstPerAmount > agreemntp.credit_limit)
                                                            {
                                                                transaction.Rollback();
                                                                redeemed = true;
                                                                throw new KernelConflictException();
                                                            }

                                                            break;
                                                    }

                                                }
                                                else
                                                {
                                                    // Ordinary and period sums for the open period give
                                                    // the available balance, which must cover this
                                                    // exam's net price.
                                                    var agreementTranstPerAmount = _context.AgreementTransaction
                                                                                .Where(x => x.id_agreement == item.id_agreement)
                                                                                .Where(x => x.id_agreement_period == newAgreementPeriod.id_agreement_period)
                                                                                .Where(x => x.is_period_transaction == false).Sum(x => x.amount);

                                                    var agreementTranstPer = _context.AgreementTransaction
                                                                                .Where(x => x.id_agreement == item.id_agreement)
                                                                                .Where(x => x.id_agreement_period == newAgreementPeriod.id_agreement_period)
                                                                                .Where(x => x.is_period_transaction == true).Sum(x => x.amount);


                                                    switch (agreemntp.Company.category)
                                                    {
                                                        case 1:
                                                            break;
                                                        case 2:
                                                            double percentageForM = 0;
                                                            if (agreemntp.percentage_credit_limit.GetValueOrDefault() > 0)
                                                            {
                                                                percentageForM = (double)agreementTranstPer * (double)agreemntp.percentage_credit_limit / 100;
                                                                agreementTranstPer += (decimal)percentageForM;

                                                                if ((agreementTranstPerAmount + agreementTranstPer) - (price.price - amountDis) < 0)
                                                                {
                                                                    transaction.Rollback();
                                                                    redeemed = true;
                                                                    throw new KernelForbiddenException();
                                                                }
                                                                ;
                                                            }
                                                            else
                                                            {
                                                                if ((agreementTranstPerAmount + agreementTranstPer) - (price.price - amountDis) < 0)
                                                                {
                                                                    transaction.Rollback();
                                                                    redeemed = true;
                                                                    throw new KernelForbiddenException();
                                                                }
                                                                ;
                                                            }
                                                            break;
                                                        default:
                                                            if ((agreementTranstPerAmount + agreementTranstPer) - (price.price - amountDis) < 0)
                                                            {
                                                                transaction.Rollback();
                                                                redeemed = true;
                                                                throw new KernelForbiddenException();
                                                            }
                                                            ;
                                                            break;
                                                    }
                                                }

                                                // The debit records the exam price as a negative
                                                // amount, and the credit below records the discount.
                                                // Both link to the exam row instead of a profile
                                                // row.
                                                var agreemtTransDebit = new AgreementTransaction
                                                {
                                                    id_agreement = item.id_agreement ?? 0,
                                                    id_agreement_period = newAgreementPeriod.id_agreement_period,
                                                    id_work_order = id_WorkOrder,
                                                    id_work_order_exam = work_order_exam.id_work_order_exam,
                                                    id_type_agreement_transaction = 1, // Examen
                                                    is_period_transaction = false,
                                                    amount = (price.price * -1)
                                                };

                                                var agreemtTransCredit = new AgreementTransaction
                                                {
                                                    id_agreement = item.id_agreement ?? 0,
                                                    id_agreement_period = newAgreementPeriod.id_agreement_period,
                                                    id_work_order = id_WorkOrder,
                                                    id_work_order_exam = work_order_exam.id_work_order_exam,
                                                    id_work_order_discount = workOrderDiscountAgree.id_work_order_discount,
                                                    id_type_agreement_transaction = 3, // Descuento
                                                    is_period_transaction = false,
                                                    amount = amountDis
                                                };

                                                _context.Add(agreemtTransDebit);
                                                _context.Add(agreemtTransCredit);
                                                await _context.SaveChangesAsync();
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Inside the single-exam branch, any failure after a
                                        // manual rollback becomes KernelNotFoundException before
                                        // reaching the outer catch.
                                        if (redeemed)
                                            throw new KernelNotFoundException();

                                        throw e;
                                    }
                                }
                            }
                        }

                        // The total is rounded to a whole number before the comparison. Math.Round
                        // on a decimal uses banker's rounding, so 250.5 gives 250 and 251.5 gives
                        // 252.
                        amountAdditionals = Math.Round(amountAdditionals,0);

                        // model.listPayMethods must be non-null here. An empty list skips the
                        // coverage check and records no payments.
                        if(model.listPayMethods.Count >= 1){

                            // The payments must cover the rounded total, otherwise the order is
                            // rejected and rolled back.
                            if(amountAdditionals > model.listPayMethods.Sum(x => x.amount) ){
                                throw new KernelConflictException("El monto de pago es menor al total de la cuenta.");
                            }
                            decimal geterrorpays = 0.0m;
                            // Change is only computed when a cash line is present: the overpayment
                            // minus model.iva, floored at zero. Example: total 900, cash 600 plus
                            // card 500, iva 50 give 1100 - 900 - 50 = 150 of change, so cash is
                            // stored as 450.
                            if(model.listPayMethods.Where(x => x.id_pay_method == cash_id_pay_method).Any()){
                                geterrorpays = model.listPayMethods.Sum(x => x.amount) - amountAdditionals;
                                geterrorpays = geterrorpays - model.iva;
                            }
                            if(geterrorpays < 0){
                                geterrorpays = 0;
                            }
                            foreach(var pays in model.listPayMethods){
                                
                                try
                                {
                                    // Each line looks up its method again. A method named CREDITO
                                    // is stored with fully_paid false, and every other method as
                                    // fully paid. Only the cash line has the change subtracted.
                                    var pType = await _context.PayMethod.Where(x => x.id_pay_method == pays.id_pay_method).FirstOrDefaultAsync();
                                    
                                    var workOrderPayments = new WorkOrderPayments
                                    {
                                        id_work_order = id_WorkOrder,
                                        id_pay_method = pays.id_pay_method,
                                        amount = pays.id_pay_method == cash_id_pay_method ? (pays.amount - geterrorpays) : pays.amount,
                                        fully_paid = pType.name == "CREDITO" ? false : true,
                                        id_user = id_user,
                                        id_branch = branch
                                    };
                                    _context.WorkOrderPayments.Add(workOrderPayments);
                                    await _context.SaveChangesAsync();
                                }
                                catch (Exception e)
                                {
                                    throw e;
                                }

                            }
                        }
                        

                        // Each doctor is linked and saved one at a time. model.listDoctors must be
                        // non-null.
                        if(model.listDoctors.Count >= 1){
                            foreach(var lis in model.listDoctors)
                            {
                                try
                                {
                                    var workOrderDoctors = new WorkOrderDoctors
                                    {
                                        id_work_order = id_WorkOrder,
                                        id_doctor = lis.id_doctor
                                    };
                                    _context.WorkOrderDoctors.Add(workOrderDoctors);
                                    await _context.SaveChangesAsync();
                                }
                                catch (Exception e)
                                {
                                    throw e;
                                }
                            }
                        }
                    }

                    //En caso de querer agrupar los estudios puedes hacer el siguiente procedimiento:

                    var woExams = await _context.WorkOrderExam
                    .Include(x => x.exam).ThenInclude(x => x.Specimen)
                    .Include(x => x.exam).ThenInclude(x => x.SpecimenProvenance)
                    .Include(x => x.exam).ThenInclude(x => x.Section)
                    .Where(x => x.check_specimen == true && x.id_work_order == id_WorkOrder).ToListAsync();

                    //Creamos la lista con los id de los especimines
                    var examsSpecimen = woExams.GroupBy(x => x.exam.id_specimen).Select(x => new ExamGroups { id_specimen = x.Key, workOrderExams = x.ToList() }).ToList();

                    //Empezamos a generar las posibles variables de ticket generacion de codigo de ticket, ticket id, y todos los estudios que necesitaremos imprimir en stickers 
                    WorkOrder workOrder_password = new WorkOrder();
                    // The password is generated after all children exist but before commit, so a
                    // collision retry and the final assignment both happen inside the transaction.
                    // The loop has no retry limit.
                    string password_work_order = "";

                    //Ya que la generacion de codigos es por medio de un random repetitivo iniciamos la validacion de codigos en uso
                    //ya que una vez que creemos un codigo debemos validar que no exista el codigo en otro ticket..
                    //es por eso que hacemos un loop hasta que tengamos un codigo valido
                    while (true)
                    {
                        //Proceso de generacion de codigo de ticket
                        password_work_order = GenerarCodigo(10);

                        //validar si el codigo existe ya en una orden de trabajo
                        workOrder_password = await _context.WorkOrder.Where(x => x.password == password_work_order).FirstOrDefaultAsync();

                        //Cuando salimos del proceso de busqueda en la base de datos nos preguntamos si no existe el codigo, es valido,
                        //de ser correcto lo integramos en nuestro ticket y salimos del loop, de lo contrario iteramos
                        if (workOrder_password == null)
                        {
                            // workOrder is still tracked, so this save writes the password inside
                            // the transaction, and a later rollback discards it as well.
                            workOrder.password = password_work_order;
                            await _context.SaveChangesAsync();
                            break;
                        }
                    }
                    //preparamos la impression de stickers
                    var list_sticker = new List<Sticker25X55InfoViewModel>();
                    // examtoma holds every created exam id, including exams whose check_specimen
                    // is false. All of them are linked to the sticker task below.
                    var printedExams = examtoma;
                    // Both files are built while the transaction is still open. The sticker
                    // filename is queued for printing and also returned to the caller as name_pdf.
                    var filename = await _printTicketService.printStickers(id_WorkOrder, null, true);

                    var ticketfile = await _printTicketService.makeTicket(id_WorkOrder);

                    // The sticker task has is_document false, and its printed_at starts null. Its
                    // id is needed for the PrintedStickerExam links, so it is saved first.
                    var printerTask = new PrinterTask
                    {
                        id_printer_point = model.id_printer_point,
                        printed_at = null,
                        filename = filename,
                        is_document = false
                    };

                    _context.PrinterTasks.Add(printerTask);
                    await _context.SaveChangesAsync();

                    // The ticket task gets .pdf appended to the name from makeTicket and is
                    // flagged as a document.
                    var printerTaskTicket = new PrinterTask
                    {
                        id_printer_point = model.id_printer_point,
                        printed_at = null,
                        filename = ticketfile + ".pdf",
                        is_document = true
                    };

                    _context.PrinterTasks.Add(printerTaskTicket);
                    await _context.SaveChangesAsync();

                    foreach (var idExam in printedExams)
                    {
                        // Each exam is linked to the sticker task with its own save, all inside
                        // the transaction.
                        _context.PrintedStickerExams.Add(new PrintedStickerExam { id_work_order_exam = idExam, id_print_task = printerTask.id_printer_task });
                        await _context.SaveChangesAsync();
                    }

                    // Commit happens before the printer alert, so the alert is only sent once the
                    // order's rows are committed. After this point no exception undoes the order.
                    transaction.Commit();

                    try
                    {
                        // The alert is a GET to Server:PrinterAPI plus the PrintAlert path and the
                        // printer point. Its response status is not checked, and an exception is
                        // only written to the console, so the order stays committed either way.
                        var createHttpClient = new HttpClient();
                        await createHttpClient.GetAsync(_config["Server:PrinterAPI"] + "/remote/Notification/PrintAlert/" + model.id_printer_point);
                    }
                    catch (Exception notifyex) 
                    {
                        Console.WriteLine(notifyex.ToString());        
                    }
                    

                    // The caller gets the sticker filename and the new order id.
                    var result = new ResultViewModel
                    {
                        name_pdf = filename,
                        id_work_order = workOrder.id_work_order,
                    };

                    return result;
                }
                catch (Exception e)
                {
                    // After a manual rollback, redeemed makes this catch throw
                    // KernelNotFoundException without calling Rollback a second time.
                    if (redeemed)
                        throw new KernelNotFoundException();
                    
                    // Every other failure rolls back all rows written in this transaction. The
                    // medical order file stored earlier is not affected.
                    transaction.Rollback();

                    // The agreement/pay-method conflict is rethrown with its original text. Every
                    // other exception is rethrown as it is.
                    if(messageEx != ""){
                        throw new KernelConflictException(messageEx);
                    }

                    throw e;
                }
                finally
                {
                    // The transaction is disposed on every path, whether it committed, rolled back
                    // or threw.
                    if (transaction != null)
                        transaction.Dispose();
                }



            }

            // Reached when patient or branch is 0 and the earlier lookups did not already throw.
            throw new KernelNotFoundException();
        }

    }
}
