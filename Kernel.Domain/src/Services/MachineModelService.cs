using Kernel.Domain.DTO.Apis.MachineModel;
using Kernel.Domain.DTO.Configuration.MachineModel;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
	public class MachineModelService : IMachineModelService
	{

		private readonly DbContextKernel _context;

		public MachineModelService(DbContextKernel context)
		{
			_context = context;
		}
		/**
			* ------------------------------------------------------
			* ---X---X---X---X--- WEB SERVICES ---X---X---X--- //
			* ------------------------------------------------------
			*/
		/// <summary>
		/// Creación de un nuevo Modelo de Máquina
		/// </summary>
		/// <param name="model">Modelo de Máquina</param>
		/// <returns></returns>
		public async Task Create(Kernel.Domain.DTO.Configuration.MachineModel.CreateViewModel model)
		{

			// Duplicates are matched on brand and model together, ignoring case, and the values
			// are stored upper-cased so later checks compare like with like.
			var dalvetix_machine_model = await _context.MachineModel
				.AnyAsync(mm => mm.brand.ToUpper() == model.brand.ToUpper() && mm.model.ToUpper() == model.model.ToUpper());

			if (dalvetix_machine_model)
			{
				throw new KernelConflictException("El nombre del equipo ya existe,intenta con otro nombre,porfavor");
			}

			try
			{
				Brand brand = new Brand();
				// An id_brand of 0 means no brand id was sent, so the brand is looked up by name;
				// otherwise it is looked up by its external brand id. If neither finds a row, the
				// model is saved with a null id_brand.
				if (model.id_brand == 0)
				{
					brand = await _context.Brands.Where(x => x.name.ToUpper() == model.brand.ToUpper()
					).FirstOrDefaultAsync();
				}
				else
				{
					brand = await _context.Brands.Where(x => x.id_dalvetix_brand == model.id_brand).FirstOrDefaultAsync();
				}


				// Only a brand found in the catalogue fills id_brand; the brand text is kept
				// either way, so a model can exist without a linked Brand row.
				MachineModel v_machineModel = new MachineModel
				{
					id_brand = brand is not null ? brand.id_brand : null,
					brand = model.brand.ToUpper(),
					model = model.model.ToUpper(),
					status = true

				};

				_context.MachineModel.Add(v_machineModel);
				await _context.SaveChangesAsync();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// Eliminar un nuevo Modelo de Máquina
		/// </summary>
		/// <param name="id_machine_model">Modelo de Máquina</param>
		/// <returns></returns>
		public async Task Delete(int id_machine_model)
		{
			// Delete and Update find the row by id_machine_model, while the API methods find it by
			// id_dalvetix_machine_model; the two ids are not interchangeable.
			var machine = await _context.MachineModel.Where(mm => mm.id_machine_model == id_machine_model).FirstOrDefaultAsync();

			if (machine == null)
			{
				throw new KernelNotFoundException("No se encontró ningún equipo con esos datos.");
			}

			_context.MachineModel.Remove(machine);
			await _context.SaveChangesAsync();
		}

		/// <summary>
		/// Editar un Modelo de Máquina
		/// </summary>
		/// <param name="model">Modelo de Máquina</param>
		/// <returns>Task</returns>
		public async Task Update(Kernel.Domain.DTO.Configuration.MachineModel.UpdateViewModel model)
		{
			var machine = await _context.MachineModel.Where(mm => mm.id_machine_model == model.id_machine_model).FirstOrDefaultAsync();

			if (machine == null)
			{
				throw new KernelNotFoundException("No se ha seleccionado ningún equipo" + model.id_machine_model);
			}

			// The row being edited is left out of the duplicate check, so it can keep its own
			// brand and model.
			var equip = await _context.MachineModel.FirstOrDefaultAsync(mm => mm.brand.ToUpper() == model.brand.ToUpper()
			&& mm.model.ToUpper() == model.model.ToUpper() && mm.id_machine_model != model.id_machine_model);

			if (equip != null)
			{
				throw new KernelConflictException("Ya existe un equipo con los datos que intenta guardar.");
			}

			// Buscar la Marca ya registrada en base de datos

			Brand brand = new Brand();
			if (model.id_brand == 0)
			{
				brand = await _context.Brands.Where(x => x.name.ToUpper() == model.brand.ToUpper()).FirstOrDefaultAsync();
			}
			else
			{
				brand = await _context.Brands.Where(x => x.id_dalvetix_brand == model.id_brand).FirstOrDefaultAsync();
			}


			// A brand id that no longer matches a Brand row clears id_brand instead of keeping the
			// previous link.
			machine.id_brand = brand is not null ? brand.id_brand : null;
			machine.brand = model.brand.ToUpper();
			machine.model = model.model.ToUpper();

			await _context.SaveChangesAsync();

		}


		/// <summary>
		/// Listado de Modelos de Máquina por sucursal con su total de equipos
		/// </summary>
		/// <returns></returns>
		public async Task<List<MachineModelTableViewModel>> ListTable()
		{
			List<MachineModelTableViewModel> v_machine_model_list_view = new List<MachineModelTableViewModel>();

			// Inner joins mean a model with no machines, or machines without a matching branch,
			// does not appear in this list.
			var v_machine_list_bd = await _context.MachineModel
				.Join(
					 _context.Machine,
					 mm => mm.id_machine_model,
					 m => m.id_machine_model,
					 (mm, m) => new
					 {
						 mm.id_machine_model,
						 mm.brand,
						 mm.model,
						 m.id_branch,
					 }
				   )
				.Join(
					_context.Branch,
					m => m.id_branch,
					b => b.id_branch,
					(m, b) => new
					{
						m.id_machine_model,
						m.brand,
						m.model,
						m.id_branch,
						b.name,

					}
				   )
				.GroupBy(s => new
				{
					s.id_machine_model,
					s.brand,
					s.model,
					s.name
				})
				.Select(g => new MachineModelTableViewModel
				{
					id_machine_model = g.Key.id_machine_model,
					brand = g.Key.brand,
					model = g.Key.model,
					name_branch = g.Key.name,
					total_count = g.Count()
				}).ToListAsync();

			foreach (var item in v_machine_list_bd)
			{
				v_machine_model_list_view.Add(item);
			}

			return v_machine_model_list_view;
		}

		/// <summary>
		/// Obtener lista de Modelos de máquina por sucursal
		/// </summary>
		/// <param name="id_branch">ID DE LA SUCURSAL</param>
		/// <returns></returns>
		public async Task<List<Kernel.Domain.DTO.Configuration.MachineModel.GetMachineModelByCompanyModel>> GetMachineModelByBranchModel(int id_branch)
		{
			// A model with several machines in the branch is given once. Only enabled models are included.
			var v_machineModelBD = await _context.Machine
				.Include(x => x.MachineModel)
				.Where(x => x.id_branch == id_branch)
				.Where(x => x.MachineModel.status == true)
				.Select(x => new Kernel.Domain.DTO.Configuration.MachineModel.GetMachineModelByCompanyModel
				{
					id_machine_model = x.MachineModel.id_machine_model,
					name_machine_model = "[ " + x.MachineModel.brand + " ] " + x.MachineModel.model
				}).Distinct().OrderBy(x => x.name_machine_model).ToListAsync();

			return v_machineModelBD;
		}

		/**
		* ------------------------------------------------------
		* ---X---X---X---X---  APIS Methods  ---X---X---X--- //
		* ------------------------------------------------------
		*/

		/// <summary>
		/// Listado de Modelo de Máquinas activos
		/// </summary>
		/// <returns></returns>
		public async Task<List<MachineModelViewModel>> List()
		{
			// Only enabled models are returned here, while ListApi returns every model whatever
			// its status.
			return await _context.MachineModel
				.OrderBy(m => m.brand)
				.Where(m => m.status == true)
				.Select(m => new MachineModelViewModel
				{
					id_machine_model = m.id_machine_model,
					id_brand = m.id_brand == null ? null : m.id_brand,
					brand = m.brand,
					model = m.model,
					id_external = m.id_external,
					status = m.status
				})
				.ToListAsync();
		}

		/// <summary>
		/// Creación de un nuevo Modelo de Máquina
		/// </summary>
		/// <param name="model">Modelo de Máquina</param>
		/// <returns></returns>
		public async Task CreateAPI(Kernel.Domain.DTO.Configuration.MachineModel.CreateViewModel model)
		{
			bool estatus = false;
			var dalvetix_machine_model = await _context.MachineModel
				.AnyAsync(mm => mm.brand.ToUpper() == model.brand.ToUpper() && mm.model.ToUpper() == model.model.ToUpper());

			if (dalvetix_machine_model)
			{
				throw new KernelConflictException("El nombre del equipo ya existe,intenta con otro nombre,porfavor");
			}

			try
			{
				// Status arrives as text and only "1" (enabled) or "0" (disabled) is accepted;
				// anything else, including null or "true", raises a conflict before any row is
				// written.
				if (model.status == "1" || model.status == "0")
				{
					if (model.status == "1")
					{
						estatus = true;
					}
					else
					{
						estatus = false;
					}
				}
				else
				{
					throw new KernelConflictException("El estatus del equipo debe ser 1 para habilitarlo y 0 para deshabilitarlo.");
				}

				Brand brand = new Brand();
				// Here the brand is matched only by the external brand id, with no fallback to the
				// name.
				brand = await _context.Brands
				.Where(x => x.id_dalvetix_brand == model.id_dalvetix_brand).FirstOrDefaultAsync();

				MachineModel v_machineModel = new MachineModel
				{
					id_brand = brand is not null ? brand.id_brand : null,
					id_dalvetix_brand = model.id_dalvetix_brand,
					id_dalvetix_machine_model = model.id_dalvetix_machine_model,
					status = estatus,
					brand = model.brand.ToUpper(),
					model = model.model.ToUpper()

				};

				_context.MachineModel.Add(v_machineModel);
				await _context.SaveChangesAsync();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Eliminar un nuevo Modelo de Máquina
		/// </summary>
		/// <param name="id_dalvetix_machine_model">Modelo de Máquina</param>
		/// <returns></returns>
		public async Task DeleteAPI(int id_dalvetix_machine_model)
		{
			var machine = await _context.MachineModel.Where(mm => mm.id_dalvetix_machine_model == id_dalvetix_machine_model).FirstOrDefaultAsync();

			if (machine == null)
			{
				throw new KernelNotFoundException("No se encontró ningún equipo con esos datos.");
			}

			_context.MachineModel.Remove(machine);
			await _context.SaveChangesAsync();
		}

		/// <summary>
		/// Editar un Modelo de Máquina
		/// </summary>
		/// <param name="model">Modelo de Máquina</param>
		/// <returns>Task</returns>
		public async Task UpdateAPI(Kernel.Domain.DTO.Configuration.MachineModel.UpdateViewModel model)
		{
			var machine = await _context.MachineModel.Where(mm => mm.id_dalvetix_machine_model == model.id_dalvetix_machine_model).FirstOrDefaultAsync();
			bool estatus = false;

			if (machine == null)
			{
				throw new KernelNotFoundException("No se ha encontrado ningún equipo.");
			}

			if (model.status == "1" || model.status == "0")
			{
				if (model.status == "1")
				{
					estatus = true;
				}
				else
				{
					estatus = false;
				}
			}
			else
			{
				throw new KernelConflictException("El estatus del equipo debe ser 1 para habilitarlo y 0 para deshabilitarlo.");
			}


			// The row being edited is excluded by id_external so that resaving it with its own
			// brand and model is not reported as a conflict.
			var equip = await _context.MachineModel.Where(mm => mm.id_external != machine.id_external)
				.FirstOrDefaultAsync(mm => mm.brand.ToUpper() == model.brand.ToUpper()
			&& mm.model.ToUpper() == model.model.ToUpper());

			if (equip != null)
			{
				throw new KernelConflictException("Ya existe un equipo con los datos que intenta guardar.");
			}

			// Buscar la Marca ya registrada en base de datos
			Brand brand = new Brand();
			brand = await _context.Brands
					.Where(x => x.id_dalvetix_brand == model.id_dalvetix_brand).FirstOrDefaultAsync();

			machine.id_brand = brand is not null ? brand.id_brand : null;
			// The external brand id is overwritten even when no Brand row matches it, so id_brand
			// may be null while id_dalvetix_brand is set.
			machine.id_dalvetix_brand = model.id_dalvetix_brand;
			machine.brand = model.brand.ToUpper();
			machine.model = model.model.ToUpper();
			machine.status = estatus;

			await _context.SaveChangesAsync();

		}

		/// <summary>
		/// Actualizar status de un Modelo de máquina
		/// </summary>
		/// <param name="model"></param>
		/// <returns></returns>
		/// <exception cref="KernelNotFoundException">No se ha encontrado ningún equipo.</exception>
		/// <exception cref="KernelConflictException">El estatus del equipo debe ser 1 para habilitarlo y 0 para deshabilitarlo.</exception>
		public async Task UpdateStatusAPI(UpdateStatus model)
		{
			// Only the status changes here; brand, model and the duplicate check are left
			// untouched.
			var machine = await _context.MachineModel.Where(mm => mm.id_dalvetix_machine_model == model.id_dalvetix_machine_model).FirstOrDefaultAsync();
			bool estatus = false;

			if (machine == null)
			{
				throw new KernelNotFoundException("No se ha encontrado ningún equipo.");
			}

			if (model.status == "1" || model.status == "0")
			{
				if (model.status == "1")
				{
					estatus = true;
				}
				else
				{
					estatus = false;
				}
			}
			else
			{
				throw new KernelConflictException("El estatus del equipo debe ser 1 para habilitarlo y 0 para deshabilitarlo.");
			}

			machine.status = estatus;
			await _context.SaveChangesAsync();

		}

		/// <summary>
		/// Listado de todos los Modelos de Máquina
		/// </summary>
		/// <returns></returns>
		public async Task<List<MachineModelViewModelApi>> ListApi()
		{
			return await _context.MachineModel
				.OrderBy(m => m.brand)
				.Select(m => new MachineModelViewModelApi
				{
					id_dalvetix_machine_model = m.id_dalvetix_machine_model,
					id_dalvetix_brand = m.id_dalvetix_brand,
					brand = m.brand,
					model = m.model,
					status = m.status,
				})
				.ToListAsync();
		}

	}
}
