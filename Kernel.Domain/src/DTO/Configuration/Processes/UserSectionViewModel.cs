/*
 * One user by id, with first name, paternal and maternal surnames, and username.
 */
namespace Kernel.Domain.DTO.Configuration.Processes
{
    public class UserSectionViewModel
    {
         public int id_user { get; set; }
         public string name { get; set; }
         public string paternal_surname { get; set; }
         public string maternal_surname { get; set; }
         public string username { get; set; }
    }
}
