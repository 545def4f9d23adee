namespace Kernel.Entities.Security
{
    /// <summary>
    /// Links a user to a role, with its own deleted_at field.
    /// </summary>
    public class UserRole : ISoftDelete
    {
        public int id_role { get; set; }
        public int id_user { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
