/*
 * Describes a department that belongs to an area, whether it uses consent, and the list of
 * specimens assigned to it.
 */
namespace Kernel.Domain.DTO.Configuration.Departaments
{
    public class DepartamentViewModel
    {
        public int id_departament { get; set; }
        public int id_area { get; set; }
        public string name { get; set; }
        public bool use_consent { get; set; }

        public List<SpecimenViewModel> specimens { get; set; }
    }

    public class SpecimenViewModel
    {
        public int id_specimen { get; set; }
        public string name { get; set; }
        public string abbreviation { get; set; }

        /// <summary>
        /// value and label form a second id and text pair beside id_specimen and name.
        /// </summary>
        public int value { get; set; }
        public string label { get; set; }

    }
}
