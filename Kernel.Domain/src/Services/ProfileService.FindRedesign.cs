/*
 * Builds the view model for a single profile lookup. It reads the caller's Authorization header
 * and awaits its validation, then loads the profile record, its price and its curves, and fills a
 * FindProfileViewModel. A missing price or curve list ends the call with null, while a missing
 * profile or patient throws. Curve flags decide whether a common-discount query runs. When a
 * patient id is given, the patient's names are joined into the result.
 */
using Kernel.Domain.DTO.Configuration.Price;
using Kernel.Domain.DTO.Configuration.Profiles;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public partial class ProfileService : IProfileService
    {
        /// <summary>
        /// Returns null when no price or curve list is found. validation_strict rejects profiles
        /// with a non-zero reference price, and available_common_discount must be true, along with
        /// a curve flag, for the discount lookup to run.
        /// </summary>
        public async Task<FindProfileViewModel> Find(int id_profile, int id_commercial_line, int id_branch, int id_company,
            int id_doctor, int id_patient, bool validation_strict = false, bool available_common_discount = false)
        {
            string id_token = _httpContextAccessor.HttpContext.Request.Headers["Authorization"];
            string identity_context = await ValidIdentityContext(id_token);

            // The record from _query later supplies the curve flags; if it is absent, a
            // KeyNotFoundException with a resource-file message is thrown.
            var profileQuery = await _query.FindAll(id_profile).FirstOrDefaultAsync();

            if (profileQuery == null)
                throw new KeyNotFoundException(_tools.GetMessageFromResourceFile("LabelNomenclatureNotFound"));

            // None of these locals is reassigned below, so the result carries these defaults: zero
            // loyalty and load, a template modeling of 1, and null lists and description.
            double load_percentage = 0;
            int template_modeling = 1;
            decimal loyalty = 0;
            bool loyalty_state = false;
            string description = null;

            List<CurveViewModel> curves = null;
            List<ListExamIndicationsViewModel> exam_indications = null;
            List<ProfileExamSpecimenViewModel> exam_specimens = null;
            List<ProfileExamViewModel> exams = null;
            List<ValidateProfileAgreement> valid_agreements = null;
            List<ValidateProfileCommonDiscountsModel> valid_common_discounts = null;

            // Validate curves
            var curves_valid_agreement = false;
            var curves_valid_common_discount = false;


            var price = await FindPriceById(id_profile);
            if (price != null)
            {
                // A zero reference price always passes; a non-zero one fails only when
                // validation_strict is set.
                if (price.reference_price != 0 && validation_strict)
                    throw new Exception(_tools.GetMessageFromResourceFile("LabelValidateReferencePrice"));
            }
            else
                return null;

            #region get reference price amount
            var profile = (await _profileQuery.FindAll((ProfileSpecification)new ProfileSpecification().ById(id_profile))
                .FirstOrDefaultAsync());

            if (profile == null)
                throw new Exception("Perfil no encontrado");
            #endregion

            #region  Get all profile's curves
            // The profile is queried again and passed in; the as cast yields null for any result
            // that is not a List of ProfilePrices, and that also leads to a null return.
            var profileCurves = (await _profileService.GetCurvesByProfile(await _profileQuery.FindAll((ProfileSpecification)new ProfileSpecification().ById(id_profile))
                .FirstOrDefaultAsync()) as List<ProfilePrices>);
            if (profileCurves is null)
                return null;
            #endregion

            #region Checking discounts per branch, business line, patient, doctor and profile
            var commercialLine = (await _commercialLineRepository.GetById(id_commercial_line));

            // profile was already checked for null above, so both flags are set whenever execution
            // reaches here; each is true if any curve of the _query record carries that flag.
            if (commercialLine != null || profile != null)
            {
                curves_valid_agreement = profileQuery.test_profile_curves.Any(x => x.validate_agreement);
                curves_valid_common_discount = profileQuery.test_profile_curves.Any(x => x.validate_common_discount);
            }

            #region Validation the curve agreements

            #region Validation the curves and analytes commons_discount
            // Discounts are fetched only when the caller opts in and at least one curve is flagged
            // validate_common_discount.
            if (curves_valid_common_discount && available_common_discount)
            {
                var common_discounts = await _commonDiscountRepository.FindAllAsync(
                    (CommonDiscountSpecification)new CommonDiscountSpecification()._available(available_common_discount));
            }
            #endregion

            #endregion

            #region Return the Profile model
            #region Profile model
            var profileResult = new FindProfileViewModel()
            {
                id_profile = id_profile,
                name = profile.name,
                loyalty_points = loyalty,
                loyalty_state = loyalty_state,
                load_percentage = (float)load_percentage,
                EstadoPrice = price.EstadoPrice,
                id_profile_category = profile.id_profile_category,
                template_modeling = template_modeling,
                base_sale_price = price.base_sale_price.id - 1,
                description = description,
                curves = curves,
                exam_indications = exam_indications,
                exam_specimens = exam_specimens,
                exams = exams,
                valid_agreements = valid_agreements,
                valid_common_discounts = valid_common_discounts
            };
            #endregion

            #region Set the Patient
            // Zero means no patient; any other id must match a stored patient, or the call throws.
            if (id_patient != 0)
            {
                var patient = await _patientRepository.GetById(id_patient);
                if (patient == null)
                    throw new Exception(_tools.GetMessageFromResourceFile("LabelPatientNotFound"));

                profileResult.patient = new PatientViewModel
                {
                    id = id_patient,
                    name = (patient.name.Trim() + " " + patient.second_name?.Trim()).Trim(),
                    last_name = (patient.last_name.Trim() + " " + patient.second_last_name?.Trim()).Trim()
                };
            }
            #endregion

            #endregion

            #endregion

            return profileResult;
        }
    }
}
