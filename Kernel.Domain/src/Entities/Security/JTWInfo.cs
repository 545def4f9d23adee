namespace Kernel.Entities.Security
{
    /// <summary>
    /// Payload of a bearer token; Identifier holds the user id.
    /// </summary>
    public class JTWInfo
    {
        public string Identifier { get; set; }
    }
}
