namespace Kernel.Entities.Command
{
    /// <summary>
    /// Analyte type ids (TypeAnalyte.id_type_analyte) under the names the capture code uses. The
    /// ids follow the literals of ExamService.7, which does the same work with numbers: 2 takes
    /// integers only, 3 integers and decimals, 4 and 5 a range with replace text, 7 a range
    /// without it. No literal in the code names the smear and culture types; they take ids of
    /// their own.
    /// </summary>
    public static class AnalyteType
    {
        public const int Compute = 2;
        public const int Result = 3;
        public const int Number = 4;
        public const int Reactive = 5;
        public const int Freetext = 7;
        public const int Smear = 8;
        public const int Cultures = 9;
    }
}
