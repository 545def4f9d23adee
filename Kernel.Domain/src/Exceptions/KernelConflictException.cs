namespace Kernel.Domain.Exceptions
{
    /// <summary>
    /// Thrown when a request clashes with the stored data or breaks a business rule.
    /// </summary>
    public class KernelConflictException : Exception
    {
        public KernelConflictException() { }

        public KernelConflictException(string message) : base(message) { }
    }
}
