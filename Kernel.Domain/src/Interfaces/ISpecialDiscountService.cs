/*
 * Declares special discount operations: create, update, delete, list, authorization by a user,
 * lookups by model, code or id, and applying a discount to a work order for a user.
 */
using Kernel.Domain.DTO.Configuration.SpecialDiscounts;
using Kernel.Entities.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface ISpecialDiscountService
    {
        Task<SpecialDiscountViewModel> Create(CreateViewModel model);
        Task Update(UpdateViewModel model);
        Task Delete(int id_special_discount);
        Task<List<ListSpecialDiscountViewModel>> List();
        Task AuthorizedSpecialDiscount(int id_special_discount, int id_user);
        Task<int> GetInformation(GetInformationModel model);
        Task<ValidateCodeViewModel> ValidateCode(string code);
        /// <summary>
        /// Answers the SpecialDiscount entity itself, where the other members answer view models.
        /// </summary>
        Task<SpecialDiscount> GetInformationById(int id_special_discount);
        Task<ValidateCodeViewModel> ApplySpecialDiscountWorkOrder(SpecialDiscountWOViewModel model, int user_id);
    }
}
