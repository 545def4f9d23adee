namespace Kernel.Domain.Exceptions
{
    /// <summary>
    /// Thrown when the user may not perform the requested action.
    /// </summary>
    public class KernelForbiddenException : Exception
    {
        public KernelForbiddenException() { }

        public KernelForbiddenException(string message) : base(message) { }
    }
}
