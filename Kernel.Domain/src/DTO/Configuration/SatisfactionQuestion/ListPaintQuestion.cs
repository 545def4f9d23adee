/*
 * A satisfaction question prepared for display, with its id and text, its type as both a number
 * and a name, its flags and comments, and its ListPaintReagent options.
 */
namespace Kernel.Domain.DTO.Configuration.SatisfactionQuestion
{
    public class ListPaintQuestion
    {
        public int id_satisfaction_question { get; set; }    
        public string question { get; set;}
        public int type {get; set;}
        public string name_type {get; set;}
        public bool required { get; set; }
        public bool visibility { get; set; }
        public string comments { get; set; }
        public List<ListPaintReagent> listReagents { get; set; }
    }
}
