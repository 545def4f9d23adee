/*
 * Stores and maintains machine assignments, each linking a machine model, a branch, a section and
 * a serial number, with an active flag. Manual calls create, edit, list and remove rows by local
 * id. The CSV import looks up brands, models and sections by name, creates any that are missing,
 * then adds machines. The API calls translate external dalvetix ids for section, model and branch
 * into local rows, then create a machine, update it or set its active flag, finding it by its
 * dalvetix id. Every method uses the one injected context, and each SaveChangesAsync call persists
 * on its own, so a failure part-way through a batch leaves earlier saves in place.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Apis.Machine;
using Kernel.Domain.DTO.Configuration.Machine;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Domain.Services
{
    /// <summary>
    /// Manages equipment assignments (model, branch, section, serial number) through direct edits,
    /// a semicolon-separated import and sync calls keyed by the external "dalvetix" ids.
    /// </summary>
    public class MachineService : IMachineService
    {
        /// <summary>
        /// Context shared by all methods. It tracks the entities they load, so assigning to a
        /// loaded machine and then calling SaveChangesAsync is enough to persist an edit.
        /// </summary>
        private readonly DbContextKernel _context;
        public MachineService(DbContextKernel context)
        {
            _context = context;
        }

        /// <summary>
        /// Adds an active assignment after a duplicate check. The serial number is stored
        /// uppercased.
        /// </summary>
        public async Task Create(CreateViewModel model)
        {
            // A duplicate has the same serial ignoring case, the same model and the same branch;
            // section is not compared. Example: an existing "ab12" for model 3 at branch 5 blocks
            // a new "AB12" for model 3 at branch 5, even in another section.
            if (await _context.Machine.AnyAsync(m => m.serial_number.ToUpper().Equals(model.serial_number.ToUpper())
             && m.id_machine_model.Equals(model.id_machine_model) && m.id_branch.Equals(model.id_branch)))
            {
                throw new KernelConflictException("El equipo ha sido previamente asignado con el mismo numero de serie que intentas guardar");
            }
            try
            {
                Machine machine = new Machine
                {

                    id_machine_model = model.id_machine_model,
                    id_branch = model.id_branch,
                    id_section = model.id_section,
                    serial_number = model.serial_number.ToUpper(),
                    status_machine = true

                };
                _context.Machine.Add(machine);
                await _context.SaveChangesAsync();
             
            }
            catch (Exception err)
            {
                throw err;
            }


        }

        /// <summary>
        /// Removes the row permanently, whereas DeleteApi only changes the active flag. An unknown
        /// id raises not found before anything is changed.
        /// </summary>
        public async Task Delete(int id_machine)
        {
            var machine = await _context.Machine.Where(m => m.id_machine == id_machine).FirstOrDefaultAsync();
            if(machine == null)
            {
                throw new KernelNotFoundException();
            }

            _context.Machine.Remove(machine);

            await _context.SaveChangesAsync();
        }

        public async Task<List<MachineViewModel>> List()
        {
            // Every assignment is listed with its own status, ordered by branch name.
            return await _context.Machine.OrderBy(m => m.Branch.name)
                .Select(m => new MachineViewModel
                {
                    id_machine = m.id_machine,
                    id_machine_model = m.id_machine_model,
                    id_branch = m.id_branch,
                    id_section = m.id_section,
                    serial_number = m.serial_number,
                    name_machine_model = m.MachineModel.brand + " / " + m.MachineModel.model,
                    name_branch = m.Branch.name,
                    status = m.status_machine,
                    name_section = m.Section.name

                }).ToListAsync();
        }

        /// <summary>
        /// Overwrites model, branch, section and serial of an existing row. The serial is stored as
        /// given, without the uppercasing Create applies.
        /// </summary>
        public async Task Update(UpdateViewModel model)
        {
            //Busca la informacion del equipo
            var machine = await _context.Machine.Where(m => m.id_machine == model.id_machine).FirstOrDefaultAsync();
            if (machine == null)
            {
                throw new KernelNotFoundException("No ha seleccionado ningún equipo,para asignarlo");
            }
            //Valida que si la informacion no ha sido modificada
            var serials = await _context.Machine.FirstOrDefaultAsync(m => m.serial_number.ToUpper().Equals(model.serial_number.ToUpper())
             && m.id_machine_model.Equals(model.id_machine_model) && m.id_branch.Equals(model.id_branch) && m.id_section.Equals(model.id_section));
            // The lookup matches all four fields, with the serial compared ignoring case. The
            // request is treated as unchanged only when the match is this same row; if a different
            // row matches, the update still goes ahead.
            if (serials != null && serials.id_machine == model.id_machine)
            {
                throw new KernelConflictException("No has modificado ningún dato");
            }

            //Actualiza la informacion del equipo
            machine.id_machine_model = model.id_machine_model;
            machine.id_branch = model.id_branch;
            machine.id_section = model.id_section;
            machine.serial_number = model.serial_number;

            // Persists the edits to the tracked entity; no explicit Update call is needed.
            await _context.SaveChangesAsync();
            
        }

        /// <summary>
        /// Imports machines from an uploaded file whose name ends in ".csv"; any other file is
        /// ignored without an error. Each line is split on semicolons, and the first four fields
        /// are read as brand, model, section and serial number.
        /// </summary>
        public async Task UploadCsvMachine (UploadCsvModel modelC)
        {
               //Validamos que el archivo tenga extension .csv
               if (modelC.csv_file.FileName.EndsWith(".csv"))
               {
                using (var sreader = new StreamReader(modelC.csv_file.OpenReadStream()))
                {
                    // The first line is read as a header and its values are not used, so data
                    // starts on the second line.
                    string[]? header = sreader.ReadLine().Split(';');
                    while (!sreader.EndOfStream)
                    {
                        string[] rows = sreader.ReadLine().Split(';');
                        // Rows with fewer than four fields are skipped, and any fields after the
                        // fourth are ignored.
                        if (rows != null && rows.Length > 3)
                        {
                            string brand = rows[0];
                            string model = rows[1];
                            string section = rows[2];
                            string serial_number = rows[3];

                            // Every imported machine is assigned to branch id 190, since the row
                            // carries no branch column.
                            int id_branch = 190;
                            // Zero means unresolved. The insert at the end runs only when the
                            // brand, model and section ids are all non-zero.
                            int id_brand = 0;
                            int id_machine_model = 0;
                            int id_section = 0;

                            // Brand is matched by name ignoring case, and is created with the name
                            // as written when missing. The new brand is saved at once so its
                            // generated id can be used for the model lookup.
                            if(brand != "")
                            {
                                var brands = await _context.Brands.Where(b => b.name.ToUpper() == brand.ToUpper()).FirstOrDefaultAsync();
                                if(brands != null)
                                {
                                    id_brand = brands.id_brand;
                                }
                                else
                                {
                                    try
                                    {
                                        Brand newBrand = new Brand
                                        {
                                            name = brand
                                        };
                                        _context.Brands.Add(newBrand);
                                        await _context.SaveChangesAsync();
                                        id_brand = newBrand.id_brand;
                                    }
                                    catch (Exception e)
                                    {
                                        throw new KernelConflictException("No se insertó la marca del equipo correctamente");
                                    }
                                }
                            }

                            if(model != "")
                            {
                                // Models are matched by name ignoring case within the resolved
                                // brand, so the same model name under two brands gives two models.
                                // A new model stores the brand name uppercased and an external id
                                // of 0.
                                var models = await _context.MachineModel.Where(b => b.model.ToUpper() == model.ToUpper() && b.id_brand == id_brand).FirstOrDefaultAsync();
                                if(models != null)
                                {
                                    id_machine_model = models.id_machine_model;
                                }
                                else
                                {
                                    try
                                    {
                                        MachineModel newMachineModel = new MachineModel
                                        {
                                            id_brand = id_brand,
                                            brand = brand.ToUpper(),
                                            model = model,
                                            id_external = 0,
                                        };
                                        _context.MachineModel.Add(newMachineModel);
                                        await _context.SaveChangesAsync();
                                        id_machine_model = newMachineModel.id_machine_model;
                                    }
                                    catch (Exception f)
                                    {
                                        throw new KernelConflictException("No se insertó el modelo del equipo correctamente");
                                    }
                                }
                            }
                            if(section != "")
                            {
                                // Sections are matched by name ignoring case. A new one gets no
                                // area, has reception and racks disabled, and takes as its
                                // abbreviation the first three characters, or the whole name when
                                // it is shorter: "Lab" from "Laboratorio", "RX" from "RX".
                                var sections = await _context.Sections.Where(x => x.name.ToUpper() == section.ToUpper()).FirstOrDefaultAsync();
                                if(sections != null)
                                {
                                    id_section = sections.id_section;
                                }
                                else
                                {
                                    try
                                    {
                                        Section newSection = new Section
                                        {
                                            id_area = null,
                                            name = section,
                                            abbreviation = section.Substring(0, Math.Min(3, section.Length)),
                                            enable_reception = false,
                                            enable_racks = false,
                                        };
                                        _context.Sections.Add(newSection);
                                        await _context.SaveChangesAsync();
                                        id_section = newSection.id_section;
                                    }
                                    catch (Exception g)
                                    {
                                        // Unlike the brand and model steps, this step passes the
                                        // underlying error message through.
                                        throw new KernelConflictException(g.Message);
                                    }
                                }
                            }

                            // A row with an empty brand, model or section adds no machine, but
                            // brands, models or sections already created for its other fields stay
                            // saved.
                            if(id_brand != 0 && id_machine_model != 0 && id_section != 0)
                            {
                                try
                                {
                                    // This check compares the serial exactly, including case, and
                                    // includes section in the match. If a match exists, the row
                                    // adds nothing. The serial is stored as read.
                                    var machine = await _context.Machine.Where(x => x.id_machine_model == id_machine_model && x.id_branch == id_branch && x.id_section == id_section && x.serial_number == serial_number).FirstOrDefaultAsync();
                                     if(machine == null)
                                    {
                                        Machine machines = new Machine
                                        {
                                            id_machine_model = id_machine_model,
                                            id_branch = id_branch,
                                            id_section = id_section,
                                            serial_number = serial_number,
                                        };
                                        _context.Machine.Add(machines);
                                        await _context.SaveChangesAsync();
                                    }
                                   
                                }
                                catch (Exception e)
                                {
                                    throw new KernelConflictException("No se insertó correctamente el equipo");
                                }
                            }
                        }
                    }
                }
            }            
        }

        //Asignación de Equipos API
        public async Task CreateAPI (MachineCreateViewApi model)
        {
            // Items are processed in order and each is saved on its own, so an exception on a
            // later item leaves earlier items persisted.
            var branch_machine = model.branch_machine;

            foreach(ListArrayMachines item in  branch_machine)
            {
                //Valida que la seccion exista en nuestra base de datos
                var section = await _context.Sections.Where(m => m.id_dalvetix_section == item.id_dalvetix_section).FirstOrDefaultAsync();
                // The section is checked first. The model and branch queries both run before
                // either result is checked.
                if (section == null)
                {
                    throw new KernelNotFoundException("No se encuentra la sección.");
                }

                //Busca el modelo en nuestra base de datos
                var machine_model = await _context.MachineModel.Where(m => m.id_dalvetix_machine_model == item.id_dalvetix_machine_model).FirstOrDefaultAsync();
                //Busca la sucursal en nuestra base de datos
                var branch = await _context.Branch.Where(m => m.id_dalvetix_branch == item.id_dalvetix_branch).FirstOrDefaultAsync();
                if (machine_model == null)
                {
                    throw new KernelNotFoundException("No se encuentra el modelo.");
                }
                if (branch == null)
                {
                    throw new KernelNotFoundException("No se encuentra la sucursal.");
                }

                // bandera 1 means a new assignment; any other value updates the machine found by
                // id_dalvetix_machine.
                if(item.bandera == 1)
                {
                    
                    // Same duplicate rule as Create (serial ignoring case, plus model and branch),
                    // applied after the item's dalvetix ids have been translated to local ids.
                    if (await _context.Machine.AnyAsync(m => m.serial_number.ToUpper().Equals(item.serial_number.ToUpper()) 
                     && m.id_machine_model.Equals(machine_model.id_machine_model) && m.id_branch.Equals(branch.id_branch)))
                    {
                        throw new KernelConflictException("El equipo ha sido previamente asignado con el mismo numero de serie que intentas guardar");
                    }
                    try
                    {
                        // The dalvetix machine id is stored so that later update items, UpdateAPI
                        // and DeleteApi can find this row.
                        Machine machine = new Machine
                        {
                            id_dalvetix_machine = item.id_dalvetix_machine,
                            id_machine_model = machine_model.id_machine_model,
                            id_branch = branch.id_branch,
                            id_section = section.id_section,
                            serial_number = item.serial_number.ToUpper(),
                            status_machine = true
                        };
                        _context.Machine.Add(machine);
                        await _context.SaveChangesAsync();
                    }
                    catch (Exception err)
                    {
                        throw err;
                    }
                }
                else
                {
                    // Any bandera other than 1 reactivates the machine and overwrites its
                    // assignment with no duplicate check. The serial is stored as received.
                    var machine = await _context.Machine.Where(m => m.id_dalvetix_machine == item.id_dalvetix_machine).FirstOrDefaultAsync();
                    var status_machine = true;
                    if (machine == null)
                    {
                        throw new KernelNotFoundException("No se ha encontrado ningún equipo con este id.");
                    }

                    machine.status_machine = status_machine;
                    machine.id_machine_model = machine_model.id_machine_model;
                    machine.id_branch = branch.id_branch;
                    machine.id_section = section.id_section;
                    machine.serial_number = item.serial_number;

                    await _context.SaveChangesAsync();
                }
                   
            }
        }

        /// <summary>
        /// Works like the update branch of CreateAPI, except that the active flag comes from each
        /// item: "1" sets it true and any other value sets it false.
        /// </summary>
        public async Task UpdateAPI(UpdateViewModelAPI model)
        {
            var branch_machine = model.branch_machine;

            foreach (ListArrayMachinesUpdate item in branch_machine)
            {
                //Valida que la seccion exista en nuestra base de datos
                var section = await _context.Sections.Where(m => m.id_dalvetix_section == item.id_dalvetix_section).FirstOrDefaultAsync();
                if (section == null)
                {
                    throw new KernelNotFoundException("No se encuentra la sección.");
                }

                //Busca el modelo en nuestra base de datos
                var machine_model = await _context.MachineModel.Where(m => m.id_dalvetix_machine_model == item.id_dalvetix_machine_model).FirstOrDefaultAsync();
                //Busca la sucursal en nuestra base de datos
                var branch = await _context.Branch.Where(m => m.id_dalvetix_branch == item.id_dalvetix_branch).FirstOrDefaultAsync();
                if (machine_model == null)
                {
                    throw new KernelNotFoundException("No se encuentra el modelo.");
                }
                if (branch == null)
                {
                    throw new KernelNotFoundException("No se encuentra la sucursal.");
                }

                var machine = await _context.Machine.Where(m => m.id_dalvetix_machine == item.id_dalvetix_machine).FirstOrDefaultAsync();
                Boolean status_machine = false;
                
                if(machine == null)
                {
                    throw new KernelNotFoundException("No se ha encontrado ningún equipo con este id.");                        
                }
                if(item.status_machine == "1")
                {
                    status_machine = true;
                }
                else
                {
                    status_machine = false;
                }

                machine.status_machine = status_machine;
                machine.id_machine_model = machine_model.id_machine_model;
                machine.id_branch = branch.id_branch;
                machine.id_section = section.id_section;
                machine.serial_number = item.serial_number;

                // Saved per item, so a not-found error on a later item leaves earlier updates in
                // place.
                await _context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Removes no row. It only sets the active flag of the row found by dalvetix id: "1"
        /// activates it and any other value deactivates it.
        /// </summary>
        public async Task DeleteApi(UpdateStatusMachineView model)
        {
            var machine = await _context.Machine.Where(m => m.id_dalvetix_machine == model.id_dalvetix_machine).FirstOrDefaultAsync();
            Boolean status_machine = false;

            if (machine == null)
            {
                throw new KernelNotFoundException("No se encontro ninguna asignación con ese equipo.");
            }
            if (model.status_machine == "1")
            {
                status_machine = true;
            }
            else
            {
                status_machine = false;
            }

            machine.status_machine = status_machine;

            await _context.SaveChangesAsync();

        }
    }
}
