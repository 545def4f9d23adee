/*
 * Flat imaging exam entry, with its section given by name rather than by id.
 */
using System.ComponentModel.DataAnnotations;

namespace Kernel.Domain.DTO.Apis.Imagenology
{
    public class ListExamImagenology
    {
        public int id_exam { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public string section { get; set; }
    }
}
