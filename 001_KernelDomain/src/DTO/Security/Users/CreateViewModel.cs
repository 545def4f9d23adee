namespace Kernel.Domain.DTO.Security.Users
{
    public class CreateViewModel
    {
    }
}
