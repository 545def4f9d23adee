/*
 * Manages patient records stored through the Entity Framework context: creating, updating,
 * deleting, listing, searching and filtering them, and returning detailed or tax views. Create
 * gives each new patient the next sequential code and, for members, a 32-character card id. The
 * update methods keep, replace or clear that card id depending on membership and any card number
 * sent. Listing and filtering turn each member's card id into a base64 PNG QR code, and a member
 * with no id gets one generated and saved during the read. UpdateShort stores uploaded ID images
 * through a shared file helper, and old images are deleted only when their names resolve inside
 * the storage folder.
 */
using Kernel.Data;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Patients;
using Kernel.Domain.DTO.Configuration.SocialGender;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using QRCoder;
using System.Text.RegularExpressions;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Failures are reported by throwing KernelConflictException or KernelNotFoundException with
    /// user-facing messages, never by return codes.
    /// </summary>
    public class PatientService : IPatientService
    {
        /// <summary>
        /// Every read and write goes through this context. Each writing method calls
        /// SaveChangesAsync itself before returning, so callers need no extra save step.
        /// </summary>
        private readonly DbContextKernel _context;
        /// <summary>
        /// Create, Update and UpdateShort use this to register a social gender the user typed in.
        /// The id it returns replaces the patient's selected social gender only when it is greater
        /// than zero.
        /// </summary>
        private readonly ISocialGenderService _socialGenderService;
        public PatientService(DbContextKernel context, ISocialGenderService socialGenderService)
        {
            _context = context;
            _socialGenderService = socialGenderService;
        }

        /// <summary>
        /// A single static helper shared by all instances of the service. UpdateShort passes
        /// uploaded ID images to its loadImage, and FindPatientId reads them back through getImage.
        /// </summary>
        private static IFromFileUtility fromFileUtility = new IFromFileUtility();

        /// <summary>
        /// Returns true only when fileName, combined with the ID image folder and made absolute,
        /// still lies strictly inside that folder. It guards both the file delete in UpdateShort
        /// and the image read in FindPatientId.
        /// </summary>
        private static bool IsInIneFolder(string fileName)
        {
            // Both paths are resolved against the process working directory, so the prefix test
            // compares absolute paths of the same form.
            var basePath = Path.GetFullPath(Path.Combine("Storage", "Patients", "OCRIneTemp"));
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The appended separator does two things. It rejects a sibling folder that shares the
            // prefix, such as OCRIneTempX/a.jpg, and it rejects an empty name, which resolves to
            // the folder itself. A name like ../x.jpg resolves to Storage/Patients/x.jpg and fails
            // too.
            return fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        /// <summary>
        /// Validates and inserts a new patient, then returns its new id and full name. The order of
        /// steps is: register any new social gender, reject duplicates by name and email, reject a
        /// card number already in use, compute the next code and card id, then build and save the
        /// entity.
        /// </summary>
        public async Task<DetailViewModel> Create(CreateViewModel model)
        {
            // Strips asterisks, spaces and apostrophes from both ends only. For example, "  *Juan'
            // " becomes "Juan"; inner characters are untouched.
            var trims = new[] { '*', ' ', '\'' };
            var nameTrim = model.name.Trim(trims);
            var paternalSurnameTrim = model.paternal_surname.Trim(trims);
            var maternalSurnameTrim = model.maternal_surname.Trim(trims);
            var emailTrim = model.email_patient.Trim(trims);

            // This runs before the patient is built, so the new social gender's id is already in
            // the model when it is copied onto the entity.
            if (!string.IsNullOrEmpty(model.new_social_gender))
            {
               var socialGenderObject = new SocialGenderView()
                { 
                    name_genderc = model.new_social_gender,
                    abreviaturac = model.new_social_gender,
                    descripcion = ""
                };
                
                var resultSocialGender = await this._socialGenderService.Create(socialGenderObject);

                if(resultSocialGender > 0)
                {
                    model.id_social_gender_patient = resultSocialGender;
                }
            }


            // A duplicate means the same name and both surnames, compared case-insensitively, plus
            // an email equal to the trimmed email. A patient differing only in email is allowed.
            var patientExist = await _context.Patients.AnyAsync(p => p.name.ToUpper() == nameTrim.ToUpper()
            && p.paternal_surname.ToUpper() == paternalSurnameTrim.ToUpper()
            && p.maternal_surname.ToUpper() == maternalSurnameTrim.ToUpper() && p.email == emailTrim);
            if (patientExist)
            {
                throw new KernelConflictException("El paciente que intentas agregar, ya existe");
            }

            // The existence test ignores case, but the follow-up lookup needs an exact match. If
            // only a case-insensitive match exists, the generic message without a patient name is
            // thrown.
            if (model.cardnumber != null)
            {
                var uuidExist = await _context.Patients.AnyAsync(p => p.unique_uuid.ToUpper() == model.cardnumber.Trim(trims).ToUpper());
                if (uuidExist)
                {
                    var patient = await _context.Patients.Where(b => b.unique_uuid == model.cardnumber.Trim(trims)).FirstOrDefaultAsync();
                    if(patient != null)
                    {
                        throw new KernelConflictException("El # de Tarjeta (QR) ya esta vinculado al Paciente " +patient.name+" "+patient.paternal_surname+" "+patient.maternal_surname);
                    }

                    throw new KernelConflictException("El # de Tarjeta (QR) ya esta vinculado.");
                }
            }

            var code = "";

            // Codes have the form P-NNNNNN. Zero padding keeps descending string order equal to
            // numeric order for six-digit values, so the first row holds the highest code. With no
            // patients, or an empty top code, numbering starts at P-000001.
            var lastcode = _context.Patients.OrderByDescending(p => p.code).Take(2).FirstOrDefault();
            if (lastcode == null)
            {
                code = "P-000001";
            }
            else
            {
                var lasdocode = lastcode.code;
                if (string.IsNullOrEmpty(lasdocode))
                    code = "P-000001";
                else
                {
                    var list = new List<string>();
                    list = lasdocode.Split('-').ToList();

                    // The number after the dash is parsed and incremented. For example, P-000041
                    // splits into P and 000041, which gives 41, then 42, padded to P-000042. A top
                    // code with no dash or a non-numeric part throws here, before the try block.
                    var current = int.Parse(list[1]);
                    var value = (current + 1);
                    var newcode = value.ToString().PadLeft(6, '0');
                    code = "P-" + newcode;
                }
            }

            // A supplied card number, trimmed, becomes the card id. Without one, a fresh id is
            // generated unless membership is the empty string. Otherwise the id stays null.
            string unique_uuid = null;
            if (model.cardnumber == null || model.cardnumber == "")
            {
                if (model.membership != "")
                {
                    string myStringValue = Guid.NewGuid().ToString();
                    // Removing the four hyphens turns the 36-character GUID text into 32 hex
                    // characters.
                    unique_uuid = Regex.Replace(myStringValue, "[-]", ""); //-> GUID -> UUID
                }
            }
            else
            {
                unique_uuid = model.cardnumber.Trim(trims);
            }


            // Every failure in this block, including an unparseable birthday or a failed save, is
            // rethrown as KernelNotFoundException with the original message appended.
            try
            {
                DateTime birthday = DateTime.Parse(model.birthday);
                // The tick difference is read as a DateTime counted from year 1, so its year minus
                // one is the number of whole years elapsed. For example, a gap of 30 years and 2
                // months lands in year 31, giving age 30.
                int age = (new DateTime(DateTime.Today.Ticks - birthday.Ticks)).Year - 1;

                // An id of zero for state, municipality, social gender or blood type means none
                // was chosen, so it is stored as null. Names are stored upper-case, and a
                // non-empty membership gets the M- prefix, so 123 becomes M-123.
                var patient = new Patient
                {
                    id_gender = model.id_gender,
                    id_state = model.id_state_patient == 0 ? null : model.id_state_patient,
                    id_municipality = model.id_municipality_patient == 0 ? null : model.id_municipality_patient,
                    id_social_gender_patient = model.id_social_gender_patient == 0 ? null : model.id_social_gender_patient,
                    id_blood_type = model.id_blood_type == 0 ? null : model.id_blood_type,
                    id_tax_regime = model.id_tax_regime,
                    id_use_cfdi = model.id_use_cfdi,
                    code = code,
                    paternal_surname = paternalSurnameTrim.ToUpper(),
                    maternal_surname = maternalSurnameTrim.ToUpper(),
                    name = nameTrim.ToUpper(),
                    birthday = birthday,
                    age = age,
                    rfc = model.rfc,
                    curp = model.curp != null ? model.curp.ToUpper() : null,
                    address = model.address_patient == "" ? null : model.address_patient,
                    cp = model.cp_patient,
                    colony = model.colony_patient == "" ? null : model.colony_patient,
                    phone = model.phone,
                    email = model.email_patient,
                    who_collects_exams = (model.who_collects_exams != "" && model.who_collects_exams != null) ? model.who_collects_exams.ToUpper() : null,
                    membership = (model.membership != "" && model.membership != null) ? "M-" + model.membership : null,
                    is_complete = true,
                    unique_uuid = unique_uuid,
                    type_person = model.type_person,
                    scan_ine_name = model.setFileINE
                };

                _context.Patients.Add(patient);
                // Saving assigns the generated id_patient that the response reads next.
                await _context.SaveChangesAsync();

                var response = new DetailViewModel();
                response.id_patient = patient.id_patient;
                response.name_patient = patient.name + " " + patient.paternal_surname + " " + patient.maternal_surname;



                return response;
            }
            catch (Exception ex)
            {
                throw new KernelNotFoundException("Error al crear al paciente: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the patient with the given id, or throws KernelNotFoundException when none
        /// exists.
        /// </summary>
        public async Task Delete(int id_patient)
        {
            var patient = await _context.Patients.Where(p => p.id_patient == id_patient).FirstOrDefaultAsync();
            if (patient == null)
            {
                throw new KernelNotFoundException("El paciente seleccionado no existe");
            }
            _context.Patients.Remove(patient);
            await _context.SaveChangesAsync();

        }

        /// <summary>
        /// Projects every patient, without filtering or paging, into the list view inside the
        /// database query. Gender, state and municipality names come from their navigation
        /// properties in upper case.
        /// </summary>
        public async Task<List<PatientViewModel>> List()
        {

            return await _context.Patients.Select(p => new PatientViewModel
            {
                id_patient = p.id_patient,
                id_gender = (int)p.id_gender,
                id_state_patient = p.id_state,
                id_municipality_patient = p.id_municipality,
                id_blood_type = p.id_blood_type,
                code = p.code == null ? "" : p.code,
                paternal_surname = p.paternal_surname,
                maternal_surname = p.maternal_surname,
                name = p.name,
                birthday = p.birthday.Date.ToString(),
                age = (int)p.age,
                curp = p.curp.ToUpper(),
                address_patient = p.address,
                cp_patient = p.cp,
                colony_patient = p.colony,
                phone = p.phone,
                email = p.email,
                who_collects_exams = p.who_collects_exams != null ? p.who_collects_exams : "",
                name_gender = p.Gender.name.ToUpper(),
                name_state_patient = p.State.name.ToUpper(),
                name_municipality_patient = p.Municipality.name.ToUpper(),
                unique_uuid = p.unique_uuid
            }).ToListAsync();
        }

        /// <summary>
        /// Builds one query from the optional filters, all combined with AND. It counts the
        /// matches, applies paging if enabled, projects to the list view, then adds QR codes for
        /// members. Null or whitespace-only filter strings are ignored.
        /// </summary>
        public async Task<PageResult<PatientViewModel>> ListPatient(IPaginationUtility pagination, string? search = null, string curp = null, string name = null, string phone = null, string email = null, bool? membership = null)
        {
            var result = new PageResult<PatientViewModel>();

            // Ordering by code comes first so that Skip and Take give stable pages.
            var query = _context.Patients.OrderBy(p => p.code).AsQueryable();
            if(!string.IsNullOrEmpty(curp) && !string.IsNullOrWhiteSpace(curp))
            {
                query = query.Where(p => p.curp.ToLower().Contains(curp.ToLower()));
            }
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrWhiteSpace(name))
            {
                // The name filter matches against "name paternal maternal" joined by single
                // spaces. For example, "ana lopez" matches a patient whose name is ANA and whose
                // paternal surname is LOPEZ.
                query = query.Where(p => (p.name.ToLower() + " " + p.paternal_surname.ToLower() + " " + p.maternal_surname.ToLower()).Contains(name.ToLower()));
            }
            if (!string.IsNullOrEmpty(phone) && !string.IsNullOrWhiteSpace(phone))
            {
                // Only the stored phone is lower-cased; the argument is used as given.
                query = query.Where(p => p.phone.ToLower().Contains(phone));
            }
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrWhiteSpace(email))
            {
                query = query.Where(p => p.email.ToLower().Contains(email.ToLower()));
            }
            // A membership filter of true keeps patients that have a membership, false keeps those
            // without one, and null applies no filter.
            if(membership != null)
            {
                if(membership == true)
                {
                    query = query.Where(p => p.membership != null);
                }
                else
                {
                    query = query.Where(p => p.membership == null);
                }
            }

            // The general search matches if any one of name, either surname, code, membership or
            // CURP contains the term, ignoring case.
            if (!String.IsNullOrEmpty(search) && !String.IsNullOrWhiteSpace(search))
            {
                query = query.Where
                (
                 p => p.name.ToLower().Contains(search.ToLower()) ||
                      p.paternal_surname.ToLower().Contains(search.ToLower()) ||
                      p.maternal_surname.ToLower().Contains(search.ToLower()) ||
                      p.code.ToLower().Contains(search.ToLower()) || 
                      p.membership.ToLower().Contains(search.ToLower()) ||
                      p.curp.ToLower().Contains(search.ToLower())
                );
            }

            // Counting before Skip and Take makes total_records and the page figures cover every
            // match, not just the current page.
            int records_count = await query.CountAsync();

            if (pagination.EnablePagination)
            {
                query = query.Skip(pagination.Skip()).Take(pagination.Take());
            }

            var results = await query.Select(p => new PatientViewModel
            {
                id_patient = p.id_patient,
                id_gender = (int)p.id_gender,
                id_state_patient = p.id_state,
                id_municipality_patient = p.id_municipality,
                id_blood_type = p.id_blood_type,
                id_social_gender = p.id_social_gender_patient,
                id_tax_regime = p.id_tax_regime,
                id_use_cfdi = p.id_use_cfdi,
                code = p.code == null ? "" : p.code,
                paternal_surname = p.paternal_surname,
                maternal_surname = p.maternal_surname,
                name = p.name,
                membership = p.membership,
                birthday = p.birthday.Date.ToString(),
                age = (int)p.age,
                curp = p.curp.ToUpper(),
                address_patient = p.address,
                cp_patient = p.cp,
                colony_patient = p.colony,
                phone = p.phone,
                email = p.email,
                who_collects_exams = p.who_collects_exams != null ? p.who_collects_exams : "",
                name_gender = p.Gender.name.ToUpper(),
                name_state_patient = p.State.name.ToUpper(),
                name_municipality_patient = p.Municipality.name.ToUpper(),
                unique_uuid = p.unique_uuid,
                rfc = p.rfc,
                type_person = p.type_person,
                name_social_gender =  p.SocialGender != null ? p.SocialGender.name_social_gender : "",
                name_tax_regime = p.TaxRegime != null ? p.TaxRegime.code + " " + p.TaxRegime.name : "",
                name_use_cfdi = p.UseCfdi != null ? p.UseCfdi.code + " " + p.UseCfdi.description : "",
                name_blood_type = p.BloodType != null ? p.BloodType.blood_type : ""
            }).ToListAsync();

            // Only members get a QR code. A member with no card id gets one generated and saved
            // during this read, so listing can write to the database.
            foreach (var item in results)
            {
                if (item.membership != null)
                {
                    if (item.unique_uuid != null)
                    {
                        // The QR uses error correction level Q, and GetGraphic(10) draws 10 pixels
                        // per module. The PNG bytes are returned as base64 in qr_unique_id.
                        using var generator = new QRCodeGenerator();
                        using var code = generator.CreateQrCode(item.unique_uuid, QRCodeGenerator.ECCLevel.Q);

                        var png = new PngByteQRCode(code);
                        var base64 = Convert.ToBase64String(png.GetGraphic(10));

                        item.qr_unique_id = base64;
                    }
                    else
                    {
                        // The projected item is detached, so the tracked entity is loaded again to
                        // store the new id. Each such member causes a separate save.
                        var currentPatient = await _context.Patients.Where(x => x.id_patient == item.id_patient).FirstOrDefaultAsync();
                        var uuid = "";
                        string myStringValue = Guid.NewGuid().ToString();
                        uuid = Regex.Replace(myStringValue, "[-]", ""); //-> GUID -> UUID

                        currentPatient.unique_uuid = uuid;
                        await _context.SaveChangesAsync();

                        using var generator = new QRCodeGenerator();
                        using var code = generator.CreateQrCode(uuid, QRCodeGenerator.ECCLevel.Q);

                        var png = new PngByteQRCode(code);
                        var base64 = Convert.ToBase64String(png.GetGraphic(10));

                        item.qr_unique_id = base64;
                    }
                }
            }

            // With paging off, total_pages is 1 and no next or previous page is given.
            // result_count is the size of this page, while total_records is the full match count.
            result = new PageResult<PatientViewModel>()
            {
                result_count = results.Count(),
                results = results,
                next_page = pagination.EnablePagination ? pagination.NextPage(records_count) : null,
                prev_page = pagination.EnablePagination ? pagination.PrevPage() : null,
                total_pages = pagination.EnablePagination ? pagination.TotalPage(records_count) : 1,
                total_records = records_count
            };

            return result;
        }

        /// <summary>
        /// Returns patients whose CURP contains the query, followed by those whose full name
        /// contains it, both ignoring case. A patient matching both appears twice, because Concat
        /// keeps duplicates.
        /// </summary>
        public async Task<List<SearchPatientViewModel>> SearchList(string query)
        {
            var pacientes_curp = await _context.Patients.Where(x => x.curp.ToUpper().Contains(query.ToUpper())).ToListAsync();
            var pacientes_nombre = await _context.Patients.Where(x => (
            (x.name ?? "") + " "
            + (x.paternal_surname ?? "") + " "
            + (x.maternal_surname ?? "")).ToLower().Contains(query.ToLower())).ToListAsync();

            // Each entry reads "NAME PATERNAL MATERNAL - CURP" in upper case, with null parts as
            // empty. For example, "ANA LOPEZ DIAZ - LODA900101XXXXXX01".
            var result2 = pacientes_curp.Concat(pacientes_nombre).Select(p => {
                var tmp = new SearchPatientViewModel();
                tmp.id_component = p.id_patient;
                tmp.component =  (p.name ?? "").Trim().ToUpper()+ " " 
                + (p.paternal_surname ?? "").Trim().ToUpper() + " " + (p.maternal_surname ?? "").Trim().ToUpper() 
                + " - " + (p.curp == null ? "" : p.curp.Trim().ToUpper());
                return tmp; 
            });
            
            return result2.ToList();

        }

        /// <summary>
        /// Overwrites the full set of a patient's editable fields from the model. It throws
        /// KernelNotFoundException when the id is unknown.
        /// </summary>
        public async Task Update(UpdateViewModel model)
        {
            var patient = await _context.Patients.Where(p => p.id_patient == model.id_patient).FirstOrDefaultAsync();
            if (patient == null)
            {
                throw new KernelNotFoundException("No se encontro al paciente seleccionado");
            }

            if (!string.IsNullOrEmpty(model.new_social_gender))
            {
               var socialGenderObject = new SocialGenderView()
                { 
                    name_genderc = model.new_social_gender,
                    abreviaturac = model.new_social_gender,
                    descripcion = ""
                };
                
                var resultSocialGender = await _socialGenderService.Create(socialGenderObject);

                if(resultSocialGender > 0)
                {
                    model.id_social_gender_patient = resultSocialGender;
                }
            }

            // These are the same trim characters as in Create: asterisk, space and apostrophe.
            var trims = new[] { '*', ' ', '\'' };
            var nameTrim = model.name.Trim(trims);
            var paternalSurnameTrim = model.paternal_surname.Trim(trims);
            var maternalSurnameTrim = model.maternal_surname.Trim(trims);

            // A non-empty membership keeps an existing card id, or generates one when the patient
            // has none. An empty membership clears it.
            string? unique_uuid = patient.unique_uuid;
            if (model.membership != "")
            {
                if (patient.unique_uuid == null)
                {
                    var uuid = Guid.NewGuid();
                    string myStringValue = uuid.ToString();
                    unique_uuid = Regex.Replace(myStringValue, "[-]", ""); //-> GUID -> UUID
                }
            }
            else
            {
                unique_uuid = null;
            }

            patient.id_gender = (int)model.id_gender;
            // State and municipality are copied as sent, so a zero is not turned into null here as
            // it is in Create.
            patient.id_state = model.id_state_patient;
            patient.id_municipality = model.id_municipality_patient;
            patient.id_social_gender_patient = model.id_social_gender_patient;
            patient.id_blood_type = model.id_blood_type == 0 ? null : model.id_blood_type;
            patient.id_tax_regime = model.id_tax_regime;
            patient.id_use_cfdi = model.id_use_cfdi;
            patient.paternal_surname = paternalSurnameTrim.ToUpper();
            patient.maternal_surname = maternalSurnameTrim.ToUpper();
            patient.name = nameTrim.ToUpper();
            patient.birthday = model.birthday.Date;
            patient.age = model.age;
            patient.curp = model.curp.ToUpper();
            patient.address = model.address_patient;
            patient.colony = model.colony_patient;
            patient.cp = model.cp_patient;
            patient.phone = model.phone;
            patient.email = model.email_patient;
            patient.who_collects_exams = (model.who_collects_exams != "" && model.who_collects_exams != null) ? model.who_collects_exams.ToUpper() : null;
            // Membership is stored exactly as sent, without the M- prefix that Create adds; the
            // empty string becomes null.
            patient.membership = model.membership == "" ? null : model.membership;
            patient.is_complete = true;
            patient.unique_uuid = unique_uuid;
            patient.rfc = model.rfc;
            patient.type_person = model.type_person;

            await _context.SaveChangesAsync();

        }

        /// <summary>
        /// Updates identity, contact, membership, card id and the ID image for an existing patient.
        /// Unlike Update, it leaves tax and blood type fields alone.
        /// </summary>
        public async Task UpdateShort(UpdateShortViewModel model)
        {
            string rutaImagen = "";
            var patient = await _context.Patients.Where(p => p.id_patient == model.id_patient).FirstOrDefaultAsync();
            if (patient == null)
            {
                throw new KernelNotFoundException("El paciente seleccionado no existe");
            }

            if (model.new_social_gender != "" && model.new_social_gender != null)
            {
               var socialGenderObject = new SocialGenderView()
                { 
                    name_genderc = model.new_social_gender,
                    abreviaturac = model.new_social_gender,
                    descripcion = ""
                };
                
                var resultSocialGender = await _socialGenderService.Create(socialGenderObject);

                if(resultSocialGender > 0)
                {
                    model.id_social_gender_patient = resultSocialGender;
                }
            }

            // These trim characters are asterisk, hyphen and apostrophe, with no space, so
            // surrounding spaces are kept.
            var trims = new[] { '*', '-' , '\'' };
            var nameTrim = model.name.Trim(trims);
            var paternalSurnameTrim = model.paternal_surname.Trim(trims);
            // An empty or null maternal surname becomes null, and the patient's maternal surname
            // is then cleared below.
            var maternalSurnameTrim = (model.maternal_surname != "" && model.maternal_surname != null) ? model.maternal_surname.Trim(trims) : null;

            // With a membership, a card number from the caller always wins. Without one, the
            // patient's card id is kept, and a fresh id is generated only when there is none.
            // No membership clears the card id.
            string? unique_uuid = null;
            if (model.membership != "" && model.membership != null)
            {
                if (patient.unique_uuid == null || patient.unique_uuid == "")
                {

                    if(model.cardnumber == "" || model.cardnumber == null){
                        var uuid = Guid.NewGuid();
                        string myStringValue = uuid.ToString();
                        unique_uuid = Regex.Replace(myStringValue, "[-]", ""); //-> GUID -> UUID
                    }else{
                        unique_uuid = model.cardnumber;
                    }
                }else{
                    if(model.cardnumber == "" || model.cardnumber == null || model.cardnumber == "")
                    {
                        unique_uuid = patient.unique_uuid;
                    }else{
                        unique_uuid = model.cardnumber;
                    }
                }
            }
            else
            {
                unique_uuid = null;
            }

            if (model.setFileINE != null)
            {
                // A new image is stored first, with the ine_ prefix, into the ID folder, limited
                // to jpg, png and jpeg. The returned value is what gets saved as scan_ine_name.
                rutaImagen = fromFileUtility.loadImage(model.setFileINE, "ine_", new string[] { "Storage", "Patients", "OCRIneTemp" }, new[] { "jpg", "png", "jpeg" });
            }

            // A previously recorded image file is deleted when a new one was uploaded or the check
            // was cleared. It is removed only when its name resolves inside the ID folder.
            if(model.setFileINE != null || !model.scan_ine_check)
            {
                // The stored name is checked against the folder before it is joined into the
                // delete path, so a name that escapes the folder is never deleted.
                if(patient.scan_ine_name != "" && patient.scan_ine_name != null && IsInIneFolder(patient.scan_ine_name))
                {
                    File.Delete(Path.GetFullPath(Path.Combine("Storage", "Patients", "OCRIneTemp", patient.scan_ine_name)));
                }
            }

            patient.id_gender = (int)model.id_gender;
            patient.paternal_surname = paternalSurnameTrim.ToUpper();
            if(maternalSurnameTrim != null)
            {
                patient.maternal_surname = maternalSurnameTrim.ToUpper();
            }else
            {
                patient.maternal_surname = null;
            }
            patient.name = nameTrim.ToUpper();
            patient.birthday = model.birthday.Date;
            patient.age = model.age;
            patient.curp = model.curp.ToUpper();
            patient.phone = model.phone;
            patient.email = model.email_patient;
            patient.is_complete = true;
            patient.membership = (model.membership != "" && model.membership != null) ? model.membership : null;
            patient.unique_uuid = unique_uuid;
            // With scan_ine_check set but no upload, the patient keeps the stored image. With the
            // check cleared the name becomes null.
            patient.scan_ine_name = model.scan_ine_check ? (model.setFileINE != null ? rutaImagen : patient.scan_ine_name) : null;

            // Postal code, colony and address are read from the model's cp, colony and address
            // members, not from the _patient-suffixed ones Update uses.
            patient.cp = model.cp;
            patient.colony = model.colony;
            patient.address = model.address;

            await _context.SaveChangesAsync();

        }

        /// <summary>
        /// Returns the detailed view of one patient. An id_patient of zero means the lookup is by
        /// unique_uuid instead. It throws when neither key is given or nothing matches.
        /// </summary>
        public async Task<FindPatientViewModel> FindPatientId(int id_patient, string unique_uuid = null)
        {
            if(id_patient == 0 && unique_uuid == null)
            {
                throw new KernelNotFoundException("El paciente seleccionado no existe");
            }
            // The related entities are loaded eagerly because the mapping below reads their names
            // and codes directly.
            var patient = await _context.Patients
                .Where(p => id_patient == 0 ? p.unique_uuid == unique_uuid : p.id_patient == id_patient)
                .Include(p => p.TaxRegime)
                .Include(p => p.SocialGender)
                .Include(p => p.Gender)
                .Include(p => p.UseCfdi)
                .Include(p => p.BloodType)
                .Include(p => p.State)
                .Include(p => p.Municipality)
                .FirstOrDefaultAsync();
            if (patient == null)
            {
                throw new KernelNotFoundException("El paciente seleccionado no existe");
            }

            DateTime birthday = patient.birthday;
            // Age is recomputed from the birthday with the same tick arithmetic as in Create,
            // rather than read from the stored age.
            int age = (new DateTime(DateTime.Today.Ticks - birthday.Ticks)).Year - 1;

            var patientResult = new FindPatientViewModel
            {
                id_patient = patient.id_patient,
                id_tax_regime = patient.id_tax_regime == null ? null : patient.id_tax_regime,
                id_use_cfdi = patient.id_use_cfdi,
                name_patient = patient.name + " " + patient.paternal_surname + " " + (string.IsNullOrEmpty(patient.maternal_surname) || patient.maternal_surname == "NULL" ? "" : patient.maternal_surname),
                business_name = patient.business_name == null ? "" : patient.business_name,
                rfc = patient.rfc,
                age = age,
                phone = patient.phone,
                email = patient.email,
                birthday = patient.birthday.Date.ToString("dd/MM/yyyy"),
                gender = patient.Gender.name.ToUpper(),
                curp = patient.curp == null ? "" : patient.curp.ToUpper(),
                name = patient.name,
                paternal_surname = patient.paternal_surname,
                maternal_surname = (string.IsNullOrEmpty(patient.maternal_surname) || patient.maternal_surname == "NULL" ? "" : patient.maternal_surname),
                code = patient.code,
                is_complete = patient.is_complete,
                membership = patient.membership == null ? "" : patient.membership,
                unique_uuid = patient.unique_uuid == null ? "" : patient.unique_uuid,
                id_social_gender_patient = patient.id_social_gender_patient,
                type_person = patient.type_person,
                tax_regime = (patient.id_tax_regime != null) ? patient.TaxRegime.name : "",
                code_tax_regime = (patient.id_tax_regime != null) ? patient.TaxRegime.code : "",
                cp = patient.cp,
                name_social_gender = patient.SocialGender != null ? patient.SocialGender.name_social_gender : "",
                scan_ine_name = patient.scan_ine_name != null && IsInIneFolder(patient.scan_ine_name) ? fromFileUtility.getImage(new string[] {"Storage", "Patients", "OCRIneTemp", patient.scan_ine_name }) : null,
                code_use_cfdi = patient.UseCfdi != null ? patient.UseCfdi.code : "",
                name_use_cfdi = patient.UseCfdi != null ? patient.UseCfdi.description : "",
                scan_ine_check = patient.scan_ine_name == null ? false : true,
                id_blood_type = (patient.id_blood_type == null) ? 0 : patient.id_blood_type,
                name_blood_type = (patient.BloodType == null) ? "" : patient.BloodType.blood_type,
                colony = patient.colony == null ? "" : patient.colony,
                address = patient.address == null ? "" : patient.address,
                id_state_patient = (patient.id_state == null) ? 0 : patient.id_state,
                id_municipality_patient = (patient.id_municipality == null) ? 0 : patient.id_municipality,
                name_state_patient = (patient.id_state == null) ? "" : patient.State.name.ToUpper(),
                name_municipality_patient = (patient.id_municipality == null) ? "" : patient.Municipality.name.ToUpper()
            };

            return patientResult;
        }


        /// <summary>
        /// Applies each non-empty filter with Contains, combined with AND, and adds QR codes for
        /// members as ListPatient does. All four filter strings must be non-null, because their
        /// Length is read.
        /// </summary>
        public async Task<List<PatientViewModel>> FilterPatients(FilterPatientViewModel model)
        {
            IQueryable<Patient> pacientes = _context.Patients;
            if(model.curp.Length > 0)
            {
                pacientes = pacientes.Where(x => x.curp.Contains(model.curp));
            }
            if (model.name.Length > 0)
            {
                // The name term must appear within a single field, name or either surname. A full
                // "name surname" text therefore does not match here, unlike in ListPatient.
                pacientes = pacientes.Where(x => x.name.Contains(model.name) || x.paternal_surname.Contains(model.name) || x.maternal_surname.Contains(model.name));
            }
            if (model.email.Length > 0)
            {
                pacientes = pacientes.Where(x => x.email.Contains(model.email));
            }
            if (model.phone.Length > 0)
            {
                pacientes = pacientes.Where(x => x.phone.Contains(model.phone));
            }

            // Membership and unique_uuid are mapped to null when absent, so the loop below can
            // test them with null checks.
            var pacientes_return = await pacientes.Select(p => new PatientViewModel { 
                id_patient = p.id_patient,
                id_gender = (int)p.id_gender,
                id_state_patient = p.id_state,
                id_municipality_patient = p.id_municipality,
                id_blood_type = p.id_blood_type,
                code = p.code == null ? "" : p.code,
                paternal_surname = p.paternal_surname,
                maternal_surname = p.maternal_surname,
                name = p.name,
                birthday = p.birthday.Date.ToString(),
                age = (int)p.age,
                curp = p.curp.ToUpper(),
                address_patient = p.address,
                cp_patient = p.cp,
                colony_patient = p.colony,
                phone = p.phone,
                email = p.email,
                who_collects_exams = p.who_collects_exams != null ? p.who_collects_exams : "",
                name_gender = p.Gender.name.ToUpper(),
                name_state_patient = p.State.name.ToUpper(),
                name_municipality_patient = p.Municipality.name.ToUpper(),
                membership = (p.membership == null || p.membership == "") ? null : p.membership,
                unique_uuid = p.unique_uuid == null ? null : p.unique_uuid,
            }).ToListAsync();


            // Any member without a card id gets one generated and saved here, one save per
            // patient.
            foreach (var item in pacientes_return)
            {
                if (item.membership != null)
                {
                    if (item.unique_uuid != null)
                    {
                        using var generator = new QRCodeGenerator();
                        using var code = generator.CreateQrCode(item.unique_uuid, QRCodeGenerator.ECCLevel.Q);

                        var png = new PngByteQRCode(code);
                        var base64 = Convert.ToBase64String(png.GetGraphic(10));

                        item.qr_unique_id = base64;
                    }
                    else
                    {
                        var currentPatient = await _context.Patients.Where(x => x.id_patient == item.id_patient).FirstOrDefaultAsync();
                        var uuid = "";
                        string myStringValue = Guid.NewGuid().ToString();
                        uuid = Regex.Replace(myStringValue, "[-]", ""); //-> GUID -> UUID

                        currentPatient.unique_uuid = uuid;
                        await _context.SaveChangesAsync();

                        using var generator = new QRCodeGenerator();
                        using var code = generator.CreateQrCode(uuid, QRCodeGenerator.ECCLevel.Q);

                        var png = new PngByteQRCode(code);
                        var base64 = Convert.ToBase64String(png.GetGraphic(10));

                        item.qr_unique_id = base64;
                    }
                }
            }

            return pacientes_return;
        }


        /// <summary>
        /// Gives every patient with a membership a brand-new card id, replacing any existing one,
        /// and saves after each patient. A QR code made from an old id no longer matches after this
        /// runs.
        /// </summary>
        public async Task UpdateMembership()
        {
            var patients = await _context.Patients.Where(x => x.membership != null).ToListAsync();

            foreach(var pat in patients)
            {
                var uuid = "";
                string myStringValue = Guid.NewGuid().ToString();
                uuid = Regex.Replace(myStringValue, "[-]", ""); //-> GUID -> UUID

                pat.unique_uuid = uuid;
                await _context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Validates and stores the patient's billing data, then re-reads it as a response that
        /// includes tax regime and CFDI-use names.
        /// </summary>
        public async Task<ResponseViewModel> UpdateTaxInformation(UpdateTaxDataModel model)
        {
            var patient = await _context.Patients.Where(x => x.id_patient == model.id_patient).FirstOrDefaultAsync();
            if (patient == null)
            {
                throw new KernelNotFoundException("El paciente seleccionado no existe");
            }

            //VALIDAR RFC 12/13 CARACTERES
            if(model.type_person == 1)
            {
                // type_person 1 requires an RFC of exactly 13 characters and 2 requires exactly
                // 12. Any other type skips the length check.
                if(model.rfc.Length < 13 || model.rfc.Length > 13)
                {
                    throw new KernelConflictException("La longitud del RFC debe ser de 13 caracteres (Persona Física)");
                }
            }
            else if(model.type_person == 2)
            {
                if (model.rfc.Length < 12 || model.rfc.Length > 12)
                {
                    throw new KernelConflictException("La longitud del RFC debe ser de 12 caracteres (Persona Moral)");
                }
            }

            // The business name must be at least four characters long. A shorter one throws
            // KernelNotFoundException, not a conflict.
            if(model.business_name.Length <= 3)
            {
                throw new KernelNotFoundException("Debes de completar el campo Razón social");
            }

            patient.type_person = model.type_person;
            patient.business_name = model.business_name.ToUpper();
            patient.rfc = model.rfc.ToUpper();
            patient.id_tax_regime = model.id_tax_regime;
            patient.cp = model.cp;
            patient.email = model.email;
            await _context.SaveChangesAsync();

            // Reading back after the save gives the stored values along with the related regime
            // and CFDI-use descriptions. In string.Concat, a null surname becomes empty text.
            var query = await _context.Patients.Where(x => x.id_patient == model.id_patient)
                .Include(x => x.TaxRegime)
                .Include(x => x.UseCfdi)
                .Select(x => new ResponseViewModel
                {
                    id_patient = x.id_patient,
                    id_tax_regime = (int)x.id_tax_regime,
                    id_use_cfdi = x.id_use_cfdi,
                    business_name = x.business_name,
                    full_name = string.Concat(new[] {
                        x.name, " ",
                        x.paternal_surname, " ",
                        x.maternal_surname }),
                    type_person = x.type_person,
                    postal_code = x.cp.ToString(),
                    name_tax_regime = (x.TaxRegime != null) ? x.TaxRegime.name : "",
                    code_tax_regime = (x.TaxRegime != null) ? x.TaxRegime.code : "",
                    rfc = x.rfc,
                    email = x.email,
                    code_use_cfdi = (x.UseCfdi != null) ? x.UseCfdi.code : "",
                    name_use_cfdi = (x.UseCfdi != null) ? x.UseCfdi.description : "",
                }).FirstOrDefaultAsync();

            return query;
        }


    }
}
