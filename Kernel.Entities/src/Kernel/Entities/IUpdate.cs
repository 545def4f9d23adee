/*
 * Contract for entities exposing a non-nullable updated_at timestamp.
 */
namespace Kernel.Entities
{
    public interface IUpdate
    {
        public DateTime updated_at { get; set; }
    }
}
