namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Ties a user to an app and a branch; these ids drop the id_ prefix used elsewhere.
    /// </summary>
    public class UserApp
    {
        public int app_id { get; set; }
        public int branch_id { get; set; }
        public int user_id { get; set; }
    }
}
