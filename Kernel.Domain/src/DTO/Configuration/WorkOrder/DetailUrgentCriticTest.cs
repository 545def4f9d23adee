/*
 * Holds two integer totals: urgent-critic work orders and urgent-critic tests.
 */
namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    public class DetailUrgentCriticTest
    {
        public int total_workOrders_urgent_critic { get; set; }
        public int total_test_urgent_critic { get; set; }
    }
}
