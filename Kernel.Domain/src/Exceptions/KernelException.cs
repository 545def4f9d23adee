namespace Kernel.Domain.Exceptions
{
    /// <summary>
    /// Thrown for a failure inside the domain that is not one of the more specific cases.
    /// </summary>
    public class KernelException : Exception
    {
        public KernelException() { }

        public KernelException(string message) : base(message) { }
    }
}
