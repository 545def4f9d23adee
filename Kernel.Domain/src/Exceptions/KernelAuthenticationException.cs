namespace Kernel.Domain.Exceptions
{
    /// <summary>
    /// Thrown when the user's credentials or token cannot be accepted.
    /// </summary>
    public class KernelAuthenticationException : Exception
    {
        public KernelAuthenticationException() { }
    }
}
