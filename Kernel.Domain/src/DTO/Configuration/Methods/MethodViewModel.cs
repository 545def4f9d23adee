/*
 * A method with its numeric id, a name and a code string.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Configuration.Methods
{
    public class MethodViewModel
    {
        public int id_method { get; set; }
        public string name { get; set; }
        public string code { get; set; }
    }
}
