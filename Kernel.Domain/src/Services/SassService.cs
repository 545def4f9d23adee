/*
 * Looks up a sample collection by its nim in two ways, both optionally narrowed to the specimens
 * of one department. GetDataFromNim reads patient and exam rows from the separate "Sass" SQL
 * database with plain ADO.NET, stores any missing patient and exam rows in the EF context, then
 * drops exams whose sample type the department does not handle. GetDataFromPatient reads only the
 * EF context, building one entry per work order with that nim and, when a department is given,
 * attaching its profiles and exams. Both share the injected DbContextKernel and configuration, and
 * GetDataFromPatient also uses the static fromFileUtility to load patient images.
 */
using CsvHelper;
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.Sass;
using Kernel.Domain.DTO.Configuration.WorkOrder;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.CSharp;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace Kernel.Domain.Services
{
    //permitir funciones de forma public y con return
    public partial class SassService : ISassService
    {
        //se ocupa la clase en la que se instancio el contexto de la base de datos
        private readonly DbContextKernel _context;
        /// <summary>
        /// Supplies the connection string named "Sass" used by GetDataFromNim and the
        /// "ConfigNim:no_caracteres" length used by GetDataFromPatient.
        /// </summary>
        private readonly IConfiguration _config;
        /// <summary>
        /// Declaracion de endpoints correspondientes a la utilidad que se requiera
        /// </summary>
        private static IFromFileUtility fromFileUtility = new IFromFileUtility();
        //constructor de la clase
        public SassService(DbContextKernel context, IConfiguration config)
        {
            _context = context;
            _config = config;
        }
        //metodo asincrono para obtener datos de la base de datos de catalogos 
        public async Task<ResponseViewModel> GetDataFromNim(DataModel model)
        {
            string nim = model.nim;
            int id_departament = model.id_departament;
            // Substring(0, 9) and Substring(9) need nim to be at least nine characters long, so a
            // shorter or null nim throws before any database work.
            string nim_complemento = nim.Substring(0, 9);
            string nim_real = nim.Substring(9);
            // This connection reaches the database holding the LPCV and sass tables, not the one
            // behind the EF context used later.
            string cadenaConexion = _config.GetConnectionString("Sass");                      
            // The query rebuilds each sample's nim as the random id followed by the consecutive
            // padded to four digits. For example, random 12345 and consecutive 7 give '000'+'7' =
            // '0007', so the nim is '123450007'. A consecutive longer than four digits keeps only
            // its last four. etiqueta_tubo adds the sample type id, falling back to the instrument
            // sample type or nothing. maquila is 1 when a matching sass_examen_referencia row
            // exists. At most 100 rows come back, one per ordered exam.
            string sql = @"SELECT TOP 100 orden.id, toma.id_origen, origen.codigo_origen, CASE WHEN er.id_toma IS NULL THEN 0 ELSE 1 END AS maquila, toma.id_toma_random, toma.id_toma_consecutivo, examen.id_tipo_muestra, toma.id_toma, toma.id_paciente, orden.id_examen, (CAST(toma.id_toma_random AS VARCHAR)+RIGHT('000'+CAST(toma.id_toma_consecutivo AS VARCHAR), 4)) AS nim,  (CAST(toma.id_toma_random AS VARCHAR)+RIGHT('000'+CAST(toma.id_toma_consecutivo AS VARCHAR), 4)+ISNULL(CAST(examen.id_tipo_muestra AS VARCHAR),ISNULL(CAST(examen.tipo_muestra_instrumento AS VARCHAR),''))) AS etiqueta_tubo, paciente.nombre, paciente.apellidos, orden.seccion, examen.examen, examen.abreviatura, examen.tipo_muestra, examen.abrev, toma.estatus, toma.fechaalta FROM LPCV_TOMA as toma LEFT JOIN PACIENTES AS paciente ON toma.id_paciente = paciente.id_paciente LEFT JOIN LPCV_ORIGEN AS origen ON toma.id_origen = origen.id_origen LEFT JOIN LPCV_TOMA_ORDENAMIENTO AS orden ON toma.id_toma = orden.id_toma LEFT JOIN (SELECT EX.id_examen, EX.Examen as examen ,EX.abreviatura,EX.contabilizar_uno, TP.tipo_muestra, TP.tipo_muestra_instrumento, TMI.id as id_tipo_muestra, TMI.abrev  FROM LPCV_EXAMEN as EX LEFT JOIN  ( select id_examen, max(id_tipo_muestra) as id_tipo_muestra from LPCV_EXAMEN_MATERIALES GROUP BY id_examen ) as EM ON EX.id_examen = EM.id_examen LEFT JOIN LPCV_TIPO_MUESTRA as TP ON EM.id_tipo_muestra = TP.id_tipo_muestra LEFT JOIN sass_tipo_muestra_instrumento as TMI ON TP.tipo_muestra_instrumento = TMI.codigo_muestra ) as examen ON orden.id_examen = examen.id_examen LEFT JOIN sass_examen_referencia AS er ON toma.id_toma = er.id_toma AND orden.id_examen = er.id_examen WHERE(CAST(toma.id_toma_random AS VARCHAR) + RIGHT('000' + CAST(toma.id_toma_consecutivo AS VARCHAR), 4)) = @nim";
            using SqlConnection conexion = new SqlConnection(cadenaConexion); //Se crea el objeto de conexión usando la cadena de conexión obtenida anteriormente
            conexion.Open(); //Se abre la conexión
            using SqlCommand command = new SqlCommand(sql, conexion); //Se crea SQLCommand para ejecutar sentencia sql y la conexión creada
            // nim goes in as a parameter, so it is compared with the rebuilt text instead of being
            // joined into the SQL string.
            command.Parameters.AddWithValue("@nim", nim);
            PatientSampleCollection paciente = new PatientSampleCollection();
            List<PatientSampleCollectionExam> lista_pruebas = new List<PatientSampleCollectionExam>();
            using (SqlDataReader lector = command.ExecuteReader()) //El resultado de ejecutar SQLCommand se guarda en SQLDataReader
            {
                // contador counts the rows read. It picks the first row for the patient header and
                // shows afterwards whether anything matched.
                int contador = 0;
                while (lector.Read()) //Mediante un ciclo while se recorre el SQLDataReader con el método Read, el cual al llegar al final del resultado regresa falso.
                {
                    // Each row takes its own timestamp, so the header's init_global_time equals
                    // the first exam's init_time.
                    DateTime time = DateTime.Now;
                    // Patient columns repeat on every joined row, so only the first row fills the
                    // header.
                    if(contador == 0)
                    {                        
                        paciente = new PatientSampleCollection {
                            id_external = Convert.ToInt32(lector["id"]),
                            code_origin = lector["codigo_origen"].ToString(),
                            is_maquila = Convert.ToBoolean(lector["maquila"]),
                            id_sample_random = Convert.ToInt32(lector["id_toma_random"]),
                            id_sample_consecutive = Convert.ToInt32(lector["id_toma_consecutivo"]),
                            id_sample = Convert.ToInt32(lector["id_toma"]),
                            id_patient = Convert.ToInt32(lector["id_paciente"]),
                            nim = lector["nim"].ToString(),
                            name = lector["nombre"].ToString(),
                            surnames = lector["apellidos"].ToString(),
                            date_register = Convert.ToDateTime(lector["fechaalta"]),
                            init_global_time = time,
                            end_global_time = null,
                        };
                    }
                    var exam_name = lector["examen"];
                    // A NULL id_tipo_muestra reads as DBNull, whose ToString is empty, so it
                    // becomes "0" before Convert.ToInt32.
                    string tipo_muestra = string.IsNullOrEmpty(lector["id_tipo_muestra"].ToString()) ? "0" : lector["id_tipo_muestra"].ToString();
                    PatientSampleCollectionExam sample_exam = new PatientSampleCollectionExam
                    {
                        nim = lector["nim"].ToString(),
                        id_sample_type = Convert.ToInt32(tipo_muestra),
                        id_exam = Convert.ToInt32(lector["id_examen"]),
                        sticker_barcode = lector["etiqueta_tubo"].ToString(),
                        name_section = lector["seccion"].ToString(),
                        name_exam = lector["examen"].ToString(),
                        abbreviation = lector["abreviatura"].ToString(),
                        name_type_sample = lector["tipo_muestra"].ToString(),
                        abbrev = lector["abrev"].ToString(),
                        status = lector["estatus"].ToString(),
                        init_time = time,
                        end_time = null,
                        minutes = null
                    };
                    lista_pruebas.Add(sample_exam);
                    contador++;
                }
                // When no row matches, KernelConflictException is thrown inside the reader block,
                // so nothing is written to the EF context.
                if(contador == 0)
                {
                    throw new KernelConflictException();
                }
            }
            // Closing here frees the connection before the EF calls; the using declaration alone
            // would keep it until the method returns.
            conexion.Close(); //Se cierra la conexión
            // The header is inserted only when no stored record has the same nim. An existing
            // record is left as it is, and the response still carries the freshly read paciente.
            var pacientes = await _context.PatientSampleCollections.Where(x=>x.nim == paciente.nim).FirstOrDefaultAsync();
            if (pacientes == null)
            {
                _context.PatientSampleCollections.Add(paciente);
                await _context.SaveChangesAsync();
            }

            foreach(var item in lista_pruebas)
            {
                // Each exam is looked up by nim and id_exam and saved on its own. A repeated pair
                // in lista_pruebas is therefore found by the second lookup and stored once.
                var lp = await _context.PatientSampleCollectionExams.Where(x=>x.nim == item.nim).Where(x=>x.id_exam == item.id_exam).FirstOrDefaultAsync();
                if (lp == null)
                {
                    _context.PatientSampleCollectionExams.Add(item);
                    await _context.SaveChangesAsync();
                }
            }
            List<PatientSampleCollectionExam> eliminar = new List<PatientSampleCollectionExam>();
            // Filtering happens after saving, so exams removed here stay stored locally. A
            // department id of zero or less returns every exam.
            if (id_departament > 0)
            {
                List<DepartamentSpecimen> especimenes = await _context.DepartamentSpecimens.Include(x => x.Specimen).Where(x => x.id_departament == id_departament).ToListAsync();

                foreach (var sample in lista_pruebas)
                {
                    // Names are trimmed on both sides before comparing. An exam with a blank
                    // sample type name is always kept.
                    string specimen_name = sample.name_type_sample.TrimEnd().TrimStart();
                    if(specimen_name != ""){

                        DepartamentSpecimen special = especimenes.Where(x => x.Specimen.name.TrimEnd().TrimStart() == specimen_name).FirstOrDefault();
                        // No department specimen has this name, so the exam is queued for removal.
                        // For example, if the department lists only serum specimens, a urine exam
                        // is dropped.
                        if(special == null)
                        {
                            eliminar.Add(sample);
                        }
                    }
                }
            }
            // Removal runs in a separate pass because lista_pruebas cannot change while the loop
            // above enumerates it.
            foreach (var item in eliminar)
            {
                lista_pruebas.Remove(item);
            }
            ResponseViewModel response = new ResponseViewModel {
                lista_pruebas = lista_pruebas,
                paciente = paciente
            };
            return response;
        }

        /// <summary>
        /// Builds the response from the local work orders only. Profiles and exams are attached
        /// only when model.id_departament is positive.
        /// </summary>
        public async Task<ResponsePatientSample> GetDataFromPatient(DataModel model)
        {
            // The setting is the raw configuration string, so a missing key converts to 0 and
            // every non-empty nim then takes the branch below.
            int lenth = Convert.ToInt16(_config["ConfigNim:no_caracteres"]);
            string nim = model.nim;
            // A nim longer than the configured length is cut to its first 13 characters whatever
            // that length is. For example, with a length of 13, a 15-character scan keeps its
            // first 13 characters.
            if (model.nim.Length > lenth)
            {
                nim = model.nim.Substring(0, 13);
            }
            var work_order_test = await _context.WorkOrder.Where(x => x.nim == nim).ToListAsync();
            // An unknown nim raises KernelConflictException instead of returning an empty list.
            if (work_order_test.Count == 0)
            {
                throw new KernelConflictException("No hay registros de este nim");
            }

            ResponsePatientSample sample = new ResponsePatientSample();
            List<ListFilterSamplePatient> lista_pruebas = new List<ListFilterSamplePatient>();

            DateTime time = DateTime.Now;
            // Work orders come back newest first. Age is found by subtracting the birthday's ticks
            // from today: someone who turned 30 last month leaves a date in year 31, and minus one
            // gives 30. The INE image is loaded only when scan_ine_name is set.
            lista_pruebas = await _context.WorkOrder.OrderByDescending(a => a.created_at).Include(a => a.patient).Include(a => a.branch).Include(a => a.IncomeType).Where(x => x.nim == nim).Select(x => new ListFilterSamplePatient
            {
                nim = x.nim == "" ? null : x.nim,
                admision_date = x.created_at.Date.ToString("dd/MM/yyyy"),
                name_patient = x.patient.name + " " + x.patient.paternal_surname + " " + x.patient.maternal_surname,
                id_work_order = x.id_work_order,
                id_brach = x.id_branch,
                gender = x.patient.id_gender,
                observations_sample = x.observations_sample,
                name = x.patient.name,
                surname = x.patient.paternal_surname + " " + x.patient.maternal_surname,
                background_image = x.patient.scan_ine_name != null ? fromFileUtility.getImage(new string[] { "Storage", "Patients", "OCRIneTemp", x.patient.scan_ine_name }) : null,
                phone = x.patient.phone,
                mail = x.patient.email,
                age = DateTime.Today.AddTicks(-x.patient.birthday.Ticks).Year - 1,
                curp = x.patient.curp,
            }).ToListAsync();
            
            foreach (var item in lista_pruebas)
            {
                // With no positive department id, each work order keeps only its header fields and
                // gets no profiles or exams.
                if (model.id_departament > 0)
                {
                    // The department's specimens are fetched again for every work order, with the
                    // same result each time.
                    List<DepartamentSpecimen> especimenes = await _context.DepartamentSpecimens.Include(x => x.Specimen).Where(x => x.id_departament == model.id_departament).ToListAsync();

                    int id_work_order = item.id_work_order;
                    // The work order's profiles are listed in id_profile order and filled with
                    // exams below.
                    item.listProfile = await _context.WorkOrderProfile.Include(x => x.profile).OrderBy(p => p.id_profile).Where(p => p.id_work_order == id_work_order)
                     .Select(p => new ListProfileWorkOrder
                     {
                         id_work_order_profile = p.id_work_order_profile,
                         id_profile = p.id_profile,
                         name_profile = p.profile.name,
                         is_urgent = p.is_urgent
                     }).ToListAsync();

                    if (item != null)
                    {
                        foreach (var profileWork in item.listProfile)
                        {
                            // Profile exams leave out cancelled exams and those with
                            // check_forwarded set.
                            List<ListExamWorkOrder> listExamProfile = await _context.WorkOrderExam.Include(x => x.exam)
                              .Where(pe => pe.id_work_order_profile == profileWork.id_work_order_profile)
                              .Where(pe => pe.id_estatus_exam != (int)EnumStatusExams.cancelado)
                              .Where(pe => pe.check_forwarded == false)
                              .Select(pe => new ListExamWorkOrder
                              {
                                  id_exam = pe.id_exam,
                                  name = pe.exam.name,
                                  abbreviation = pe.exam.abbreviation,
                                  check_specimen = pe.check_specimen,
                                  is_urgent = pe.is_urgent,
                                  is_critic = pe.exam.is_critic,
                                  name_specimen_origin = pe.exam.Specimen.name, //agregar para filtrar muestras de acuerdo al departamento
                                  id_work_order_exam = pe.id_work_order_exam,
                                  refused_check_specimen = pe.refused_check_specimen,
                                  is_send1 = pe.is_send1,
                                  is_send2 = pe.is_send2
                              }).ToListAsync();

                            if (listExamProfile != null)
                            {
                                foreach (var exp in listExamProfile)
                                {

                                    foreach (var s1 in especimenes)
                                    {
                                        // For each exam whose specimen matches a department
                                        // specimen, check_specimen is reread from the same exam
                                        // and profile. The whole listExamProfile, exams of other
                                        // specimens included, is then attached to the profile. A
                                        // profile with no matching exam keeps listExam unset.
                                        if (s1.Specimen.name == exp.name_specimen_origin)
                                        {
                                            var verify = await _context.WorkOrderExam.Include(x => x.exam).Where(x => x.id_exam == exp.id_exam).Where(pe => pe.id_estatus_exam != (int)EnumStatusExams.cancelado).Where(x => x.id_work_order_profile == profileWork.id_work_order_profile).FirstOrDefaultAsync();
                                            if (verify != null)
                                            {
                                                exp.check_specimen = verify.check_specimen;
                                            }
                                            profileWork.listExam = listExamProfile;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // These are exams ordered outside any profile, sorted by exam name, again
                    // leaving out cancelled and forwarded ones.
                    item.listExam = await _context.WorkOrderExam.Include(x => x.exam)
                       .OrderBy(e => e.exam.name)
                       .Where(e => e.id_work_order == id_work_order && e.id_work_order_profile == null)
                       .Where(e => e.id_estatus_exam != (int)EnumStatusExams.cancelado)
                       .Where(pe => pe.check_forwarded == false)
                       .Select(e => new ListExamWorkOrder
                       {
                           id_exam = e.id_exam,
                           name = e.exam.name,
                           abbreviation = e.exam.abbreviation,
                           check_specimen = e.check_specimen,
                           is_urgent = e.is_urgent,
                           is_critic = e.exam.is_critic,
                           name_specimen_origin = e.exam.Specimen.name, //agregar para filtrar muestras de acuerdo al departamento
                           id_work_order_exam = e.id_work_order_exam,
                           refused_check_specimen = e.refused_check_specimen,
                           is_send1 = e.is_send1,
                           is_send2 = e.is_send2
                       }).ToListAsync();

                    List<ListExamWorkOrder> listado = new List<ListExamWorkOrder>();
                    foreach (var exam in item.listExam)
                    {
                        foreach(var s1 in especimenes)
                        {
                            if(exam.name_specimen_origin == s1.Specimen.name)
                            {
                                // One exam can match several department specimens that share a
                                // name, so a later match with the same id_exam is skipped. The
                                // name order from the query is kept.
                                bool existe = listado.Any(x => x.id_exam == exam.id_exam);
                                if (!existe)
                                {
                                    listado.Add(exam);
                                }
                            }
                        }
                    }
                    // The department-filtered list replaces the unfiltered one, so exams of other
                    // specimens are left out only here, not in the profiles.
                    item.listExam = listado;
                }
            }

            sample.lista_pruebas = lista_pruebas;
            return sample;
        }
    }
}
