/*
 * A login request that carries only a card value as text.
 */
namespace Kernel.Domain.DTO.Security.Users
{
    public class LoginFromCardModel
    {
        public string card { get; set; }
    }
}
