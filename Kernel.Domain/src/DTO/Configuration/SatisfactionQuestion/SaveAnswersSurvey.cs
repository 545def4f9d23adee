/*
 * Submits the answered questions for a nim, with start, end and end-time values all sent as
 * strings rather than DateTime.
 */
namespace Kernel.Domain.DTO.Configuration.SatisfactionQuestion
{
    public class SaveAnswersSurvey
    {
        public List<ListPaintQuestion> listPaintQuestions { get; set; }
        public string nim { get; set; }
        public string date_ini { get; set; }
        public string date_end { get; set; }
        public string date_time_end { get; set; }
        
    }
}
