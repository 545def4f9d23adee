/*
 * Manages branch records through one database context: admin-side create, update, delete and
 * listing, a CSV bulk import, and a parallel set of API methods that find branches by their
 * external id_dalvetix_branch instead of the local id_branch. Uploaded logo, signature and
 * background images are written through a shared file utility, and only the file names it returns
 * are stored on the Branch. The listing reads those images back from the same folder paths. Every
 * branch created here starts with status "pendiente", which GetBranchesImcomplete counts and List
 * reports as "Incompleto". Each write method calls SaveChangesAsync itself, so callers need no
 * separate commit.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using QRCoder;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Kernel.Data;
using Kernel.Domain.DTO.Apis.BranchesApi;
using Kernel.Domain.DTO.Configuration.Branches;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;

namespace Kernel.Domain.Services;

/// <summary>
/// Handles local branch CRUD, CSV bulk import, and the API calls keyed by id_dalvetix_branch from
/// the external system.
/// </summary>
public class BranchService : IBranchService
{
    /// <summary>
    /// Every query and change goes through this context, and nothing is persisted until a method
    /// reaches its own SaveChangesAsync call.
    /// </summary>
    private readonly Data.DbContextKernel _context;
    /// <summary>
    /// A single static instance is shared by every BranchService. It stores uploads with loadImage
    /// and reads them back with getImage, both using the same folder segments.
    /// </summary>
    private static IFromFileUtility fromFileUtility = new IFromFileUtility();

    public BranchService(Data.DbContextKernel context)
    {
        _context = context;
    }

    /// <summary>
    /// Rejects a duplicate, stores any uploaded images, and then inserts the branch. The model must
    /// carry an id_commercial_line value, because .Value throws on an empty nullable. name, code
    /// and colony are uppercased, so they must not be null.
    /// </summary>
    public async Task Create(CreateViewModel model)
    {
        // An empty string here means "no new upload". It is turned into null when the entity is
        // built below.
        var fileNameLogo = "";
        var fileNameFirma = "";
        var fileNameBackground = "";

        // A duplicate means the name, the code (both ignoring case) and the commercial line
        // all equal the model's values. Matching only two of them is allowed.
        if (await _context.Branch.Include(x => x.CommercialLine)
                .AnyAsync(c => c.name.ToUpper() == model.name.ToUpper() && c.code.ToUpper() == model.code.ToUpper() &&
                               c.id_commercial_line == model.id_commercial_line))
        {
            throw new KernelConflictException();
        }

        // A null or zero-length file is skipped, so the column stays null. Create accepts jpg, png
        // and jpeg, and saves to Storage/Images/Branches/Logos with the "logo_" prefix argument.
        // The two blocks below do the same for the signature and background folders.
        if (model.logo != null)
        {
            if (model.logo.Length > 0)
            {
                fileNameLogo = fromFileUtility.loadImage(model.logo, "logo_",
                    new[] { "Storage", "Images", "Branches", "Logos" },
                    new[] { "jpg", "png", "jpeg" });
            }
        }

        if (model.image_firm != null)
        {
            if (model.image_firm.Length > 0)
            {
                fileNameFirma = fromFileUtility.loadImage(model.image_firm, "firma_",
                    new[] { "Storage", "Images", "Branches", "Firmas" },
                    new[] { "jpg", "png", "jpeg" });
            }
        }

        if (model.background_image != null)
        {
            if (model.background_image.Length > 0)
            {
                fileNameBackground = fromFileUtility.loadImage(model.background_image, "background_",
                    new[] { "Storage", "Images", "Branches", "Background" },
                    new[] { "jpg", "png", "jpeg" });
            }
        }

        try
        {
            // Example: a model with name "centro" and url "" is stored with name "CENTRO" and url
            // null. The branch stays "pendiente" until its status becomes "completado".
            var branch = new Branch()
            {
                id_commercial_line = model.id_commercial_line.Value,
                id_state = model.id_state,
                id_municipality = model.id_municipality,
                address = model.address,
                name = model.name.ToUpper(),
                code = model.code.ToUpper(),
                number_phone = model.number_phone,
                email = model.email,
                colony = model.colony.ToUpper(),
                cp = model.cp,
                url = model.url == "" ? null : model.url,
                logo = fileNameLogo == "" ? null : fileNameLogo,
                image_firm = fileNameFirma == "" ? null : fileNameFirma,
                toma = model.toma,
                background_image = fileNameBackground == "" ? null : fileNameBackground,
                status = "pendiente",
                whatsapp_phone = model.whatsapp_phone,
                roleUser_responsible = model.roleUser_responsible
            };

            _context.Branch.Add(branch);

            await _context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Deletes by local id. An unknown id raises a not-found exception before anything is removed.
    /// </summary>
    public async Task Delete(int id_branch)
    {
        var branch = await _context.Branch.Where(b => b.id_branch == id_branch).FirstOrDefaultAsync();

        if (branch == null) throw new KernelNotFoundException();

        _context.Branch.Remove(branch);

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Returns every branch ordered by code. Nullable text fields are replaced with "" and a null
    /// cp with 0. For each branch with a stored file name, the image is read through getImage, so
    /// the work grows with the number of branches that have images.
    /// </summary>
    public async Task<List<BranchViewModel>> List()
    {
        try
        {
            // The status mapping is one-way. Only "completado" shows as "Completado", and any
            // other value, such as "pendiente", shows as "Incompleto". The commercial line names
            // are uppercased for display.
            return await _context.Branch.Include(b => b.CommercialLine).OrderBy(b => b.code).Select(b =>
                new BranchViewModel()
                {
                    id_commercial_line = b.id_commercial_line,
                    id_branch = b.id_branch,
                    id_state = b.id_state,
                    id_municipality = (int)b.id_municipality,
                    name = b.name,
                    code = b.code,
                    number_phone = b.number_phone,
                    email = b.email,
                    address = b.address,
                    colony = b.colony,
                    cp = b.cp == null ? 0 : b.cp,
                    url = b.url == null ? "" : b.url,
                    name_responsible = b.name_responsible == null ? "" : b.name_responsible,
                    certificate = b.certificate == null ? "" : b.certificate,
                    image_firm = b.image_firm == null ? "" : b.image_firm,
                    toma = b.toma,
                    background_image = b.background_image == null ? "" : b.background_image,
                    imgLogo = b.logo != null
                        ? fromFileUtility.getImage(new[] { "Storage", "Images", "Branches", "Logos", b.logo })
                        : null,
                    imgFirma = b.image_firm != null
                        ? fromFileUtility.getImage(new[] { "Storage", "Images", "Branches", "Firmas", b.image_firm })
                        : null,
                    imgBackground = b.background_image != null
                        ? fromFileUtility.getImage(new[]
                            { "Storage", "Images", "Branches", "Background", b.background_image })
                        : null,
                    name_short_commercial_line = b.CommercialLine.short_name.ToUpper(),
                    name_long_commercial_line = b.CommercialLine.long_name.ToUpper(),
                    rfc = b.CommercialLine.rfc,
                    status = b.status == "completado" ? "Completado" : "Incompleto",
                    whatsapp_phone = b.whatsapp_phone,
                    roleUser_responsible = b.roleUser_responsible == null ? "" : b.roleUser_responsible
                })
                .ToListAsync();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Returns a short list of id, name and code for one commercial line, ordered by code. An id
    /// with no branches gives an empty list.
    /// </summary>
    public async Task<List<BranchCommercialLineViewModel>> ListBranchCommercialLine(int id_commercial_line)
    {
        return await _context.Branch
            .OrderBy(b => b.code)
            .Where(b => b.id_commercial_line == id_commercial_line)
            .Select(b => new BranchCommercialLineViewModel()
            {
                id_branch = b.id_branch,
                name = b.name,
                code = b.code
            })
            .ToListAsync();
    }

    /// <summary>
    /// Only identity, contact, address and responsible fields are filled. Municipality, images, cp,
    /// url and status are left at their defaults in the returned model.
    /// </summary>
    public async Task<BranchViewModel> GetBranchById(int id_branch)
    {
        var branch = await _context.Branch.Where(x => x.id_branch == id_branch).FirstOrDefaultAsync();

        if (branch == null) throw new KernelNotFoundException("No se encontro la sucursal seleccionada");

        return new BranchViewModel()
        {
            id_branch = id_branch,
            id_commercial_line = branch.id_commercial_line,
            id_state = branch.id_state,
            name = branch.name,
            code = branch.code,
            number_phone = branch.number_phone,
            email = branch.email,
            address = branch.address,
            colony = branch.colony,
            name_responsible = branch.name_responsible,
            certificate = branch.certificate
        };
    }

    /// <summary>
    /// Overwrites a branch found by local id. Unlike Create, this method does no duplicate check,
    /// stores name, code and colony exactly as sent, and passes only jpg and png as allowed image
    /// extensions.
    /// </summary>
    public async Task Update(UpdateViewModel model)
    {
        var findBranch = await _context.Branch.Where(c => c.id_branch == model.id_branch).FirstOrDefaultAsync();
        var fileNameLogo = "";
        var fileNameFirma = "";
        var fileNameBackground = "";

        if (findBranch == null) throw new KernelNotFoundException();

        if (model.logo != null)
        {
            if (model.logo.Length > 0)
            {
                fileNameLogo = fromFileUtility.loadImage(model.logo, "logo_",
                    new[] { "Storage", "Images", "Branches", "Logos" },
                    new[] { "jpg", "png" });
            }
        }

        if (model.image_firm != null)
        {
            if (model.image_firm.Length > 0)
            {
                fileNameFirma = fromFileUtility.loadImage(model.image_firm, "firma_",
                    new[] { "Storage", "Images", "Branches", "Firmas" },
                    new[] { "jpg", "png" });
            }
        }

        if (model.background_image != null)
        {
            if (model.background_image.Length > 0)
            {
                fileNameBackground = fromFileUtility.loadImage(model.background_image, "background_",
                    new[] { "Storage", "Images", "Branches", "Background" },
                    new[] { "jpg", "png" });
            }
        }

        // Like Create, this needs id_commercial_line to have a value, or .Value throws.
        findBranch.id_commercial_line = model.id_commercial_line.Value;
        findBranch.code = model.code;
        findBranch.name = model.name;
        findBranch.number_phone = model.number_phone;
        findBranch.email = model.email;
        findBranch.id_state = model.id_state;
        findBranch.id_municipality = model.id_municipality;
        findBranch.address = model.address;
        findBranch.colony = model.colony;
        findBranch.cp = model.cp;
        findBranch.url = model.url == "" ? null : model.url;

        // A new upload always replaces the stored logo name. With no upload, a stored name is
        // kept, including a null one, since null != "" is true. Only a stored "" with no upload
        // becomes null. Example: the stored logo is "logo_a.png" and no file is sent, so the logo
        // stays "logo_a.png". Sending nothing therefore never clears an existing image.
        if (findBranch.logo != "" && fileNameLogo != "")
        {
            findBranch.logo = fileNameLogo;
        }
        else if (findBranch.logo == "" && fileNameLogo != "")
        {
            findBranch.logo = fileNameLogo;
        }
        else if (findBranch.logo != "" && fileNameLogo == "")
        {
            findBranch.logo = findBranch.logo;
        }
        else
        {
            findBranch.logo = null;
        }

        // These two fields take the model's values unconditionally, so a null in the model clears
        // them.
        findBranch.name_responsible = model.name_responsible;
        findBranch.certificate = model.certificate;

        // Follows the same keep-or-replace rule as the logo above, applied to the signature image.
        if (findBranch.image_firm != "" && fileNameFirma != "")
        {
            findBranch.image_firm = fileNameFirma;
        }
        else if (findBranch.image_firm == "" && fileNameFirma != "")
        {
            findBranch.image_firm = fileNameFirma;
        }
        else if (findBranch.image_firm != "" && fileNameFirma == "")
        {
            findBranch.image_firm = findBranch.image_firm;
        }
        else
        {
            findBranch.image_firm = null;
        }

        findBranch.toma = model.toma;

        // Follows the same keep-or-replace rule as the logo, applied to the background image.
        if (findBranch.background_image != "" && fileNameBackground != "")
        {
            findBranch.background_image = fileNameBackground;
        }
        else if (findBranch.background_image == "" && fileNameBackground != "")
        {
            findBranch.background_image = fileNameBackground;
        }
        else if (findBranch.background_image != "" && fileNameBackground == "")
        {
            findBranch.background_image = findBranch.background_image;
        }
        else
        {
            findBranch.background_image = null;
        }

        findBranch.roleUser_responsible = model.roleUser_responsible;
        findBranch.whatsapp_phone = model.whatsapp_phone;

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Loads the ids of all branches with status "pendiente" and counts them in memory. Branches
    /// with any other status that is not "completado" are not counted, even though List shows them
    /// as "Incompleto".
    /// </summary>
    public async Task<int> GetBranchesImcomplete()
    {
        return (await _context.Branch.Where(x => x.status == "pendiente").Select(x => x.id_branch).ToListAsync())
            .Count();
    }

    /// <summary>
    /// Imports or updates one branch per CSV row. A file whose name does not end in ".csv" is
    /// ignored without an error. Each row is saved as soon as it is processed, so rows handled
    /// before a failing row stay in the database.
    /// </summary>
    public async Task UploadBranchCsv(IFormFile file)
    {
        if (file.FileName.EndsWith(".csv"))
        {
            using (var sreader = new StreamReader(file.OpenReadStream()))
            {
                // Reads and discards the first line as the header row.
                sreader.ReadLine().Split(',');

                while (!sreader.EndOfStream)
                {
                    // This is a plain comma split with no quote handling, so a comma inside a
                    // field shifts every later column.
                    var line = sreader.ReadLine().Split(',');

                    try
                    {
                        // Each row needs fourteen columns in this order. A shorter row throws an
                        // index exception, which the catch below turns into a conflict.
                        var commercial_line = line[0];
                        var name_state = line[1];
                        var name_municipality = line[2];
                        var name_branch = line[3];
                        var code_branch = line[4];
                        var telephone = line[5];
                        var email = line[6];
                        var address = line[7];
                        var colony = line[8];
                        var postal_code = line[9];
                        var url = line[10];
                        var name_responsible = line[11];
                        var number_responsible = line[12];
                        var is_sampling = line[13];

                        //validaciones
                        if (commercial_line != "" && name_branch != "" && code_branch != "")
                        {
                            // Matches the first commercial line whose long_name contains the cell
                            // text, ignoring case. For example, the cell "abc" matches the
                            // long_name "XABCY". If no commercial line matches, the row fails.
                            var findCommercialLine = await _context.CommercialLine
                                .Where(x => x.long_name.ToLower().Contains(commercial_line.ToLower())).FirstOrDefaultAsync();

                            if (findCommercialLine != null)
                            {
                                // State and municipality use the same substring match. When
                                // nothing matches, the state falls back to id 1 and the
                                // municipality to null.
                                var findState = await _context.State.Where(s => s.name.ToLower().Contains(name_state.ToLower()))
                                    .FirstOrDefaultAsync();
                                var findMunicipality = await _context.Municipality
                                    .Where(m => m.name.ToLower().Contains(name_municipality.ToLower())).FirstOrDefaultAsync();
                                // A row counts as an existing branch when either the code or the
                                // name matches, ignoring case. A match updates that branch instead
                                // of inserting a new one.
                                var findBranch = await _context.Branch.Where(x =>
                                        x.code.ToLower() == code_branch.ToLower() || x.name.ToLower() == name_branch.ToLower())
                                    .FirstOrDefaultAsync();

                                if (findBranch == null)
                                {
                                    // The name is uppercased but the code is kept as written.
                                    // int.Parse throws on an empty or non-numeric postal code.
                                    // toma is true only when the cell uppercases to "SI", so "si"
                                    // and "Si" both count.
                                    Branch branch = new Branch
                                    {
                                        id_commercial_line = findCommercialLine.id_commercial_line,
                                        id_state = findState != null ? findState.id_state : 1,
                                        id_municipality = findMunicipality != null
                                            ? findMunicipality.id_municipality
                                            : null,
                                        name = name_branch.ToUpper(),
                                        code = code_branch,
                                        number_phone = telephone,
                                        email = email,
                                        address = address,
                                        colony = colony,
                                        cp = int.Parse(postal_code),
                                        url = url,
                                        name_responsible = name_responsible.ToUpper(),
                                        certificate = number_responsible,
                                        toma = is_sampling.ToUpper() == "SI" ? true : false,
                                        status = "pendiente"
                                    };

                                    _context.Branch.Add(branch);
                                    await _context.SaveChangesAsync();
                                }
                                else
                                {
                                    // The update path differs from the insert path: it also
                                    // uppercases address and colony, leaves the municipality
                                    // unchanged, and resets status to "pendiente".
                                    findBranch.id_commercial_line = findCommercialLine.id_commercial_line;
                                    findBranch.id_state = findState == null ? 1 : findState.id_state;
                                    findBranch.name = name_branch.ToUpper();
                                    findBranch.code = code_branch;
                                    findBranch.number_phone = telephone;
                                    findBranch.email = email;
                                    findBranch.address = address.ToUpper();
                                    findBranch.colony = colony.ToUpper();
                                    findBranch.cp = int.Parse(postal_code);
                                    findBranch.url = url;
                                    findBranch.name_responsible = name_responsible.ToUpper();
                                    findBranch.certificate = number_responsible;
                                    findBranch.toma = is_sampling.ToUpper() == "SI" ? true : false;
                                    findBranch.status = "pendiente";

                                    await _context.SaveChangesAsync();
                                }
                            }
                            else
                            {
                                throw new KernelConflictException("Debes de registrar una razón social");
                            }
                        }
                        else
                        {
                            throw new KernelConflictException("Campos requeridos. Razón social, sucursal, codigo sucursal");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure in a row lands here, including the two conflicts thrown
                        // above. It is rethrown as a conflict whose message carries the "Ocurrio
                        // un error: " prefix, and the import stops at that row.
                        throw new KernelConflictException("Ocurrio un error: " + ex.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates a branch for the external system, keyed by the external branch and commercial line
    /// ids. A commercial line with that external id must already exist, because its local id is
    /// read directly. code, url, images and responsible fields all start as null.
    /// </summary>
    public async Task CreateAPI(CreateViewModelApi model)
    {
        var findCommercialLine = await _context.CommercialLine
            .Where(b => b.id_dalvetix_commercial_line == model.id_dalvetix_commercial_line).FirstOrDefaultAsync();

        bool toma_1 = false;

        // The external flag arrives as text. Only "1" sets toma to true, and any other value,
        // including null, gives false.
        if (model.toma == "1")
        {
            toma_1 = true;
        }
        else
        {
            toma_1 = false;
        }

        try
        {
            var branch = new Branch()
            {
                id_commercial_line = findCommercialLine.id_commercial_line,
                id_dalvetix_commercial_line = model.id_dalvetix_commercial_line,
                id_dalvetix_branch = model.id_dalvetix_branch,
                id_state = model.id_state,
                id_municipality = model.id_municipality,
                address = model.address,
                name = model.name.ToUpper(),
                code = null,
                number_phone = model.number_phone,
                email = model.email,
                colony = model.colony.ToUpper(),
                cp = model.cp,
                url = null,
                logo = null,
                name_responsible = null,
                certificate = null,
                image_firm = null,
                toma = toma_1,
                background_image = null,
                whatsapp_phone = model.whatsapp_phone,
                status = "pendiente",
                id_process_center = model.id_process_center
            };

            _context.Branch.Add(branch);

            await _context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Updates a branch found by its external id. Only the fields assigned below change; code, url,
    /// images, responsible fields and status are left as they are. The name is stored as sent,
    /// without uppercasing.
    /// </summary>
    public async Task UpdateAPI(UpdateViewModelApi model)
    {
        var findBranch = await _context.Branch.Where(c => c.id_dalvetix_branch == model.id_dalvetix_branch)
            .FirstOrDefaultAsync();
        var branch = findBranch;

        if (branch == null) throw new KernelNotFoundException();

        bool toma1 = false;

        if (model.toma == "1")
        {
            toma1 = true;
        }
        else
        {
            toma1 = false;
        }

        // Another record with the same exact name (case-sensitive) but a different
        // id_dalvetix_branch is a conflict, so external updates cannot rename onto an existing
        // branch's name.
        var validateName = await _context.Branch
            .Where(c => c.id_dalvetix_branch != branch.id_dalvetix_branch && c.name == model.name)
            .FirstOrDefaultAsync();

        if (validateName != null)
        {
            // The query above already excludes the same external id. This also compares local ids,
            // so the conflict is raised only when the name belongs to a different local row.
            if (validateName.id_branch != branch.id_branch)
            {
                throw new KernelConflictException();
            }
        }

        // As in CreateAPI, the commercial line must exist for the given external id, because its
        // local id is read directly.
        var findCommercialLine = await _context.CommercialLine
            .Where(b => b.id_dalvetix_commercial_line == model.id_dalvetix_commercial_line).FirstOrDefaultAsync();

        branch.id_dalvetix_commercial_line = model.id_dalvetix_commercial_line;
        branch.id_commercial_line = findCommercialLine.id_commercial_line;
        branch.name = model.name;
        branch.number_phone = model.number_phone;
        branch.email = model.email;
        branch.id_state = model.id_state;
        // These assign the model's values as they are, so a null in the model clears the stored
        // municipality, address, colony or cp.
        branch.id_municipality = model.id_municipality != null ? model.id_municipality : null;
        branch.address = model.address == null ? null : model.address;
        branch.colony = model.colony == null ? null : model.colony;
        branch.cp = model.cp != null ? model.cp : null;
        branch.toma = toma1;
        branch.whatsapp_phone = model.whatsapp_phone;
        branch.id_process_center = model.id_process_center;

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Deletes by external id. A missing match raises not-found before anything is removed.
    /// </summary>
    public async Task DeleteAPI(int id_dalvetix_branch)
    {
        var branch = await _context.Branch.Where(b => b.id_dalvetix_branch == id_dalvetix_branch).FirstOrDefaultAsync();

        if (branch == null) throw new KernelNotFoundException();

        _context.Branch.Remove(branch);

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Returns every branch ordered by code in the API shape, with no images, text defaults or
    /// commercial line names.
    /// </summary>
    public async Task<List<BranchViewModelApi>> ListApi()
    {
        try
        {
            return await _context.Branch.Include(b => b.CommercialLine)
                .OrderBy(b => b.code)
                .Select(b => new BranchViewModelApi()
                {
                    id_branch = b.id_branch,
                    id_dalvetix_commercial_line = b.id_dalvetix_commercial_line,
                    id_dalvetix_branch = b.id_dalvetix_branch,
                    id_state = b.id_state,
                    id_municipality = (int)b.id_municipality,
                    name = b.name,
                    number_phone = b.number_phone,
                    email = b.email,
                    address = b.address,
                    colony = b.colony,
                    cp = b.cp,
                    toma = b.toma,
                    whatsapp_phone = b.whatsapp_phone
                })
                .ToListAsync();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Builds exactly the same query and projection as ListApi, so both methods return the same
    /// data.
    /// </summary>
    public async Task<List<BranchViewModelApi>> ListLocalStorage()
    {
        try
        {
            return await _context.Branch.Include(b => b.CommercialLine)
                .OrderBy(b => b.code)
                .Select(b => new BranchViewModelApi()
                {
                    id_branch = b.id_branch,
                    id_dalvetix_commercial_line = b.id_dalvetix_commercial_line,
                    id_dalvetix_branch = b.id_dalvetix_branch,
                    id_state = b.id_state,
                    id_municipality = (int)b.id_municipality,
                    name = b.name,
                    number_phone = b.number_phone,
                    email = b.email,
                    address = b.address,
                    colony = b.colony,
                    cp = b.cp,
                    toma = b.toma,
                    whatsapp_phone = b.whatsapp_phone
                })
                .ToListAsync();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
}
