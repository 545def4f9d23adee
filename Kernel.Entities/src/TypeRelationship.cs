namespace Kernel.Entities.Configuration
{
    public class TypeRelationship
    {
        /// <summary>
        /// The key keeps the releationship spelling; renaming it changes the mapped name.
        /// </summary>
        public int id_type_releationship { get; set; }
        public string? code { get; set; }
        public string? name { get; set; }
    }
}
