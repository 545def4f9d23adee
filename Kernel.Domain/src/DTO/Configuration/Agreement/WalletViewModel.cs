namespace Kernel.Domain.DTO.Configuration.Agreement
{
    /// <summary>
    /// One entry of the expired-wallet chart: an expired agreement, a reminder or a notice, told apart
    /// by className_status; only the id and name of its own kind are set.
    /// </summary>
    public class WalletViewModel
    {
        public string className_status { get; set; }
        public int idExpired { get; set; }
        public string nameExpired { get; set; }
        public int idReminder { get; set; }
        public string nameReminder { get; set; }
        public int idExpiredToday { get; set; }
        public string nameExpiredToday { get; set; }
    }
}
