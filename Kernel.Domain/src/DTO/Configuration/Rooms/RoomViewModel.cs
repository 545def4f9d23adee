/*
 * Describes one room by its own id, the ids of its area and department, and its name and code.
 */
namespace Kernel.Domain.DTO.Configuration.Rooms
{
    public class RoomViewModel
    {
        public int id_room { get; set; }
        public int id_area { get; set; }
        public int id_departament { get; set; }
        public string name { get; set; }
        public string code { get; set; }
    }
}
