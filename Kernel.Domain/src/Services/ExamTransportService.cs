/*
 * Declares ExamTransportService, a class with no members or behavior.
 */
namespace Kernel.Domain.Services;

public class ExamTransportService
{
    
}
