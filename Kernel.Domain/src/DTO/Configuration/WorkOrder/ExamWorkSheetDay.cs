/*
 * Declares an empty class with no access modifier, so it is internal to its assembly.
 */
#nullable disable

namespace Kernel.Domain.DTO.Configuration.WorkOrder
{
    class ExamWorkSheetDay
    {
    }
}
