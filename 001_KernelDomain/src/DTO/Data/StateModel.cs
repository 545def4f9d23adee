namespace Kernel.Domain.DTO.Data
{
    public class StateModel
    {
        public int id_state { get; set; }
    }
}
