using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.DTO.Configuration.AppCodeMethods;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Kernel.Domain.Services {
    public class AppCodeMethodService : IAppCodeMethodService {
        private readonly DbContextKernel _context;

        public AppCodeMethodService(DbContextKernel context) {
            _context = context;
        }

        public async Task<List<Method>> ListMethodsAvailables() {
            List<Method> methods = await _context.Methods.ToListAsync();

            return methods;
        }
        /// <summary>
        /// gera lista de metodos de um analito pelo codigo da maquina;
        /// os que possuem modelo de maquina so entram se o modelo estiver ativo
        /// </summary>
        public async Task<List<AppCodeMethodView>> ListFromInfoAnalyte(int id_info_analyte) {
            List<AppCodeMethodView> resp_app_code_methods = new List<AppCodeMethodView>();

            // Only active links for the analyte are read; an empty model name in the projection
            // marks a code with no machine model.
            List<AppCodeMethodView> result = await _context.AppCodeMethods.Include(x => x.Method).Include(x => x.AppCode)
                            .Where(x => x.AppCode.id_info_analyte == id_info_analyte && x.is_active == true)
                            .Select(x => new AppCodeMethodView() {
                                id_app_code_method = x.id_app_code_method,
                                id_app_code = x.id_app_code,
                                id_method = x.id_method,
                                name_method = x.Method.name,
                                name_brand = x.AppCode.Brand.name,
                                name_machine_model = x.AppCode.MachineModel.model == null ? "" : x.AppCode.MachineModel.model + "(" + x.AppCode.MachineModel.brand + ")",
                                name_info_analyte = x.AppCode.InfoAnalyte.code + "[" + x.AppCode.InfoAnalyte.name + "]",
                                code = x.AppCode.code,
                                covertion_factor = x.AppCode.convertion_factor
                            }).ToListAsync();

            // Each link with a machine model is queried again, one round trip per row, so the cost
            // grows with the number of links.
            foreach (AppCodeMethodView app_code_method in result) {
                // Rows with an empty model name skip the status check and are always kept.
                if (app_code_method.name_machine_model != "") {
                    // Filtering by id_app_code_method returns at most the same link, and only when
                    // its machine model has status true; otherwise nothing is added.
                    List<AppCodeMethodView> similar_methods = await _context.AppCodeMethods.Include(x => x.Method).Include(x => x.AppCode)
                        .Where(x => x.id_app_code_method == app_code_method.id_app_code_method && x.AppCode.MachineModel.status == true)
                        .Select(x => new AppCodeMethodView() {
                            id_app_code_method = x.id_app_code_method,
                            id_app_code = x.id_app_code,
                            id_method = x.id_method,
                            name_method = x.Method.name,
                            name_brand = x.AppCode.Brand.name,
                            name_machine_model = x.AppCode.MachineModel.model + "(" + x.AppCode.MachineModel.brand + ")",
                            name_info_analyte = x.AppCode.InfoAnalyte.code + "[" + x.AppCode.InfoAnalyte.name + "]",
                            code = x.AppCode.code,
                            covertion_factor = x.AppCode.convertion_factor
                        }).ToListAsync();

                    // An empty result drops the link, which is how links on inactive models are
                    // left out of the returned list.
                    if (similar_methods.Count > 0) {
                        resp_app_code_methods.AddRange(similar_methods);
                    }
                } else {
                    resp_app_code_methods.Add(app_code_method);
                }
            }

            return resp_app_code_methods;
        }

        public async Task<List<AppCodeMethodView>> ListFromExam(int id_exam) {

            // Exam methods are shaped as AppCodeMethodView so one display can show both kinds; the
            // three id fields all carry id_exam_method, and the brand, model, analyte and factor
            // fields are empty strings.
            List<AppCodeMethodView> result = await _context.ExamMethods
                            .Where(x => x.id_exam == id_exam && x.is_active == true)
                            .Select(x => new AppCodeMethodView() {
                                id_app_code_method = x.id_exam_method, // O tipo nesse campo onde ele merge dois e s aceita INT ent o passo id do m todo mas n o utilizo na tela
                                id_app_code = x.id_exam_method,// O tipo nesse campo onde ele merge dois e s aceita INT ent passo id do m todo mas n o utilizo na tela
                                id_method = x.id_exam_method,// O tipo nesse campo onde ele merge dois e s aceita INT ent passo id do m todo mas n o utilizo na tela
                                name_method = x.name,
                                name_brand = "",
                                name_machine_model = "",
                                name_info_analyte = "",
                                code = x.code,
                                covertion_factor = ""
                            }).ToListAsync();

            return result;
        }
    }
}
