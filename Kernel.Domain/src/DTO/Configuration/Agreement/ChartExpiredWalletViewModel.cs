/*
 * Feeds an expired-wallet chart with a global total and decimal chart series. Three
 * WalletViewModel lists split the accounts into expired, expiring today and reminder groups.
 */
using Kernel.Domain.DTO.Configuration.CommercialLine;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Kernel.Domain.DTO.Configuration.Agreement
{
    public class ChartExpiredWalletViewModel
    {
        [Required]
        [Column(TypeName = "18,2")]
        public decimal totalGlobal { get; set; }

        [Required]
        public List<ChartSeriesViewModel<decimal>> Series { get; set; }
        public List<WalletViewModel> Expired { get; set; }
        public List<WalletViewModel> ExpiredToday { get; set; }
        public List<WalletViewModel> Reminder { get; set; }
    }
}
