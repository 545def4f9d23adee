namespace Kernel.Entities.Operation
{
    /// <summary>
    /// The domain-wide helpers the cash cut reaches as KernelDomain.Instance (its currency conversion).
    /// </summary>
    public class KernelDomain
    {
        public static KernelDomain Instance { get; } = new KernelDomain();

        public CurrencyService CurrencyService { get; } = new CurrencyService();
    }
}
