using Kernel.Data;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Makes the aliquot tubes of a work-order exam when a step is tracked (TrackingService.InitTracking):
    /// each GenerateAliquot call prepares one tube, numbered after the exam's tubes already made, and
    /// its first position entry; the caller adds both lists to the context and saves them. informix
    /// holds the tube's code, which the caller gathers for the merge into the legacy system.
    /// </summary>
    public class TubeGenerateService
    {
        private readonly DbContextKernel _context;

        public List<WorkOrderExamTube> workOrderExamTubes { get; } = new List<WorkOrderExamTube>();
        public List<WorkOrderExamTubePositionLog> WorkOrderExamTubePositionLogs { get; } = new List<WorkOrderExamTubePositionLog>();
        public string informix { get; private set; }

        public TubeGenerateService(DbContextKernel context)
        {
            _context = context;
        }

        public void GenerateAliquot(int id_work_order_exam, int id_user)
        {
            Generate(id_work_order_exam, null, id_user);
        }

        public void GenerateAliquot(int id_work_order_exam, int id_template, int id_user)
        {
            Generate(id_work_order_exam, id_template, id_user);
        }

        private void Generate(int id_work_order_exam, int? id_template, int id_user)
        {
            string nim = _context.WorkOrderExam.Where(x => x.id_work_order_exam == id_work_order_exam)
                .Select(x => x.workOrder.nim).First();
            // Tubes already saved and tubes added to this context but not saved yet both count.
            int position = _context.WorkOrderExamTubes.Count(x => x.id_work_order_exam == id_work_order_exam)
                + _context.ChangeTracker.Entries<WorkOrderExamTube>()
                    .Count(x => x.State == EntityState.Added && x.Entity.id_work_order_exam == id_work_order_exam) + 1;
            var tube = new WorkOrderExamTube
            {
                id_work_order_exam = id_work_order_exam,
                id_template = id_template,
                id_user = id_user,
                code = nim + "-" + position.ToString("D2"),
                created_at = DateTime.Now
            };
            workOrderExamTubes.Add(tube);
            WorkOrderExamTubePositionLogs.Add(new WorkOrderExamTubePositionLog
            {
                WorkOrderExamTube = tube,
                position = position,
                id_user = id_user,
                created_at = DateTime.Now
            });
            informix = tube.code;
        }
    }
}
