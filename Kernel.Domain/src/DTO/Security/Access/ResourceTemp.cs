namespace Kernel.Domain.DTO.Security.Access
{
    /// <summary>
    /// An API route: lower-case HTTP method and the path pattern of the route. Compared by value
    /// (AccessService.GetMissingUrls takes the API's routes Except those stored).
    /// </summary>
    public record ResourceTemp
    {
        public string method { get; set; }
        public string url { get; set; }
    }
}
