namespace Kernel.Domain.Exceptions
{
    /// <summary>
    /// Thrown when a requested record does not exist.
    /// </summary>
    public class KernelNotFoundException : Exception
    {
        public KernelNotFoundException() { }

        public KernelNotFoundException(string message) : base(message) { }
    }
}
