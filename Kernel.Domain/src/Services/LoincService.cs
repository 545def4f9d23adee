/*
 * Searches LOINC codes that no Mapto row uses yet, showing the Spanish component name when one is
 * linked. It also renders a 25x55 mm sticker from one fixed sample record through the injected
 * sticker service.
 */
#nullable disable
using Kernel.Data;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Companies;
using Kernel.Domain.DTO.Configuration.Loincs;
using Kernel.Domain.DTO.Configuration.Sticker;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public class LoincService : ILoincService
    {
        private readonly DbContextKernel _context;
        private readonly Kernel.Domain.Interfaces.IStickerService _stickerService;
        private static IFromFileUtility fromFileUtility = new IFromFileUtility();
        public LoincService(DbContextKernel context, Kernel.Domain.Interfaces.IStickerService stickerService)
        {
            _context = context;
            _stickerService = stickerService;

        }

        /// <summary>
        /// Codes found in any Mapto row are excluded before matching. The match is a substring test
        /// against the Spanish component if linked, otherwise the base component. An empty query
        /// matches every unused code.
        /// </summary>
        public async Task<List<LoincViewModel>> Search(string query)
        {
            //Se obtiene la lista de Loincs que ya estan en uso
            List<string> loincs_not_use = await this._context.Maptos
                                                        .Select(m => m.loinc)
                                                        .Distinct()
                                                        .ToListAsync();


            //Buscando loincs en LoincES
            await this._context.LoincEs
                                .Select(l => new { l.loinc_num, l.component })
                                .Distinct()
                                .ToListAsync();

            // Each result reads as the component followed by the code in brackets. For example,
            // component "Glucosa" with code "2345-7" gives "Glucosa[2345-7]".
            List<LoincViewModel> result = await this._context.Loincs
                                                    .Include(i => i.LoincEs)
                                                    .Where(l => !loincs_not_use.Contains(l.loinc_num) && (l.LoincEs != null ? l.LoincEs.component : l.component).Contains(query))
                                                    .Select(i => new LoincViewModel()
                                                    {
                                                        id_component = i.loinc_num,
                                                        component = $"{(i.LoincEs != null ? i.LoincEs.component : i.component)}[{i.loinc_num}]"
                                                    })
                                                    .ToListAsync();

            return result;
        }

        /// <summary>
        /// Builds a one-item list and returns whatever makeSticker25mmX55mm produces for it with
        /// the "Label_Template.html" template.
        /// </summary>
        public string CodigoBarras()
        {
            List<Sticker25X55InfoViewModel> data = new List<Sticker25X55InfoViewModel>();

            // The record's values are fixed. Its codebar is the nim with the hyphen removed, so
            // "101210621-1001" becomes "1012106211001".
            Sticker25X55InfoViewModel data1 = new Sticker25X55InfoViewModel(); data1.name = "Perez Perez Pedro"; data1.date = "21/07/2021"; data1.nim = "101210621-1001"; data1.codebar = "1012106211001"; data1.branch_name = "001-ASESORES"; data1.gender = "MASC"; data1.age = "25 años"; data1.transport = "MEDIO UTM"; data1.exam_name = "AG COVID PBA RAPIDA"; data1.section_name = "SERO"; data1.birthday = "2023/01/01";

            data.Add(data1);

            return _stickerService.makeSticker25mmX55mm(data, "Label_Template.html");

        }

    }
}
