namespace Kernel.Domain
{
    /// <summary>
    /// Values shared by the whole process: the user the services act for.
    /// </summary>
    public static class Globals
    {
        public static Access UserAccess { get; set; } = new Access();

        public class Access
        {
            public int user_id { get; set; }
        }
    }
}
