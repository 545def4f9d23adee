/*
 * Declares one synchronous method that turns 25 by 55 sticker data into a string, with a default
 * template file name.
 */
using Kernel.Domain.DTO.Configuration.Sticker;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IStickerService
    {
        string makeSticker25mmX55mm(List<Sticker25X55InfoViewModel> stickers, string template = "Label_Template.html");
    }
}
