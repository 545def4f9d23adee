/*
 * Declares the micro quoter workflow: creating and updating a quoter for a user, rendering it as a
 * PDF string, listing by date range, and reading or saving its sampling data and individual
 * samples.
 */
using Kernel.Domain.DTO.Configuration.Micro.Quoter;
using Kernel.Domain.DTO.Configuration.Quoter;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces.Micro
{
    public interface IQuoterDeterminationsService
    {
        Task<QuoterReturn> Create(CreateQuoterModel model,int id_user);

        Task<string> CreatePdfQuoter(GetQuoterModel model);
        Task<List<ItemDiary>> ListQuoter(string date1, string date2);
        /// <summary>
        /// DetailQuoter and FindQuoter both look up by string code but return different types.
        /// </summary>
        Task<DataSampling> DetailQuoter(string code);
        Task<DataSampling> SaveQuoter(DataSampling model);
        Task<ItemDetailSample> SaveIndividualSample(ItemDetailSample model);
        Task<FindDetailQuoter> FindQuoter(string code);
        Task<QuoterReturn> Update(UpdateQuoter model,int id_user);
        Task<RespItemDetailSample> GetDataDetailSample(int id_mic_detail_sample);
        /// <summary>
        /// Both dates default to null, unlike ListQuoter, which requires them.
        /// </summary>
        Task<List<ListQuoterMicViewModel>> ListMic(string date_from = null, string date_to = null);
    }
}
