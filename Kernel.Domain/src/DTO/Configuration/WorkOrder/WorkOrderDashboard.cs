/*
 * Dashboard data: WorkOrderDetailPatient rows, integer totals for orders, tests, patients and
 * company patients, and lista_excel rows; only the row list is marked required, so validation
 * rejects it when null.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class WorkOrderDashboard
    {
        [Required]
        public List<WorkOrderDetailPatient> WorkOrderDetailPatient {get; set;}
        public int total_Work_Orders{get; set;}
        public int total_ExamAndPerfil{get; set;}
        public int total_MountEP{get; set;}
        public int total_Patient{get; set;}
        public int total_PatienCompany{get; set;}
        public List<Lista_Excel> lista_excel { get; set; }
    }
}
