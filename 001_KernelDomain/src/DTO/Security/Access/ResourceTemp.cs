namespace Kernel.Domain.DTO.Security.Access
{
    /// <summary>
    /// An API route: lower-case HTTP method and the path pattern of the route.
    /// </summary>
    public class ResourceTemp
    {
        public string method { get; set; }
        public string url { get; set; }
    }
}
