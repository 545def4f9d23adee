/*
 * Contract for entities exposing a non-nullable created_at timestamp.
 */
namespace Kernel.Entities
{
    public interface ICreate
    {
        public DateTime created_at { get; set; }
    }
}
