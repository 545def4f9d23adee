/*
 * Declares a class with no members, so an instance carries no data.
 */
namespace Kernel.Domain.DTO.Configuration.ProcessExam
{
    public class ListNims
    { }
}
