namespace Kernel.Entities.Security
{
    /// <summary>
    /// Named group that View rows point to through id_group_view.
    /// </summary>
    public class GroupView
    {
        public int id_group_view { get; set; }
        public string? name { get; set; }
    }
}
