namespace Kernel.Entities.Command
{
    /// <summary>
    /// Analyte type ids (TypeAnalyte.id_type_analyte) in the numbering of FileHelper.TiposAnalito,
    /// which the literals of ExamService.CaptureAnalytes follow: 2 numeric, 3 computed, 4 qualitative, 5
    /// microbiology, 7 complex. No literal in the code names the smear and culture types; they
    /// take ids of their own.
    /// </summary>
    public static class AnalyteType
    {
        public const int Numeric = 2;
        public const int Compute = 3;
        public const int Qualitative = 4;
        public const int Microbiology = 5;
        public const int Complex = 7;
        public const int Smear = 8;
        public const int Cultures = 9;
    }
}
