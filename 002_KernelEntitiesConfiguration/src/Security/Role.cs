namespace Kernel.Entities.Security
{
    public class Role : ISoftDelete
    {
        public int id_role { get; set; }
        public string? name { get; set; }
        public DateTime? deleted_at { get; set; }

        public ICollection<RoleView>? roleViews { get; set; }
    }
}
