/*
 * Contract for entities with a nullable deleted_at timestamp for soft deletion.
 */
namespace Kernel.Entities
{
    public interface ISoftDelete
    {
        public DateTime? deleted_at { get; set; }
    }
}
