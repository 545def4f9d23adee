/*
 * Builds, for one sample number (nim), the list of work orders with their patient data and, when a
 * department is given, the profiles, single tests and microbiology sample entries to show for
 * sample handling. The method shortens the nim to a configured limit and throws if no order has
 * that nim. It then projects the matching orders newest first and runs further queries per order
 * to fill profile exams, single exams and micro detail entries. One set of detail sample ids is
 * shared by all orders in a call, so the order of the list decides where each detail sample
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Kernel.Domain.Exceptions;
using Kernel.Entities.Configuration;
using Kernel.Entities;
using Kernel.Domain.DTO.Configuration;
using Kernel.Domain.DTO;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Domain.DTO.Configuration.Sass;
using Kernel.Domain.DTO.Configuration.WorkOrder;

namespace Kernel.Domain.Services
{
    public partial class SassService : ISassService
    {
        /// <summary>
        /// Returns every work order with the given nim, wrapped in a ResponsePatientSample.
        /// Profiles and exams are filled only when model.id_departament is above zero. Otherwise
        /// each order carries only its header and patient fields.
        /// </summary>
        public async Task<ResponsePatientSample> getListPatientSample(DataModel model)
        {
            //config NIM
            int no_caracteres = System.Convert.ToInt16(_config["ConfigNim:no_caracteres"]);

            // Starts as the nim from the request and is cut down below when it is longer than the
            // configured limit.
            var nim = model.nim;

            // If the config key is missing, Convert.ToInt16 gives 0, so any non-empty nim counts
            // as too long. Example: with a limit of 13, a 15-character nim is cut, and a
            // 13-character nim is left as it is.
            if (model.nim.Length > no_caracteres)
            {
                // The cut always keeps exactly the first 13 characters, whatever limit the config
                // gives.
                nim = model.nim.Substring(0, 13);
            }

            // This load is used only to test whether any order exists. The list that is returned
            // is built by the next query on the same nim.
            var work = await _context.WorkOrder.Where(x => x.nim == nim).ToListAsync();

            if (work.Count == 0)
            {
                // With no order for the nim, the caller gets a conflict exception instead of an
                // empty list.
                throw new KernelConflictException("No hay registros de este nim");
            }
            else
            {
                ResponsePatientSample response = new ResponsePatientSample();
                // Replaced by the query result below; the empty list only covers the time before
                // that assignment.
                List<ListFilterSamplePatient> orders = new List<ListFilterSamplePatient>();
                // Exam ids from the single tests go into one set and micro detail sample ids into
                // another. The sets are declared outside the per-order loop, so a detail sample is listed
                // only once in the whole response, under the first order that reaches it.
                HashSet<int> exam_filter = new HashSet<int>();
                // Ids are added only after an entry has been produced for them. Later orders and
                // later quoter rows then skip those ids.
                HashSet<int> detail_filter = new HashSet<int>();

                DateTime dateCurrent = DateTime.Now;

                // Orders come newest first, so the newest order claims a shared detail sample
                // before any older one. Orders without a patient take the company name as
                // name_patient and the company code as mail. Their other patient fields stay null.
                orders = await _context.WorkOrder
                    .OrderByDescending(a => a.created_at)
                    .Include(a => a.patient)
                    .Include(a => a.branch)
                    .Include(a => a.IncomeType)
                    .Where(x => x.nim == nim)
                    .Select(x => new ListFilterSamplePatient
                    {
                        nim = x.nim == "" ? null : x.nim,
                        admision_date = x.created_at.Date.ToString("dd/MM/yyyy"),
                        name_patient = x.id_patient == null ? x.company.name : x.patient.name
                        + " " + x.patient.paternal_surname + " "
                        + x.patient.maternal_surname,
                        id_work_order = x.id_work_order,
                        id_brach = x.id_branch,
                        gender = x.id_patient == null ? null : ((int?)x.patient.id_gender),
                        observations_sample = x.id_patient == null ? null : x.observations_sample,
                        name = x.id_patient == null ? null : x.patient.name,
                        surname = x.id_patient == null ? null : x.patient.paternal_surname + " " + x.patient.maternal_surname,
                        phone = x.id_patient == null ? null : x.patient.phone,
                        mail = x.id_patient == null ? x.company.code
                        : x.patient.email,
                        age = x.id_patient == null ? null : (int?)(DateTime.Today.AddTicks(-x.patient.birthday.Ticks).Year - 1),
                        curp = x.id_patient == null ? null : x.patient.curp,
                        is_micro = x.is_micro
                    }).ToListAsync();

                //consulta perfiles/examenes/servicios por orden de trabajo
                foreach (var item in orders)
                {

                    // With no department filter, the loop does nothing more, and listProfile and
                    // listExam keep their default values.
                    if (model.id_departament > 0)
                    {
                        // Loads the department's specimen links once per order, so exams can be
                        // matched to the department by specimen name.
                        var specimenDepartaments = await _context.DepartamentSpecimens.Include(x => x.Specimen).Where(x => x.id_departament == model.id_departament).ToListAsync();

                        // Guardar el folio de la orden de trabajo
                        var idWorkOrder = item.id_work_order;

                        // Consulta para cada perfil de la orden de trabajo  
                        item.listProfile = await _context.WorkOrderProfile
                            .OrderBy(p => p.id_profile)
                            .Where(p => p.id_work_order == idWorkOrder)
                            .Include(p => p.profile)
                            .Select(p => new ListProfileWorkOrder
                            {
                                id_work_order_profile = p.id_work_order_profile,
                                id_profile = p.id_profile,
                                name_profile = p.profile.name,
                                is_urgent = p.is_urgent
                            })
                            .ToListAsync();

                        // Recorrer cada perfil para obtener sus exámenes asociados
                        if (item != null)
                        {
                            // Each profile gets its own exam query, so an order with many profiles
                            // costs one query per profile plus one per matching exam.
                            foreach (var profileWork in item.listProfile)
                            {

                                // Cancelled exams are left out. The Select runs on the database,
                                // and name_specimen_origin comes from the exam's specimen.
                                var examsProfile = await _context.WorkOrderExam
                                 .Include(pe => pe.exam)
                                 .Where(pe => pe.id_work_order_profile == profileWork.id_work_order_profile
                                     && pe.id_estatus_exam != (int)EnumStatusExams.cancelado)
                                    .Select(pe => new ListExamWorkOrder
                                    {
                                        id_exam = pe.id_exam,
                                        name = pe.exam.name,
                                        abbreviation = pe.exam.abbreviation,
                                        check_specimen = pe.check_specimen,
                                        is_urgent = pe.is_urgent,
                                        is_critic = pe.exam.is_critic,
                                        name_specimen_origin = pe.exam.Specimen.name,
                                        id_work_order_exam = pe.id_work_order_exam,
                                        refused_check_specimen = pe.refused_check_specimen,
                                        is_send1 = pe.is_send1,
                                        is_send2 = pe.is_send2,
                                        is_send3 = pe.is_send3
                                    })
                                    .ToListAsync();

                                if (examsProfile != null)
                                {
                                    // A profile's exam list is set only when at least one of its
                                    // exams has a specimen name that matches a department
                                    // specimen. When that happens, the whole list is set,
                                    // including exams that do not match. Profiles with no match
                                    // keep their default listExam.
                                    foreach (var exp in examsProfile)
                                    {
                                        foreach (var specimenDepartament in specimenDepartaments)
                                        {
                                            // The match is by specimen name, not by id, so two
                                            // specimens with the same name are treated as the
                                            // same.
                                            if (specimenDepartament.Specimen.name == exp.name_specimen_origin)
                                            {
                                                // Reads the first non-cancelled row for the same
                                                // exam in the same profile from the database again,
                                                // and copies its check_specimen onto the projected
                                                // exam.
                                                var _Check = await _context.WorkOrderExam.Include(x => x.exam).Where(x => x.id_exam == exp.id_exam).Where(pe => pe.id_estatus_exam != (int)EnumStatusExams.cancelado)
                                                .Where(x => x.id_work_order_profile == profileWork.id_work_order_profile).FirstOrDefaultAsync();
                                                if (_Check != null)
                                                {
                                                    exp.check_specimen = _Check.check_specimen;
                                                }

                                                // This assignment runs again for each match, but it
                                                // always sets the same list object, so repeats have
                                                // no effect.
                                                profileWork.listExam = examsProfile;
                                            }
                                        }
                                    }
                                }


                            }
                        }

                        //Pruebas Individuales
                        item.listExam = await _context.WorkOrderExam
                        .OrderBy(e => e.exam.name)
                        .Where(e => e.id_work_order == idWorkOrder
                            && e.id_estatus_exam != (int)EnumStatusExams.cancelado
                            && e.id_work_order_profile == null)
                        .Include(x => x.exam)
                            .Select(e => new ListExamWorkOrder
                            {
                                id_exam = e.id_exam,
                                name = e.exam.name,
                                abbreviation = e.exam.abbreviation,
                                check_specimen = e.check_specimen,
                                is_urgent = e.is_urgent,
                                is_critic = e.exam.is_critic,
                                name_specimen_origin = e.exam.Specimen.name,
                                id_work_order_exam = e.id_work_order_exam,
                                refused_check_specimen = e.refused_check_specimen,
                                is_send1 = e.is_send1,
                                is_send2 = e.is_send2,
                                is_send3 = e.is_send3,
                                id_mic_detail_sample = e.id_mic_detail_sample
                            })
                            .ToListAsync();

                        // Collects the ids of the single tests into exam_filter. Entries with an
                        // id of zero or less are left out.
                        foreach (var _idE in item.listExam)
                        {
                            if (_idE != null)
                            {
                                if (_idE.id_exam > 0)
                                {
                                    exam_filter.Add(_idE.id_exam);
                                }

                            }

                        }

                        // Recorrer cada examen por micro para obtener los examenes que se le asignaron
                        List<ListExamWorkOrder> results = new List<ListExamWorkOrder>();
                        // New micro entries go into a separate list and are appended after the
                        // loop. Adding them to item.listExam while iterating it would throw.
                        foreach (var _idE in item.listExam)
                        {
                            // Only single tests linked to a micro detail sample produce extra
                            // entries.
                            if (_idE.id_mic_detail_sample.HasValue)
                            {
                                var info = await _context.DetailSamples.Where(x => x.id_mic_detail_sample == _idE.id_mic_detail_sample).ToListAsync();
                                foreach (var _detailS in info)
                                {
                                    // Quoter rows give the folio and type sample rows give the
                                    // abbreviation and name for each entry.
                                    var _itemsSamples = await _context.QuoterTypeSamples.Where(x => x.id_quoter_type_samples == _detailS.id_quoter_type_sample).ToListAsync();
                                    var _typeSamples = await _context.TypeSamples.Where(x => x.id_mic_type_sample == _detailS.id_mic_type_sample).ToListAsync();

                                    foreach (var _items in _itemsSamples)
                                    {
                                        // Once a detail id has been added, any further quoter rows
                                        // for it are skipped. Example: a detail with 2 quoter rows
                                        // and 3 type samples yields 3 entries, all carrying the
                                        // first row's folio.
                                        if (!detail_filter.Contains(_detailS.id_mic_detail_sample))
                                        {
                                            if (_typeSamples.Any())
                                            {
                                                foreach (var _ft in _typeSamples)
                                                {
                                                    // The type sample's abbreviation is stored in
                                                    // id_mic_type_sample, and its name in nameMic.
                                                    results.Add(new ListExamWorkOrder
                                                    {
                                                        id_mic_detail_sample = _detailS.id_mic_detail_sample,
                                                        id_mic_type_sample = _ft.abbreviation,
                                                        folio_mic = _items.folio,
                                                        nameMic = _ft.name

                                                    });
                                                }
                                            }
                                            else
                                            {
                                                // With no type samples, only the detail id and the
                                                // folio are filled in.
                                                results.Add(new ListExamWorkOrder
                                                {
                                                    id_mic_detail_sample = _detailS.id_mic_detail_sample,
                                                    folio_mic = _items.folio
                                                });
                                            }


                                            detail_filter.Add(_detailS.id_mic_detail_sample); // Agrega el Id a la lista para no permitir que sea agregado por segunda ocasion 
                                        }

                                    }
                                }

                            }

                        }

                        // The micro entries are placed after all single tests of the order, not
                        // next to the exam that led to them.
                        item.listExam.AddRange(results);

                    }

                }

                // Holds every order found for the nim, including those left unfilled when no
                // department was given.
                response.lista_pruebas = orders;

                return response;
            }


        }

    }
}
