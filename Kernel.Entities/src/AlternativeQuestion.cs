namespace Kernel.Entities.Configuration
{
    /// <summary>
    /// Pairs an id_alternative_question with one id_satisfaction_question_reagent; no navigation is
    /// declared.
    /// </summary>
    public class AlternativeQuestion
    {
        public int id_alternative_question { get; set; }
        public int id_satisfaction_question_reagent { get; set; }
    }
}
