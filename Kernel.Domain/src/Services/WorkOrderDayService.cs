/*
 * Hands out sequential work order numbers per branch and calendar day, then returns the number
 * padded to four digits. A static dictionary holds one Mutex per branch, created on first use, so
 * callers in this process allocate numbers for a branch one at a time. While holding that mutex,
 * the method reads the highest number stored for the branch and day and saves a new row with the
 * next number.
 */
using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    public class WorkOrderDayService: IWorkOrderDayService
    {
        private readonly DbContextKernel _context;

        public WorkOrderDayService(DbContextKernel context)
        {
            _context= context;
        }

        public static volatile IDictionary<int, Mutex> blocked_list = new Dictionary<int, Mutex>();

        private static readonly object blocked_list_lock = new object();

        public string MakeNumberWorkOrder(int id_branch, DateTime date)
        {
            Mutex branch_mutex;
            // The lock makes the check-then-add atomic, so two first callers for the same branch
            // end up sharing one mutex.
            lock (blocked_list_lock)
            {
                if (!blocked_list.ContainsKey(id_branch))
                {
                    blocked_list.Add(id_branch, new Mutex());
                }
                branch_mutex = blocked_list[id_branch];
            }
            int last_number = 1;
            try
            {
                branch_mutex.WaitOne();    
                // Using date.Date drops the time of day, so every call on the same calendar day
                // shares one sequence.
                var work_order_last = _context.WorkOrderDay.Where(x => x.id_branch == id_branch).Where(x => x.date==date.Date).OrderByDescending(x => x.number).FirstOrDefault();

                if (work_order_last != null)
                {
                    // If the highest stored number is 7, this row gets 8; with no row yet for that
                    // day, the number stays 1.
                    last_number = work_order_last.number+1;
                }
                WorkOrderDay work_order_day = new WorkOrderDay()
                {
                    id_branch = id_branch,
                    date = date.Date,
                    number = last_number
                };
                _context.WorkOrderDay.Add(work_order_day);
                _context.SaveChanges();

                branch_mutex.ReleaseMutex();
            }
            catch(Exception e)
            {
                // The mutex is released before rethrowing, so later callers for this branch are
                // not left waiting.
                branch_mutex.ReleaseMutex();

                throw e;
            }
            string number = last_number.ToString();

            // Zeros are added up to four digits, so 8 becomes "0008"; a number of five or more
            // digits is returned unpadded.
            for (int i=(4-(last_number.ToString().Length)); i > 0; i--)
            {
                number = $"0{number}";
            }
            return number;

        }
    }


}
