namespace Kernel.Entities.Security
{
    public class User : ICreate, IUpdate, ISoftDelete
    {
        public int id_user { get; set; }
        public int? id_dalvetix_users { get; set; }
        /// <summary>
        /// A string, unlike the int id_dalvetix_users above.
        /// </summary>
        public string? id_external { get; set; }
        public string? maternal_surname { get; set; }
        public string? name { get; set; }
        public string? paternal_surname { get; set; }
        public bool personalized_rate { get; set; }
        public string? username { get; set; }
        /// <summary>Salted PBKDF2 hash of the password (UserService); null for employees who sign in through HTDS.</summary>
        public byte[]? password_hash { get; set; }
        /// <summary>
        /// Pairs with password_hash; write both together so the stored hash can be reproduced.
        /// </summary>
        public byte[]? password_salt { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
