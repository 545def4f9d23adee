namespace Kernel.Domain
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the exception followed by those of its inner exceptions, outermost
        /// first, joined by " --> ".
        /// </summary>
        public static string GetFullExceptionMessage(this Exception exception)
        {
            var messages = new List<string>();
            for (var current = exception; current != null; current = current.InnerException)
                messages.Add(current.Message);
            return string.Join(" --> ", messages);
        }
    }
}
