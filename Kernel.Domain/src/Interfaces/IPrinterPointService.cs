/*
 * Declares the printer point operations: list, create from a CreateViewModel answering the stored
 * view, update, and delete by id.
 */
using Kernel.Domain.DTO.Configuration.PrinterPoints;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IPrinterPointService
    {
        Task<List<PrinterPointViewModel>> List();
        Task<PrinterPointViewModel> Create(CreateViewModel model);
        Task Update(UpdateViewModel model);
        Task Delete(int id_printer_point);
    }
}
