namespace Kernel.Entities.Security
{
    /// <summary>
    /// Holds a token hash and its salt per user; there is no plain token field.
    /// </summary>
    public class Authentication
    {
        public int id_user { get; set; }
        public byte[] token_hash { get; set; }
        public byte[] token_salt { get; set; }
    }
}
