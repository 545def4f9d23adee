using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Entities.Security;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.Utilities;
using Kernel.Entities.Administration;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        // Repeat members, out of the build: _context is declared in WorkOrderService.cs, fromFileUtility in
        // WorkOrderService.ExamsDoctors.cs, and WorkOrderService.Create.cs holds the Create that is built (this one reads
        // CreateViewModel members the DTO lacks). The symbol is defined nowhere.
#if WORK_ORDER_TEMPLATE_DESIGN
        private readonly DbContextKernel _context;
        private static IFromFileUtility fromFileUtility;

        public async Task<ResultViewModel> Create(CreateViewModel model, int id_user)
        {
                var LIST_KEYS_ERRORS = new string[] { nameof(model.medical_order) };
            using var transaction = _context.Database.BeginTransaction();
            try
            {
                var userExist = await _context.User.FirstOrDefaultAsync(u => u.id_user == id_user);

                if (userExist == null) throw new KernelConflictException("Sin session");

                string medical_order_file = "";

                // Both files are required. A missing or zero-length medical order or receipt stops
                // creation before anything is stored.
                if (model.medical_order != null && model.medical_order.Length > 0)
                {
                    // Only jpg, png, jpeg and pdf are accepted. The stored value is whatever
                    // loadImage returns for the Storage/Work_Orders/Medical_Orders folder.
                    medical_order_file = fromFileUtility.loadImage(model.medical_order, "medical_order_", new string[] { "Storage", "Work_Orders", "Medical_Orders" }, new string[] { "jpg","png","jpeg","pdf"});
                }
                else throw new KernelConflictException("Error en archivos.");

                string response_receipt_file = "";

                if (model.response_receipt != null && model.response_receipt.Length > 0)
                {
                    response_receipt_file = fromFileUtility.loadImage(model.response_receipt, "response_receipt_", new string[] { "Storage", "Work_Orders", "Response_Receipts" }, new string[] { "jpg", "png", "jpeg", "pdf" });
                }
                else throw new KernelConflictException("Error en archivos.");

                // New orders always start with priority 3 and status 1. id_patient is cast from
                // the request, so a null id_patient throws here.
                var new_work_order = new WorkOrder()
                {
                    id_patient = (int)model.id_patient,
                    id_branch = model.id_branch,
                    id_company = model.id_company,
                    id_user = id_user,
                    id_work_order_priority = 3,
                    created_at = model.created_at,
                    medical_order = medical_order_file,
                    response_receipt = response_receipt_file,
                    status = 1
                };

                _context.WorkOrder.Add(new_work_order);
                // Saving here makes the database assign new_work_order.id_work_order, which every
                // value, index and detail row created below copies. When the tariff, template or
                // prototype checks further down throw, the transaction is not committed and the
                // order is not kept.
                await _context.SaveChangesAsync();


                // Only an active tariff (status 1) that matches both branch and company is used.
                // When several match, the first one the database returns is taken.
                var tariff = await _context.Tariffs_Headers
                    .FirstOrDefaultAsync(t => t.id_branch == model.id_branch &&
                                              t.id_company == model.id_company &&
                                              t.status == 1);

                if (tariff == null)
                    throw new KernelConflictException("No existe tarifa para esta sucursal y aseguradora.");

                int id_tariff = tariff.id_tariff;

                var plantilla = _context.WorkOrderTemplateBaseConfiguration
                    .FirstOrDefault(t => t.id_work_order_template == model.id_work_order_template);

                if (plantilla == null)
                    throw new KernelConflictException("Esta plantilla no existe");

                var prototipo = _context.BasedConfigurationWorkOrderPrototype
                    .FirstOrDefault(t => t.id_based_configuration_work_order_prototype == plantilla.id_based_configuration_work_order_prototype);

                if (prototipo == null)
                    throw new KernelConflictException("El prototipo de la plantilla no existe");

                var configuracion_plantilla = await _context.PrototypeWorkOrder
                    .Where(pw => pw.id_based_configuration_work_order_prototype == prototipo.id_based_configuration_work_order_prototype)
                    .OrderBy(pw => pw.order)
                    .ToListAsync();

                // When the prototype has no configuration rows, the order is not given any details
                // or values.
                if (configuracion_plantilla == null || configuracion_plantilla.Count == 0)
                    throw new KernelConflictException("La configuración de la plantilla no existe");



                // configuracion_plantilla is already in memory, so this Contains becomes an IN
                // list of its classification ids. A classification listed twice in the template
                // still yields one item here, and so one detail.
                var procedimientos_originales = _context.ItemsClasification
                    .Where(item => configuracion_plantilla
                        .Select(pw => pw.id_item_clasification)
                        .Contains(item.id_item_clasification))
                    .ToList();


                // The template's stored imaging values are those of its classifications that belong
                // to no work order; other orders' values stay theirs. Every match is copied to the
                // new order.
                var valores_imagenologicos = _context.ValuesImageProcedure
                    .Where(vip => vip.id_work_order == 0 && procedimientos_originales
                        .Select(c => c.id_item_clasification)
                        .Contains(vip.id_item_clasification))
                    .ToList();

                // When there are no imaging values, no values and no indices are copied. The order
                // still gets its details.
                if (valores_imagenologicos.Count > 0)
                {

                    var idsValoresImagenologicos = valores_imagenologicos.Select(vip => vip.id_values_image_procedure).ToList();

                    var indices_valores_imagenologicos = _context.IndicesValuesImageProcedure
                    .Where(ivip => idsValoresImagenologicos.Contains(ivip.id_values_image_procedure))
                    .ToList();

                    // Copied index rows keep id_values_image_procedure at 0. They are tied to the
                    // new order only through id_work_order, not to the value rows copied below.
                    var newIndices = indices_valores_imagenologicos.Select(original => new IndicesValuesImageProcedure{
                        id_values_image_procedure = 0,
                        id_work_order = new_work_order.id_work_order,
                        id_index_image_procedure = original.id_index_image_procedure,
                        status = 1,
                        indice_radiologico = original.indice_radiologico,
                        order_by = original.order_by,
                        title = original.title
                    }).ToList();

                    _context.IndicesValuesImageProcedure.AddRange(newIndices);


                    var newValues = valores_imagenologicos.Select(original => new ValuesImageProcedure{
                        id_values_image_procedure = 0,
                        id_work_order = new_work_order.id_work_order,
                        id_item_clasification = original.id_item_clasification,
                        status = 1,
                        diagnostic = original.diagnostic,
                    }).ToList();

                    _context.ValuesImageProcedure.AddRange(newValues);
                }     

                var work_order_priority_info = await _context.WorkOrderPriority
                    .FirstOrDefaultAsync(wop => wop.id_work_order_priority == 3);

                // Each template classification becomes one detail at the branch tariff, with
                // amount 1, price 0, copago 0, not bilateral and priority 3. name_priority comes
                // from the request rather than the priority row.
                var newDetails = procedimientos_originales.Select(original => new WorkOrderDetail
                {
                    id_item_clasification = original.id_item_clasification,
                    id_tariff = id_tariff,
                    id_work_order = new_work_order.id_work_order,
                    id_user_received = id_user,
                    id_work_order_priority = 3,
                    ccf = original.ccf,
                    name_priority = model.work_order_details.name_priority,
                    bilateral = false,
                    amount = 1,
                    price = 0,
                    commentary = "",
                    copago = 0,
                    date_execution = DateTime.Now
                }).ToList();

                _context.WorkOrderDetail.AddRange(newDetails);
                // The details are saved before their history rows are built, so that each detail
                // has its generated id_work_order_detail and date_created to reference.
                await _context.SaveChangesAsync();

                // One history row is written per new detail. Its text names the priority 3 row
                // read above.
                var workOrderDetailHistories = newDetails.Select(detail => new WorkOrderDetailHistory
                {
                    id_work_order_detail = detail.id_work_order_detail,
                    description = $"Edición completa de registro - El {detail.date_created} se le cambió la prioridad a " +
                                   $"{work_order_priority_info.name} ({work_order_priority_info.priority}) usando el id_work_order_priority = 3 ",
                    action = "Update",
                    status = 1,
                    id_user = id_user,
                }).ToList();

                _context.WorkOrderDetailHistory.AddRange(workOrderDetailHistories);
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();

                return new ResultViewModel()
                {
                    Message = $"Se ha creado una nueva orden de trabajo con id {new_work_order.id_work_order} y los detalles se crearon correctamente.",
                    Keys = { new_work_order.id_work_order }
                };

            }
            catch (Exception ex)
            {
                // Source carries the field keys joined by ", ", then "|" and the message. For
                // example, "Sin session" becomes "medical_order|Sin session". Callers can use it
                // to tie the error to a form field.
                ex.Source = String.Join(", ", LIST_KEYS_ERRORS) + "|" + ex.Message;
                throw ex;
            }
        }       
#endif

        public async Task UpdateFilesPatient(int id_work_order, FilesPatientViewModel model)
        {
            var work_order = await _context.WorkOrder.Where(w => w.id_work_order == id_work_order).FirstOrDefaultAsync();

            // An unknown id is reported as a conflict here, while Delete reports it as not found.
            if (work_order == null)
            {
                throw new KernelConflictException("No se pudo actualizar.");
            }
            string medical_order_file = "";
            // With no file or an empty one, medical_order is set to an empty string, replacing the
            // stored reference.
            if (model.medical_order != null && model.medical_order.Length > 0)
            {
                medical_order_file = fromFileUtility.loadImage(model.medical_order, "medical_order_", new string[] { "Storage", "Work_Orders", "Medical_Orders" }, new string[] { "jpg", "png", "jpeg", "pdf" });
            }

            work_order.medical_order = medical_order_file;
            await _context.SaveChangesAsync();
        }       

        public async Task Delete(int id_work_order)
        {
            var work_order = await _context.WorkOrder.Where(wo => wo.id_work_order == id_work_order).FirstOrDefaultAsync();

            if (work_order == null) throw new KernelNotFoundException();

            _context.WorkOrder.Remove(work_order);

            await _context.SaveChangesAsync();
        }

        public async Task<List<WorkOrderViewModel>> List()
        {
            // Orders are listed newest first by created_at. id_work_order_priority is always null
            // in this list, and only the priority name and level are filled.
            return await _context.WorkOrder
                .OrderByDescending(wo => wo.created_at)
                .Select(wo => new WorkOrderViewModel
                {
                    id_work_order = wo.id_work_order,
                    id_patient = wo.id_patient ?? 0,
                    id_branch = wo.id_branch,
                    id_company = wo.id_company,
                    id_work_order_priority = null,
                    name_priority = wo.WorkOrderPriority.name,
                    priority = wo.WorkOrderPriority != null ? wo.WorkOrderPriority.priority : 0,
                    name_patient = wo.patient.name,
                    name_branch = wo.branch.name,
                    name_company = wo.company.name
                })
                .ToListAsync();
        }
    }

}
